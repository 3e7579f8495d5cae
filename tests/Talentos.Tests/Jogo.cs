using System.IO;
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
}
