using UnityEngine;
using Xunit;

namespace Talentos.Tests;

// O mago Iluminado: a Essência (o toque no U), a roda dos elementos (segurar o U), o eitr dos
// disparos e as magias H (Olho do Abismo), J (Mão do Juízo Final) e K (Barreira Arcana).
public class MagoTests
{
    private static Talento T(string id) => Catalogo.PorId[id];

    // Um Iluminado com o Fogo de graça (e os níveis pedidos), já com o eitr cheio.
    private static Player Mago(params (string chave, string valor)[] dados)
    {
        Player p = Jogo.NovoJogador();
        p.m_customData["evlalin.talentos.poder"] = "Iluminado";
        p.m_customData["evlalin.talentos.elementogratis"] = "fogo";
        foreach (var (chave, valor) in dados) p.m_customData[chave] = valor;
        Motor.Quadro();
        p.AddEitr(p.GetMaxEitr());
        return p;
    }

    [Fact]
    public void ToqueNoUInvocaAEssenciaESegurarAbreARodaQueTrocaOElemento()
    {
        Player p = Mago(("evlalin.talentos.ramo.essencia.gelo", "1,0,0"));
        Jogo.Rodar("key U");
        Assert.Equal("fogo", EssenciaDoMago.DoItem(p.GetCurrentWeapon()).Id);

        Jogo.Rodar("press U", "wait 0.4");
        Assert.True(RodaDosElementos.Aberta);
        // A rodinha passa ao próximo elemento que o mago tem; soltar a tecla escolhe.
        Jogo.Rodar("scroll -1", "release U", "wait 0.2");
        Assert.False(RodaDosElementos.Aberta);
        Assert.Equal("gelo", EssenciaDoMago.DoItem(p.GetCurrentWeapon()).Id);

        // Com o mouse no centro nada muda; acima do centro fica o setor do Fogo.
        Jogo.Rodar("press U", "wait 0.4", "mouse 960 540", "release U", "wait 0.2");
        Assert.Equal("gelo", EssenciaDoMago.DoItem(p.GetCurrentWeapon()).Id);
        Jogo.Rodar("press U", "wait 0.4", "mouse 960 740", "release U", "wait 0.2");
        Assert.Equal("fogo", EssenciaDoMago.DoItem(p.GetCurrentWeapon()).Id);
    }

    [Fact]
    public void NaArvoreDaArmaOMagoEscolheOElementoGratis()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData["evlalin.talentos.poder"] = "Iluminado";
        Poderes.UltimoCombate = -999f; // a escolha só vale fora de combate

        Jogo.Rodar("inventory", "click TalentosEvlalin_Botao", "click No#11", "click Choose the free element",
            "click Cartao#2", "click Confirm Frost as free", "close");

        Assert.Equal("gelo", EssenciaDoMago.Gratis(p).Id);
        Assert.True(EssenciaDoMago.PodeDisparar(p));
    }

    [Fact]
    public void SemElementoGratisOUNaoInvocaAEssencia()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData["evlalin.talentos.poder"] = "Iluminado";

        string saida = Jogo.Rodar("key U");

        Assert.Contains("free element", saida);
        Assert.Null(ArmasEspectrais.Invocada(p));
    }

    [Fact]
    public void DisparoDaEssenciaGastaOEitrDoNivelDoElemento()
    {
        // Fogo no nível 3: 30 + 1,75 × 2.
        Player p = Mago(("evlalin.talentos.ramo.essencia.fogo", "3,0,0"));
        float antes = p.GetEitr();

        Jogo.Rodar("key U", "spawn Greydwarf", "attack");

        Assert.Equal(antes - 33.5f, p.GetEitr(), 0.5f);
    }

    [Fact]
    public void OlhoDoAbismoHPedeEitrRevelaAsCriaturasEEntraEmRecarga()
    {
        // Economia Arcana 2: o Olho custa 100 − 10%.
        Player p = Mago((T("olho_do_abismo").Chave, "1"), (T("economia_arcana").Chave, "2"), (T("reserva_arcana").Chave, "5"));
        float cheio = p.GetEitr();
        p.UseEitr(cheio);

        Assert.Contains("Not enough eitr", Jogo.Rodar("spawn Greydwarf", "key H"));
        p.AddEitr(cheio);
        string saida = Jogo.Rodar("key H");
        Assert.Contains("1 creature revealed", saida);
        Assert.Equal(cheio - 90f, p.GetEitr(), 0.5f);

        Assert.Contains("Eye of the Abyss is on cooldown", Jogo.Rodar("key H"));
    }

    [Fact]
    public void MaoDoJuizoJCarregaEODisparoLevaOsElementosAprendidos()
    {
        Player p = Mago((T("juizo_final").Chave, "1"), ("evlalin.talentos.ramo.essencia.gelo", "1,0,0"));
        int carregada = "evlalin_JuizoCarregado".GetStableHashCode();

        string saida = Jogo.Rodar("key J", "key J");
        Assert.True(p.GetSEMan().HaveStatusEffect(carregada));
        Assert.Contains("already charged", saida);
        Assert.Equal(10f, p.GetEitr(), 0.5f);

        // O disparo com o Fogo na mão leva também o Gelo: o alvo fica lento.
        p.AddEitr(30f);
        Jogo.Rodar("key U", "spawn Greydwarf", "attack");
        Character alvo = Character.GetAllCharacters().Find(c => !c.IsPlayer());
        Assert.False(p.GetSEMan().HaveStatusEffect(carregada));
        Assert.True(alvo.GetSEMan().HaveStatusEffect(EfeitosDosRamos.LentidaoMago[0]));
    }

    [Fact]
    public void BarreiraArcanaKAbsorveUmDisparoNoNivel1EEntraEmRecarga()
    {
        // Nível 1: metade de 2 disparos da Essência de Fogo do Prado, com o nível 1 do ramo que o
        // elemento grátis dá (17,6 esmagador + 17,6 fogo).
        Player p = Mago((T("barreira_arcana").Chave, "1"));
        float cheio = p.GetEitr();

        string saida = Jogo.Rodar("key K", "hurt 20", "hurt 20", "key K");

        Assert.Equal(cheio - 30f, p.GetEitr(), 0.5f);
        Assert.Contains("hp 25 -> 25", saida);
        Assert.Contains("hp 25 -> 20.2", saida);
        Assert.Contains("Arcane Barrier is on cooldown", saida);
    }
}
