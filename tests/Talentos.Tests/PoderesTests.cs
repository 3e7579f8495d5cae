/*
 * Drives the game only through the text front end (Jogo.Rodar with keys, clicks, waits and console
 * commands) and checks what the player would see: choosing a class, buying power levels with
 * Essence, the mode's duration and cooldown, the class-change block during the mode or combat, the
 * HUD frame and the mode's record on the player's ZDO. TesteDePoder supplies a fresh character
 * with the combat clock reset, per-test setting changes that Dispose rolls back, and helpers that
 * read the HUD frame and find spawned creatures. Many expected numbers come from the default
 * settings: a 600 s cooldown counted from activation, 20 s of mode per level, and level costs
 * starting at 5,000 and doubling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace Talentos.Tests;

// What the tests of the class powers and modes share. Each test gets a new character. At the end
// the settings, the talent window and the combat clock go back to how they were, because the
// game and the mod are process-wide and the next test, in any class, starts from them.
public abstract class TesteDePoder : IDisposable
{
    /// <summary>
    /// Undo actions recorded by Trocar. Dispose runs them newest first, so if one entry is changed
    /// twice (1 to 2, then 2 to 3), it is set back to 2 and then to 1, ending at its value before
    /// the test.
    /// </summary>
    private readonly List<Action> desfazer = new();

    // A new character, out of combat: Poderes.UltimoCombate is process-wide and outlives the
    // character that fought.
    protected static Player Novo()
    {
        Player p = Jogo.NovoJogador();
        // Set after the character is created, so whatever combat time a previous test left behind
        // does not make this character start in combat.
        Poderes.UltimoCombate = -999f;
        return p;
    }

    // Changes a setting for this test only.
    protected void Trocar<T>(ConfigEntry<T> entrada, T valor)
    {
        // The old value is read before the assignment so the lambda can put it back; the lambda
        // captures both the entry and that value.
        T antes = entrada.Value;
        entrada.Value = valor;
        desfazer.Add(() => entrada.Value = antes);
    }

    // The power frame in the HUD as the screen shows it: name and time line. Null when hidden.
    protected static (string Nome, string Tempo)? QuadroDoPoder()
    {
        // Matches the "screen" dump's lines for the frame, accepting LF or CRLF. For example, Name
        // "Berserker" followed by Cooldown "Active 20" gives ("Berserker", "Active 20").
        Match m = Regex.Match(Jogo.Rodar("screen"),
            "evlalin_PoderDeClasse\\s*\\r?\\n\\s*Name \"([^\"]*)\"\\s*\\r?\\n\\s*Cooldown \"([^\"]*)\"");
        return m.Success ? (m.Groups[1].Value, m.Groups[2].Value) : null;
    }

    // The creature that the front end's last "spawn <prefab>" put in the world.
    protected static Character Criatura(string prefab)
        => Character.GetAllCharacters().Last(c => c != null && c.gameObject.name == prefab + "(Clone)");

    /// <summary>
    /// Settings are restored first, then the combat clock, the talent window and the inventory. The
    /// final engine frame lets those closes take effect before the next test reads the UI.
    /// </summary>
    public void Dispose()
    {
        for (int i = desfazer.Count - 1; i >= 0; i--) desfazer[i]();
        Poderes.UltimoCombate = -999f;
        Janela.Fechar();
        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        Motor.Quadro();
        GC.SuppressFinalize(this);
    }
}

public class PoderesTests : TesteDePoder
{
    /// <summary>
    /// Hashed with GetStableHashCode, the same way the ZDO keys are hashed, so the tests can read
    /// the mode's raw values straight from the ZDO.
    /// </summary>
    private static readonly int ChaveModo = "evlalin_modo".GetStableHashCode();
    private static readonly int ChaveInicio = "evlalin_modo_inicio".GetStableHashCode();
    private static readonly int ChaveFim = "evlalin_modo_fim".GetStableHashCode();

    // The issue's sequence, only through the front end, as a player types it.
    [Fact]
    public void DoTestAdmAoModoEATrocaDeClasseComoNaIssue()
    {
        Player p = Novo();

        // test-adm grants the Essence, Aba#1 is the Warrior tree and No#10 is its power node.
        // Buying level 2 raises the mode to 40 s.
        string saida = Jogo.Rodar("console test-adm", "inventory", "click TalentosEvlalin_Botao", "click Aba#1",
            "click Choose Warrior as class", "hover No#10", "click Level 2 · 5,000", "screen");
        Assert.Contains("Berserker Mode went up to level 2: lasts 40 s.", saida);
        Assert.Contains("LEVEL 2 · LASTS 40 S", saida);

        // Close and Escape take the UI away from the keyboard first; otherwise G would not reach
        // the power.
        saida = Jogo.Rodar("close", "key Escape", "key G", "screen", "state");
        Assert.Matches("evlalin_PoderDeClasse\\s+Name \"Berserker\"\\s+Cooldown \"Active 40\"", saida);
        Assert.Contains("status effects: evlalin_ModoBerserker (Berserker, 40s)", saida);

        saida = Jogo.Rodar("key U LeftShift");
        Assert.Contains("Berserker Mode is active: switch class when it ends.", saida);
        Assert.Equal(Poder.Berserker, Poderes.Escolhido(p));

        // The wait of 41 s outlasts the 40 s mode, and the cooldown counts from activation: 600 −
        // 41 = 559 s, which is 9 min 19 s.
        saida = Jogo.Rodar("wait 41", "key G");
        Assert.Contains("Berserker Mode on cooldown: 9 min 19 s.", saida);
        Assert.False(Poderes.Ativo(Poder.Berserker));

        // With the cooldown removed, G starts the mode again right away, and the class lock comes
        // back with it.
        saida = Jogo.Rodar("console test-recarga", "key G", "state");
        Assert.Contains("status effects: evlalin_ModoBerserker (Berserker, 40s)", saida);
        Assert.Contains("Berserker Mode is active: switch class when it ends.", Jogo.Rodar("key U LeftShift"));

        // After the second mode ends, Shift+U moves one step in the cycle, from Berserker to
        // Vigilant.
        saida = Jogo.Rodar("wait 41", "key U LeftShift");
        Assert.Contains("Vigilant class chosen: the mode turns on with G.", saida);
        Assert.Equal(Poder.Vigilante, Poderes.Escolhido(p));
    }

    // ---- choosing the class --------------------------------------------------

    [Fact]
    public void SemClasseOGEnsinaAEscolher()
    {
        Player p = Novo();

        string saida = Jogo.Rodar("key G");

        Assert.Contains("Choose a class in the talent tree or with Shift+U.", saida);
        Assert.Equal(Poder.Nenhum, Poderes.Escolhido(p));
        // No activation time is stored, so G without a class does nothing to the power state.
        Assert.DoesNotContain(p.m_customData.Keys, k => k == "evlalin.talentos.poder.ativacao");
        Assert.Null(QuadroDoPoder());
    }

    [Fact]
    public void NaJanelaDeTalentosOCliqueEscolheAClasse()
    {
        Player p = Novo();

        // The window opens on the tree it last showed: the player picks the Warrior tab.
        string saida = Jogo.Rodar("inventory", "click TalentosEvlalin_Botao", "click Aba#1", "click Choose Warrior as class");
        Assert.Equal(Poder.Berserker, Poderes.Escolhido(p));
        string tela = Jogo.Rodar("screen");
        Assert.Contains("Berserker class chosen: the mode turns on with G.", tela);
        Assert.Contains("\"CHOSEN CLASS\"", tela);
        Assert.DoesNotContain("Choose Warrior as class", tela);

        // Another tree's tab offers its own class, and the click changes to it.
        saida = Jogo.Rodar("click Aba#3", "click Choose Mage as class");
        Assert.Contains("clicked Choose Mage as class", saida);
        Assert.Equal(Poder.Iluminado, Poderes.Escolhido(p));
        Assert.Equal("Illuminated", QuadroDoPoder()?.Nome);
    }

    [Fact]
    public void ShiftUParadoPassaPelasTresClasses()
    {
        Player p = Novo();
        var vistas = new List<Poder>();
        string saida = "";

        // Four presses show that the cycle wraps around: none, Berserker, Vigilant, Illuminated,
        // then Berserker again.
        for (int i = 0; i < 4; i++)
        {
            saida += Jogo.Rodar("key U LeftShift");
            vistas.Add(Poderes.Escolhido(p));
        }

        Assert.Equal(new[] { Poder.Berserker, Poder.Vigilante, Poder.Iluminado, Poder.Berserker }, vistas);
        Assert.Contains("Vigilant class chosen: the mode turns on with G.", saida);
        Assert.Contains("Illuminated class chosen: the mode turns on with G.", saida);
    }

    [Fact]
    public void ShiftUAndandoNaoTrocaAClasse()
    {
        Player p = Novo();

        // W held with Shift is running: Shift+U counts only standing still.
        Jogo.Rodar("key U LeftShift W");
        Assert.Equal(Poder.Nenhum, Poderes.Escolhido(p));

        Jogo.Rodar("key U LeftShift");
        Assert.Equal(Poder.Berserker, Poderes.Escolhido(p));
        Jogo.Rodar("key U LeftShift W");
        Assert.Equal(Poder.Berserker, Poderes.Escolhido(p));
    }

    // ---- levels, costs, duration --------------------------------------------------

    [Fact]
    public void ONivel1EDeGracaEOsOutrosMultiplicamOCusto()
    {
        Novo();
        Assert.Equal(0L, Poderes.CustoDoNivel(1));
        // Level 1 costs nothing, level 2 costs CustoDoNivel2Poder, and each later level multiplies
        // by MultiplicadorDoPoder. With 1000 and 3, level 4 costs 1000 × 3 × 3 = 9000.
        Assert.Equal(5000L, Poderes.CustoDoNivel(2));
        Assert.Equal(10000L, Poderes.CustoDoNivel(3));

        Trocar(Plugin.CustoDoNivel2Poder, 1000);
        Trocar(Plugin.MultiplicadorDoPoder, 3f);
        Assert.Equal(1000L, Poderes.CustoDoNivel(2));
        Assert.Equal(9000L, Poderes.CustoDoNivel(4));
    }

    [Fact]
    public void NaJanelaComprarNiveisCobraAEssenciaEAlongaOModo()
    {
        Player p = Novo();
        // 15,000 is exactly levels 2 and 3 (5,000 + 10,000), which leaves 0 when level 4's 20,000
        // comes up.
        Essencia.Adicionar(p, 15000);
        Jogo.Rodar("key U LeftShift", "inventory", "click TalentosEvlalin_Botao", "click Aba#1", "hover No#10");

        string ficha = Jogo.Rodar("screen");
        Assert.Contains("CLASS POWER · CHOSEN · G KEY", ficha);
        Assert.Contains("LEVEL 1 · LASTS 20 S", ficha);

        string saida = Jogo.Rodar("click Level 2 · 5,000", "screen");
        Assert.Equal(2, Poderes.Nivel(p, Poder.Berserker));
        Assert.Equal(10000L, Essencia.Saldo(p));
        Assert.Contains("Berserker Mode went up to level 2: lasts 40 s.", saida);
        Assert.Contains("LEVEL 2 · LASTS 40 S", saida);
        Assert.Contains("\"Level 3 · 10,000\"", saida);

        // Level 3 takes the rest; level 4's button is then shut and buys nothing.
        saida = Jogo.Rodar("click Level 3 · 10,000", "click Level 4 · 20,000");
        Assert.Contains("clicked Level 4 · 20,000 (BaseButton) (not interactable)", saida);
        Assert.Equal(3, Poderes.Nivel(p, Poder.Berserker));
        Assert.Equal(0L, Essencia.Saldo(p));
        // Calling ComprarNivel directly, without the disabled button, still refuses the purchase
        // and leaves both the level and the balance unchanged.
        Assert.Equal("Not enough Essence: Berserker Mode level 4 costs 20,000.", Poderes.ComprarNivel(p, Poder.Berserker));
        Assert.Equal(3, Poderes.Nivel(p, Poder.Berserker));
        Assert.Equal(0L, Essencia.Saldo(p));

        // The mode lasts what level 3 gives.
        Jogo.Rodar("close", "key Escape", "key G");
        Assert.True(Poderes.Ativo(Poder.Berserker));
        // Level 3 lasts 60 s; the lower bound allows for the frames that pass while the key is
        // processed.
        Assert.InRange(Poderes.AtivoRestante, 59.5f, 60f);
        Assert.Contains("evlalin_ModoBerserker (Berserker, 60s)", Jogo.Rodar("state"));
    }

    // ---- the mode and its cooldown ------------------------------------------------

    [Fact]
    public void ARecargaContaDaAtivacaoEAcabaNoTempoDaConfig()
    {
        Player p = Novo();
        Trocar(Plugin.RecargaPoder, 30f);
        Jogo.Rodar("key U LeftShift", "key G", "wait 21");

        // With a 30 s cooldown counted from activation, 21 s later 30 − 21 = 9 s remain.
        Assert.Contains("Berserker Mode on cooldown: 9 s.", Jogo.Rodar("key G"));
        Assert.False(Poderes.Ativo(Poder.Berserker));

        Jogo.Rodar("wait 9", "key G");
        Assert.True(Poderes.Ativo(Poder.Berserker));
        // The new activation restarts the cooldown at the full 30 s.
        Assert.InRange(Poderes.RecargaRestante(p), 29.8d, 30d);
    }

    [Fact]
    public void TestRecargaLigaEDesligaARecarga()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key G", "wait 21");
        // The default 600 s minus the 21 s waited leaves well over 500.
        Assert.True(Poderes.RecargaRestante(p) > 500d);

        string saida = Jogo.Rodar("console test-recarga", "key G");
        Assert.Contains("Modo de classe sem recarga", saida);
        Assert.True(Poderes.Ativo(Poder.Berserker));
        Assert.Equal(0d, Poderes.RecargaRestante(p));

        // Without a cooldown, G during the mode gives it its whole time again.
        Jogo.Rodar("wait 5");
        Assert.InRange(Poderes.AtivoRestante, 14.5f, 15f);
        // G during the mode resets its remaining time to the full 20 s instead of adding to it.
        Jogo.Rodar("key G");
        Assert.InRange(Poderes.AtivoRestante, 19.5f, 20f);

        // Switched back, the cooldown counts from the last activation.
        saida = Jogo.Rodar("console test-recarga");
        Assert.Contains("Recarga do modo de classe de volta ao normal", saida);
        Assert.InRange(Poderes.RecargaRestante(p), 599d, 600d);
        Jogo.Rodar("wait 21");
        Assert.Contains("Berserker Mode on cooldown: 9 min 3", Jogo.Rodar("key G"));
        Assert.False(Poderes.Ativo(Poder.Berserker));
    }

    [Fact]
    public void TestAdmDaEssenciaParaOsNiveisEZeraARecarga()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key G", "wait 21");
        Assert.True(Poderes.RecargaRestante(p) > 500d);

        string saida = Jogo.Rodar("console test-adm");

        Assert.Contains("Recarga do poder zerada.", saida);
        Assert.Equal(0d, Poderes.RecargaRestante(p));
        // Enough for levels 2 to 5 of all three powers.
        Poder[] poderes = { Poder.Berserker, Poder.Vigilante, Poder.Iluminado };
        // Twelve purchases in all, levels 2 to 5 for each of the three powers, each expected to
        // succeed in turn.
        foreach (Poder poder in poderes)
            for (int n = 2; n <= 5; n++)
                Assert.StartsWith(Poderes.Nome[(int)poder] + " Mode went up to level " + n, Poderes.ComprarNivel(p, poder));
        Assert.All(poderes, poder => Assert.Equal(5, Poderes.Nivel(p, poder)));

        Jogo.Rodar("key G");
        Assert.True(Poderes.Ativo(Poder.Berserker));
        // Level 5 gives 5 × 20 = 100 s.
        Assert.InRange(Poderes.AtivoRestante, 99.5f, 100f);
    }

    // ---- the class-change block ----------------------------------------------

    [Fact]
    public void ComOModoLigadoATrocaDeClasseERecusada()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key G");

        string saida = Jogo.Rodar("key U LeftShift");
        Assert.Contains("Berserker Mode is active: switch class when it ends.", saida);
        Assert.Equal(Poder.Berserker, Poderes.Escolhido(p));

        // In the window, the other tree's button shows the block and changes nothing.
        string tela = Jogo.Rodar("inventory", "click TalentosEvlalin_Botao", "click Aba#2", "screen");
        Assert.Contains("[button] \"Berserker Mode active\"", tela);
        Jogo.Rodar("click Berserker Mode active");
        Assert.Equal(Poder.Berserker, Poderes.Escolhido(p));

        // Once the mode is over, the change goes through.
        Jogo.Rodar("close", "key Escape", "wait 21", "key U LeftShift");
        Assert.Equal(Poder.Vigilante, Poderes.Escolhido(p));
    }

    [Fact]
    public void EmCombateATrocaDeClasseERecusada()
    {
        Player p = Novo();
        // A hit dealt to the spawned Greydwarf sets the combat clock.
        Jogo.Rodar("key U LeftShift", "spawn Greydwarf", "attack");
        Assert.True(Poderes.EmCombate);

        string saida = Jogo.Rodar("key U LeftShift");
        Assert.Contains("Switch class out of combat.", saida);
        Assert.Equal(Poder.Berserker, Poderes.Escolhido(p));
        string tela = Jogo.Rodar("inventory", "click TalentosEvlalin_Botao", "click Aba#2", "screen");
        Assert.Contains("[button] \"In combat\"", tela);

        // Ten seconds after the last hit dealt, the fight is over.
        Jogo.Rodar("close", "key Escape", "wait 10");
        Assert.False(Poderes.EmCombate);
        Jogo.Rodar("key U LeftShift");
        Assert.Equal(Poder.Vigilante, Poderes.Escolhido(p));
    }

    // ---- the HUD frame ----------------------------------------------------------

    [Fact]
    public void OQuadroDoHudMostraOTempoDoModoEDaRecarga()
    {
        Novo();
        Assert.Null(QuadroDoPoder());

        Jogo.Rodar("key U LeftShift");
        Assert.Equal(("Berserker", "Ready"), QuadroDoPoder());

        Jogo.Rodar("key G");
        Assert.Equal(("Berserker", "Active 20"), QuadroDoPoder());
        Jogo.Rodar("wait 10");
        Assert.Equal(("Berserker", "Active 10"), QuadroDoPoder());

        // After the mode: the cooldown, minutes and seconds, counted from the activation.
        Jogo.Rodar("wait 11");
        // 21 s after activation, 600 − 21 = 579 s remain, shown as "9:39". The range allows for
        // rounding and for the frames spent in the commands.
        string tempo = QuadroDoPoder()?.Tempo;
        Match m = Regex.Match(tempo ?? "", "^(\\d+):(\\d\\d)$");
        Assert.True(m.Success, "cooldown shown as m:ss, got '" + tempo + "'");
        int segundos = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * 60 + int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
        Assert.InRange(segundos, 577, 580);

        // Removing the cooldown makes the frame read Ready again, and a class switch then shows
        // the new class's name.
        Jogo.Rodar("console test-recarga");
        Assert.Equal(("Berserker", "Ready"), QuadroDoPoder());
        Jogo.Rodar("key U LeftShift");
        Assert.Equal(("Vigilant", "Ready"), QuadroDoPoder());
    }

    // ---- Transformacao: the mode on the player's ZDO ----------------------------

    [Fact]
    public void OModoFicaNoZdoDoJogadorComInicioEFim()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key G");

        ZDO zdo = p.m_nview.GetZDO();
        long inicio = zdo.GetLong(ChaveInicio, 0L);
        Assert.Equal((int)Poder.Berserker, zdo.GetInt(ChaveModo, 0));
        // The start and end are stored in ticks of 100 ns, so 20 s is 20 × 10,000,000. The
        // activation start is also kept in the player's custom data as an invariant-culture
        // string.
        Assert.Equal(20L * 10_000_000L, zdo.GetLong(ChaveFim, 0L) - inicio);
        Assert.Equal(p.m_customData["evlalin.talentos.poder.ativacao"], inicio.ToString(CultureInfo.InvariantCulture));

        EstadoDoModo estado = Transformacao.Ler(p);
        Assert.Equal(Poder.Berserker, estado.Poder);
        Assert.Equal(inicio, estado.Inicio);
        Assert.InRange(estado.Restante, 19.8f, 20f);
        Assert.False(estado.Cortado);

        // The ZDO keeps the mode 1.5 s past its end for the animation to close, then lets it go.
        Jogo.Rodar("wait 21");
        Assert.False(Poderes.Ativo(Poder.Berserker));
        estado = Transformacao.Ler(p);
        Assert.Equal(Poder.Berserker, estado.Poder);
        Assert.True(estado.Restante < 0f);
        Jogo.Rodar("wait 1");
        Assert.False(Transformacao.Ler(p).Ativo);
    }

    [Fact]
    public void AtacarNoComecoDoModoCortaAAnimacao()
    {
        Player p = Novo();
        // The cooldown is removed so the second G below can start a fresh mode. The 2 s wait takes
        // the first mode past its start.
        Jogo.Rodar("key U LeftShift", "console test-recarga", "key G", "wait 2");
        Assert.False(Transformacao.Ler(p).Cortado);

        // The attack comes 0.5 s into the restarted mode. Corte holds the moment of the cut,
        // between 0.5 and 0.8 s.
        Jogo.Rodar("key G", "wait 0.5", "attack");

        EstadoDoModo estado = Transformacao.Ler(p);
        Assert.True(estado.Cortado);
        Assert.InRange(estado.Corte, 0.5f, 0.8f);
    }

    [Fact]
    public void ModoQueAcabaAntesDaHoraSaiDoZdo()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key G", "wait 1");

        // Removing the status effect ends the mode before its time; 0.1 s lets the next update
        // clear the ZDO.
        p.GetSEMan().RemoveAllStatusEffects();
        Jogo.Rodar("wait 0.1");

        Assert.False(Poderes.Ativo(Poder.Berserker));
        Assert.False(Transformacao.Ler(p).Ativo);
        // The default of −1 shows that the key is set to 0 and not left missing.
        Assert.Equal(0, p.m_nview.GetZDO().GetInt(ChaveModo, -1));
    }
}
