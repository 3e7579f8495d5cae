using Xunit;

namespace Talentos.Tests;

// As armas espectrais: o U invoca e guarda a arma da classe, a Potência se compra com Essência
// até o bioma alcançado e o dano segue a arma típica do bioma.
public class ArmasTests
{
    private static ArmaEspectral Espada => ArmasEspectrais.DoPoder(Poder.Berserker);

    [Fact]
    public void UInvocaAArmaDaClasseEOSegundoUGuarda()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData["evlalin.talentos.poder"] = "Berserker";
        Jogo.Rodar("key U");
        Assert.Equal(Espada, ArmasEspectrais.DoItem(p.GetCurrentWeapon()));

        Jogo.Rodar("key U", "wait 1");
        Assert.Null(ArmasEspectrais.Invocada(p));
    }

    [Fact]
    public void SemClasseOUNaoInvocaNada()
    {
        Player p = Jogo.NovoJogador();

        string saida = Jogo.Rodar("key U");

        Assert.Contains("Choose a class", saida);
        Assert.Null(ArmasEspectrais.Invocada(p));
    }

    [Fact]
    public void PotenciaCustaONivel2VezesOMultiplicadorAteOBiomaAlcancado()
    {
        Player p = Jogo.NovoJogador();
        // Dois chefes: o bioma 3 é o limite.
        p.m_customData[Chefes.ComId("eikthyr").Chave] = "1";
        p.m_customData[Chefes.ComId("anciao").Chave] = "1";
        Essencia.Adicionar(p, 20000);

        // A bola da arma na raiz da árvore do Guerreiro: 5.000 e depois 5.000 × 1,5.
        string saida = Jogo.Rodar("inventory", "click TalentosEvlalin_Botao", "click Aba#1", "click No#11",
            "click Power 2 · 5,000", "click Power 3 · 7,500", "screen", "close");

        Assert.Contains("Biome limit (3 of 8)", saida);
        ArmasEspectrais.ComprarNivel(p, Espada);
        Assert.Equal(3, ArmasEspectrais.Nivel(p, Espada));
        Assert.Equal(20000 - 12500, Essencia.Saldo(p));
    }

    [Fact]
    public void DanoDaArmaEAFracaoDaArmaDoBiomaComOBonusPorNivel()
    {
        Player p = Jogo.NovoJogador();
        // Bioma 2 (Espada de bronze, 35 de corte) e Potência 2: 35 × 0,8 × 1,1 = 30,8.
        p.m_customData[Chefes.ComId("eikthyr").Chave] = "1";
        p.m_customData[Espada.Chave] = "2";
        p.m_customData["evlalin.talentos.poder"] = "Berserker";

        // O golpe com a habilidade 0 leva 0,4 disso.
        string saida = Jogo.Rodar("key U", "spawn Greydwarf", "attack");

        Assert.Contains("hp 40 -> 27.7", saida);
    }
}
