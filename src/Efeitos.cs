/*
 * Feeds the local player's talent levels, boss flags and active powers into the game through
 * Harmony patches. It adds extra health, stamina and eitr, changes damage, stagger and backstab by
 * weapon kind, and adds melee life steal. It also cuts the stamina cost of attacks and blocks,
 * widens the parry window, raises block power and adds a low-health emergency. Each patch acts
 * only when the local player is involved, and every talent amount comes from Efeitos.N, which
 * gives 0 when there is no local player. Bloqueio sets a static flag that PoderDeBloqueio reads
 * while BlockAttack runs. ValhallaPodeEsperar shares two timestamps between its prefix and
 * postfix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// Talentos contínuos: atributos extras e dano por acerto.
    /// </summary>
    internal static class Efeitos
    {
        /// <summary>True se o personagem é o jogador local (ignora outros jogadores e monstros).</summary>
        internal static bool EhLocal(Character personagem)
        {
            return personagem != null && personagem == Player.m_localPlayer;
        }

        /// <summary>Nível de um talento do jogador local (0 se não for o jogador local ou não tiver).</summary>
        internal static int N(string id)
        {
            Player player = Player.m_localPlayer;
            // With no local player this returns 0, so every bonus built on it falls back to its
            // base value.
            return player == null ? 0 : Catalogo.Nivel(player, Catalogo.PorId[id]);
        }

        internal static float BonusVida()
        {
            // Example: couro_de_troll at level 2 plus the anciao flag gives 3 × 2 + 7.5 = 13.5
            // extra health.
            return 3f * N("couro_de_troll") + (Chefes.D("anciao") ? 7.5f : 0f);
        }

        internal static float BonusVigor()
        {
            // Example: vigor_de_ferro at level 1 plus the eikthyr flag gives 20 + 7.5 = 27.5 extra
            // stamina.
            return 20f * N("vigor_de_ferro") + (Chefes.D("eikthyr") ? 7.5f : 0f);
        }

        internal static float BonusEitr()
        {
            // Level 3 of reserva_arcana gives 36. The rainha flag adds 10, and the Iluminado
            // passive adds the configured EitrDoMago value.
            return
                12f * N("reserva_arcana") +
                (Chefes.D("rainha") ? 10f : 0f) +
                (Poderes.PassivoAtivo(Poder.Iluminado) ? Plugin.EitrDoMago.Value : 0f);
        }
    }


    /// <summary>
    /// Vida, vigor e eitr extra do jogador local, somados ao total que o jogo
    /// lê de Player.GetTotalFoodValue.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    internal static class BonusDeAtributos
    {
        /// <summary>
        /// The game's food totals are already in these out parameters when the postfix runs, so
        /// adding to them raises the maximums the game takes from this method.
        /// </summary>
        private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
        {
            if (!Efeitos.EhLocal(__instance))
            {
                return;
            }
            hp += Efeitos.BonusVida();
            stamina += Efeitos.BonusVigor();
            eitr += Efeitos.BonusEitr();
        }
    }

    /// <summary>Dano causado pelo jogador local: multiplicadores por tipo de arma, atordoamento, ataque furtivo e roubo de vida.</summary>
    [HarmonyPatch(typeof(Character), "Damage")]
    internal static class DanoCausado
    {
        /// <summary>
        /// Runs before Character.Damage, so any change made to hit here is what the damage step
        /// receives. Only hits dealt by the local player to another character go on.
        /// </summary>
        private static void Prefix(Character __instance, HitData hit)
        {
            Player jogador = Player.m_localPlayer;
            if (jogador == null || hit == null || __instance == jogador || hit.GetAttacker() != jogador)
            {
                return;
            }
            // Marks the last moment of combat for Poderes, even when no talent changes the hit.
            Poderes.UltimoCombate = Time.time;
            // Talent bonuses are added to this base. The Iluminado and Vigilante power factors are
            // then multiplied onto the sum.
            float multiplicador = Chefes.D("fader") ? 1.025f : 1f;
            if (Combate.CorpoACorpo(hit.m_skill))
            {
                multiplicador += 0.03f * Efeitos.N("forca_bruta");
                // Health percentage is read before this hit lands, so the execute bonus depends on
                // the target's state before the blow.
                if (__instance.GetHealthPercentage() < 0.3f)
                {
                    multiplicador += 0.1f * Efeitos.N("golpe_de_misericordia");
                }
                // Stagger is scaled on the hit itself, apart from the damage multiplier: level 2
                // gives ×1.3.
                hit.m_staggerMultiplier *= 1f + 0.15f * Efeitos.N("golpe_atordoante");
            }
            else if (Combate.Disparo(hit.m_skill))
            {
                multiplicador += 0.03f * Efeitos.N("olho_de_aguia");
                if (Vector3.Distance(jogador.transform.position, __instance.transform.position) > 25f)
                {
                    multiplicador += 0.1f * Efeitos.N("tiro_de_longe");
                }
                // Backstab bonus is scaled on the hit, 15% per level, apart from the damage
                // multiplier.
                hit.m_backstabBonus *= 1f + 0.15f * Efeitos.N("cacador_silencioso");
            }
            else if (Combate.Magia(hit.m_skill))
            {
                multiplicador += 0.05f * Efeitos.N("foco_elemental");
                AfinidadeElemental.Aplicar(__instance, hit);
                SifaoDeEter.Devolver(jogador, __instance);
            }
            // Example: foco_elemental at level 2 gives 1.10, and Iluminado doubles that to 2.20,
            // so the power also doubles the talent bonus.
            if (Combate.Magia(hit.m_skill) && Poderes.Ativo(Poder.Iluminado))
            {
                multiplicador *= 2f;
            }
            if (Combate.Disparo(hit.m_skill) && Poderes.Ativo(Poder.Vigilante))
            {
                // The config value is a percentage: 150 gives ×1.5.
                multiplicador *= Plugin.DanoPorFlechaVigilante.Value / 100f;
            }
            if (multiplicador != 1f)
            {
                hit.ApplyModifier(multiplicador);
            }
            if (Combate.CorpoACorpo(hit.m_skill))
            {
                // Example: sede_de_sangue at level 3 plus the Berserker passive gives 0.06 + 0.1 =
                // 0.16, so a hit carrying 100 total damage after the multiplier heals 16.
                float roubo = 0.02f * Efeitos.N("sede_de_sangue") + (Poderes.PassivoAtivo(Poder.Berserker) ? 0.1f : 0f);
                if (roubo > 0f)
                {
                    jogador.Heal(hit.GetTotalDamage() * roubo, false);
                }
            }
        }
    }

    /// <summary>Menos vigor gasto nos ataques corpo a corpo do jogador local.</summary>
    [HarmonyPatch(typeof(Attack), "GetAttackStamina")]
    internal static class FolegoDeGuerra
    {
        private static void Postfix(Attack __instance, ref float __result)
        {
            if (Efeitos.EhLocal(__instance.m_character) && __instance.m_weapon != null && Combate.CorpoACorpo(__instance.m_weapon.m_shared.m_skillType))
            {
                // Cost falls 3% per level: level 5 gives ×0.85.
                __result *= 1f - 0.03f * Efeitos.N("folego_de_guerra");
            }
        }
    }

    /// <summary>Bloqueio do jogador local: marca quem bloqueia e alarga a janela de aparo.</summary>
    [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
    internal static class Bloqueio
    {
        /// <summary>
        /// True only between Prefix and Postfix of a BlockAttack by the local player.
        /// PoderDeBloqueio reads it.
        /// </summary>
        internal static bool BloqueioDoJogadorLocal;

        private static void Prefix(Humanoid __instance)
        {
            // Set on every call, so a block by any other humanoid leaves the flag false.
            BloqueioDoJogadorLocal = Efeitos.EhLocal(__instance);
        }

        private static void Postfix()
        {
            // Cleared afterwards so GetBlockPower calls outside a block get no bonus.
            BloqueioDoJogadorLocal = false;
        }

        /// <summary>Troca a constante da janela de aparo (0,25 s) por uma chamada a JanelaDeAparo.</summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instrucoes)
        {
            List<CodeInstruction> lista = instrucoes.ToList();
            // Only the first float constant equal to 0.25 in BlockAttack is taken as the parry
            // window.
            int indice = lista.FindIndex(instrucao =>
                instrucao.opcode == OpCodes.Ldc_R4 &&
                instrucao.operand is float valor &&
                Mathf.Approximately(valor, 0.25f));
            if (indice < 0)
            {
                Plugin.Log.LogWarning("Aparo Perfeito: não achei a janela de aparo (0,25 s); o talento fica sem efeito.");
                return lista;
            }
            CodeInstruction original = lista[indice];
            // BlockAttack is an instance method, so argument 0 is the blocking Humanoid. Loading
            // it and then calling JanelaDeAparo leaves one float on the stack where the constant
            // was, which keeps the IL stack balanced.
            CodeInstruction carregar = new CodeInstruction(OpCodes.Ldarg_0);
            // Labels move to the new first instruction so branches that targeted the constant
            // still land at the right place.
            carregar.labels.AddRange(original.labels);
            lista[indice] = carregar;
            lista.Insert(indice + 1, new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(Bloqueio), nameof(JanelaDeAparo))));
            return lista;
        }

        private static float JanelaDeAparo(Humanoid quemBloqueia)
        {
            float janela = 0.25f;
            if (Efeitos.EhLocal(quemBloqueia))
            {
                // Example: aparo_perfeito at level 2 gives 0.25 × 1.4 = 0.35 s.
                janela *= 1f + 0.2f * Efeitos.N("aparo_perfeito");
            }
            return janela;
        }
    }

    /// <summary>Mais poder de bloqueio enquanto o jogador local bloqueia.</summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetBlockPower", new[] { typeof(float) })]
    internal static class PoderDeBloqueio
    {
        private static void Postfix(ref float __result)
        {
            if (Bloqueio.BloqueioDoJogadorLocal)
            {
                // Block power rises 10% per level of muralha_de_escudos, but only while the flag
                // set by Bloqueio is on.
                __result *= 1f + 0.1f * Efeitos.N("muralha_de_escudos");
            }
        }
    }

    /// <summary>Menos vigor gasto ao bloquear.</summary>
    [HarmonyPatch(typeof(SEMan), "ModifyBlockStaminaUsage")]
    internal static class VigorAoBloquear
    {
        private static void Postfix(SEMan __instance, ref float staminaUse)
        {
            if (staminaUse > 0f && Efeitos.EhLocal(__instance.m_character))
            {
                // The same talent also cuts the stamina spent on blocking by 5% per level; a zero
                // cost is left alone.
                staminaUse *= 1f - 0.05f * Efeitos.N("muralha_de_escudos");
            }
        }
    }

    /// <summary>
    /// Abaixo de 20% de vida: devolve metade do vigor e reduz o dano recebido
    /// por 8 s; depois espera 5 minutos para valer de novo.
    /// </summary>
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    internal static class ValhallaPodeEsperar
    {
        /// <summary>
        /// Both are Time.time values and start at 0, so the effect is ready from the start.
        /// </summary>
        private static float protecaoAte;
        private static float prontoEm;

        private static void Prefix(Character __instance, HitData hit)
        {
            if (Time.time < protecaoAte && Efeitos.EhLocal(__instance))
            {
                // While protection lasts, every incoming hit on the local player is scaled to 70%.
                hit.ApplyModifier(0.7f);
            }
        }

        private static void Postfix(Character __instance)
        {
            // Runs after the damage has been applied. It needs a living local player, an elapsed
            // cooldown and at least one level of the talent; higher levels change nothing.
            if (!Efeitos.EhLocal(__instance) || __instance.IsDead() || Time.time < prontoEm || Efeitos.N("valhalla_pode_esperar") <= 0)
            {
                return;
            }
            // Example: with 200 max health, 35 health is 17.5%, so the effect fires.
            if (__instance.GetHealth() > 0f && __instance.GetHealthPercentage() < 0.2f)
            {
                // The cast holds because EhLocal matched this character to Player.m_localPlayer.
                Player player = (Player)__instance;
                player.AddStamina(player.GetMaxStamina() * 0.5f);
                protecaoAte = Time.time + 8f;
                // The 300 s cooldown starts at the trigger, so it also covers the 8 s of
                // protection.
                prontoEm = Time.time + 300f;
                player.Message(MessageHud.MessageType.Center, Idioma.T("combate.valhalla_pode_esperar"), 0, null, false);
            }
        }
    }
}
