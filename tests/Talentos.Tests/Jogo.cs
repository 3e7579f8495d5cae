using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talentos.Tests;

// O papel do host, como em example/Program.cs: carrega o mod uma vez por processo (o Harmony e o
// jogo são globais), abre o menu, começa o jogo e cria o jogador local.
internal static class Jogo
{
    internal static readonly string Pasta = Path.Combine(Path.GetTempPath(), "talentos-testes-" + System.Environment.ProcessId);
    internal static Plugin Mod { get; private set; }

    internal static Player Iniciar()
    {
        if (Mod == null)
        {
            Directory.CreateDirectory(Pasta);
            Paths.ConfigPath = Pasta;
            Mod = Chainloader.Carregar<Plugin>();
            new GameObject("FejdStartup").AddComponent<FejdStartup>();
            new GameObject("_GameMain").AddComponent<Game>();
            Motor.Quadro();
        }
        if (Player.m_localPlayer == null) Mundo.CriarJogador();
        return Player.m_localPlayer;
    }

    // Um personagem novo (sem Essência, classe nem talentos) num mundo sem criaturas.
    internal static Player NovoJogador()
    {
        Iniciar();
        foreach (Character c in Object.FindObjectsOfType<Character>().ToList()) Object.Destroy(c.gameObject);
        Motor.Quadro();
        Mundo.CriarJogador();
        Motor.Quadro();
        return Player.m_localPlayer;
    }

    // As linhas vão para a frente de texto do jogo, como o jogador as digita; devolve o que ela mostrou.
    internal static string Rodar(params string[] linhas)
    {
        // As mensagens, o console e o log do jogo também vão para a saída padrão, que fica com a frente.
        var saida = new StringWriter();
        TextWriter antes = System.Console.Out;
        System.Console.SetOut(saida);
        try { Frente.Rodar(new StringReader(string.Join("\n", linhas)), saida); }
        finally { System.Console.SetOut(antes); }
        return saida.ToString();
    }
}
