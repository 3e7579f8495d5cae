/*
 * Checks how the Essence Tree window handles language through the game's command runner. Each test
 * gives a fresh player the open inventory, sets the mod or game language, opens the window with
 * its bar button and inspects the screen text. The finally blocks put the language settings back,
 * so later tests start in automatic mode with English.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Talentos.Tests;

public class IdiomaTests
{
    // Um texto mostrado que é só uma chave dos arquivos de idioma ("oferenda.botao").
    private static readonly Regex Chave = new("\"[a-z0-9_]+(\\.[a-z0-9_]+)+\"");

    // A janela abre pelo botão da barra do inventário.
    private static void AbrirInventario()
    {
        Jogo.NovoJogador();
        Jogo.Rodar("inventory");
    }

    private static string JanelaAberta() => Jogo.Rodar("click TalentosEvlalin_Botao", "screen");

    [Fact]
    public void EmPortuguesAJanelaNaoMostraChavesEEmInglesSeRemonta()
    {
        AbrirInventario();
        try
        {
            Jogo.Rodar("set [Interface] Idioma = pt-BR");
            string tela = JanelaAberta();
            Assert.Contains("ÁRVORE DA ESSÊNCIA", tela);
            Assert.Contains("\"Oferenda\"", tela);
            // A quoted, dotted, lowercase string on screen would mean a language key was shown
            // instead of its translated text.
            Assert.DoesNotMatch(Chave, tela);
            Assert.DoesNotContain("sem tradução", tela);
            Assert.DoesNotContain("chave", tela);

            // Changing the setting while the window is open must rebuild it in place, so it stays
            // open and its text comes back in English.
            tela = Jogo.Rodar("set [Interface] Idioma = en", "screen");
            Assert.True(Janela.Aberta);
            Assert.Contains("ESSENCE TREE", tela);
            Assert.Contains("\"Offering\"", tela);
            Assert.DoesNotContain("ÁRVORE", tela);
            Assert.DoesNotMatch(Chave, tela);
        }
        finally
        {
            Plugin.IdiomaDoMod.Value = Idioma.Automatico;
            Jogo.Rodar("close");
        }
    }

    [Theory]
    [InlineData("Auto", "English", "ESSENCE TREE")]
    [InlineData("Auto", "Portuguese_European", "ÁRVORE DA ESSÊNCIA")]
    [InlineData("Auto", "Japanese", "ESSENCE TREE")]   // sem tradução: inglês
    [InlineData("pt-BR", "English", "ÁRVORE DA ESSÊNCIA")]
    public void AutoSegueOIdiomaDoJogo(string doMod, string doJogo, string titulo)
    {
        AbrirInventario();
        try
        {
            Plugin.IdiomaDoMod.Value = doMod;
            // The window opens before the game language changes, so Auto has to follow a change
            // made while the window is showing. A fixed pt-BR setting ignores the game's English.
            Assert.Contains(titulo, Jogo.Rodar("click TalentosEvlalin_Botao", "language " + doJogo, "screen"));
        }
        finally
        {
            Localization.instance.SetLanguage("English");
            Plugin.IdiomaDoMod.Value = Idioma.Automatico;
            Jogo.Rodar("close");
        }
    }
}
