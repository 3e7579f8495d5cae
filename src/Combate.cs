/*
 * Sorts weapon skill types into three groups: melee, bow and crossbow, and the two magic schools.
 */
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    // Classifica as habilidades de arma: corpo-a-corpo, disparo e magia.
    internal static class Combate
    {
        /// <summary>
        /// Unarmed counts as melee; a skill outside these three lists belongs to no group.
        /// </summary>
        internal static bool CorpoACorpo(Skills.SkillType skill) =>
            skill == Skills.SkillType.Swords || skill == Skills.SkillType.Knives
            || skill == Skills.SkillType.Axes || skill == Skills.SkillType.Clubs
            || skill == Skills.SkillType.Polearms || skill == Skills.SkillType.Spears
            || skill == Skills.SkillType.Unarmed;

        internal static bool Disparo(Skills.SkillType skill) =>
            skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows;

        /// <summary>
        /// Only Elemental and Blood magic count here.
        /// </summary>
        internal static bool Magia(Skills.SkillType skill) =>
            skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic;
    }
}
