using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    // Leituras de tronco comum: bônus do personagem local e cálculo dos patches.
    internal static class Efeitos
    {
        /// <summary>
        /// Reference comparison with the local player. It is false for other players and NPCs, and
        /// false when there is no local player.
        /// </summary>
        internal static bool EhLocal(Character personagem)
        {
            return personagem != null && personagem == Player.m_localPlayer;
        }

        // Nível (0..max) de um talento do jogador local.
        internal static int N(string id)
        {
            Player player = Player.m_localPlayer;
            return player == null ? 0 : Catalogo.Nivel(player, Catalogo.PorId[id]);
        }

        internal static float BonusVida()
        {
            return 3f * N("couro_de_troll") + (Chefes.D("anciao") ? 7.5f : 0f);
        }

        internal static float BonusVigor()
        {
            return 20f * N("vigor_de_ferro") + (Chefes.D("eikthyr") ? 7.5f : 0f);
        }

        internal static float BonusEitr()
        {
            // At Reserva Arcana level 5 with the Queen defeated, this gives 120 + 10 = 130, plus
            // EitrDoMago while Iluminado is passive.
            return 24f * N("reserva_arcana")
                + (Chefes.D("rainha") ? 10f : 0f)
                + (Poderes.PassivoAtivo(Poder.Iluminado) ? Plugin.EitrDoMago.Value : 0f);
        }
    }

    // Bônus de vida, vigor e eitr máximos com um patch só, no total da comida.
    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    internal static class BonusDeAtributos
    {
        private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
        {
            // Other players' totals are left unchanged.
            if (!Efeitos.EhLocal(__instance))
                return;
            hp += Efeitos.BonusVida();
            stamina += Efeitos.BonusVigor();
            eitr += Efeitos.BonusEitr();
            // Iluminado: dentro da aura, os totais (já com os bônus) são multiplicados
            if (Talentos.AuraIluminado.Dentro(__instance))
            {
                // Multiplies after the flat bonuses are added: 100 hp with Bonus 0.1 becomes 110.
                float aura = 1f + Talentos.AuraIluminado.Bonus;
                hp *= aura;
                stamina *= aura;
                eitr *= aura;
            }
        }
    }
}
