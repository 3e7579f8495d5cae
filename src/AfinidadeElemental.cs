/*
 * Raises each elemental part of a hit by 10% per level of "afinidade_elemental" when the target is
 * weak to that element, changing the HitData in place; level 0 leaves the hit untouched.
 */
using HarmonyLib;

namespace Talentos
{
    // Afinidade Elemental: mais dano de cada elemento a que o alvo é fraco.
    internal static class AfinidadeElemental
    {
        // No nível 3 a passiva dispensa a espera.
        internal static bool SemEspera => Efeitos.N("afinidade_elemental") >= 3;

        internal static void Aplicar(Character alvo, HitData hit)
        {
            int nivel = Efeitos.N("afinidade_elemental");
            if (nivel <= 0) return;

            // For example, level 2 gives 1.2, so 50 frost becomes 60.
            float bonus = 1f + 0.1f * nivel;
            HitData.DamageModifiers mod = alvo.GetDamageModifiers();

            if (Fraco(mod.m_fire)) hit.m_damage.m_fire *= bonus;
            if (Fraco(mod.m_frost)) hit.m_damage.m_frost *= bonus;
            if (Fraco(mod.m_lightning)) hit.m_damage.m_lightning *= bonus;
            if (Fraco(mod.m_poison)) hit.m_damage.m_poison *= bonus;
            if (Fraco(mod.m_spirit)) hit.m_damage.m_spirit *= bonus;
        }

        /// <summary>
        /// Only the three weak grades count; resistant, immune or normal modifiers leave the damage
        /// unchanged.
        /// </summary>
        internal static bool Fraco(HitData.DamageModifier modificador)
        {
            return modificador == HitData.DamageModifier.Weak
                   || modificador == HitData.DamageModifier.VeryWeak
                   || modificador == HitData.DamageModifier.SlightlyWeak;
        }
    }
}
