using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Talentos.Tests;

// O que os talentos comprados mudam no jogo: bloquear, puxar o arco, recarregar a besta, comer,
// cortar árvore e rocha, descansar, colher, o fogo contra quem é fraco a ele; e o pulo depois de
// Eikthyr e o clique direito no lote da Oferenda.
public class TalentosTests
{
    private static Talento T(string id) => Catalogo.PorId[id];

    // O jogador segura o botão direito (bloquear) enquanto o golpe chega.
    private static string Bloquear(string espera, string golpe)
    {
        Input.Segurar(KeyCode.Mouse1, true);
        try { return Jogo.Rodar("wait " + espera, golpe, "state"); }
        finally
        {
            Input.Segurar(KeyCode.Mouse1, false);
            Motor.Quadro();
        }
    }

    // O clique direito num slot do inventário aberto (a frente de texto só clica com o esquerdo).
    private static void CliqueDireito(int x, int y)
    {
        GameObject slot = InventoryGui.instance.m_playerGrid.m_elements.Single(e => e.m_pos == new Vector2i(x, y)).m_go;
        var dados = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right };
        ExecuteEvents.Execute(slot, dados, ExecuteEvents.pointerClickHandler);
        Motor.Quadro();
    }

    [Fact]
    public void AparoPerfeitoAlargaAJanelaDoAparo()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("aparo_perfeito").Chave] = "3";
        Jogo.Rodar("give ShieldWood", "equip ShieldWood");

        // 0,35 s depois de erguer o escudo: fora dos 0,25 s do jogo, dentro dos 0,4 s do nível 3.
        // O aparo dobra o bloqueio do escudo de madeira (10): para 20 dos 30.
        Assert.Contains("hp 25 -> 15", Bloquear("0.35", "hurt 30"));
    }

    [Fact]
    public void MuralhaDeEscudosBloqueiaMaisEGastaMenosVigor()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("muralha_de_escudos").Chave] = "3";
        Jogo.Rodar("give ShieldWood", "equip ShieldWood");

        // Fora do aparo: o escudo (10) para 13 dos 30, e o bloqueio custa 10 de vigor × 85%.
        string saida = Bloquear("0.35", "hurt 30");
        Assert.Contains("hp 25 -> 8", saida);
        Assert.Contains("stamina 41.5/50", saida);
    }

    [Fact]
    public void MaoFirmePuxaOArcoMaisDepressaERespiracaoControladaGastaMenosVigor()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("mao_firme").Chave] = "5";
        p.m_customData[T("respiracao_controlada").Chave] = "5";

        string saida = Jogo.Rodar("give Bow", "give ArrowWood 10", "equip Bow", "hold Mouse0 0.4", "state");

        // 0,4 s dos 0,8 s da puxada, com 15% a menos de tempo: 59% e não 50%; a flecha sai a
        // 2 + 58 × 0,59 = 36,1 m/s, e não a 31.
        Projectile flecha = Object.FindObjectsOfType<Projectile>().Single(f => f.m_owner == p);
        Assert.Equal(36.1f, new Vector3(flecha.m_vel.x, 0f, flecha.m_vel.z).magnitude, 1);
        // 10 de vigor por segundo de puxada, 15% a menos: 3,4 e não 4.
        Assert.Contains("stamina 46.6/50", saida);
        Object.Destroy(flecha.gameObject);
    }

    [Fact]
    public void MaoFirmeRecarregaABestaMaisDepressa()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("mao_firme").Chave] = "5";
        Jogo.Rodar("give CrossbowArbalest", "equip CrossbowArbalest");

        // A recarga da balestra (3,5 s com a habilidade 0), 15% mais curta.
        Assert.Equal(2.975f, p.GetCurrentWeapon().GetWeaponLoadingTime(), 3);
    }

    [Fact]
    public void BarrigaCheiaMostraADuracaoNaDicaEDeixaComerDeNovoNaMetadeDela()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("barriga_cheia").Chave] = "2";
        Jogo.Rodar("give CookedMeat 2", "inventory");

        string dica = Localization.instance.Localize(p.GetInventory().GetAllItems().Single().GetTooltip());
        Assert.Contains("Duration: <color=orange>28m</color> (Full Belly: +40%)", dica);

        // 1.680 s de comida. O jogo deixa comer de novo abaixo da metade de 1.200 s; o talento,
        // abaixo da metade de 1.680: com 830 s restando, a segunda carne entra.
        CliqueDireito(0, 0);
        Jogo.Rodar("close", "wait 850", "inventory");
        CliqueDireito(0, 0);
        Jogo.Rodar("close");

        Assert.Equal(1680f, p.GetFoods().Single().m_time, 0);
        Assert.Empty(p.GetInventory().GetAllItems());
    }

    [Fact]
    public void LenhadorEMineradorTiraMaisDaArvoreEDaRocha()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("lenhador_e_minerador").Chave] = "3";

        // Machado de pederneira: 25 de lenha × 0,4 (habilidade 0) × 2,5 tira 25 dos 100 da faia.
        Jogo.Rodar("give AxeFlint", "equip AxeFlint", "spawn Beech1", "attack");
        TreeBase faia = Object.FindObjectsOfType<TreeBase>().Single();
        Assert.Equal(75f, faia.m_health, 3);
        Object.Destroy(faia.gameObject);

        // Picareta de galhada: 20 de picareta × 0,4 × 2,5 tira 20 dos 100 da rocha de cobre.
        Jogo.Rodar("give PickaxeAntler", "equip PickaxeAntler", "spawn rock4_copper", "attack");
        MineRock5 rocha = Object.FindObjectsOfType<MineRock5>().Single();
        Assert.Equal(80f, rocha.m_health, 3);
        Object.Destroy(rocha.gameObject);
        Motor.Quadro();
    }

    [Fact]
    public void RepousoProfundoAlongaODescanso()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("repouso_profundo").Chave] = "1";

        // Descansar dá o efeito Descansado: 300 s no conforto 1, mais 600 s pelo nível 1.
        p.GetSEMan().AddStatusEffect("Rested".GetStableHashCode(), true);

        Assert.Contains("Rested (Rested, 900s)", Jogo.Rodar("state"));
    }

    [Fact]
    public void ColheitaFartaDaUmaFrutaAMaisEmParteDosArbustos()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("colheita_farta").Chave] = "3";
        Jogo.Rodar(Enumerable.Repeat("spawn RaspberryBush", 30).ToArray());

        // Usar (E) cada arbusto de uma framboesa: 45% de chance de vir uma a mais.
        foreach (Pickable arbusto in Object.FindObjectsOfType<Pickable>()) arbusto.Interact(p, false, false);
        Motor.Quadro();

        List<ItemDrop> frutas = Object.FindObjectsOfType<ItemDrop>().Where(d => d.m_itemData.m_dropPrefab?.name == "Raspberry").ToList();
        Assert.InRange(frutas.Sum(f => f.m_itemData.m_stack), 31, 59);
        frutas.ForEach(f => Object.Destroy(f.gameObject));
        Motor.Quadro();
    }

    [Fact]
    public void AfinidadeElementalAumentaOFogoContraQuemEFracoAoFogo()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("afinidade_elemental").Chave] = "3";
        p.m_customData[T("reserva_arcana").Chave] = "1";
        // O cogumelo (25 de eitr) e a Reserva Arcana (12) pagam os 35 do cajado de brasas.
        Jogo.Rodar("give MushroomMagecap", "inventory");
        CliqueDireito(0, 0);
        Jogo.Rodar("close", "give StaffFireball", "equip StaffFireball", "wait 20", "spawn Hatchling");

        Jogo.Rodar("attack", "wait 6");

        // 20 de impacto × 0,4 = 8, e 70 de fogo × 0,4 × 1,3 × 1,5 (o draco é fraco ao fogo) = 54,6
        // queimando, e não 42.
        Assert.Equal(37.4f, Character.GetAllCharacters().Single(c => !c.IsPlayer()).GetHealth(), 1);
    }

    [Fact]
    public void DepoisDeEikthyrOPuloGastaMenosVigor()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[Chefes.ComId("eikthyr").Chave] = "1";
        float antes = p.GetStamina();

        Jogo.Rodar("key Space");

        // 10 de vigor por pulo, 5% a menos.
        Assert.Equal(antes - 9.5f, p.GetStamina(), 3);
    }

    [Fact]
    public void NoLoteDaOferendaOCliqueDireitoNaoComeOItem()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("give CookedMeat", "inventory", "click TalentosEvlalin_Oferenda");

        CliqueDireito(0, 0);
        Assert.Empty(p.GetFoods());

        // Fora do lote, o mesmo clique come a carne.
        Jogo.Rodar("key Escape");
        CliqueDireito(0, 0);
        Jogo.Rodar("close");
        Assert.Single(p.GetFoods());
    }
}
