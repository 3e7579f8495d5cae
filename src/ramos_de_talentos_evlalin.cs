/*
 * Adds the effects of the talent branches to the local player's hits with a spectral weapon.
 * RegistrarEfeitos registers the status effects and stores their name hashes in static fields,
 * which stay zero until it runs. The patches below test those hashes. The Character.Damage patch
 * records each qualifying hit in its Prefix and applies the effects of each active branch in its
 * Postfix, according to the branch level. Those effects include status effects, extra hits on
 * nearby enemies, stagger and healing. Two more patches read the marks: one shortens the fire tick
 * interval, the other spreads leftover poison when a marked creature dies.
 */
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talentos
{
    // Os efeitos dos ramos: marcas e Status Effects registrados pelo mod, usados
    // pelos patches de acerto e de morte abaixo.
    internal static class EfeitosDosRamos
    {
        internal static int Queimadura1, Queimadura2, Lentidao1, Lentidao2,
            Congelado1, Congelado2, Toxina1, Toxina2, Praga1, Praga2;

        internal static void RegistrarEfeitos()
        {
            Queimadura1 = Marca("evlalin_Queimadura1", "Queimadura", 6f);
            Queimadura2 = Marca("evlalin_Queimadura2", "Queimadura", 6f);
            Lentidao1 = Lento("evlalin_Lentidao1", "Lentidão", -0.3f, 3f);
            Lentidao2 = Lento("evlalin_Lentidao2", "Lentidão", -0.5f, 3f);
            Congelado1 = Lento("evlalin_Congelado1", "Congelado", -1f, 1.5f);
            Congelado2 = Lento("evlalin_Congelado2", "Congelado", -1f, 2.5f);
            Toxina1 = Toxina("evlalin_Toxina1", 0.9f);
            Toxina2 = Toxina("evlalin_Toxina2", 0.8f);
            Praga1 = Marca("evlalin_Praga1", "Praga", 30f);
            Praga2 = Marca("evlalin_Praga2", "Praga", 30f);
        }

        private static int Registrar(StatusEffect efeito, string id, string nome, float duracao)
        {
            // The name is set before registration because NameHash, which is returned and used in
            // every later SEMan lookup, comes from it.
            efeito.name = id;
            efeito.m_name = nome;
            efeito.m_ttl = duracao;
            efeito.m_icon = Icone.Arvore;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(efeito, false));
            return efeito.NameHash();
        }

        private static int Marca(string id, string nome, float duracao)
        {
            // A plain StatusEffect has no effect of its own; it only serves as a flag that other
            // patches test with HaveStatusEffect.
            return Registrar(ScriptableObject.CreateInstance<StatusEffect>(), id, nome, duracao);
        }

        private static int Lento(string id, string nome, float velocidade, float duracao)
        {
            var efeito = ScriptableObject.CreateInstance<SE_Stats>();
            // Negative values slow the target: -0.3 and -0.5 for Lentidão, and -1 for the frozen
            // variants.
            efeito.m_speedModifier = velocidade;
            return Registrar(efeito, id, nome, duracao);
        }

        private static int Toxina(string id, float dano)
        {
            var efeito = ScriptableObject.CreateInstance<SE_Stats>();
            efeito.m_modifyAttackSkill = (Skills.SkillType)999;
            efeito.m_damageModifier = dano;
            return Registrar(efeito, id, "Toxina", 6f);
        }

        internal static bool MortoVivo(Character alvo)
        {
            return alvo != null && alvo.m_faction == Character.Faction.Undead;
        }

        internal static bool Inimigo(Character alvo)
        {
            // An enemy is anything not a player, not tamed, not dead and not in the Players
            // faction; null is never an enemy.
            return alvo != null && !alvo.IsPlayer() && !alvo.IsTamed() && !alvo.IsDead() && alvo.m_faction != Character.Faction.Players;
        }

        internal static List<Character> Perto(Vector3 centro, float raio, Character exceto)
        {
            // Sorted nearest first, so a caller using Take gets the closest enemies. The excluded
            // character is usually the one already hit.
            return Character.GetAllCharacters()
                .Where(c => c != exceto && Inimigo(c) && Vector3.Distance(c.transform.position, centro) <= raio)
                .OrderBy(c => Vector3.Distance(c.transform.position, centro)).ToList();
        }
    }

    // O acerto do jogador local com uma arma espectral: o Prefix fotografa o
    // golpe, o Postfix aplica os efeitos dos ramos ativos.
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class GolpeDosRamos
    {
        /// <summary>
        /// A record of a hit, taken in the Prefix. The Postfix receives it through __state and
        /// works from it.
        /// </summary>
        internal sealed class Golpe
        {
            internal int Disparo;
            internal ArmaEspectral Arma;
            internal Player Player;
            internal float Fogo, Gelo, Relampago, Veneno, Espirito, Total;
            internal Vector3 Direcao;
        }

        /// <summary>
        /// Set while Efeitos runs. The extra Damage calls made there then return early in the
        /// Prefix, so they cannot start more effects.
        /// </summary>
        private static bool emEfeito;
        /// <summary>
        /// A single cooldown shared by all targets, so only one fire explosion can happen every 3
        /// seconds, whatever the target.
        /// </summary>
        private static float proximaExplosao;
        private static readonly Dictionary<ZDOID, float> CongelarDeNovoEm = new Dictionary<ZDOID, float>();
        private static readonly Dictionary<string, int> UltimoDisparo = new Dictionary<string, int>();

        // Número do disparo atual: efeitos marcados com UmaVez só disparam uma
        // vez por disparo.
        internal static int DisparoAtual;
        /// <summary>
        /// Returns 0 when the branch is not active for this player and weapon; otherwise it returns
        /// the level of node no, which decides the level 1 or level 2 variant of each effect.
        /// </summary>
        private static int N(Golpe golpe, string ramo, int no)
        {
            Ramo r = Ramos.PorId(ramo);
            if (!Ramos.Ativo(golpe.Player, golpe.Arma, r)) { return 0; }
            return Ramos.Nivel(golpe.Player, golpe.Arma, r, no);
        }

        private static bool UmaVez(Golpe golpe, string efeito)
        {
            // A Disparo of 0 means the shot is not tracked, and the effect is then allowed on
            // every hit.
            if (golpe.Disparo == 0) { return true; }
            int ultimo;
            // Example: the first "cadeia" check for shot 5 stores 5 and passes; a second target
            // hit by the same shot finds 5 and is refused.
            if (UltimoDisparo.TryGetValue(efeito, out ultimo) && ultimo == golpe.Disparo) { return false; }
            UltimoDisparo[efeito] = golpe.Disparo;
            return true;
        }

        private static void Prefix(Character __instance, HitData hit, ref Golpe __state)
        {
            __state = null;
            Player player = Player.m_localPlayer;
            if (emEfeito || player == null || hit == null || !EfeitosDosRamos.Inimigo(__instance) || hit.GetAttacker() != player) { return; }
            ItemDrop.ItemData arma = player.GetCurrentWeapon();
            ArmaEspectral meta = ArmasEspectrais.DoItem(arma);
            // The skill check keeps only hits made with the equipped spectral weapon, so hits with
            // another skill, such as the extra hits built by Novo, are left out.
            if (meta == null || hit.m_skill != arma.m_shared.m_skillType) { return; }

            Golpe golpe = new Golpe
            {
                Disparo = DisparoAtual,
                Arma = meta,
                Player = player,
                Fogo = hit.m_damage.m_fire,
                Gelo = hit.m_damage.m_frost,
                Relampago = hit.m_damage.m_lightning,
                Veneno = hit.m_damage.m_poison,
                Espirito = hit.m_damage.m_spirit,
                Total = hit.GetTotalDamage(),
                Direcao = hit.m_dir
            };
            __state = golpe;
            SEMan seMan = __instance.GetSEMan();

            // Fogo aplica a marca de Queimadura; o nível 2 acelera os ticks.
            int fogo = N(golpe, "fogo", 1);
            if (golpe.Fogo > 0f && fogo > 0) { seMan.AddStatusEffect(fogo >= 2 ? EfeitosDosRamos.Queimadura2 : EfeitosDosRamos.Queimadura1, true); }

            // Espírito abate mortos-vivos abaixo de 15/25% de vida. Chefes escapam.
            int espirito = N(golpe, "espirito", 2);
            if (golpe.Espirito > 0f && espirito > 0 && EfeitosDosRamos.MortoVivo(__instance) && !__instance.IsBoss())
            {
                float limite = espirito >= 2 ? 0.25f : 0.15f;
                if (__instance.GetHealthPercentage() < limite)
                {
                    // Added in the Prefix so the original Damage call applies it in this same hit.
                    // Example: a target with 100 health receives an extra 100 * 2 + 10 = 210.
                    hit.m_damage.m_damage += __instance.GetHealth() * 2f + 10f;
                    Visual.Mostrar("spirit", __instance.GetCenterPoint());
                }
            }
        }

        private static void Postfix(Character __instance, Golpe __state)
        {
            if (__state == null || __instance == null) { return; }
            Golpe golpe = __state;
            emEfeito = true;
            // The finally clears the flag even if an effect throws; otherwise every later hit
            // would be ignored.
            try { Efeitos(__instance, golpe); }
            finally { emEfeito = false; }
        }

        private static void Efeitos(Character alvo, Golpe golpe)
        {
            SEMan seMan = alvo.GetSEMan();
            Vector3 centro = alvo.GetCenterPoint();

            int fogo2 = N(golpe, "fogo", 2);
            // UmaVez is checked before the chance roll, so each shot gets one roll; the cooldown
            // starts only when the roll succeeds.
            if (golpe.Fogo > 0f && fogo2 > 0 && Time.time >= proximaExplosao && UmaVez(golpe, "explosao"))
            {
                // Explosão de fogo nos inimigos próximos, com intervalo de 3s.
                if (Random.value < (fogo2 >= 2 ? 0.3f : 0.15f))
                {
                    proximaExplosao = Time.time + 3f;
                    Visual.Mostrar("fireball", centro);
                    foreach (Character p in EfeitosDosRamos.Perto(alvo.transform.position, 4f, alvo))
                    {
                        HitData hit = Novo(golpe.Player, p, centro);
                        hit.m_damage.m_fire = golpe.Total * 0.5f;
                        p.Damage(hit);
                    }
                }
            }

            int gelo1 = N(golpe, "gelo", 1);
            if (golpe.Gelo > 0f && gelo1 > 0)
            {
                // Applying the effect again on every frost hit keeps the slow active while the
                // hits continue.
                seMan.AddStatusEffect(gelo1 >= 2 ? EfeitosDosRamos.Lentidao2 : EfeitosDosRamos.Lentidao1, true);
            }
            int gelo2 = N(golpe, "gelo", 2);
            if (golpe.Gelo > 0f && gelo2 > 0 && !alvo.IsBoss())
            {
                // Congelar: stagger + lentidão forte; o mesmo alvo só volta a
                // congelar depois de 8s.
                if (UmaVez(golpe, "congelar") && Random.value < (gelo2 >= 2 ? 0.2f : 0.100000001f))
                {
                    ZDOID id = alvo.GetZDOID();
                    float agora;
                    // The per-target cooldown is keyed by ZDOID, so it holds for each target
                    // separately, across shots.
                    if (!CongelarDeNovoEm.TryGetValue(id, out agora) || Time.time >= agora)
                    {
                        CongelarDeNovoEm[id] = Time.time + 8f;
                        seMan.AddStatusEffect(gelo2 >= 2 ? EfeitosDosRamos.Congelado2 : EfeitosDosRamos.Congelado1, true);
                        alvo.Stagger(golpe.Direcao);
                        Visual.Mostrar("frost", centro);
                    }
                }
            }

            int relampago1 = N(golpe, "relampago", 1);
            if (golpe.Relampago > 0f && relampago1 > 0 && !alvo.IsBoss() && UmaVez(golpe, "choque"))
            {
                if (Random.value < (relampago1 >= 2 ? 0.3f : 0.15f)) { alvo.Stagger(golpe.Direcao); }
            }
            int relampago2 = N(golpe, "relampago", 2);
            if (golpe.Relampago > 0f && relampago2 > 0 && UmaVez(golpe, "cadeia"))
            {
                // Salta para os inimigos mais próximos no raio.
                foreach (Character proximo in EfeitosDosRamos.Perto(alvo.transform.position, 8f, alvo).Take(relampago2 >= 2 ? 2 : 1))
                {
                    HitData hit = Novo(golpe.Player, proximo, centro);
                    hit.m_damage.m_lightning = golpe.Relampago * 0.5f;
                    proximo.Damage(hit);
                    Visual.Mostrar("lightning", proximo.GetCenterPoint());
                }
            }

            int veneno = N(golpe, "veneno", 1);
            if (golpe.Veneno > 0f && veneno > 0)
            {
                seMan.AddStatusEffect(veneno >= 2 ? EfeitosDosRamos.Toxina2 : EfeitosDosRamos.Toxina1, true);
            }
            int veneno2 = N(golpe, "veneno", 2);
            if (golpe.Veneno > 0f && veneno2 > 0)
            {
                // This Praga mark is what PragaAoMorrer checks when the target dies.
                seMan.AddStatusEffect(veneno2 >= 2 ? EfeitosDosRamos.Praga2 : EfeitosDosRamos.Praga1, true);
            }

            int assombro = N(golpe, "espirito", 1);
            if (golpe.Espirito > 0f && assombro > 0 && EfeitosDosRamos.MortoVivo(alvo) && UmaVez(golpe, "assombro"))
            {
                // Example: with 200 max health the player heals 2 at level 1 or 4 at level 2, at
                // most once per shot.
                float curar = golpe.Player.GetMaxHealth() * (assombro >= 2 ? 0.02f : 0.01f);
                golpe.Player.Heal(curar, true);
            }
        }

        private static HitData Novo(Player player, Character alvo, Vector3 origem)
        {
            HitData hit = new HitData();
            hit.m_point = alvo.GetCenterPoint();
            // The direction points from the explosion or chain source to the new target.
            hit.m_dir = (alvo.GetCenterPoint() - origem).normalized;
            // With skill None, these hits do not pass the skill check in the Prefix.
            hit.m_skill = Skills.SkillType.None;
            hit.SetAttacker(player);
            return hit;
        }
    }

    // Com a marca de Queimadura, os ticks de fogo vêm a cada 2/3s (nível 1) ou
    // 1/2s (nível 2).
    [HarmonyPatch(typeof(SE_Burning), nameof(SE_Burning.AddFireDamage))]
    internal static class QueimaduraRapida
    {
        private static void Prefix(SE_Burning __instance)
        {
            Character alvo = __instance.m_character;
            // Only the game's own burning effect is changed. The interval is set before each
            // AddFireDamage, so it follows the mark currently on the target.
            if (alvo == null || __instance.NameHash() != SEMan.s_statusEffectBurning) { return; }
            SEMan seMan = alvo.GetSEMan();
            if (seMan.HaveStatusEffect(EfeitosDosRamos.Queimadura2)) { __instance.m_damageInterval = 1f / 2f; }
            else if (seMan.HaveStatusEffect(EfeitosDosRamos.Queimadura1)) { __instance.m_damageInterval = 1f / 1.5f; }
        }
    }

    // Com a marca de Praga, quem morre envenenado espalha o veneno restante aos
    // inimigos próximos.
    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
    internal static class PragaAoMorrer
    {
        private static void Prefix(Character __instance)
        {
            ZNetView view = __instance.m_nview;
            // Only the owner of the dying creature spreads the poison, so it spreads once.
            if (__instance is Player || view == null || !view.IsValid() || !view.IsOwner()) { return; }
            SEMan seMan = __instance.GetSEMan();
            bool forte = seMan.HaveStatusEffect(EfeitosDosRamos.Praga2);
            if (!forte && !seMan.HaveStatusEffect(EfeitosDosRamos.Praga1)) { return; }
            SE_Poison veneno = seMan.GetStatusEffect(SEMan.s_statusEffectPoison) as SE_Poison;
            if (veneno == null || veneno.m_damageLeft <= 0f) { return; }
            // Example: 40 poison damage left gives 20 to each nearby enemy with Praga1, or 40 with
            // Praga2. Every enemy within 5 units gets the full amount.
            float escoando = veneno.m_damageLeft * (forte ? 1f : 0.5f);
            ZDOID culpado = QuemFeriu(view.GetZDO());
            Vector3 centro = __instance.GetCenterPoint();
            Visual.Mostrar("poison", centro);
            foreach (Character perto in EfeitosDosRamos.Perto(__instance.transform.position, 5f, __instance))
            {
                HitData hit = new HitData();
                hit.m_damage.m_poison = escoando;
                hit.m_point = perto.GetCenterPoint();
                hit.m_dir = (perto.GetCenterPoint() - centro).normalized;
                hit.m_skill = Skills.SkillType.None;
                // The spread poison is credited to a player who hurt the dead creature, or to
                // ZDOID.None if no player is marked.
                hit.m_attacker = culpado;
                perto.Damage(hit);
            }
        }

        // O primeiro jogador marcado como atacante no ZDO do alvo.
        private static ZDOID QuemFeriu(ZDO zdo)
        {
            // The player list is searched in order, and the first marked player found is chosen.
            foreach (ZNet.PlayerInfo info in ZNet.instance.GetPlayerList())
            {
                if (zdo.GetBool(ZDOVars.s_attackers + info.m_name)) { return info.m_characterID; }
            }
            return ZDOID.None;
        }
    }
}
