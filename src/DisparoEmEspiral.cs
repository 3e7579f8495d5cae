using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// O Vigilante: com arma de disparo, o tiro sai com seis projéteis — um no centro e cinco em
    /// espiral em volta da trajetória dele.
    /// </summary>
    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
    internal static class DisparoEmEspiral
    {
        /// <summary>
        /// One center shot plus five around it.
        /// </summary>
        internal const int Flechas = 6;

        /// <summary>
        /// Each burst gets a new number so its arrows can be told apart from other bursts.
        /// </summary>
        private static int contador;
        private static int disparo;

        /// <summary>
        /// -1 means no burst is active; Preparar ignores projectiles while it is -1.
        /// </summary>
        private static int indice = -1;
        private static Vector3 velocidadeDoCentro;
        private static Vector3 origem;

        private static void Prefix(Attack __instance, out int __state)
        {
            // The projectile count is saved so Postfix can restore it after the burst.
            __state = __instance.m_projectiles;
            indice = -1;
            if (!Efeitos.EhLocal(__instance.m_character) || !Poderes.Ativo(Poder.Vigilante) || __instance.m_weapon == null
                || !Combate.Disparo(__instance.m_weapon.m_shared.m_skillType))
                return;
            __instance.m_projectiles = Flechas;
            indice = 0;
            // Only the local player's ranged weapon with Vigilante active changes the burst.
            disparo = ++contador;
        }

        private static void Postfix(Attack __instance, int __state)
        {
            __instance.m_projectiles = __state;
            indice = -1;
        }

        /// <summary>Marca cada projétil do disparo; os que vêm depois do primeiro giram em volta dele.</summary>
        internal static void Preparar(Projectile flecha)
        {
            // Projectiles past the sixth, or outside a burst, are left as they are.
            if (indice < 0 || indice >= Flechas)
                return;
            flecha.gameObject.AddComponent<FlechaDoVigilante>().Disparo = disparo;
            // The first projectile is the center; its speed and position are recorded so the
            // others can follow it.
            if (indice == 0)
            {
                velocidadeDoCentro = flecha.m_vel;
                origem = flecha.transform.position;
            }
            else
            {
                // The other five are spread evenly: 360 / 5 = 72 degrees apart, starting at 0.
                flecha.gameObject.AddComponent<FlechaEmEspiral>().Iniciar(flecha, origem, velocidadeDoCentro, (indice - 1) * (360f / (Flechas - 1)));
            }
            indice++;
        }
    }
}
