using System.Linq;
using UnityEngine;
using Xunit;

namespace Talentos.Tests;

// O mago e o eitr: a Economia Arcana no arco puxado, a roda e a árvore da Essência, a Praga do
// veneno e a Mão do Juízo Final (a área, o visual desligado e a recarga).
public class ArcanoTests
{
    private static Talento T(string id) => Catalogo.PorId[id];

    // Um Iluminado com o elemento grátis dado (e os dados pedidos), já com o eitr cheio.
    private static Player Mago(string gratis, params (string chave, string valor)[] dados)
    {
        Player p = Jogo.NovoJogador();
        p.m_customData["evlalin.talentos.poder"] = "Iluminado";
        p.m_customData["evlalin.talentos.elementogratis"] = gratis;
        foreach (var (chave, valor) in dados) p.m_customData[chave] = valor;
        Motor.Quadro();
        p.AddEitr(p.GetMaxEitr());
        return p;
    }

    private static Character Criatura(int i) => Character.GetAllCharacters().Where(c => !c.IsPlayer()).ElementAt(i);

    [Fact]
    public void EconomiaArcanaDescontaOEitrDoArcoPuxado()
    {
        // Economia Arcana 2: um arco que puxa 10 de eitr por segundo puxa 9.
        Player p = Mago("fogo", (T("economia_arcana").Chave, "2"));
        Jogo.Rodar("give Bow", "give ArrowWood 10", "equip Bow");
        Attack disparo = p.GetCurrentWeapon().m_shared.m_attack;
        disparo.m_drawEitrDrain = 10f;
        try
        {
            float antes = p.GetEitr();
            Jogo.Rodar("hold Mouse0 1");
            Assert.Equal(antes - 9f, p.GetEitr(), 0.3f);
        }
        finally { disparo.m_drawEitrDrain = 0f; }
    }

    [Fact]
    public void SegurarOUSemAEssenciaNaMaoChamaOElementoEscolhido()
    {
        Player p = Mago("fogo", ("evlalin.talentos.ramo.essencia.gelo", "1,0,0"));

        Input.Segurar(KeyCode.U, true);
        Motor.Rodar(0.4f);
        Input.mouseScrollDelta = new Vector2(0f, -1f);
        Motor.Quadro();
        Input.mouseScrollDelta = Vector2.zero;
        Input.Segurar(KeyCode.U, false);
        Motor.Rodar(0.5f);

        Assert.Equal("gelo", EssenciaDoMago.DoItem(p.GetCurrentWeapon()).Id);
    }

    [Fact]
    public void NoDoGeloDoMagoMostraAsRegrasEUsarTrocaAEssencia()
    {
        Player p = Mago("fogo", ("evlalin.talentos.ramo.essencia.gelo", "1,1,0"));
        Poderes.UltimoCombate = -999f;

        // Na árvore da Essência, o 2º e o 3º nós do Gelo: a lentidão e o congelamento do nível.
        string lentidao = Jogo.Rodar("key U", "inventory", "click TalentosEvlalin_Botao", "click No#11",
            "click Open the weapon tree", "click No#5", "screen");
        string congelar = Jogo.Rodar("click No#6", "screen");
        string usar = Jogo.Rodar("click Use the Frost Essence", "screen", "close");

        Assert.Contains("Level 1: guaranteed 45% slow for 4 s", lentidao);
        Assert.Contains("Level 2: guaranteed 60% slow for 4 s", lentidao);
        Assert.Contains("30% chance", congelar);
        Assert.Contains("Frost Essence chosen.", usar);
        Assert.Equal("gelo", EssenciaDoMago.DoItem(p.GetCurrentWeapon()).Id);
    }

    [Fact]
    public void PragaEspalhaOVenenoQueFaltavaQuandoOAlvoMorre()
    {
        // A Essência de Veneno com a Praga 1; a bola pega só até 2,5 m, a Praga vai até 5 m.
        Player p = Mago("fogo", ("evlalin.talentos.elemento", "veneno"), ("evlalin.talentos.ramo.essencia.veneno", "1,0,1"));
        Jogo.Rodar("key U", "spawn Greydwarf", "spawn Greydwarf", "spawn Greydwarf");
        Character alvo = Criatura(0), perto = Criatura(1), longe = Criatura(2);
        perto.transform.position += new Vector3(4f, 0f, 0f);
        longe.transform.position += new Vector3(-7f, 0f, 0f);

        for (int i = 0; i < 6 && !alvo.IsDead(); i++)
        {
            p.AddEitr(p.GetMaxEitr());
            Jogo.Rodar("attack");
        }
        Assert.True(alvo.IsDead());
        Assert.True(perto.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison));

        Jogo.Rodar("wait 10");
        Assert.True(perto.GetHealth() < perto.GetMaxHealth());
        Assert.Equal(longe.GetMaxHealth(), longe.GetHealth());
    }

    // Com a área do Juízo em 12 m, quem está a 10 m do acertado (longe do salto do relâmpago)
    // leva o mesmo dano cheio, com o visual ligado ou desligado.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MaoDoJuizoFereComDanoCheioTodosNaArea(bool visual)
    {
        Jogo.Iniciar();
        float area = Plugin.AreaDoJuizo.Value;
        bool antes = Plugin.VisualDoJuizo.Value;
        Plugin.AreaDoJuizo.Value = 12f;
        Plugin.VisualDoJuizo.Value = visual;
        try
        {
            Player p = Mago("relampago", (T("juizo_final").Chave, "1"));
            Jogo.Rodar("key U", "key J", "spawn Greydwarf", "spawn Greydwarf");
            Criatura(1).transform.position += new Vector3(10f, 0f, 0f);
            p.AddEitr(p.GetMaxEitr());

            Jogo.Rodar("attack");

            Assert.True(Criatura(0).GetHealth() < Criatura(0).GetMaxHealth());
            Assert.Equal(Criatura(0).GetHealth(), Criatura(1).GetHealth(), 2);
        }
        finally
        {
            Plugin.AreaDoJuizo.Value = area;
            Plugin.VisualDoJuizo.Value = antes;
        }
    }

    [Fact]
    public void MaoDoJuizoSoCarregaDeNovoDepoisDaRecarga()
    {
        Jogo.Iniciar();
        float recarga = Plugin.RecargaDoJuizo.Value;
        Plugin.RecargaDoJuizo.Value = 5f;
        try
        {
            Player p = Mago("fogo", (T("juizo_final").Chave, "1"));
            int carregada = "evlalin_JuizoCarregado".GetStableHashCode();
            Jogo.Rodar("key U", "key J", "spawn Greydwarf");
            p.AddEitr(p.GetMaxEitr());
            Jogo.Rodar("attack");
            p.AddEitr(p.GetMaxEitr());
            float cheio = p.GetEitr();

            Assert.Contains("on cooldown", Jogo.Rodar("key J"));
            Assert.False(p.GetSEMan().HaveStatusEffect(carregada));

            Jogo.Rodar("wait 5", "key J");
            Assert.True(p.GetSEMan().HaveStatusEffect(carregada));
            Assert.Equal(cheio - 50f, p.GetEitr(), 1f);
        }
        finally { Plugin.RecargaDoJuizo.Value = recarga; }
    }
}
