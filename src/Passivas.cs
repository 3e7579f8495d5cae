/*
 * Harmony patches link the game to Berserker: after each Player.Update the local player is passed
 * to Berserker.AoAtualizar, and while Berserker.Ativo is set, damage reaching a character accepted
 * by Efeitos.EhLocal becomes a perfect block in RPC_Damage and is skipped in ApplyDamage.
 */
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    [HarmonyPatch(typeof(Player), "Update")]
    internal static class ProvocacaoContinua
    {
        private static void Postfix(Player __instance)
        {
            // Only the local player drives the Berserker update.
            if (__instance == Player.m_localPlayer)
                Berserker.AoAtualizar(__instance);
        }
    }

    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    internal static class AparoCompleto
    {
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Character __instance, HitData hit)
        {
            // Returning true lets the original RPC_Damage run unchanged.
            if (hit == null || !Efeitos.EhLocal(__instance) || !Berserker.Ativo || __instance.IsDead())
                return true;

            Player p = (Player)__instance;
            Character atacante = hit.GetAttacker();
            // The attacker is pushed opposite the hit direction.
            if (atacante != null && atacante != p && atacante.m_staggerWhenBlocked)
                atacante.Stagger(-hit.m_dir);

            p.m_perfectBlockEffect.Create(hit.m_point, Quaternion.identity, null, 1f, -1, p.GetZDOID());
            DamageText.instance?.ShowText(DamageText.TextType.Blocked, hit.m_point + Vector3.up * 0.5f,
                hit.GetTotalDamage(), false);
            // Returning false skips the original RPC_Damage, so the hit deals no damage.
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class SemDanoContinuo
    {
        /// <summary>
        /// Returning false skips ApplyDamage.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Character __instance) =>
            !Efeitos.EhLocal(__instance) || !Berserker.Ativo;
    }
}
