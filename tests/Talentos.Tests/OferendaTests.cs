/*
 * Exercises the offering button beside the Essence Tree button on the inventory bar, driving the
 * game through text commands and then checking the Essence balance and remaining stacks. A single
 * offering drops a held item on the button and confirms a popup. Batch mode starts with a click on
 * the button, marks slots, shows per-item gains and a total, and offers everything on
 * confirmation.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Talentos.Tests;

public class OferendaTests
{
    private const string BotaoDaOferenda = "TalentosEvlalin_Oferenda";
    private const string BotaoDaArvore = "TalentosEvlalin_Botao";

    /// <summary>
    /// Sums the stack sizes of every inventory item whose drop prefab has this name, so split
    /// stacks are counted together.
    /// </summary>
    private static int Quantos(Player p, string prefab) =>
        p.GetInventory().GetAllItems().Where(i => i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);

    [Fact]
    public void ArrastarUmItemParaOBotaoEConfirmarTrocaAPilhaPorEssencia()
    {
        Player p = Jogo.NovoJogador();
        // Clicking the slot picks up the rubies, so the next click on the offering button drops
        // them onto it.
        Jogo.Rodar("give Ruby 3", "inventory", "click slot 0,0");

        string pergunta = Jogo.Rodar($"click {BotaoDaOferenda}", "screen");
        Assert.Contains("Yes [button]", pergunta);
        // Nothing is paid before confirming. Three rubies for 120 is 40 each, which fits the
        // repricing test below, where two rubies at 4 Essence per coin give 160: 20 coins each, or
        // 40 at the rate of 2 restored there.
        Assert.Contains("120", pergunta);
        Assert.Equal(0, Essencia.Saldo(p));

        Jogo.Rodar("click Yes", "close");
        Assert.Equal(120, Essencia.Saldo(p));
        Assert.Equal(0, Quantos(p, "Ruby"));
    }

    [Fact]
    public void EmLoteDoisItensMarcadosMostramOTotalEConfirmarOsOferece()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("give Wood 10", "give Ruby 3", "give Flint 5", "inventory");

        string tela = Jogo.Rodar($"click {BotaoDaOferenda}", "click slot 0,0", "click slot 1,0", "screen");
        Assert.True(Oferenda.EmLote);
        // Each marked row shows the name, a count fraction and the gain. Ten wood give 20 and
        // three rubies give 120, and the total line adds them to 140.
        Assert.Contains("\"Wood\" \"10/50\" \"+20\"", tela);
        Assert.Contains("\"Ruby\" \"3/30\" \"+120\"", tela);
        Assert.Contains("2 marked · 140 Essence", tela);
        // Flint was never marked, so its row must show no gain.
        Assert.DoesNotContain("\"5/30\" \"+", tela);

        Jogo.Rodar("click Offer", "click Yes", "close");
        Assert.Equal(140, Essencia.Saldo(p));
        Assert.Equal(0, Quantos(p, "Wood") + Quantos(p, "Ruby"));
        Assert.Equal(5, Quantos(p, "Flint"));
        Assert.False(Oferenda.EmLote);
    }

    [Fact]
    public void MudarAEssenciaPorMoedaNoJogoReprecificaOLoteMarcado()
    {
        Jogo.NovoJogador();
        Jogo.Rodar("give Ruby 2", "inventory", $"click {BotaoDaOferenda}", "click slot 0,0");
        try
        {
            // Changing the rate from the console reprices marked items at once: two rubies at 4
            // per coin give 160.
            string tela = Jogo.Rodar("set [Oferenda] Essência por moeda = 4", "screen");
            Assert.Contains("\"Ruby\" \"2/30\" \"+160\"", tela);
            Assert.Contains("1 marked · 160 Essence", tela);

            // A value that does not parse is reported as an error and leaves both the setting and
            // the shown total unchanged.
            tela = Jogo.Rodar("set [Oferenda] Essência por moeda = abc", "screen");
            Assert.Contains("error:", tela);
            Assert.Contains("1 marked · 160 Essence", tela);
            Assert.Equal(4f, Plugin.EssenciaPorMoeda.Value);
        }
        finally { Jogo.Rodar("set [Oferenda] Essência por moeda = 2", "key Escape", "close"); }
    }

    [Fact]
    public void EscSaiDoLoteSemGastarNadaEDeixaOInventarioAberto()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("give Ruby 3", "inventory", $"click {BotaoDaOferenda}", "click slot 0,0");

        string tela = Jogo.Rodar("key Escape", "screen");
        Assert.False(Oferenda.EmLote);
        Assert.True(InventoryGui.IsVisible());
        Assert.DoesNotContain("+120", tela);
        Jogo.Rodar("close");
        Assert.Equal(0, Essencia.Saldo(p));
        Assert.Equal(3, Quantos(p, "Ruby"));
    }

    [Fact]
    public void UmItemEquipadoOuDeMissaoNaoEOferecidoNemMarcado()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("give SwordIron", "equip SwordIron", "inventory", "click slot 0,0");

        string saida = Jogo.Rodar($"click {BotaoDaOferenda}");
        // The refusal appears as a centre message, and no confirmation popup opens.
        Assert.Contains("[Center]", saida);
        Assert.False(UnifiedPopup.IsVisible());

        // The first click puts the sword back. Batch mode is then entered, and marking the sword
        // is refused too, leaving nothing marked.
        saida = Jogo.Rodar("click slot 0,0", $"click {BotaoDaOferenda}", "click slot 0,0");
        Assert.Contains("[Center]", saida);
        Assert.True(Oferenda.EmLote);
        Assert.Equal(0, Oferenda.Quantos);
        Jogo.Rodar("close");
        Assert.Equal(1, Quantos(p, "SwordIron"));

        // Um item de missão também não: nem arrastado para o botão, nem marcado no lote.
        Jogo.Rodar("give CryptKey", "inventory", "click slot 1,0");
        ItemDrop.ItemData chave = p.GetInventory().GetItemAt(1, 0);
        // The quest flag is set by hand on this key and cleared in finally, so the item is not
        // left altered for later tests.
        chave.m_shared.m_questItem = true;
        try
        {
            saida = Jogo.Rodar($"click {BotaoDaOferenda}", "click Yes");
            Assert.Contains("[Center]", saida);
            Assert.Equal(1, Quantos(p, "CryptKey"));
            Jogo.Rodar("click slot 1,0", $"click {BotaoDaOferenda}", "click slot 1,0");
            Assert.Equal(0, Oferenda.Quantos);
        }
        finally { chave.m_shared.m_questItem = false; Jogo.Rodar("close"); }
        Assert.Equal(0, Essencia.Saldo(p));
    }

    [Fact]
    public void OQueSaiDoInventarioComAPerguntaAbertaNaoRendeEssencia()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("give Ruby 3", "give Wood 10", "inventory", "click slot 0,0", $"click {BotaoDaOferenda}");
        // The rubies vanish while the confirmation is still open, so confirming must pay nothing.
        // The second half repeats this with the wood marked in a batch.
        p.GetInventory().RemoveItem(p.GetInventory().GetItemAt(0, 0));
        Jogo.Rodar("click Yes");
        Assert.Equal(0, Essencia.Saldo(p));

        Jogo.Rodar($"click {BotaoDaOferenda}", "click slot 1,0", "click Offer");
        p.GetInventory().RemoveItem(p.GetInventory().GetItemAt(1, 0));
        Jogo.Rodar("click Yes", "close");
        Assert.Equal(0, Essencia.Saldo(p));
        Assert.False(Oferenda.EmLote);
    }

    [Fact]
    public void FecharOInventarioDesfazOLote()
    {
        Player p = Jogo.NovoJogador();
        // Closing with an item marked must clear batch mode, and reopening must show no leftover
        // marking or gain.
        Jogo.Rodar("give Ruby 3", "inventory", $"click {BotaoDaOferenda}", "click slot 0,0", "close");
        Assert.False(Oferenda.EmLote);

        string tela = Jogo.Rodar("inventory", "screen", "close");
        Assert.DoesNotContain("+120", tela);
        Assert.Equal(0, Essencia.Saldo(p));
    }

    [Fact]
    public void OBotaoDaArvoreAbreEFechaAJanela()
    {
        Jogo.NovoJogador();
        Jogo.Rodar("inventory", $"click {BotaoDaArvore}");
        Assert.True(Janela.Aberta);
        Jogo.Rodar($"click {BotaoDaArvore}");
        Assert.False(Janela.Aberta);
        Jogo.Rodar("close");
    }

    // A tela do inventário feita de novo, como quando o jogo começa outra vez; a barra é montada
    // na primeira vez que ela abre.
    private static void MontarOInventarioDeNovo()
    {
        GameObject velha = InventoryGui.instance.gameObject;
        Transform gui = velha.transform.parent;
        // It is destroyed immediately, so the old screen is gone before its replacement is
        // attached under the same parent.
        Object.DestroyImmediate(velha);
        var nova = new GameObject("Inventory_screen", typeof(RectTransform));
        nova.transform.SetParent(gui, false);
        nova.AddComponent<InventoryGui>();
        Jogo.Rodar("inventory", "close");
    }

    [Fact]
    public void BarraXDoCfgMoveABarra()
    {
        Jogo.NovoJogador();
        float antes = Plugin.BarraX.Value;
        Plugin.BarraX.Value = 40f;
        try
        {
            MontarOInventarioDeNovo();
            var arvore = (RectTransform)InventoryGui.instance.m_player.Find(BotaoDaArvore);
            var oferenda = (RectTransform)InventoryGui.instance.m_player.Find(BotaoDaOferenda);
            Assert.Equal(40f, arvore.anchoredPosition.x);
            // The offering button sits 66 units to the right of the tree button, and both
            // positions follow BarraX.
            Assert.Equal(40f + 66f, oferenda.anchoredPosition.x);
        }
        finally
        {
            Plugin.BarraX.Value = antes;
            // The screen is rebuilt again with the old value, so later tests find the bar where it
            // was.
            MontarOInventarioDeNovo();
        }
    }
}
