using Xunit;

namespace Talentos.Tests;

// Os ramos da arma: os nós dos elementos se compram com Essência (preço do nó × multiplicador
// por nível) e o elemento age no alvo acertado.
public class RamosTests
{
    private static ArmaEspectral Espada => ArmasEspectrais.DoPoder(Poder.Berserker);

    [Fact]
    public void ComprarONoDoFogoCobraOPrecoVezesOMultiplicadorESomaFogoAArma()
    {
        Player p = Jogo.NovoJogador();
        Essencia.Adicionar(p, 8000);

        // A árvore da Espada Espectral: a primeira bola é o nó do Fogo, 2.000 e depois 6.000.
        Jogo.Rodar("inventory", "click TalentosEvlalin_Botao", "click Aba#1", "click No#11", "click Open the weapon tree",
            "click No#1", "click Fire level 1", "click Fire level 2", "close");

        Assert.Equal(2, Ramos.Nivel(p, Espada, Ramos.PorId("fogo")));
        Assert.Equal(0, Essencia.Saldo(p));
        // 20% da força da arma (16 no bioma 1) como fogo.
        Assert.Equal(3.2f, ArmasEspectrais.DanoAtual(Espada, p).m_fire, 3);
    }

    [Fact]
    public void NoFechadoOuCompletoNaoCobra()
    {
        Player p = Jogo.NovoJogador();
        Essencia.Adicionar(p, 100000);
        Ramo gelo = Ramos.PorId("gelo");

        // O 1º efeito só abre com o elemento no nível 1.
        Ramos.Comprar(p, Espada, gelo, 1);
        Assert.Equal(0, Ramos.Nivel(p, Espada, gelo, 1));

        // O elemento vai até o nível 3 na espada.
        p.m_customData["evlalin.talentos.ramo.espada.gelo"] = "3,0,0";
        Ramos.Comprar(p, Espada, gelo, 0);
        Assert.Equal(3, Ramos.Nivel(p, Espada, gelo, 0));
        Assert.Equal(100000, Essencia.Saldo(p));
    }

    // O nó de efeito de cada elemento marca o alvo acertado pela arma espectral.
    [Theory]
    [InlineData("fogo", "evlalin_Queimadura1")]
    [InlineData("gelo", "evlalin_Lentidao1")]
    [InlineData("veneno", "evlalin_Toxina1")]
    public void OEfeitoDoRamoMarcaOAlvoAcertado(string ramo, string efeito)
    {
        Player p = Jogo.NovoJogador();
        p.m_customData["evlalin.talentos.ramo.espada." + ramo] = "1,1,0";

        p.m_customData["evlalin.talentos.poder"] = "Berserker";
        Jogo.Rodar("key U", "spawn Greydwarf", "attack");

        Character alvo = Character.GetAllCharacters().Find(c => !c.IsPlayer());
        Assert.True(alvo.GetSEMan().HaveStatusEffect(efeito.GetStableHashCode()));
    }
}
