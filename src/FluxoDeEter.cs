using HarmonyLib;

namespace Talentos
{
    // Aumenta a regeneração de Eitr do jogador local pelo nível do Fluxo de Éter.
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyEitrRegen))]
    internal static class FluxoDeEter
    {
        private static void Postfix(SEMan __instance, ref float eitrMultiplier)
        {
            if (Efeitos.EhLocal(__instance.m_character))
            {
                // Each level adds 10% on top of the other multipliers. At level 3, 1.0 becomes
                // 1.3.
                eitrMultiplier *= 1f + 0.1f * Efeitos.N("fluxo_de_eter");
            }
        }
    }
}
