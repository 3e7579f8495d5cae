using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    // Vigilante: com o poder ativo, disparos à distância do jogador local viram
    // um leque de seis setas em vez de uma.
    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
    internal static class LequeDeFlechas
    {
        private static readonly float[] Angulos = { -25f, -15f, -5f, 5f, 15f, 25f };

        // Índice do próximo ângulo do leque; -1 quando não há leque em curso.
        private static int indice = -1;

        /// <summary>
        /// The original projectile count goes into __state so that Postfix can restore it after the
        /// burst.
        /// </summary>
        private static void Prefix(Attack __instance, out int __state)
        {
            __state = __instance.m_projectiles;
            // Resetting here clears a fan left unfinished by an earlier burst.
            indice = -1;
            if (Efeitos.EhLocal(__instance.m_character) && Poderes.Ativo(Poder.Vigilante)
                && __instance.m_weapon != null && Combate.Disparo(__instance.m_weapon.m_shared.m_skillType))
            {
                // The burst fires one projectile per angle, six in all.
                __instance.m_projectiles = Angulos.Length;
                indice = 0;
            }
        }

        private static void Postfix(Attack __instance, int __state)
        {
            __instance.m_projectiles = __state;
            // After the burst, later Setup calls leave the velocity unchanged.
            indice = -1;
        }

        // Chamado a cada Projectile.Setup, uma vez por seta.
        internal static Vector3 Desviar(Vector3 velocidade)
        {
            // Outside a fan, or past its sixth arrow, the velocity passes through untouched.
            if (indice < 0 || indice >= Angulos.Length)
            {
                return velocidade;
            }
            // This turns about the vertical axis, so the fan spreads sideways: -25 to 25 degrees
            // in steps of 10.
            return Quaternion.AngleAxis(Angulos[indice++], Vector3.up) * velocidade;
        }
    }

    // Aplica o desvio do leque à velocidade de cada seta do jogador local.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class DirecaoDoLeque
    {
        private static void Prefix(Character owner, ref Vector3 velocity)
        {
            if (Efeitos.EhLocal(owner))
            {
                velocity = LequeDeFlechas.Desviar(velocity);
            }
        }
    }
}
