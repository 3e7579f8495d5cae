using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>Peso máximo a mais com as Costas de Mula.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
    internal static class CostasDeMula
    {
        /// <summary>
        /// Adds 40 per level, scaled by the world's carry-weight rate; only the local player gets
        /// it.
        /// </summary>
        private static void Postfix(Player __instance, ref float __result)
        {
            if (Efeitos.EhLocal(__instance))
                __result += 40f * Efeitos.N("costas_de_mula") * Game.m_carryWeightRate;
        }
    }

    /// <summary>Custo de correr, com mais um desconto ligado ao Eikthyr.</summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyRunStaminaDrain))]
    internal static class FolegoDeCorredor
    {
        private static void Postfix(SEMan __instance, ref float drain)
        {
            if (Efeitos.EhLocal(__instance.m_character))
            {
                // 20% cheaper per level, floored at 0 so from 5 levels up running costs nothing.
                drain *= Mathf.Max(0f, 1f - 0.20f * Efeitos.N("folego_de_corredor"));
                // The Eikthyr discount multiplies after the perk, e.g. level 1 gives 0.8 × 0.95 =
                // 0.76 of the drain.
                if (Chefes.D("eikthyr"))
                    drain *= 0.95f;
            }
        }
    }

    /// <summary>A comida dura mais com a Barriga Cheia.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
    internal static class BarrigaCheia
    {
        /// <summary>
        /// Shrinking the time step slows food decay, e.g. level 1 divides dt by 1.4, so food lasts
        /// 1.4 times as long.
        /// </summary>
        private static void Prefix(Player __instance, ref float dt)
        {
            if (Efeitos.EhLocal(__instance))
                dt /= 1f + 0.40f * Efeitos.N("barriga_cheia");
        }
    }

    /// <summary>Velocidade trotando e correndo.</summary>
    [HarmonyPatch]
    internal static class PernasDeCervo
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Player), nameof(Player.GetJogSpeedFactor));
            yield return AccessTools.Method(typeof(Player), nameof(Player.GetRunSpeedFactor));
        }

        private static void Postfix(Player __instance, ref float __result)
        {
            if (Efeitos.EhLocal(__instance))
                __result *= 1f + 0.10f * Efeitos.N("pernas_de_cervo");
        }
    }

    /// <summary>O que o golpe da arma quebra ou racha: madeira, raiz, minério, pedra, ruínas.</summary>
    [HarmonyPatch]
    internal static class LenhadorEMinerador
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(TreeBase), nameof(TreeBase.Damage));
            yield return AccessTools.Method(typeof(TreeLog), nameof(TreeLog.Damage));
            yield return AccessTools.Method(typeof(MineRock), nameof(MineRock.Damage));
            yield return AccessTools.Method(typeof(MineRock5), nameof(MineRock5.Damage));
            yield return AccessTools.Method(typeof(Destructible), nameof(Destructible.Damage));
        }

        /// <summary>
        /// Only hits whose attacker is the local player get the bonus, on trees, logs, rocks and
        /// destructibles alike.
        /// </summary>
        private static void Prefix(HitData hit)
        {
            if (hit == null || Player.m_localPlayer == null || hit.GetAttacker() != Player.m_localPlayer)
                return;
            float bonus = 1f + 0.50f * Efeitos.N("lenhador_e_minerador");
            // O Ancião soma um pouco mais só ao corte de madeira.
            hit.m_damage.m_chop *= bonus + (Chefes.D("anciao") ? 0.125f : 0f);
            hit.m_damage.m_pickaxe *= bonus;
        }
    }

    /// <summary>O Descansado do próprio personagem dura mais com o Repouso Profundo.</summary>
    [HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.UpdateTTL))]
    internal static class RepousoProfundo
    {
        /// <summary>
        /// Replaces the game's UpdateTTL for the local player only; others keep the game's code.
        /// </summary>
        private static bool Prefix(SE_Rested __instance)
        {
            if (!(__instance.m_character is Player personagem) || !Efeitos.EhLocal(personagem))
                return true;

            // Adds 600 s per level to the duration the game gets from comfort.
            float duracao = __instance.m_baseTTL + (personagem.GetComfortLevel() - 1) * __instance.m_TTLPerComfortLevel
                          + 600f * Efeitos.N("repouso_profundo");
            // Restarts the timer only when the new duration beats the time left, so resting never
            // shortens a longer buff.
            if (duracao > __instance.m_ttl - __instance.m_time)
            {
                __instance.m_ttl = duracao;
                __instance.m_time = 0f;
            }
            return false;
        }
    }

    /// <summary>O que sobra na colheita de planta: entra dentro do RPC da coleta, para o bônus ir junto para os outros jogadores.</summary>
    [HarmonyPatch(typeof(Pickable), nameof(Pickable.Interact))]
    internal static class ColheitaFarta
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instrucoes)
        {
            List<CodeInstruction> codigo = instrucoes.ToList();

            // Finds the RPC name and then the first box after it; if the game's code changes and
            // either is missing, the talent is off and a warning is logged.
            int inicio = codigo.FindIndex(i =>
                i.opcode == OpCodes.Ldstr && i.operand is string nome && nome == "RPC_Pick");
            // O primeiro box depois do nome do RPC_Pick é o do valor que vai junto na coleta.
            int pacote = inicio < 0 ? -1 : codigo.FindIndex(inicio,
                i => i.opcode == OpCodes.Box);

            if (pacote < 0)
            {
                Plugin.Log.LogWarning("Colheita Farta: não achei o envio do RPC_Pick; o talento fica sem efeito.");
                return codigo;
            }

            // O valor ainda está na pilha: Bonus o recebe e devolve com o acréscimo.
            codigo.Insert(pacote, new CodeInstruction(OpCodes.Call,
                AccessTools.Method(typeof(ColheitaFarta), nameof(Bonus))));
            return codigo;
        }

        /// <summary>
        /// Gets the pick bonus on the way to the box and returns it with +1 at a 15% chance per
        /// level; 7 or more levels always give it.
        /// </summary>
        private static int Bonus(int bonusAtual)
        {
            int nos = Efeitos.N("colheita_farta");
            return nos > 0 && UnityEngine.Random.value < 0.15f * nos ? bonusAtual + 1 : bonusAtual;
        }
    }

    /// <summary>Sangue Quente: o frio e o congelamento não encostam no personagem.</summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short))]
    internal static class SangueQuente
    {
        /// <summary>
        /// Cold and Freezing are refused for the local player with any level, and the call returns
        /// null as if nothing was added.
        /// </summary>
        private static bool Prefix(SEMan __instance, int nameHash, ref StatusEffect __result)
        {
            if ((nameHash == SEMan.s_statusEffectCold || nameHash == SEMan.s_statusEffectFreezing)
                && Efeitos.EhLocal(__instance.m_character) && Efeitos.N("sangue_quente") > 0)
            {
                __result = null;
                return false;
            }
            return true;
        }
    }
}
