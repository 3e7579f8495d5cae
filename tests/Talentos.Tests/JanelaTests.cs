using System.Linq;
using Xunit;

namespace Talentos.Tests;

// A janela da árvore (o botão da barra do inventário, a compra de níveis com Essência, as
// fileiras fechadas) e o que os talentos comprados mudam no jogo.
public class JanelaTests
{
    private static Talento T(string id) => Catalogo.PorId[id];

    [Fact]
    public void BotaoDaArvoreAbreAJanelaEAprenderCobraOCustoDaFileiraComAumento()
    {
        Player p = Jogo.NovoJogador();
        Essencia.Adicionar(p, 1100);

        Jogo.Rodar("inventory", "click TalentosEvlalin_Botao");
        Assert.True(Janela.Aberta);
        // Na aba do Guerreiro, a primeira bola é a Força Bruta (fileira 1): 500, e o nível 2 custa 20% a mais.
        string saida = Jogo.Rodar("click Aba#1", "click No#1", "screen", "click Learn", "click Learn", "close");

        Assert.Contains("Learn · 500", saida);
        Assert.Equal(2, Catalogo.Nivel(p, T("forca_bruta")));
        Assert.Equal(0, Essencia.Saldo(p));
    }

    [Fact]
    public void CompraRecusadaNaoGastaEssencia()
    {
        Player p = Jogo.NovoJogador();
        Essencia.Adicionar(p, 100000);

        // Fileira 2 fechada: 7 níveis na árvore (e outros 8 numa árvore vizinha, que não contam).
        p.m_customData[T("forca_bruta").Chave] = "5";
        p.m_customData[T("couro_de_troll").Chave] = "2";
        p.m_customData[T("olho_de_aguia").Chave] = "5";
        p.m_customData[T("mao_firme").Chave] = "3";
        Catalogo.Comprar(p, T("muralha_de_escudos"));
        Assert.Equal(0, Catalogo.Nivel(p, T("muralha_de_escudos")));

        // Nível máximo.
        Catalogo.Comprar(p, T("forca_bruta"));
        Assert.Equal(5, Catalogo.Nivel(p, T("forca_bruta")));
        Assert.Equal(100000, Essencia.Saldo(p));

        // Sem Essência para o próximo nível.
        Essencia.Gastar(p, 100000 - 499);
        Catalogo.Comprar(p, T("folego_de_guerra"));
        Assert.Equal(0, Catalogo.Nivel(p, T("folego_de_guerra")));
        Assert.Equal(499, Essencia.Saldo(p));
    }

    [Fact]
    public void FileiraAbreComOsNiveisGastosNaMesmaArvore()
    {
        Player p = Jogo.NovoJogador();
        Essencia.Adicionar(p, 100000);
        p.m_customData[T("forca_bruta").Chave] = "5";
        p.m_customData[T("couro_de_troll").Chave] = "3";

        // 8 níveis gastos abrem a fileira 2; a 3 pede 15.
        Catalogo.Comprar(p, T("muralha_de_escudos"));
        Catalogo.Comprar(p, T("sede_de_sangue"));

        Assert.Equal(1, Catalogo.Nivel(p, T("muralha_de_escudos")));
        Assert.Equal(0, Catalogo.Nivel(p, T("sede_de_sangue")));
        Assert.Equal(100000 - 1500, Essencia.Saldo(p));
    }

    [Fact]
    public void ForcaBrutaAumentaODanoCorpoACorpo()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("forca_bruta").Chave] = "5";

        // Espada de ferro: 55 de corte × 0,4 (habilidade 0) × 1,15.
        string saida = Jogo.Rodar("give SwordIron", "equip SwordIron", "spawn Greydwarf", "attack");

        Assert.Contains("hp 40 -> 14.7", saida);
    }

    [Fact]
    public void CostasDeMulaSomamPesoMaximo()
    {
        Player p = Jogo.NovoJogador();
        float antes = p.GetMaxCarryWeight();
        p.m_customData[T("costas_de_mula").Chave] = "2";

        Assert.Equal(antes + 80f, p.GetMaxCarryWeight());
    }

    [Fact]
    public void BarrigaCheiaFazAComidaDurarMais()
    {
        Player p = Jogo.NovoJogador();
        p.m_customData[T("barriga_cheia").Chave] = "2";
        Jogo.Rodar("give CookedMeat");

        // O clique direito no slot: comer (1200 s de comida, +40%).
        p.UseItem(p.GetInventory(), p.GetInventory().GetAllItems().First(), true);

        Assert.Equal(1680f, p.GetFoods().Single().m_time, 1);
    }
}
