using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talentos;

/// <summary>
/// Prefix and Postfix share one Golpe through __state, so the effects use the values captured
/// before the game applies the hit.
/// </summary>
[HarmonyPatch(typeof(Character), nameof(Character.Damage))]
internal static class GolpeDosRamos
{
    internal sealed class Golpe
    {
        internal int Disparo;
        internal bool Juizo;
        internal ArmaEspectral Arma;
        internal ElementoDaEssencia Elemento;
        internal Player Player;
        internal float Fogo;
        internal float Gelo;
        internal float Relampago;
        internal float Veneno;
        internal float Espirito;
        internal float Total;
        internal Vector3 Direcao;
    }

    private static bool emEfeito;
    private static float proximaExplosao;
    // Cada disparo (ou acerto do Juízo) ganha um número único durante o
    // ataque. O medidor guarda qual foi o último a acertar, para que uma
    // carga do efeito só estale uma vez por golpe. É assim que cinco
    // flechas de Cadeia ainda somam cinco numa multidão, mas um multiplicador
    // de dano em área, somado por acertos vizinhos, gera somente um.
    internal static int DisparoAtual;
    /// <summary>
    /// Keyed by effect name, not by target, so one shot that lands on several enemies uses up each
    /// effect's slot on the first of them.
    /// </summary>
    private static readonly Dictionary<string, int> UltimoDisparo = [];
    // Até quando cada alvo não pode ser congelado de novo.
    private static readonly Dictionary<ZDOID, float> CongelarDeNovoEm = [];

    // Feitiços, marcações e efeitos fabricam golpes virtuais, e cada
    // um deles passa por este mesmo caminho. Se um desses golpes
    // disparasse de novo essa rede de explosões, queimaduras e saltos, o
    // jogo estouraria numa recursão sem fim.
    internal static void SemEfeitos(Action golpe)
    {
        // The previous flag is restored rather than cleared, so nesting SemEfeitos inside another
        // suppressed block keeps the outer suppression.
        bool anterior = emEfeito; emEfeito = true;
        try { golpe(); }
        finally { emEfeito = anterior; }
    }
    // Se o acerto atual veio de um projétil do Juízo, e a arma que disparou
    // o projétil. Ambos valem só enquanto o acerto é processado.
    internal static bool JuizoAtual;
    internal static ItemDrop.ItemData ArmaDoProjetil;

    // O número de estágios desbloqueados de um ramo que o jogador seguiu. Quando o
    // efeito não vem de uma arma balística comum (o Juízo e o elemento da
    // essência não são armas), confere-se o caminho do mago aberto.
    private static int N(Golpe golpe, string ramo, int no)
    {
        Ramo r = Ramos.PorId(ramo);
        // Without Juízo, a weapon that carries an element only counts the branch with the same id,
        // and any other weapon needs the branch active on it. With Juízo, the player must own the
        // mage essence of that id. Any other case gives 0.
        if (!golpe.Juizo ? golpe.Elemento != null ? golpe.Elemento.Id != r.Id : !Ramos.Ativo(golpe.Player, golpe.Arma, r) : !EssenciaDoMago.Possui(golpe.Player, EssenciaDoMago.PorId(r.Id))) return 0;
        return Ramos.Nivel(golpe.Player, golpe.Arma, r, no);
    }

    /// <summary>
    /// Juízo hits skip the roll and always succeed.
    /// </summary>
    private static bool Sorte(Golpe golpe, float chance)
        => golpe.Juizo || UnityEngine.Random.value < chance;

    // Cada efeito dispara no máximo uma vez por disparo; um golpe sem
    // disparo numerado sempre pode disparar.
    private static bool UmaVez(Golpe golpe, string efeito)
    {
        // Disparo 0 means the hit was never numbered, so nothing is recorded for it.
        if (golpe.Disparo == 0) return true;
        if (UltimoDisparo.TryGetValue(efeito, out int ultimo) && ultimo == golpe.Disparo) return false;
        UltimoDisparo[efeito] = golpe.Disparo;
        return true;
    }

    // Guarda o golpe do jogador contra um inimigo para os efeitos do Postfix.
    // A queimadura e a execução pelo espírito entram antes do dano.
    private static void Prefix(Character __instance, HitData hit, ref Golpe __state)
    {
        __state = null;
        // Virtual hits made inside SemEfeitos or Postfix stop here. So do hits from anyone but the
        // local player.
        if (emEfeito || Player.m_localPlayer is not { } player || hit == null || !EfeitosDosRamos.Inimigo(__instance)) return;
        if (hit.GetAttacker() != player) return;

        // A projectile keeps its own weapon, because the player may hold something else by the
        // time it lands.
        ItemDrop.ItemData arma = ArmaDoProjetil ?? player.GetCurrentWeapon();
        ArmaEspectral espectral = ArmasEspectrais.DoItem(arma);
        if (espectral == null || hit.m_skill != arma.m_shared.m_skillType) return; // é um efeito, não uma arma

        // Total is read before the spirit bonus below is added, so the explosion uses the hit
        // without that bonus.
        var golpe = new Golpe
        {
            Disparo = DisparoAtual, Juizo = JuizoAtual && ArmaDoProjetil != null, Arma = espectral, Elemento = EssenciaDoMago.DoItem(arma), Player = player,
            // O de elemento mecânico é o mesmo valor que o jogo aplica neste golpe.
            Fogo = hit.m_damage.m_fire, Gelo = hit.m_damage.m_frost, Relampago = hit.m_damage.m_lightning,
            Veneno = hit.m_damage.m_poison, Espirito = hit.m_damage.m_spirit, Total = hit.GetTotalDamage(),
            Direcao = hit.m_dir
        };
        __state = golpe;

        var se = __instance.GetSEMan();
        int fogo = N(golpe, "fogo", 1);
        if (golpe.Fogo > 0 && fogo > 0)
            se.AddStatusEffect(fogo >= 2 ? EfeitosDosRamos.Queimadura2 : EfeitosDosRamos.Queimadura1, true, 0, 0f, -1);

        // Execução pelo espírito: abaixo de 15 % da vida (25 % no 2) o golpe
        // finaliza o alvo sensível ao espírito, exceto chefes. O bônus vai no
        // dano que ainda não foi aplicado.
        int banir = N(golpe, "espirito", 2);
        if (golpe.Espirito > 0 && banir > 0 && EfeitosDosRamos.SensivelAEspirito(__instance) && !__instance.IsBoss())
        {
            float limiar = banir >= 2 ? 0.25f : 0.15f;
            if (__instance.GetHealthPercentage() < limiar)
            {
                // The bonus is more than twice the remaining health. For example, 30 health adds 2
                // × 30 + 10 = 70 damage.
                hit.m_damage.m_damage += __instance.GetHealth() * 2f + 10f;
                Visual.Mostrar("spirit", __instance.GetCenterPoint());
            }
        }
    }

    // Depois do dano, os efeitos de elemento de cada ramo.
    private static void Postfix(Character __instance, Golpe __state)
    {
        if (__state is not { } golpe || __instance == null) return;
        // Neighbors hit from Efeitos return early in Prefix while this flag is set.
        emEfeito = true;
        try
        {
            Efeitos(__instance, golpe);
        }
        finally { emEfeito = false; }
    }

    private static void Efeitos(Character alvo, Golpe golpe)
    {
        var se = alvo.GetSEMan();
        Vector3 centro = alvo.GetCenterPoint();

        // Explosão de fogo: por chance, o fogo do acerto fere os vizinhos num
        // raio de 4 m com metade do dano total; no máximo uma a cada 3 s.
        int explosao = N(golpe, "fogo", 2);
        // The cooldown is static and shared by every target. UmaVez comes before the roll, so a
        // failed roll still uses up this shot's explosion.
        if (golpe.Fogo > 0 && explosao > 0 && Time.time >= proximaExplosao && UmaVez(golpe, "explosao") && Sorte(golpe, explosao >= 2 ? .30f : .15f))
        {
            // The cooldown is set before the neighbors are damaged.
            proximaExplosao = Time.time + 3f;
            if (!golpe.Juizo) Visual.Mostrar("fireball", centro);
            foreach (var outro in EfeitosDosRamos.Perto(alvo.transform.position, 4f, alvo))
            {
                var hit = Novo(golpe.Player, outro, centro);
                // Each neighbor takes half of the original total as fire. A total of 60 deals 30
                // to each.
                hit.m_damage.m_fire = golpe.Total * .5f;
                outro.Damage(hit);
            }
        }

        // Lentidão pelo gelo; na arma do mago, a lentidão do mago do estágio
        // aberto. Depois, o congelamento por chance, fora de chefes.
        bool mago = Ramos.EhMago(golpe.Arma);
        int gelo = N(golpe, "gelo", 1);
        // A mage weapon slows even at stage 0. Min(gelo, 2) means LentidaoMago is indexed 0 to 2.
        if (golpe.Gelo > 0 && (gelo > 0 || mago))
            se.AddStatusEffect(mago ? EfeitosDosRamos.LentidaoMago[Mathf.Min(gelo, 2)]
                : gelo >= 2 ? EfeitosDosRamos.Lentidao2 : EfeitosDosRamos.Lentidao1, true, 0, 0f, -1);

        int congelar = N(golpe, "gelo", 2);
        // Outside the mage branch, the chance is 0 with no stage open, so freezing is skipped.
        float chanceGelar = mago ? EfeitosDosRamos.ChanceDeCongelarDoMago(congelar) : congelar >= 2 ? .20f : congelar == 1 ? .10f : 0f;
        if (golpe.Gelo > 0 && chanceGelar > 0 && !alvo.IsBoss() && UmaVez(golpe, "congelar") && Sorte(golpe, chanceGelar))
        {
            // Um alvo não pode ser congelado duas vezes seguidas: depois do
            // congelamento, um intervalo.
            float espera = mago ? EfeitosDosRamos.EsperaDoCongelarDoMago : EfeitosDosRamos.EsperaDoCongelar;
            var zdo = alvo.GetZDOID();
            // The cooldown is per target (6 s with the mage, 8 s otherwise) and is measured from
            // the last freeze.
            if (!CongelarDeNovoEm.TryGetValue(zdo, out float liberado) || Time.time >= liberado)
            {
                CongelarDeNovoEm[zdo] = Time.time + espera;
                se.AddStatusEffect(mago ? EfeitosDosRamos.CongeladoMago[Mathf.Min(congelar, 2)]
                    : congelar >= 2 ? EfeitosDosRamos.Congelado2 : EfeitosDosRamos.Congelado1, true, 0, 0f, -1);
                alvo.Stagger(golpe.Direcao);
                Visual.Mostrar("frost", centro);
            }
        }

        // Choque: por chance, o relâmpago atordoa o alvo, fora de chefes.
        int choque = N(golpe, "relampago", 1);
        if (golpe.Relampago > 0 && choque > 0 && !alvo.IsBoss() && UmaVez(golpe, "choque") && Sorte(golpe, choque >= 2 ? .30f : .15f))
            alvo.Stagger(golpe.Direcao);

        int cadeia = N(golpe, "relampago", 2);
        // Cadeia: o relâmpago salta para um ou dois vizinhos com metade do
        // dano. A essência do relâmpago também o faz saltar sem o ramo aberto.
        bool cadeiaDaEssencia = cadeia == 0 && (golpe.Juizo
            ? EssenciaDoMago.Possui(golpe.Player, EssenciaDoMago.PorId("relampago"))
            : golpe.Elemento != null && golpe.Elemento.Id == "relampago" && UnityEngine.Random.value < Plugin.ChanceDeCadeiaDoRaio.Value / 100f);
        // This hits one neighbor within 8 m, or two at stage 2. The essence chain always hits one.
        if (golpe.Relampago > 0 && (cadeia > 0 || cadeiaDaEssencia) && UmaVez(golpe, "cadeia")) foreach (var outro in EfeitosDosRamos.Perto(alvo.transform.position, 8f, alvo).Take(cadeia >= 2 ? 2 : 1))
        {
            var hit = Novo(golpe.Player, outro, centro);
            // Half of the lightning part only, not of the whole hit.
            hit.m_damage.m_lightning = golpe.Relampago * .5f;
            outro.Damage(hit);
            RaioDaEssencia.Saltar(centro, outro);
        }

        // Toxina pelo veneno, reaplicada a cada acerto.
        int toxina = N(golpe, "veneno", 1);
        if (golpe.Veneno > 0 && toxina > 0)
            se.AddStatusEffect(toxina >= 2 ? EfeitosDosRamos.Toxina2 : EfeitosDosRamos.Toxina1, true, 0, 0f, -1);

        // Praga: ao morrer, o alvo espalha o veneno que ainda faltava.
        int praga = N(golpe, "veneno", 2);
        if (golpe.Veneno > 0 && praga > 0) se.AddStatusEffect(praga >= 2 ? EfeitosDosRamos.Praga2 : EfeitosDosRamos.Praga1, true, 0, 0f, -1);

        // Roubo de vida: o espírito num alvo sensível cura o jogador numa
        // parte da vida máxima, uma vez por disparo.
        int assombrar = N(golpe, "espirito", 1);
        // This heals 1 % or 2 % of maximum health. A player with 200 maximum health gains 2 or 4.
        if (golpe.Espirito > 0 && assombrar > 0 && EfeitosDosRamos.SensivelAEspirito(alvo) && UmaVez(golpe, "assombro"))
            golpe.Player.Heal(golpe.Player.GetMaxHealth() * (assombrar >= 2 ? .02f : .01f));
    }

    /// <summary>
    /// The attacker is set to the player so that damage and kills credit them. Skill None marks the
    /// hit as an effect for the check in Prefix.
    /// </summary>
    private static HitData Novo(Player player, Character alvo, Vector3 origem)
    {
        var hit = new HitData
        {
            m_point = alvo.GetCenterPoint(), m_dir = (alvo.GetCenterPoint() - origem).normalized, m_skill = Skills.SkillType.None,
        };
        hit.SetAttacker(player);
        return hit;
    }
}

// Guarda a arma do projétil, e se ele é do Juízo, enquanto o acerto é
// processado.
[HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
internal static class ArmaDoAcerto
{
    private static void Prefix(Projectile __instance, out (ItemDrop.ItemData, bool) __state)
    {
        // The previous values are saved so that an OnHit nested inside another gets its own weapon
        // back afterwards.
        __state = (GolpeDosRamos.ArmaDoProjetil, GolpeDosRamos.JuizoAtual);
        GolpeDosRamos.ArmaDoProjetil = __instance.m_weapon;
        GolpeDosRamos.JuizoAtual = __instance.TryGetComponent<ProjetilDoJuizo>(out _);
    }

    // Um disparo que gerasse outro, no meio do acerto, não herdaria uma arma
    // que não é dele.
    private static void Finalizer((ItemDrop.ItemData, bool) __state)
    {
        // A Finalizer runs even when OnHit throws, so these statics do not leak into later hits.
        GolpeDosRamos.ArmaDoProjetil = __state.Item1;
        GolpeDosRamos.JuizoAtual = __state.Item2;
    }
}

// As queimaduras dos ramos encurtam o intervalo entre os danos do fogo.
[HarmonyPatch(typeof(SE_Burning), nameof(SE_Burning.AddFireDamage))]
internal static class QueimaduraRapida
{
    private static void Prefix(SE_Burning __instance)
    {
        Character alvo = __instance.m_character;
        // Only the game's own burning effect has its interval changed.
        if (alvo == null || __instance.NameHash() != SEMan.s_statusEffectBurning) return;
        SEMan se = alvo.GetSEMan();
        // 0.5 s gives two ticks per second. Stage 1 uses 1 / 1.5 ≈ 0.67 s, which is 1.5 ticks per
        // second.
        if (se.HaveStatusEffect(EfeitosDosRamos.Queimadura2)) __instance.m_damageInterval = .5f;
        else if (se.HaveStatusEffect(EfeitosDosRamos.Queimadura1)) __instance.m_damageInterval = 1f / 1.5f;
    }
}

// Ao morrer, a criatura sob a Praga libera o veneno que ainda faltava num
// raio de 5 m. Roda no dono do inimigo.
[HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
internal static class PragaAoMorrer
{
    private static void Prefix(Character __instance)
    {
        if (__instance is Player) return;
        var nview = __instance.m_nview;
        // Only the owner runs this, so the cloud spreads once and not on every client.
        if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;

        var se = __instance.GetSEMan();
        bool praga2 = se.HaveStatusEffect(EfeitosDosRamos.Praga2);
        if (!praga2 && !se.HaveStatusEffect(EfeitosDosRamos.Praga1)) return;
        if (se.GetStatusEffect(SEMan.s_statusEffectPoison) is not SE_Poison veneno || veneno.m_damageLeft <= 0f) return;

        // Metade do veneno restante na Praga 1, todo ele na Praga 2.
        float dano = veneno.m_damageLeft * (praga2 ? 1f : .5f);
        var atacante = QuemFeriu(nview.GetZDO());
        Vector3 centro = __instance.GetCenterPoint();
        Visual.Mostrar("poison", centro);
        foreach (var outro in EfeitosDosRamos.Perto(__instance.transform.position, 5f, __instance))
            outro.Damage(new HitData { m_damage = { m_poison = dano }, m_point = outro.GetCenterPoint(), m_dir = (outro.GetCenterPoint() - centro).normalized, m_skill = Skills.SkillType.None, m_attacker = atacante });
    }

    // O primeiro jogador que feriu o alvo, para o dano ser creditado a ele.
    private static ZDOID QuemFeriu(ZDO zdo)
    {
        // The order of the player list decides who gets the credit when several players have hit.
        // ZDOID.None credits nobody.
        foreach (var jogador in ZNet.instance.GetPlayerList())
            if (zdo.GetBool(ZDOVars.s_attackers + jogador.m_name)) return jogador.m_characterID;
        return ZDOID.None;
    }
}
