/*
 * Harmony patches that, while the Iluminado power is active, make Eitr free for the local player.
 * UseEitr is skipped and HaveEitr reports true. Incoming damage is also scaled. Cobrar sets a flag
 * around a UseEitr call so the prefix lets that one charge through.
 */
using HarmonyLib;

namespace Talentos
{
    internal static class Iluminado
    {
        internal static bool Ativo => Poderes.Ativo(Poder.Iluminado);

        /// <summary>
        /// The flag is set only for the duration of Cobrar and is read by the UseEitr prefix.
        /// </summary>
        internal static bool CobrandoMesmoAssim;

        // Cobra Eitr mesmo com o Iluminado ativo, passando pelo bloqueio de EitrInfinitoUsar.
        internal static void Cobrar(Player player, float eitr)
        {
            CobrandoMesmoAssim = true;
            try
            {
                player.UseEitr(eitr);
            }
            finally
            {
                // Reset in finally, so an exception inside UseEitr cannot leave Eitr charging
                // switched on.
                CobrandoMesmoAssim = false;
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UseEitr))]
    internal static class EitrInfinitoUsar
    {
        private static bool Prefix(Player __instance)
        {
            // The original runs for other characters, when the power is off, or during Cobrar.
            return !Efeitos.EhLocal(__instance) || !Iluminado.Ativo || Iluminado.CobrandoMesmoAssim;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.HaveEitr))]
    internal static class EitrInfinitoTer
    {
        private static bool Prefix(Player __instance, ref bool __result)
        {
            if (Efeitos.EhLocal(__instance) && Iluminado.Ativo)
            {
                __result = true;
                // Returning false skips the original, so the forced true result stands.
                return false;
            }
            return true;
        }
    }

    // Com o Iluminado ativo, o dano recebido pelo jogador local é multiplicado pela
    // porcentagem definida na config.
    [HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
    internal static class DanoNoIluminado
    {
        /// <summary>
        /// Runs before other prefixes on this method. A config value of 150 multiplies the hit by
        /// 1.5.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit != null && Efeitos.EhLocal(__instance) && Iluminado.Ativo)
            {
                hit.ApplyModifier(Plugin.DanoRecebidoIluminado.Value / 100f);
            }
        }
    }
}
