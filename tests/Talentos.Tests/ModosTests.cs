using System.Linq;
using UnityEngine;
using Xunit;

namespace Talentos.Tests;

// The three modes while they are on, and the same actions once they are over.
public class ModosTests : TesteDePoder
{
    private const float Quadro = 1f / 30f;

    // Eats food the way the hotbar uses an item, for more room in the health bar, and fills it.
    private static void Comer(Player p, string prefab)
    {
        Jogo.Rodar("give " + prefab);
        ItemDrop.ItemData comida = p.GetInventory().GetAllItems().First(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab);
        p.UseItem(null, comida, false);
        p.Heal(p.GetMaxHealth(), false);
    }

    // At skill 0 the roll is always 40%, so a hit always does the same damage.
    private static float Atacar(Player p, Character alvo, Skills.SkillType pericia)
    {
        p.GetSkills().SetSkillLevel(pericia, 0f);
        float antes = alvo.GetHealth();
        Jogo.Rodar("attack");
        return antes - alvo.GetHealth();
    }

    // The player clicks Attack; the time until the attack is over.
    private static float DuracaoDoAtaque(Player p)
    {
        Input.Apertar(KeyCode.Mouse0);
        Motor.Quadro();
        Assert.True(p.InAttack(), "the click started no attack");
        float tempo = 0f;
        for (int i = 0; i < 300 && p.InAttack(); i++)
        {
            Motor.Quadro();
            tempo += Quadro;
        }
        Jogo.Rodar("wait 1");
        return tempo;
    }

    // Runs frames until the mode is over, and one more. Transformacao.Ler still holds the mode for
    // 1.5 s after that, so what follows checks that the mode ends on time, not when the ZDO lets it
    // go. The one frame: the mode ends on its status effect's clock, the circle on the ZNet clock of
    // the ZDO, and on the very frame of the end the two can differ by a few milliseconds.
    private static void AteOFimDoModo(Player p, Poder poder)
    {
        for (int i = 0; i < 30 * 120 && Poderes.Ativo(poder); i++) Motor.Quadro();
        Motor.Quadro();
        Assert.False(Poderes.Ativo(poder));
        Assert.Equal(poder, Transformacao.Ler(p).Poder);
    }

    // ---- Berserker ----------------------------------------------------------------

    [Fact]
    public void BerserkerAparaOGolpeInteiroEDepoisDoModoOGolpeDoi()
    {
        Player p = Novo();
        Comer(p, "CookedMeat");
        Jogo.Rodar("key U LeftShift", "spawn Greydwarf", "key G");
        Character bicho = Criatura("Greydwarf");
        float cheia = p.GetHealth();
        Assert.Equal(55f, cheia);

        string saida = Jogo.Rodar("hurt 30");

        Assert.Contains("hurt by Greydwarf: 30 blunt, hp 55 -> 55", saida);
        Assert.Equal(cheia, p.GetHealth());
        // The parry staggers the one who struck.
        Assert.True(bicho.IsStaggering());
        // The whole hit is parried, its fire too: nothing catches.
        Jogo.Rodar("hurt 30 fire");
        Assert.Equal(cheia, p.GetHealth());
        Assert.DoesNotContain("Burning", Jogo.Rodar("state"));

        AteOFimDoModo(p, Poder.Berserker);
        saida = Jogo.Rodar("hurt 30");
        Assert.Contains("hurt by Greydwarf: 30 blunt, hp 55 -> 25", saida);
        Assert.Equal(cheia - 30f, p.GetHealth(), 0.01f);
    }

    [Fact]
    public void BerserkerTambemSeguraOFogoQueJaQueimava()
    {
        Player p = Novo();
        Jogo.Rodar("spawn Greydwarf");

        // Without the mode, 10 fire burns away 10 health over the next seconds.
        Jogo.Rodar("hurt 10 fire", "wait 6");
        Assert.Equal(15f, p.GetHealth(), 0.01f);

        // The same fire, with the mode switched on right after it caught: the burn does nothing.
        Jogo.Rodar("key U LeftShift", "hurt 10 fire", "key G", "wait 6");
        Assert.True(Poderes.Ativo(Poder.Berserker));
        Assert.Equal(15f, p.GetHealth(), 0.01f);
    }

    [Fact]
    public void NoModoBerserkerAsCriaturasPertoVemAtrasDoJogador()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "spawn Greydwarf");
        Character greydwarf = Criatura("Greydwarf");
        Jogo.Rodar("spawn Skeleton");
        Character esqueleto = Criatura("Skeleton");
        Jogo.Rodar("spawn Troll");
        Character longe = Criatura("Troll");
        Jogo.Rodar("spawn Boar");
        longe.transform.position = p.transform.position + Vector3.right * 20f;
        var ia = (MonsterAI)greydwarf.GetBaseAI();
        var iaDoEsqueleto = (MonsterAI)esqueleto.GetBaseAI();
        var iaDeLonge = (MonsterAI)longe.GetBaseAI();
        iaDoEsqueleto.m_targetCreature = greydwarf;

        // Without the mode nobody is drawn to the player.
        Jogo.Rodar("wait 1");
        Assert.Null(ia.m_targetCreature);
        Assert.False(ia.IsAlerted());
        Assert.Equal(greydwarf, iaDoEsqueleto.m_targetCreature);

        Jogo.Rodar("key G", "wait 1");

        Assert.Equal(p, ia.m_targetCreature);
        Assert.True(ia.IsAlerted());
        Assert.Equal(p, iaDoEsqueleto.m_targetCreature);
        // Past 15 m the taunt does not reach.
        Assert.Null(iaDeLonge.m_targetCreature);
        Assert.False(iaDeLonge.IsAlerted());
    }

    [Fact]
    public void NoModoBerserkerOAtaqueCorreVelocidadeBerserkerVezesMaisRapido()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "give Club", "equip Club");

        float normal = DuracaoDoAtaque(p);
        Jogo.Rodar("key G");
        float dobro = DuracaoDoAtaque(p);
        Trocar(Plugin.VelocidadeBerserker, 3f);
        float triplo = DuracaoDoAtaque(p);
        Assert.Equal(1f, p.m_animator.speed);
        AteOFimDoModo(p, Poder.Berserker);
        float depois = DuracaoDoAtaque(p);

        Assert.InRange(normal, 0.6f - Quadro, 0.6f + Quadro);
        Assert.InRange(dobro, normal / 2f - Quadro, normal / 2f + Quadro);
        Assert.InRange(triplo, normal / 3f - Quadro, normal / 3f + Quadro);
        Assert.Equal(normal, depois, 0.001f);
        Assert.Equal(1f, p.m_animator.speed);
    }

    // ---- Iluminado ------------------------------------------------------------------

    [Fact]
    public void NoCirculoDoIluminadoOAtaqueFazDanoDoCirculoPorCentoAMais()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key U LeftShift", "key U LeftShift", "spawn Troll", "give Club", "equip Club");
        Character troll = Criatura("Troll");

        // Club 12 blunt at 40%.
        float fora = Atacar(p, troll, Skills.SkillType.Clubs);
        Assert.Equal(4.8f, fora, 0.001f);

        // After the landing (1.8 s) the circle takes 0.9 s to reach full strength.
        Jogo.Rodar("key G", "wait 3");
        Assert.Equal(fora * 1.10f, Atacar(p, troll, Skills.SkillType.Clubs), 0.001f);
        Trocar(Plugin.DanoDoCirculo, 50f);
        Assert.Equal(fora * 1.50f, Atacar(p, troll, Skills.SkillType.Clubs), 0.001f);

        AteOFimDoModo(p, Poder.Iluminado);
        Assert.Equal(fora, Atacar(p, troll, Skills.SkillType.Clubs), 0.001f);
    }

    [Fact]
    public void NoCirculoDoIluminadoAVidaVoltaCuraDoCirculoPorSegundo()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key U LeftShift", "key U LeftShift", "spawn Greydwarf");

        // Outside the mode, health lost stays lost.
        Jogo.Rodar("hurt 20");
        Assert.Equal(5f, p.GetHealth(), 0.01f);
        Jogo.Rodar("wait 2");
        Assert.Equal(5f, p.GetHealth(), 0.01f);
        Assert.DoesNotContain("Circle of the Illuminated", Jogo.Rodar("state"));

        Jogo.Rodar("key G", "wait 3");
        Assert.Contains("Circle of the Illuminated", Jogo.Rodar("state"));
        float antes = p.GetHealth();
        Jogo.Rodar("wait 1");
        Assert.Equal(antes + Plugin.CuraDoCirculo.Value, p.GetHealth(), 0.1f);
        Trocar(Plugin.CuraDoCirculo, 2f);
        antes = p.GetHealth();
        Jogo.Rodar("wait 1");
        Assert.Equal(antes + 2f, p.GetHealth(), 0.1f);

        // Once the mode is over, the circle is gone and so is its healing.
        AteOFimDoModo(p, Poder.Iluminado);
        Jogo.Rodar("hurt 10");
        float ferido = p.GetHealth();
        Assert.True(ferido < p.GetMaxHealth());
        Jogo.Rodar("wait 1");
        Assert.Equal(ferido, p.GetHealth(), 0.01f);
        Assert.DoesNotContain("Circle of the Illuminated", Jogo.Rodar("state"));
    }

    // ---- Vigilante ----------------------------------------------------------------

    [Fact]
    public void NoModoVigilanteCadaFlechaFazDanoPorFlechaVigilantePorCento()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key U LeftShift", "spawn Troll", "give Bow", "give ArrowWood 20", "equip Bow");
        Character troll = Criatura("Troll");

        // Bow 22 + arrow 22 pierce, at 40%.
        float tiro = Atacar(p, troll, Skills.SkillType.Bows);
        Assert.Equal(17.6f, tiro, 0.001f);

        // In the mode a shot is six arrows, each with 50% of a normal shot.
        Jogo.Rodar("key G", "wait 3");
        Assert.Equal(6 * 0.5f * tiro, Atacar(p, troll, Skills.SkillType.Bows), 0.01f);
        Trocar(Plugin.DanoPorFlechaVigilante, 100f);
        Assert.Equal(6 * 1f * tiro, Atacar(p, troll, Skills.SkillType.Bows), 0.01f);

        AteOFimDoModo(p, Poder.Vigilante);
        Assert.Equal(tiro, Atacar(p, troll, Skills.SkillType.Bows), 0.001f);
    }

    [Fact]
    public void OModoVigilanteSoltaAsPenasEDesmontaNoFim()
    {
        Player p = Novo();
        Jogo.Rodar("key U LeftShift", "key U LeftShift", "key G", "wait 2.2");

        Transform efeito = p.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "evlalin_modo_Vigilante");
        Assert.NotNull(efeito);
        ParticleSystem penas = efeito.GetComponentsInChildren<ParticleSystem>().First(s => s.name == "evlalin_penas");
        Assert.Equal(28, penas.particleCount);

        // 1.5 s after the end the mode leaves the ZDO and its effect is torn down.
        Jogo.Rodar("wait 20");
        Assert.DoesNotContain(p.GetComponentsInChildren<Transform>(), t => t.name == "evlalin_modo_Vigilante");
    }
}
