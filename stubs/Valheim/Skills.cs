// Stand-in for the game's Skills: a level (0-100) per skill type on the player, raised by use,
// and the skill factor (level / 100) with its random roll used by attacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0,
        Swords = 1,
        Knives = 2,
        Clubs = 3,
        Polearms = 4,
        Spears = 5,
        Blocking = 6,
        Axes = 7,
        Bows = 8,
        ElementalMagic = 9,
        BloodMagic = 10,
        Unarmed = 11,
        Pickaxes = 12,
        WoodCutting = 13,
        Crossbows = 14,
        Jump = 100,
        Sneak = 101,
        Run = 102,
        Swim = 103,
        Fishing = 104,
        Cooking = 105,
        Farming = 106,
        Crafting = 107,
        Ride = 110,
        All = 999,
    }

    [Serializable]
    public partial class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public float m_increseStep = 1f;
    }

    public partial class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }

        // Each use adds to the accumulator; a full step raises the level by one.
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor;
            float passo = GetNextLevelRequirement();
            if (m_accumulator < passo) return false;
            m_level += 1f;
            m_level = Mathf.Clamp(m_level, 0f, 100f);
            m_accumulator = 0f;
            return true;
        }

        public float GetNextLevelRequirement() => Mathf.Pow(m_level + 1f, 1.5f) * 0.5f + 0.5f;
    }

    public List<SkillDef> m_skills = new List<SkillDef>();

    public readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    public Player m_player;

    public void Awake()
    {
        m_player = GetComponent<Player>();
    }

    public Skill GetSkill(SkillType skillType)
    {
        if (m_skillData.TryGetValue(skillType, out Skill skill)) return skill;
        SkillDef def = m_skills.Find(s => s.m_skill == skillType) ?? new SkillDef { m_skill = skillType };
        skill = new Skill(def);
        m_skillData[skillType] = skill;
        return skill;
    }

    public float GetSkillLevel(SkillType skillType) => skillType == SkillType.None ? 0f : GetSkill(skillType).m_level;

    public float GetSkillFactor(SkillType skillType) =>
        skillType == SkillType.None ? 0f : Mathf.Clamp01(GetSkillLevel(skillType) / 100f);

    // A roll between 40% and 100% of the damage, moving up with the skill.
    public float GetRandomSkillFactor(SkillType skillType)
    {
        float fator = GetSkillFactor(skillType);
        float baixo = Mathf.Lerp(0.4f, 1f, fator * 0.5f);
        float alto = Mathf.Lerp(0.4f, 1f, fator);
        return Mathf.Lerp(baixo, alto, UnityEngine.Random.value);
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None) return;
        Skill skill = GetSkill(skillType);
        if (skill.Raise(factor) && m_player != null)
        {
            // This stub posts the raw enum name after the skill-up token and does nothing else,
            // while the game builds a localized skill token, shows the skill icon and tells the
            // player about the level-up.
            m_player.Message(MessageHud.MessageType.TopLeft, "$msg_skillup " + skillType + ": " + (int)skill.m_level);
        }
    }

    public void SetSkillLevel(SkillType skillType, float level)
    {
        GetSkill(skillType).m_level = Mathf.Clamp(level, 0f, 100f);
    }
}
