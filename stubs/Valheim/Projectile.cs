// Stand-in for the game's Projectile: set up by Attack with the attacker's hit, it flies each
// physics step (gravity, quadratic drag), casts along its path by distance and, on the first
// collider that is not its owner's, hits: the character (or everyone within m_aoe) takes the
// damage, the owner's skill rises, and the projectile leaves the world.
using System.Collections.Generic;
using UnityEngine;

public partial class Projectile : MonoBehaviour
{
    public static int s_rayMaskSolids = Physics.DefaultRaycastLayers;

    public HitData.DamageTypes m_damage;
    public float m_aoe;
    public bool m_dodgeable;
    public bool m_blockable;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public float m_healthReturn;
    public float m_ttl = 4f;
    public float m_gravity;
    public float m_drag;
    public float m_rayRadius;
    public float m_hitNoise = 50f;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_hitWaterEffects = new EffectList();
    public float m_raiseSkillAmount = 1f;
    public Skills.SkillType m_skill;

    public ZNetView m_nview;
    public Vector3 m_vel = Vector3.zero;
    public Character m_owner;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammo;
    public HitData m_originalHitData;
    public bool m_didHit;
    public Vector3 m_startPoint;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_ammo = ammo;
        m_weapon = item;
        if (hitNoise >= 0f) m_hitNoise = hitNoise;
        if (hitData != null)
        {
            m_originalHitData = hitData;
            m_damage = hitData.m_damage;
            m_blockable = hitData.m_blockable;
            m_dodgeable = hitData.m_dodgeable;
            m_attackForce = hitData.m_pushForce;
            m_backstabBonus = hitData.m_backstabBonus;
            m_healthReturn = hitData.m_healthReturn;
            m_skill = hitData.m_skill;
            m_raiseSkillAmount = hitData.m_skillRaiseAmount;
        }
        m_startPoint = transform.position;
        if (velocity.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(velocity);
    }

    public void FixedUpdate()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_didHit) return;
        float dt = Time.fixedDeltaTime;
        m_ttl -= dt;
        if (m_ttl <= 0f)
        {
            Sumir();
            return;
        }
        Vector3 antes = transform.position;
        m_vel += Vector3.down * (m_gravity * dt);
        if (m_drag > 0f && m_vel.sqrMagnitude > 0f) m_vel -= m_vel.normalized * (m_vel.sqrMagnitude * m_drag * dt);
        Vector3 depois = antes + m_vel * dt;
        Vector3 passo = depois - antes;
        float distancia = passo.magnitude;
        if (distancia > 0f)
        {
            RaycastHit[] acertos = Physics.SphereCastAll(antes, m_rayRadius, passo / distancia, distancia, s_rayMaskSolids, QueryTriggerInteraction.UseGlobal);
            System.Array.Sort(acertos, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit acerto in acertos)
            {
                if (acerto.collider == null || EhDoDono(acerto.collider)) continue;
                Character alvo = acerto.collider.GetComponentInParent<Character>();
                if (alvo != null && alvo.IsDead()) continue;
                transform.position = acerto.point;
                OnHit(acerto.collider, acerto.point, false, acerto.normal);
                return;
            }
        }
        transform.position = depois;
        if (m_vel.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(m_vel);
    }

    private bool EhDoDono(Collider collider) =>
        m_owner != null && collider.GetComponentInParent<Character>() == m_owner;

    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        GameObject objeto = collider != null ? FindHitObject(collider) : null;
        m_didHit = true;
        transform.position = hitPoint;
        bool acertouAlguem = false;
        if (water)
        {
            m_hitWaterEffects.Create(hitPoint, Quaternion.identity);
        }
        else if (m_aoe > 0f)
        {
            var feridos = new HashSet<Character>();
            foreach (Collider c in Physics.OverlapSphere(hitPoint, m_aoe, s_rayMaskSolids))
            {
                Character alvo = FindHitObject(c).GetComponent<Character>();
                if (alvo == null || alvo == m_owner || alvo.IsDead() || !feridos.Add(alvo)) continue;
                if (Ferir(alvo, hitPoint)) acertouAlguem = true;
            }
        }
        else if (objeto != null)
        {
            // In this stub only a Character can take damage; in the game, Projectile also damages
            // other IDestructible objects it hits, such as buildings and trees.
            Character alvo = objeto.GetComponent<Character>();
            if (alvo != null && alvo != m_owner && !alvo.IsDead()) acertouAlguem = Ferir(alvo, hitPoint);
        }
        if (!water) m_hitEffects.Create(hitPoint, Quaternion.identity);
        if (acertouAlguem && m_owner != null) m_owner.RaiseSkill(m_skill, m_raiseSkillAmount);
        Sumir();
    }

    private bool Ferir(Character alvo, Vector3 hitPoint)
    {
        var hit = new HitData
        {
            m_damage = m_damage,
            m_pushForce = m_attackForce,
            m_backstabBonus = m_backstabBonus,
            m_ranged = true,
            m_dodgeable = m_dodgeable,
            m_blockable = m_blockable,
            m_skill = m_skill,
            m_skillRaiseAmount = m_raiseSkillAmount,
            m_healthReturn = m_healthReturn,
            m_point = hitPoint,
            m_dir = m_vel.sqrMagnitude > 0.0001f ? m_vel.normalized : transform.forward,
            m_hitType = m_owner != null && m_owner.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
        };
        if (m_originalHitData != null)
        {
            hit.m_toolTier = m_originalHitData.m_toolTier;
            hit.m_skillLevel = m_originalHitData.m_skillLevel;
            hit.m_itemLevel = m_originalHitData.m_itemLevel;
        }
        hit.SetAttacker(m_owner);
        alvo.Damage(hit);
        return true;
    }

    private void Sumir()
    {
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    // The object a collider belongs to: the character or item above it, else its own object.
    public static GameObject FindHitObject(Collider collider)
    {
        Character personagem = collider.GetComponentInParent<Character>();
        if (personagem != null) return personagem.gameObject;
        ZNetView view = collider.GetComponentInParent<ZNetView>();
        return view != null ? view.gameObject : collider.gameObject;
    }
}
