// Stand-in for the game's HitData: one hit (damage by type, point, direction, attacker by ZDOID,
// skill) with its DamageTypes, DamageModifiers and the resistances applied to it.
using System;
using UnityEngine;

public partial class HitData
{
    public enum DamageType
    {
        Blunt = 1,
        Slash = 2,
        Pierce = 4,
        Chop = 8,
        Pickaxe = 16,
        Fire = 32,
        Frost = 64,
        Lightning = 128,
        Poison = 256,
        Spirit = 512,
        Physical = 31,
        Elemental = 224,
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
        VeryResistant,
        VeryWeak,
        SlightlyResistant,
        SlightlyWeak,
    }

    public enum HitType
    {
        Undefined,
        EnemyHit,
        PlayerHit,
        Fall,
        Drowning,
        Burning,
        Freezing,
        Poisoned,
        Water,
        Smoke,
        EdgeOfWorld,
        Impact,
        Cart,
        Tree,
        Self,
        Structural,
        Turret,
        Boat,
        Stalagtite,
        Catapult,
        CinderFire,
        AshlandsOcean,
    }

    [Serializable]
    public partial struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public DamageTypes Clone() => this;

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_chop += other.m_chop * multiplier;
            m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier;
            m_spirit += other.m_spirit * multiplier;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        public void Modify(DamageTypes multipliers)
        {
            m_damage *= 1f + multipliers.m_damage;
            m_blunt *= 1f + multipliers.m_blunt;
            m_slash *= 1f + multipliers.m_slash;
            m_pierce *= 1f + multipliers.m_pierce;
            m_chop *= 1f + multipliers.m_chop;
            m_pickaxe *= 1f + multipliers.m_pickaxe;
            m_fire *= 1f + multipliers.m_fire;
            m_frost *= 1f + multipliers.m_frost;
            m_lightning *= 1f + multipliers.m_lightning;
            m_poison *= 1f + multipliers.m_poison;
            m_spirit *= 1f + multipliers.m_spirit;
        }

        // Adds the same amount to every type already present; with spread, the amount is shared.
        public void IncreaseEqually(float totalDamageIncrease, bool seperateUtilityDamage = false)
        {
            int tipos = 0;
            if (m_blunt > 0f) tipos++;
            if (m_slash > 0f) tipos++;
            if (m_pierce > 0f) tipos++;
            if (m_fire > 0f) tipos++;
            if (m_frost > 0f) tipos++;
            if (m_lightning > 0f) tipos++;
            if (m_poison > 0f) tipos++;
            if (m_spirit > 0f) tipos++;
            if (tipos == 0) return;
            float parte = totalDamageIncrease / tipos;
            if (m_blunt > 0f) m_blunt += parte;
            if (m_slash > 0f) m_slash += parte;
            if (m_pierce > 0f) m_pierce += parte;
            if (m_fire > 0f) m_fire += parte;
            if (m_frost > 0f) m_frost += parte;
            if (m_lightning > 0f) m_lightning += parte;
            if (m_poison > 0f) m_poison += parte;
            if (m_spirit > 0f) m_spirit += parte;
            if (seperateUtilityDamage)
            {
                if (m_chop > 0f) m_chop += totalDamageIncrease;
                if (m_pickaxe > 0f) m_pickaxe += totalDamageIncrease;
            }
        }

        public float GetTotalPhysicalDamage() => m_blunt + m_slash + m_pierce;
        public float GetTotalElementalDamage() => m_fire + m_frost + m_lightning;
        public float GetTotalDamage() =>
            m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        public float GetTotalBlockableDamage() => m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;

        public bool HaveDamage() => GetTotalDamage() > 0f || m_chop > 0f || m_pickaxe > 0f;

        public override string ToString()
        {
            string s = "";
            if (m_damage != 0f) s += " dano " + m_damage;
            if (m_blunt != 0f) s += " contundente " + m_blunt;
            if (m_slash != 0f) s += " cortante " + m_slash;
            if (m_pierce != 0f) s += " perfurante " + m_pierce;
            if (m_chop != 0f) s += " corte " + m_chop;
            if (m_pickaxe != 0f) s += " picareta " + m_pickaxe;
            if (m_fire != 0f) s += " fogo " + m_fire;
            if (m_frost != 0f) s += " gelo " + m_frost;
            if (m_lightning != 0f) s += " raio " + m_lightning;
            if (m_poison != 0f) s += " veneno " + m_poison;
            if (m_spirit != 0f) s += " espírito " + m_spirit;
            return s.Trim();
        }
    }

    [Serializable]
    public partial struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
        public DamageModifier m_lightning;
        public DamageModifier m_poison;
        public DamageModifier m_spirit;

        // What a modifier does to the damage: a multiplier (Ignore counts as Normal).
        public static float Fator(DamageModifier mod) => mod switch
        {
            DamageModifier.Resistant => 0.5f,
            DamageModifier.VeryResistant => 0.25f,
            DamageModifier.SlightlyResistant => 0.75f,
            DamageModifier.Weak => 1.5f,
            DamageModifier.VeryWeak => 2f,
            DamageModifier.SlightlyWeak => 1.25f,
            DamageModifier.Immune => 0f,
            _ => 1f,
        };
    }

    public DamageTypes m_damage;
    public bool m_dodgeable = true;
    public bool m_blockable = true;
    public bool m_ranged;
    public short m_toolTier;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public float m_skillLevel;
    public short m_itemLevel;
    public HitType m_hitType;
    public float m_healthReturn;
    public Skills.SkillType m_skill;
    public float m_skillRaiseAmount = 1f;
    public ZDOID m_attacker = ZDOID.None;

    public HitData() { }

    public HitData Clone() => (HitData)MemberwiseClone();

    public void ApplyModifier(float multiplier)
    {
        m_damage.Modify(multiplier);
    }

    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public float GetTotalBlockableDamage() => m_damage.GetTotalBlockableDamage();

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;
    }

    public Character GetAttacker()
    {
        if (m_attacker.IsNone()) return null;
        ZNetView view = ZNetView.Achar(m_attacker);
        return view != null ? view.GetComponent<Character>() : null;
    }

    // Each type is multiplied by its modifier; the strongest effect is returned for the damage text.
    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        significantModifier = DamageModifier.Normal;
        float antes = m_damage.GetTotalDamage();
        m_damage.m_blunt *= DamageModifiers.Fator(modifiers.m_blunt);
        m_damage.m_slash *= DamageModifiers.Fator(modifiers.m_slash);
        m_damage.m_pierce *= DamageModifiers.Fator(modifiers.m_pierce);
        m_damage.m_chop *= DamageModifiers.Fator(modifiers.m_chop);
        m_damage.m_pickaxe *= DamageModifiers.Fator(modifiers.m_pickaxe);
        m_damage.m_fire *= DamageModifiers.Fator(modifiers.m_fire);
        m_damage.m_frost *= DamageModifiers.Fator(modifiers.m_frost);
        m_damage.m_lightning *= DamageModifiers.Fator(modifiers.m_lightning);
        m_damage.m_poison *= DamageModifiers.Fator(modifiers.m_poison);
        m_damage.m_spirit *= DamageModifiers.Fator(modifiers.m_spirit);
        float depois = m_damage.GetTotalDamage();
        if (antes > 0f)
        {
            if (depois <= 0f) significantModifier = DamageModifier.Immune;
            else if (depois < antes) significantModifier = DamageModifier.Resistant;
            else if (depois > antes) significantModifier = DamageModifier.Weak;
        }
    }

    // A block takes the blockable damage down by the block power; true when nothing is left.
    public void BlockDamage(float damage)
    {
        float total = GetTotalBlockableDamage();
        if (total <= 0f) return;
        float resto = Mathf.Max(0f, total - damage);
        m_damage.Modify(resto / total);
    }

    public override string ToString() => $"HitData({m_damage}, skill {m_skill}, atacante {m_attacker})";
}
