using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Talentos.Tests;

// A migração do EitrPorNivelDaEssencia só roda no Awake, que o processo dos testes roda uma vez;
// aqui ficam as duas partes do Awake que leem o .cfg salvo, no .cfg deste processo.
public class ConfigTests
{
    private static object Chamar(string metodo) =>
        typeof(Plugin).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Jogo.Mod, null);

    // O .cfg do mod trocado por outro enquanto o teste roda; o original volta no fim.
    private static void ComOCfg(Func<string, string> novo, Action teste)
    {
        Jogo.Iniciar();
        string arquivo = Jogo.Mod.Config.ConfigFilePath;
        string original = File.ReadAllText(arquivo);
        try
        {
            File.WriteAllText(arquivo, novo(original));
            teste();
        }
        finally
        {
            File.WriteAllText(arquivo, original);
            Jogo.Mod.Config.Reload();
        }
    }

    [Fact]
    public void AVersaoDoCfgELidaDaPrimeiraLinha()
    {
        ComOCfg(cfg => cfg.Replace($" v{Plugin.Versao}\n", " v0.9.22\n"),
            () => Assert.Equal(new Version(0, 9, 22), Chamar("VersaoDoCfg")));
    }

    [Fact]
    public void AsChavesQueSairamDoModSaemDoCfgEAsOutrasFicam()
    {
        ComOCfg(cfg => cfg + "[Poderes]\n\nBase do custo do poder = 15000\n\nCírculo do Iluminado: bônus (%) = 10\n\n" +
                "[Armas espectrais]\n\nBase do custo da arma = 15000\n\n[Outro mod]\n\nOutra chave = 3\n",
            () =>
            {
                Jogo.Mod.Config.Reload();
                Chamar("LimparChavesAntigas");
                string cfg = File.ReadAllText(Jogo.Mod.Config.ConfigFilePath);
                Assert.DoesNotContain("Base do custo do poder", cfg);
                Assert.DoesNotContain("Círculo do Iluminado: bônus (%)", cfg);
                Assert.DoesNotContain("Base do custo da arma", cfg);
                Assert.Contains("Outra chave = 3", cfg);
                Assert.Contains("Custo do nível 2 = 5000", cfg);
            });
    }

    [Fact]
    public void UmPersonagemSalvoAntesDa0925RecebeADiferencaUmaVezSoEGanhaOsIdsNovos()
    {
        Jogo.Iniciar();
        // Como example/Program.cs com o arquivo do personagem: entra por ele e o jogo salva ao sair.
        string perfil = Path.Combine(Jogo.Pasta, "reembolso.perfil");
        File.WriteAllLines(perfil, new[] { "evlalin.talentos.poder.berserker=3", "evlalin.talentos.nivel.passo_etereo=2", "evlalin.talentos.essencia=0" });
        try
        {
            for (int vez = 0; vez < 2; vez++)
            {
                UnityEngine.Object.Destroy(Player.m_localPlayer.gameObject);
                UnityEngine.Motor.Quadro();
                Player entrou = Mundo.CriarJogador(perfil);
                Assert.Equal(25000 + 50000, Essencia.Saldo(entrou)); // níveis 2 e 3: antes 30.000 e 60.000
                Assert.Equal("2", entrou.m_customData["evlalin.talentos.nivel.olho_do_abismo"]);
                Assert.False(entrou.m_customData.ContainsKey("evlalin.talentos.nivel.passo_etereo"));
                Game.instance.OnApplicationQuit();
            }
        }
        finally
        {
            Game.instance.m_perfil = null;
            File.Delete(perfil);
        }
    }
}
