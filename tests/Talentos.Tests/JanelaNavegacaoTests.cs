using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Talentos.Tests;

// Andar pela janela: Q/E pelas árvores e pelas armas, as abas das armas, voltar para a árvore da
// classe, sair de uma bola, e as fichas dos chefes e das divisórias das fileiras.
public class JanelaNavegacaoTests : IDisposable
{
    private static Talento T(string id) => Catalogo.PorId[id];

    // O título da ficha do painel (o segundo texto do corpo) na última tela mostrada.
    private static string Titulo(string saida)
    {
        string corpo = saida.Substring(saida.LastIndexOf("Corpo", StringComparison.Ordinal));
        return Regex.Matches(corpo, "Texto \"([^\"]*)\"")[1].Groups[1].Value;
    }

    private static string Abrir() => Jogo.Rodar("inventory", "click TalentosEvlalin_Botao", "click Aba#1");

    // A janela guarda a última aba: volta para a do Guerreiro, na vista da classe.
    public void Dispose()
    {
        Janela.Abrir();
        Jogo.Rodar("click Aba#1");
        Janela.Fechar();
        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        Motor.Quadro();
    }

    [Fact]
    public void QEAndamPelasArvoresEDaPrimeiraVoltamAUltima()
    {
        Jogo.NovoJogador();
        Abrir();

        Assert.Equal("Utility", Titulo(Jogo.Rodar("key Q", "screen")));
        Assert.Equal("Archer", Titulo(Jogo.Rodar("key E", "key E", "screen")));
    }

    [Fact]
    public void NaArvoreDaArmaQEEAsAbasTrocamAArmaEVoltarLevaAArvoreDela()
    {
        Jogo.NovoJogador();
        Abrir();
        Jogo.Rodar("click No#11", "click Open the weapon tree");

        Assert.Equal("Spectral Bow", Titulo(Jogo.Rodar("key E", "screen")));
        Assert.Equal("Spectral Sword", Titulo(Jogo.Rodar("click Aba#1", "screen")));
        Assert.Equal("Spectral Bow", Titulo(Jogo.Rodar("click Aba#2", "screen")));

        // Voltar cai na árvore do poder dono da arma aberta: o arco é do Arqueiro.
        string tela = Jogo.Rodar("click Back to the tree", "screen");
        Assert.Equal("Archer", Titulo(tela));
        Assert.Contains("Switch tree", tela);
    }

    [Fact]
    public void SairDaBolaVoltaAFichaDoTalentoSelecionado()
    {
        Jogo.NovoJogador();
        Abrir();

        Assert.Equal("Troll Hide", Titulo(Jogo.Rodar("click No#1", "hover No#2", "screen")));
        Assert.Equal("Brute Strength", Titulo(Jogo.Rodar("hover ESSENCE TREE", "screen")));
    }

    [Fact]
    public void PassarNoChefeMostraOQueEleDaEseJaFoiDerrotado()
    {
        Player p = Jogo.NovoJogador();
        Abrir();

        string tela = Jogo.Rodar("hover Chefe#1", "screen");
        Assert.Equal("Eikthyr", Titulo(tela));
        Assert.Contains("+7.5 max stamina and −5% stamina when running and jumping", tela);
        Assert.Contains("200 on the kill and 50 in the trophy, at the Offering.", tela);
        Assert.Contains("Not defeated yet", tela);

        p.m_customData[Chefes.ComId("eikthyr").Chave] = "1";
        Assert.Contains("Conquered", Jogo.Rodar("hover Chefe#2", "hover Chefe#1", "screen"));
    }

    [Fact]
    public void PassarNaDivisoriaMostraQuantosNiveisAFileiraPedeEQuandoAbre()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("forca_bruta").Chave] = "5";
        Abrir();

        string tela = Jogo.Rodar("hover ROW 2", "screen");
        Assert.Equal("Row 2", Titulo(tela));
        Assert.Contains("8 levels spent in this tree", tela);
        Assert.Contains("level 1 costs 1,500 Essence and each following level 20% more", tela);
        Assert.Contains("5 of 8 levels spent.", tela);

        p.m_customData[T("couro_de_troll").Chave] = "3";
        Assert.Contains("\"Open.\"", Jogo.Rodar("hover ROW 3", "hover ROW 2", "screen"));
    }
}
