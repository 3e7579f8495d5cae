using System.Linq;
using UnityEngine;
using Xunit;

namespace Talentos.Tests;

public class EssenciaTests
{
    // A criatura mais nova do mundo com esse prefab, com a vida baixada para o próximo golpe matá-la.
    private static Character Quase(string prefab)
    {
        Character c = Object.FindObjectsOfType<Character>().Last(x => x.name.StartsWith(prefab));
        c.SetHealth(1f);
        return c;
    }

    private static void Matar(Character bicho, Character atacante)
    {
        var hit = new HitData { m_point = bicho.GetCenterPoint() };
        hit.m_damage.m_blunt = 100000f;
        hit.SetAttacker(atacante);
        bicho.Damage(hit);
        Motor.Quadro();
    }

    [Fact]
    public void AbaterUmBichoComEstrelasDaEssenciaPelaTabelaEVidaBase()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("give SwordIron", "equip SwordIron", "spawn Greydwarf 2");
        Quase("Greydwarf");

        string saida = Jogo.Rodar("attack", "state");

        // 2 estrelas = nível 3: 20 (terceiro da tabela) × 40 de vida base ÷ 100 = 8.
        Assert.Contains("-> dead", saida);
        Assert.Equal(8, Essencia.Saldo(p));
        Assert.Contains("essencia 8", saida);
    }

    [Theory]
    [InlineData("2,5,20,50,100,200", 2, 120)] // Troll, 600 de vida: 20 × 600 ÷ 100
    [InlineData("2,5", 4, 30)]                // além da tabela vale o último valor: 5 × 6
    [InlineData("2,x,20", 2, 120)]            // um valor inválido descarta a lista: o padrão
    [InlineData("0", 0, 1)]                   // nunca menos de 1
    public void OValorDoAbateSegueATabelaPorEstrelas(string tabela, int estrelas, int esperado)
    {
        Player p = Jogo.NovoJogador();
        string antes = Plugin.ValoresPorEstrela.Value;
        Plugin.ValoresPorEstrela.Value = tabela;
        try
        {
            Jogo.Rodar($"spawn Troll {estrelas}");
            Matar(Quase("Troll"), p);
            Assert.Equal(esperado, Essencia.Saldo(p));
        }
        finally { Plugin.ValoresPorEstrela.Value = antes; }
    }

    [Fact]
    public void OAbateDeUmBichoDomadoPagaQuemEleSegueEUmDomadoMortoNaoPaga()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("spawn Boar");
        Character javali = Quase("Boar");
        javali.m_nview.GetZDO().Set(ZDOVars.s_tamed, true);
        javali.m_nview.GetZDO().Set(ZDOVars.s_follow, p.GetPlayerName());
        Jogo.Rodar("spawn Greydwarf 2");
        Matar(Quase("Greydwarf"), javali);
        Assert.Equal(8, Essencia.Saldo(p));

        Matar(javali, p);
        Assert.Equal(8, Essencia.Saldo(p));
    }

    private static int Anuncios() => MessageHud.instance.m_registro.Count(m => m.StartsWith("[Center]"));

    [Fact]
    public void MatarUmChefePagaOAbateMenosOTrofeuEAnunciaAVitoriaUmaVez()
    {
        Player p = Jogo.NovoJogador();
        int anuncios = Anuncios();
        Jogo.Rodar("spawn Eikthyr");
        Matar(Quase("Eikthyr"), p);

        // Total 250, 20% no troféu: 200 no abate.
        Assert.Equal(200, Essencia.Saldo(p));
        Assert.True(Chefes.Derrotado(p, Chefes.ComId("eikthyr")));
        Assert.Equal(anuncios + 1, Anuncios());

        // De novo: o abate paga outra vez, a vitória não é anunciada outra vez.
        Jogo.Rodar("spawn Eikthyr");
        Matar(Quase("Eikthyr"), p);
        Assert.Equal(400, Essencia.Saldo(p));
        Assert.Equal(anuncios + 1, Anuncios());
    }

    [Fact]
    public void UmChefeDeVariasFasesPagaUmaVezSoNoIntervalo()
    {
        Player p = Jogo.NovoJogador();
        Jogo.Rodar("spawn FrozenKing");
        Matar(Quase("FrozenKing"), p);
        // Total 250 + 7 × 250 = 2000, 20% no troféu: 1600 no abate.
        Assert.Equal(1600, Essencia.Saldo(p));

        Jogo.Rodar("spawn FrozenKing");
        Matar(Quase("FrozenKing"), p);
        Assert.Equal(1600, Essencia.Saldo(p));
    }
}
