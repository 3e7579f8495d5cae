// Stand-in for the game's Attack: one swing or shot of a weapon. Start checks and spends stamina,
// eitr and ammo, then strikes at once: a melee attack hits the characters (and the trees, rocks
// and other destructibles) in its arc and range, a projectile attack fires its burst of
// Projectiles along the attacker's look direction.
using System;
using UnityEngine;

[Serializable]
public partial class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area,
        TriggerProjectile,
    }

    public AttackType m_attackType = AttackType.Horizontal;
    public string m_attackAnimation = "";
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_attackRange = 1.5f;
    public float m_attackAngle = 90f;
    public float m_raiseSkillAmount = 1f;
    public float m_attackDuration = 0.6f;
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public float m_drawStaminaDrain;
    public float m_drawEitrDrain;
    public bool m_requiresReload;
    public float m_reloadTime = 2f;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
    public float m_projectileAccuracy = 10f;
    public float m_projectileAccuracyMin = 20f;
    public AnimationCurve m_drawVelocityCurve;
    public int m_projectiles = 1;
    public float m_attackHitNoise;

    [NonSerialized] public Humanoid m_character;
    [NonSerialized] public ItemDrop.ItemData m_weapon;
    [NonSerialized] public ItemDrop.ItemData m_ammoItem;
    [NonSerialized] public float m_attackDrawPercentage;
    [NonSerialized] public float m_time;

    public Attack Clone() => (Attack)MemberwiseClone();

    public bool Start(Humanoid character, ItemDrop.ItemData weapon, float attackDrawPercentage)
    {
        m_character = character;
        m_weapon = weapon;
        m_attackDrawPercentage = attackDrawPercentage;
        m_time = 0f;
        float stamina = GetAttackStamina();
        if (stamina > 0f && !character.HaveStamina(stamina + 0.1f))
        {
            if (character.IsPlayer()) Hud.instance?.StaminaBarEmptyFlash();
            return false;
        }
        float eitr = GetAttackEitr();
        if (eitr > 0f && !character.HaveEitr(eitr + 0.1f))
        {
            if (character.IsPlayer()) Hud.instance?.EitrBarEmptyFlash();
            return false;
        }
        if (!HaveAmmo(character, weapon)) return false;
        character.UseStamina(stamina);
        character.UseEitr(eitr);
        if (m_attackType == AttackType.Projectile)
        {
            if (!UseAmmo(out m_ammoItem)) return false;
            FireProjectileBurst();
        }
        else
        {
            DoMeleeAttack();
        }
        return true;
    }

    /// <summary>
    /// Start sets m_time to 0, and no method of this stub advances it, whereas the game's Attack
    /// adds the frame time on each update. So here IsDone is true only when m_attackDuration is 0
    /// or less.
    /// </summary>
    public bool IsDone() => m_time >= m_attackDuration;

    public float GetAttackStamina()
    {
        if (m_attackStamina <= 0f) return 0f;
        float skill = m_character != null && m_weapon != null ? m_character.GetSkillFactor(m_weapon.m_shared.m_skillType) : 0f;
        float custo = m_attackStamina * (1f - 0.33f * skill);
        m_character?.GetSEMan().ModifyAttackStaminaUsage(custo, ref custo);
        return custo;
    }

    public float GetAttackEitr() => GetAttackEitr(m_character, m_weapon);

    // The eitr a cast costs the character, a third less at full skill.
    public float GetAttackEitr(Character character, ItemDrop.ItemData weapon)
    {
        if (m_attackEitr <= 0f) return 0f;
        float skill = character != null && weapon != null ? character.GetSkillFactor(weapon.m_shared.m_skillType) : 0f;
        return m_attackEitr * (1f - 0.33f * skill);
    }

    public static ItemDrop.ItemData FindAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return null;
        ItemDrop.ItemData equipada = character.GetAmmoItem();
        if (equipada != null && character.GetInventory().ContainsItem(equipada) && equipada.m_shared.m_ammoType == weapon.m_shared.m_ammoType)
            return equipada;
        return character.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType);
    }

    public static bool HaveAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return true;
        if (FindAmmo(character, weapon) != null) return true;
        character.Message(MessageHud.MessageType.Center, "$msg_outof " + weapon.m_shared.m_ammoType);
        return false;
    }

    // The arrow is taken from the inventory; a weapon without an ammo type needs none.
    public bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        ammoItem = null;
        if (string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType)) return true;
        ammoItem = FindAmmo(m_character, m_weapon);
        if (ammoItem == null) return false;
        return m_character.GetInventory().RemoveItem(ammoItem, 1);
    }

    // The hit every target of this attack takes.
    public HitData MakeHit(ItemDrop.ItemData ammo)
    {
        var hit = new HitData();
        hit.m_toolTier = (short)m_weapon.m_shared.m_toolTier;
        hit.m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier;
        hit.m_backstabBonus = m_weapon.m_shared.m_backstabBonus;
        hit.m_staggerMultiplier = m_staggerMultiplier;
        hit.m_dodgeable = m_weapon.m_shared.m_dodgeable;
        hit.m_blockable = m_weapon.m_shared.m_blockable;
        hit.m_skill = m_weapon.m_shared.m_skillType;
        hit.m_skillRaiseAmount = m_raiseSkillAmount;
        hit.m_skillLevel = m_character.GetSkillFactor(m_weapon.m_shared.m_skillType) * 100f;
        hit.m_itemLevel = (short)m_weapon.m_quality;
        hit.m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
        hit.m_damage = m_weapon.GetDamage();
        if (ammo != null) hit.m_damage.Add(ammo.GetDamage());
        hit.m_damage.Modify(m_damageMultiplier);
        hit.m_damage.Modify(m_character.GetRandomSkillFactor(m_weapon.m_shared.m_skillType));
        hit.SetAttacker(m_character);
        m_character.GetSEMan().ModifyAttack(m_weapon.m_shared.m_skillType, ref hit);
        return hit;
    }

    // Every character in front, within range and arc, that is on the other side.
    public void DoMeleeAttack()
    {
        HitData modelo = MakeHit(null);
        Vector3 origem = m_character.transform.position;
        Vector3 frente = m_character.GetLookDir();
        frente.y = 0f;
        if (frente.sqrMagnitude < 0.0001f) frente = Vector3.forward;
        frente.Normalize();
        int acertos = 0;
        foreach (Character alvo in Character.GetAllCharacters().ToArray())
        {
            if (alvo == null || alvo == m_character || alvo.IsDead() || alvo.IsPlayer() == m_character.IsPlayer()) continue;
            Vector3 para = alvo.transform.position - origem;
            para.y = 0f;
            if (para.magnitude > m_attackRange + 0.5f) continue;
            if (para.sqrMagnitude > 0.0001f && Vector3.Angle(frente, para) > m_attackAngle * 0.5f) continue;
            HitData hit = modelo.Clone();
            hit.m_point = alvo.GetCenterPoint();
            hit.m_dir = para.sqrMagnitude > 0.0001f ? para.normalized : frente;
            alvo.Damage(hit);
            acertos++;
        }
        // Trees, logs, rocks and other destructibles in the arc take the hit too.
        foreach (MonoBehaviour peca in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (peca is not IDestructible destrutivel) continue;
            Vector3 para = peca.transform.position - origem;
            para.y = 0f;
            if (para.magnitude > m_attackRange + 0.5f) continue;
            if (para.sqrMagnitude > 0.0001f && Vector3.Angle(frente, para) > m_attackAngle * 0.5f) continue;
            HitData hit = modelo.Clone();
            hit.m_point = peca.transform.position + Vector3.up;
            hit.m_dir = para.sqrMagnitude > 0.0001f ? para.normalized : frente;
            destrutivel.Damage(hit);
            acertos++;
        }
        if (acertos > 0) m_character.RaiseSkill(m_weapon.m_shared.m_skillType, m_raiseSkillAmount);
    }

    // The burst: m_projectiles projectiles leave the attacker along its look direction.
    public void FireProjectileBurst()
    {
        ItemDrop.ItemData ammo = m_ammoItem;
        GameObject prefab = m_attackProjectile;
        if (ammo != null && ammo.m_shared.m_attack.m_attackProjectile != null) prefab = ammo.m_shared.m_attack.m_attackProjectile;
        if (prefab == null) return;
        HitData modelo = MakeHit(ammo);
        modelo.m_ranged = true;
        Vector3 direcao = m_character.GetLookDir();
        Vector3 origem = m_character.GetCenterPoint() + direcao * 0.5f;
        float precisao = m_bowDraw ? Mathf.Lerp(m_projectileAccuracyMin, m_projectileAccuracy, m_attackDrawPercentage) : m_projectileAccuracy;
        float velocidade = m_bowDraw ? Mathf.Lerp(m_projectileVelMin, m_projectileVel, m_attackDrawPercentage) : m_projectileVel;
        for (int i = 0; i < m_projectiles; i++)
        {
            Quaternion desvio = Quaternion.Euler(UnityEngine.Random.Range(-precisao, precisao) * 0.1f, UnityEngine.Random.Range(-precisao, precisao) * 0.1f, 0f);
            Vector3 dir = desvio * direcao;
            GameObject go = UnityEngine.Object.Instantiate(prefab, origem, Quaternion.LookRotation(dir));
            Projectile projetil = go.GetComponent<Projectile>();
            if (projetil != null) projetil.Setup(m_character, dir * velocidade, m_attackHitNoise, modelo.Clone(), m_weapon, ammo);
        }
    }
}
