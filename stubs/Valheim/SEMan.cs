// Stand-in for the game's SEMan: the status effects on one character. Effects are cloned from
// ObjectDB by name hash, their time runs each frame and they leave when done; the Modify* hooks
// pass the character's numbers through every active effect.
using System.Collections.Generic;
using UnityEngine;

public partial class SEMan
{
    public static readonly int s_statusEffectCold = "Cold".GetStableHashCode();
    public static readonly int s_statusEffectFreezing = "Freezing".GetStableHashCode();
    public static readonly int s_statusEffectBurning = "Burning".GetStableHashCode();
    public static readonly int s_statusEffectPoison = "Poison".GetStableHashCode();

    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public readonly List<StatusEffect> m_removeStatusEffects = new List<StatusEffect>();
    public Character m_character;
    /// <summary>
    /// This stub only stores the view: effects are added, updated and removed on this object alone,
    /// while the game's SEMan uses the view to pass adds from a non-owner on to the owner by a
    /// network call.
    /// </summary>
    public ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    // Time runs for every effect; the finished ones stop and leave.
    public void Update(float dt)
    {
        foreach (StatusEffect efeito in m_statusEffects.ToArray())
        {
            efeito.UpdateStatusEffect(dt);
            if (efeito.IsDone()) m_removeStatusEffects.Add(efeito);
        }
        foreach (StatusEffect efeito in m_removeStatusEffects)
        {
            efeito.Stop();
            m_statusEffects.Remove(efeito);
            Object.Destroy(efeito);
        }
        m_removeStatusEffects.Clear();
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short statusEffectLevel = -1)
    {
        if (nameHash == 0) return null;
        StatusEffect atual = GetStatusEffect(nameHash);
        if (atual != null)
        {
            if (resetTime) atual.ResetTime();
            return atual;
        }
        StatusEffect modelo = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return modelo == null ? null : AddStatusEffect(modelo, false, itemLevel, skillLevel);
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        if (statusEffect == null || m_character == null) return null;
        StatusEffect atual = GetStatusEffect(statusEffect.NameHash());
        if (atual != null)
        {
            if (resetTime) atual.ResetTime();
            return atual;
        }
        StatusEffect novo = statusEffect.Clone();
        m_statusEffects.Add(novo);
        novo.Setup(m_character);
        return novo;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect efeito = GetStatusEffect(nameHash);
        if (efeito == null) return false;
        return RemoveStatusEffect(efeito, quiet);
    }

    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (se == null || !m_statusEffects.Remove(se)) return false;
        if (!quiet) se.Stop();
        Object.Destroy(se);
        return true;
    }

    public void RemoveAllStatusEffects(bool quiet = false)
    {
        foreach (StatusEffect efeito in m_statusEffects.ToArray()) RemoveStatusEffect(efeito, quiet);
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect efeito in m_statusEffects)
            if (efeito != null && efeito.NameHash() == nameHash) return efeito;
        return null;
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        effects.Clear();
        foreach (StatusEffect efeito in m_statusEffects)
            if (efeito.m_icon != null) effects.Add(efeito);
    }

    public void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir, bool minZero = true)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyRunStaminaDrain(baseDrain, ref drain, dir);
        if (minZero && drain < 0f) drain = 0f;
    }

    public void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse, bool minZero = true)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyJumpStaminaUsage(baseStaminaUse, ref staminaUse);
        if (minZero && staminaUse < 0f) staminaUse = 0f;
    }

    public void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse, bool minZero = true)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyBlockStaminaUsage(baseStaminaUse, ref staminaUse);
        if (minZero && staminaUse < 0f) staminaUse = 0f;
    }

    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse, bool minZero = true)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse);
        if (minZero && staminaUse < 0f) staminaUse = 0f;
    }

    public void ModifyEitrRegen(ref float eitrMultiplier)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyEitrRegen(ref eitrMultiplier);
    }

    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyStaminaRegen(ref staminaMultiplier);
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyHealthRegen(ref regenMultiplier);
    }

    public void ApplyStatusEffectSpeedMods(ref float speed, Vector3 dir)
    {
        float baseSpeed = speed;
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifySpeed(baseSpeed, ref speed);
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyAttack(skill, ref hitData);
    }

    public void ApplyDamageMods(ref HitData.DamageModifiers mods)
    {
        foreach (StatusEffect efeito in m_statusEffects) efeito.ModifyDamageMods(ref mods);
    }

    public void OnDamaged(HitData hit, Character attacker)
    {
        foreach (StatusEffect efeito in m_statusEffects.ToArray()) efeito.OnDamaged(hit, attacker);
    }
}
