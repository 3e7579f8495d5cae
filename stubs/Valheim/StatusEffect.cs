// Stand-in for the game's status effects: StatusEffect (name, icon, time to live counted per
// frame by SEMan), SE_Stats (speed and attack modifiers), SE_Burning and SE_Poison (damage over
// time), SE_Rested (rest time from comfort) and SE_Shield (absorbs damage until it breaks).
using System;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public string m_tooltip = "";
    public string m_startMessage = "";
    public string m_stopMessage = "";
    public float m_ttl;

    public Character m_character;
    public float m_time;
    public int m_nameHash;

    public StatusEffect Clone()
    {
        StatusEffect copia = Instantiate(this);
        copia.name = name;
        copia.m_nameHash = NameHash();
        return copia;
    }

    public int NameHash()
    {
        if (m_nameHash == 0) m_nameHash = name.GetStableHashCode();
        return m_nameHash;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        // The message always goes to the center here and no start effects are played; the game's
        // status effects take the message type from a field and trigger their start effects in
        // Setup.
        if (!string.IsNullOrEmpty(m_startMessage)) m_character.Message(MessageHud.MessageType.Center, m_startMessage);
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public virtual void ResetTime()
    {
        m_time = 0f;
    }

    public virtual void Stop()
    {
        if (!string.IsNullOrEmpty(m_stopMessage) && m_character != null)
            m_character.Message(MessageHud.MessageType.TopLeft, m_stopMessage);
    }

    public float GetRemaningTime() => m_ttl - m_time;

    public virtual string GetIconText() => m_ttl > 0f ? GetTimeString(m_ttl - m_time) : "";

    // Hooks SEMan passes to every active effect; the plain effect changes nothing.
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { }
    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyEitrRegen(ref float eitrMultiplier) { }
    public virtual void ModifyStaminaRegen(ref float staminaMultiplier) { }
    public virtual void ModifyHealthRegen(ref float regenMultiplier) { }
    public virtual void ModifySpeed(float baseSpeed, ref float speed) { }
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyDamageMods(ref HitData.DamageModifiers modifiers) { }
    public virtual void OnDamaged(HitData hit, Character attacker) { }

    // "1:05" below an hour, "1:02:05" above.
    public static string GetTimeString(float time, bool sufix = false, bool alwaysShowMinutes = false)
    {
        if (time <= 0f) return "";
        int total = Mathf.CeilToInt(time);
        int horas = total / 3600;
        int minutos = total / 60 % 60;
        int segundos = total % 60;
        if (horas > 0) return $"{horas}:{minutos:00}:{segundos:00}";
        if (minutos > 0 || alwaysShowMinutes) return $"{minutos}:{segundos:00}";
        return sufix ? segundos + "s" : segundos.ToString();
    }
}

public partial class SE_Stats : StatusEffect
{
    public float m_speedModifier;
    public float m_jumpStaminaUseModifier;
    public float m_runStaminaDrainModifier;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public float m_healthRegenMultiplier = 1f;
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;

    public override void ModifySpeed(float baseSpeed, ref float speed)
    {
        speed += baseSpeed * m_speedModifier;
    }

    public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
        drain += baseDrain * m_runStaminaDrainModifier;
    }

    public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_jumpStaminaUseModifier;
    }

    public override void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        staminaMultiplier *= m_staminaRegenMultiplier;
    }

    public override void ModifyEitrRegen(ref float eitrMultiplier)
    {
        eitrMultiplier *= m_eitrRegenMultiplier;
    }

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        regenMultiplier *= m_healthRegenMultiplier;
    }

    // The attack damage of the chosen skill (or of all) is multiplied.
    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        if (m_modifyAttackSkill == Skills.SkillType.None) return;
        if (m_modifyAttackSkill == Skills.SkillType.All || m_modifyAttackSkill == skill)
            hitData.m_damage.Modify(m_damageModifier);
    }
}

// Fire over time: every interval, a share of the fire damage still to deal.
public partial class SE_Burning : SE_Stats
{
    public float m_damageInterval = 1f;
    public HitData.DamageTypes m_damage;
    public float m_totalDamage;
    public float m_timer;
    public float m_damageLeft;

    public SE_Burning()
    {
        m_ttl = 5f;
    }

    // The fire still to deal is spread over the effect's time, one share per interval.
    public bool AddFireDamage(float damage)
    {
        if (damage <= 0f) return false;
        m_damageLeft += damage;
        m_totalDamage = m_damageLeft;
        m_damage.m_fire = m_damageLeft / Mathf.Max(1f, m_ttl / m_damageInterval);
        m_time = 0f;
        return true;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_timer += dt;
        while (m_timer >= m_damageInterval && m_damageLeft > 0f && m_character != null && !m_character.IsDead())
        {
            m_timer -= m_damageInterval;
            float parte = Mathf.Min(m_damageLeft, m_damage.m_fire);
            m_damageLeft -= parte;
            var hit = new HitData { m_point = m_character.GetCenterPoint(), m_hitType = HitData.HitType.Burning };
            hit.m_damage.m_fire = parte;
            m_character.ApplyDamage(hit, true, false);
        }
    }

    public override bool IsDone() => m_damageLeft <= 0f || base.IsDone();
}

// Poison over time: the damage left is dealt a share at each interval.
public partial class SE_Poison : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_baseTTL = 2f;
    public float m_TTLPerDamagePlayer = 2f;
    public float m_TTLPerDamage = 2f;
    public float m_TTLPower = 0.5f;
    public float m_timer;
    public float m_damageLeft;
    public float m_damagePerHit;

    public void AddDamage(float damage)
    {
        if (damage < m_damageLeft) return;
        m_damageLeft = damage;
        float porDano = m_character != null && m_character.IsPlayer() ? m_TTLPerDamagePlayer : m_TTLPerDamage;
        m_ttl = m_baseTTL + Mathf.Pow(m_damageLeft * porDano, m_TTLPower);
        int vezes = Mathf.Max(1, (int)(m_ttl / m_damageInterval));
        m_damagePerHit = m_damageLeft / vezes;
        m_time = 0f;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_timer += dt;
        while (m_timer >= m_damageInterval && m_damageLeft > 0f && m_character != null && !m_character.IsDead())
        {
            m_timer -= m_damageInterval;
            float parte = Mathf.Min(m_damageLeft, m_damagePerHit);
            m_damageLeft -= parte;
            var hit = new HitData { m_point = m_character.GetCenterPoint(), m_hitType = HitData.HitType.Poisoned };
            hit.m_damage.m_damage = parte;
            m_character.ApplyDamage(hit, true, false);
        }
    }

    public override bool IsDone() => m_damageLeft <= 0f || base.IsDone();
}

public partial class SE_Rested : SE_Stats
{
    public float m_baseTTL = 300f;
    public float m_TTLPerComfortLevel = 60f;

    public override void Setup(Character character)
    {
        base.Setup(character);
        UpdateTTL();
    }

    public override void ResetTime()
    {
        UpdateTTL();
    }

    // The rest lasts longer with more comfort; it only ever grows.
    public void UpdateTTL()
    {
        int conforto = m_character is Player player ? player.GetComfortLevel() : 1;
        float ttl = m_baseTTL + (conforto - 1) * m_TTLPerComfortLevel;
        if (ttl > m_ttl - m_time)
        {
            m_ttl = ttl;
            m_time = 0f;
        }
    }
}

// Takes the damage of the hits until the absorbed total is reached, then breaks.
public partial class SE_Shield : StatusEffect
{
    public float m_absorbDamage = 100f;
    public float m_totalAbsorbDamage;
    public float m_damage;
    public Skills.SkillType m_levelUpSkillOnBreak;
    public float m_levelUpSkillFactor = 1f;

    public override void Setup(Character character)
    {
        base.Setup(character);
        if (m_totalAbsorbDamage <= 0f) m_totalAbsorbDamage = m_absorbDamage;
    }

    public override void OnDamaged(HitData hit, Character attacker)
    {
        float total = hit.GetTotalDamage();
        m_damage += total;
        hit.ApplyModifier(0f);
        if (m_damage > m_totalAbsorbDamage)
        {
            // The part above the shield goes through.
            hit.m_damage.m_damage = m_damage - m_totalAbsorbDamage;
            m_time = m_ttl + 1f;
            if (m_levelUpSkillOnBreak != Skills.SkillType.None && attacker != null && m_character != null)
                m_character.RaiseSkill(m_levelUpSkillOnBreak, m_levelUpSkillFactor);
        }
    }

    public override bool IsDone() => m_damage > m_totalAbsorbDamage || base.IsDone();

    public override string GetIconText() => Mathf.CeilToInt(Mathf.Max(0f, m_totalAbsorbDamage - m_damage)).ToString();
}
