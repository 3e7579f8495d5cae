// Stand-in for the game's Character: every creature and player. Health lives in its ZDO; a hit
// goes Damage -> RPC_Damage (through its ZNetView, on this machine) -> block (Humanoid) ->
// resistances -> ApplyDamage, and at 0 health OnDeath drops the loot (CharacterDrop) and
// destroys the creature. Fire and poison hurt over time through their status effects.
using System.Collections.Generic;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Demon,
        MountainMonsters,
        SeaMonsters,
        PlainsMonsters,
        Boss,
        MistlandsMonsters,
        Dverger,
        PlayerSpawned,
        TrainingDummy,
    }

    public static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;
    public float m_health = 10f;
    public HitData.DamageModifiers m_damageModifiers;
    public bool m_staggerWhenBlocked = true;
    public bool m_tamed;
    public int m_level = 1;
    public float m_walkSpeed = 2f;
    public float m_runSpeed = 7f;
    public float m_height = 1.8f;
    public GameObject m_visual;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();

    public ZNetView m_nview;
    public SEMan m_seman;
    public ZSyncAnimation m_zanim;
    public Animator m_animator;
    public BaseAI m_baseAI;
    public CharacterAnimEvent m_animEvent;
    public Vector3 m_moveDir = Vector3.zero;
    public Vector3 m_lookDir = Vector3.zero;
    public bool m_dead;
    public float m_staggerTimer;
    public HitData m_lastHit;

    public virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_animator = GetComponentInChildren<Animator>();
        m_baseAI = GetComponent<BaseAI>();
        m_animEvent = GetComponentInChildren<CharacterAnimEvent>();
        m_seman = new SEMan(this, m_nview);
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
        SetupMaxHealth();
    }

    public virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static List<Character> GetAllCharacters() => s_characters;

    public virtual void FixedUpdate()
    {
        // In this stub FixedUpdate only ticks status effects and the stagger timer, whereas the
        // game's also drives the character's movement and physics.
        if (m_nview == null || !m_nview.IsValid()) return;
        float dt = Time.fixedDeltaTime;
        m_seman.Update(dt);
        if (m_staggerTimer > 0f) m_staggerTimer -= dt;
    }

    // The level's health: each star adds the base health again.
    public virtual void SetupMaxHealth()
    {
        SetMaxHealth(m_health * GetLevel());
    }

    public int GetLevel() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt(ZDOVars.s_level, m_level) : m_level;

    public void SetLevel(int level)
    {
        if (level < 1) return;
        m_level = level;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_level, level);
        SetupMaxHealth();
        SetHealth(GetMaxHealth());
    }

    public string GetHoverName() => Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;

    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;

    public SEMan GetSEMan() => m_seman;
    public BaseAI GetBaseAI() => m_baseAI;

    public virtual bool IsPlayer() => false;
    public bool IsBoss() => m_boss;
    public bool IsTamed() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetBool(ZDOVars.s_tamed, m_tamed) : m_tamed;
    public virtual bool IsDead() => m_dead;
    /// <summary>
    /// In this stub IsOnGround is always true and IsSwimming always false, whereas the game checks
    /// ground contact and water depth for them.
    /// </summary>
    public bool IsOnGround() => true;
    public bool IsSwimming() => false;
    public virtual bool IsSitting() => false;
    public virtual bool IsCrouching() => false;
    public virtual bool IsAttached() => false;
    public virtual bool InAttack() => false;
    public virtual bool InDodge() => false;
    public virtual bool IsBlocking() => false;
    public bool IsStaggering() => m_staggerTimer > 0f;

    public Vector3 GetCenterPoint() => transform.position + Vector3.up * (m_height * 0.5f);
    public Vector3 GetTopPoint() => transform.position + Vector3.up * m_height;
    public Vector3 GetLookDir() => m_lookDir.sqrMagnitude > 0.0001f ? m_lookDir.normalized : transform.forward;

    public void SetLookDir(Vector3 dir)
    {
        if (dir.sqrMagnitude < 0.0001f) return;
        m_lookDir = dir.normalized;
        Vector3 plano = new Vector3(dir.x, 0f, dir.z);
        if (plano.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(plano.normalized);
    }

    // ---- Health ----
    public float GetHealth() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, GetMaxHealth()) : GetMaxHealth();

    public void SetHealth(float health)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.GetZDO().Set(ZDOVars.s_health, Mathf.Clamp(health, 0f, GetMaxHealth()));
    }

    public float GetMaxHealth() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_maxHealth, m_health) : m_health;

    public void SetMaxHealth(float health)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.GetZDO().Set(ZDOVars.s_maxHealth, health);
        if (GetHealth() > health) SetHealth(health);
    }

    public float GetHealthPercentage() => GetMaxHealth() > 0f ? GetHealth() / GetMaxHealth() : 0f;

    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || IsDead()) return;
        float antes = GetHealth();
        SetHealth(Mathf.Min(antes + hp, GetMaxHealth()));
        if (showText && GetHealth() > antes) DamageText.instance?.ShowText(DamageText.TextType.Heal, GetTopPoint(), GetHealth() - antes, IsPlayer());
    }

    // ---- Damage ----
    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
    }

    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_nview == null || !m_nview.IsOwner() || IsDead() || GetHealth() <= 0f) return;
        Character attacker = hit.GetAttacker();
        // Who hurt a creature is kept in its ZDO, so that the kill pays them.
        if (!IsPlayer() && attacker is Player jogador)
        {
            string chave = ZDOVars.s_attackers.ToString() + jogador.GetPlayerName();
            ZDO zdo = m_nview.GetZDO();
            if (!zdo.GetBool(chave))
            {
                zdo.Set(chave, true);
                zdo.Set(ZDOVars.s_attackers, zdo.GetInt(ZDOVars.s_attackers) + 1);
            }
        }
        m_lastHit = hit;
        if (hit.m_blockable && BlockAttack(hit, attacker) && hit.GetTotalDamage() <= 0f) return;
        m_seman.OnDamaged(hit, attacker);
        hit.ApplyResistance(GetDamageModifiers(), out HitData.DamageModifier mod);
        // Fire and poison hurt over time through their status effects.
        float fogo = hit.m_damage.m_fire;
        float veneno = hit.m_damage.m_poison;
        hit.m_damage.m_fire = 0f;
        hit.m_damage.m_poison = 0f;
        ApplyDamage(hit, true, true, mod);
        if (IsDead()) return;
        if (fogo > 0f && m_seman.AddStatusEffect(SEMan.s_statusEffectBurning, true) is SE_Burning queimadura)
            queimadura.AddFireDamage(fogo);
        if (veneno > 0f && m_seman.AddStatusEffect(SEMan.s_statusEffectPoison, true) is SE_Poison envenenado)
            envenenado.AddDamage(veneno);
        if (hit.m_staggerMultiplier > 0f && hit.GetTotalDamage() > GetMaxHealth() * 0.4f / hit.m_staggerMultiplier)
            Stagger(hit.m_dir);
    }

    // Humanoids block; other characters never do.
    public virtual bool BlockAttack(HitData hit, Character attacker) => false;

    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (IsDead() || m_nview == null || !m_nview.IsValid()) return;
        float total = hit.GetTotalDamage();
        if (showDamageText && total > 0f) DamageText.instance?.ShowText(mod, hit.m_point, total, IsPlayer());
        if (total <= 0f) return;
        float vida = GetHealth() - total;
        SetHealth(vida);
        if (triggerEffects) m_hitEffects.Create(hit.m_point, Quaternion.identity, transform);
        if (vida <= 0f) OnDeath();
    }

    public HitData.DamageModifiers GetDamageModifiers()
    {
        HitData.DamageModifiers mods = m_damageModifiers;
        m_seman.ApplyDamageMods(ref mods);
        return mods;
    }

    public void Stagger(Vector3 forceDirection)
    {
        m_staggerTimer = 1f;
        if (this is Humanoid humano) humano.m_currentAttack = null;
    }

    // At 0 health: the loot falls and the creature leaves the world.
    public virtual void OnDeath()
    {
        if (m_dead) return;
        m_dead = true;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_dead, true);
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        CharacterDrop drop = GetComponent<CharacterDrop>();
        if (drop != null) drop.OnDeath();
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    // ---- What players override ----
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool notifyInCenter = false) { }
    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;
    public virtual float GetRandomSkillFactor(Skills.SkillType skill) => Mathf.Lerp(0.75f, 1f, Random.value);
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }
    public virtual bool HaveStamina(float amount = 0f) => true;
    public virtual void UseStamina(float stamina) { }
    public virtual bool HaveEitr(float amount = 0f) => true;
    public virtual void UseEitr(float eitr) { }
}
