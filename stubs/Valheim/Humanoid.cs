// Stand-in for the game's Humanoid: a character with an inventory and hands. It equips and
// unequips items (right, left, ammo, armour), starts attacks with the current weapon, blocks
// with its shield or weapon (a parry in the first 0.25 s of the block) and draws bows.
using UnityEngine;

public partial class Humanoid : Character
{
    public float m_blockStaminaDrain = 10f;
    public ItemDrop m_unarmedWeapon;
    public EffectList m_blockEffects = new EffectList();
    public EffectList m_perfectBlockEffect = new EffectList();
    public EffectList m_equipEffects = new EffectList();

    public Inventory m_inventory;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_ammoItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_hiddenRightItem;
    public ItemDrop.ItemData m_hiddenLeftItem;
    public VisEquipment m_visEquipment;
    public Attack m_currentAttack;
    public Attack m_previousAttack;
    public bool m_blocking;
    public float m_blockTimer = -1f;
    public float m_attackDrawTime;
    public float m_timeSinceLastAttack = 999f;

    public override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_visEquipment = GetComponent<VisEquipment>();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        float dt = Time.fixedDeltaTime;
        m_timeSinceLastAttack += dt;
        if (m_currentAttack != null)
        {
            // The attack runs on the animation's clock, so the animator's speed scales it.
            m_currentAttack.m_time += dt * (m_animator != null ? m_animator.speed : 1f);
            if (m_currentAttack.IsDone()) m_currentAttack = null;
        }
        if (m_blocking) m_blockTimer = m_blockTimer < 0f ? 0f : m_blockTimer + dt;
        else m_blockTimer = -1f;
    }

    public Inventory GetInventory() => m_inventory;

    // ---- Equipment ----
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return false;
        if (!m_inventory.ContainsItem(item)) return false;
        if (IsItemEquiped(item)) return true;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
                if (m_rightItem != null) UnequipItem(m_rightItem, false);
                if (m_leftItem != null && m_leftItem.IsTwoHanded()) UnequipItem(m_leftItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                if (m_leftItem != null) UnequipItem(m_leftItem, false);
                if (m_rightItem != null && m_rightItem.IsTwoHanded()) UnequipItem(m_rightItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                if (m_rightItem != null) UnequipItem(m_rightItem, false);
                if (m_leftItem != null) UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                if (m_rightItem != null) UnequipItem(m_rightItem, false);
                if (m_leftItem != null) UnequipItem(m_leftItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Ammo:
                if (m_ammoItem != null) UnequipItem(m_ammoItem, false);
                m_ammoItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet:
                if (m_helmetItem != null) UnequipItem(m_helmetItem, false);
                m_helmetItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                if (m_chestItem != null) UnequipItem(m_chestItem, false);
                m_chestItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                if (m_legItem != null) UnequipItem(m_legItem, false);
                m_legItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                if (m_shoulderItem != null) UnequipItem(m_shoulderItem, false);
                m_shoulderItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Utility:
                if (m_utilityItem != null) UnequipItem(m_utilityItem, false);
                m_utilityItem = item;
                break;
            default:
                return false;
        }
        item.m_equipped = true;
        SetupEquipment();
        if (triggerEquipEffects) m_equipEffects.Create(transform.position, Quaternion.identity);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_hiddenRightItem == item) m_hiddenRightItem = null;
        if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
        if (m_rightItem == item) m_rightItem = null;
        else if (m_leftItem == item) m_leftItem = null;
        else if (m_ammoItem == item) m_ammoItem = null;
        else if (m_helmetItem == item) m_helmetItem = null;
        else if (m_chestItem == item) m_chestItem = null;
        else if (m_legItem == item) m_legItem = null;
        else if (m_shoulderItem == item) m_shoulderItem = null;
        else if (m_utilityItem == item) m_utilityItem = null;
        else return;
        item.m_equipped = false;
        SetupEquipment();
        if (triggerEquipEffects) m_equipEffects.Create(transform.position, Quaternion.identity);
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) =>
        item != null && (item == m_rightItem || item == m_leftItem || item == m_ammoItem || item == m_helmetItem
                         || item == m_chestItem || item == m_legItem || item == m_shoulderItem || item == m_utilityItem);

    // Equipped items are equipped, others are equipped: a use of an item from the inventory.
    public bool ToggleEquipped(ItemDrop.ItemData item)
    {
        if (!item.IsEquipable()) return false;
        if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
        return true;
    }

    // The hands show what is held.
    public void SetupEquipment()
    {
        if (m_visEquipment == null) return;
        m_visEquipment.SetRightItem(m_rightItem != null && m_rightItem.m_dropPrefab != null ? m_rightItem.m_dropPrefab.name : "");
        m_visEquipment.SetLeftItem(m_leftItem != null && m_leftItem.m_dropPrefab != null ? m_leftItem.m_dropPrefab.name : "", 0);
    }

    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return m_leftItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    public ItemDrop.ItemData GetCurrentBlocker()
    {
        if (m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield) return m_leftItem;
        return GetCurrentWeapon();
    }

    // ---- Attack ----
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || IsDead() || IsStaggering()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null) return false;
        if (secondaryAttack && !weapon.HaveSecondaryAttack()) return false;
        Attack modelo = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (modelo == null) return false;
        Attack attack = modelo.Clone();
        // A bow drawn by hand shoots with its draw; a shot without drawing goes at full draw.
        float puxada = attack.m_bowDraw ? (IsDrawingBow() ? GetAttackDrawPercentage() : 1f) : 0f;
        m_currentAttack = attack;
        if (!attack.Start(this, weapon, puxada))
        {
            m_currentAttack = null;
            return false;
        }
        m_previousAttack = attack;
        m_timeSinceLastAttack = 0f;
        return true;
    }

    public override bool InAttack() => m_currentAttack != null;

    public bool IsDrawingBow()
    {
        if (m_attackDrawTime <= 0f) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        return weapon != null && weapon.m_shared.m_attack != null && weapon.m_shared.m_attack.m_bowDraw;
    }

    // How far the bow is drawn, from 0 to 1.
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || weapon.m_shared.m_attack == null || !weapon.m_shared.m_attack.m_bowDraw || m_attackDrawTime <= 0f) return 0f;
        float duracao = weapon.m_shared.m_attack.m_drawDurationMin;
        if (duracao <= 0f) return 1f;
        float skill = GetSkillFactor(weapon.m_shared.m_skillType);
        return Mathf.Clamp01(m_attackDrawTime / Mathf.Lerp(duracao, duracao * 0.2f, skill));
    }

    // ---- Block ----
    public override bool IsBlocking() => m_blocking && !InAttack() && GetCurrentBlocker() != null;

    public override bool BlockAttack(HitData hit, Character attacker)
    {
        if (!IsBlocking()) return false;
        // A hit from behind is not blocked.
        if (Vector3.Dot(hit.m_dir, GetLookDir()) > 0.5f) return false;
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null) return false;
        bool parry = blocker.m_shared.m_timedBlockBonus > 1f && m_blockTimer != -1f && m_blockTimer < 0.25f;
        float skill = GetSkillFactor(Skills.SkillType.Blocking);
        float blockPower = blocker.GetBlockPower(skill);
        if (parry) blockPower *= blocker.m_shared.m_timedBlockBonus;
        float bloqueavel = hit.GetTotalBlockableDamage();
        float stamina = m_blockStaminaDrain * Mathf.Clamp01(bloqueavel / Mathf.Max(1f, blockPower));
        m_seman.ModifyBlockStaminaUsage(m_blockStaminaDrain, ref stamina);
        UseStamina(stamina);
        bool temVigor = HaveStamina();
        hit.BlockDamage(temVigor ? blockPower : blockPower * 0.5f);
        DamageText.instance?.ShowText(DamageText.TextType.Blocked, hit.m_point + Vector3.up * 0.5f, bloqueavel, false);
        RaiseSkill(Skills.SkillType.Blocking, parry ? 2f : 1f);
        if (parry)
        {
            m_perfectBlockEffect.Create(hit.m_point, Quaternion.identity);
            if (attacker != null && attacker.m_staggerWhenBlocked) attacker.Stagger(-hit.m_dir);
        }
        else
        {
            m_blockEffects.Create(hit.m_point, Quaternion.identity);
        }
        return true;
    }

    // ---- Use from the inventory ----
    public virtual void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        // In this stub the item is only equipped or unequipped, and fromInventoryGui is ignored;
        // the game's Humanoid.UseItem also consumes food, meads and other consumables.
        if (inventory == null) inventory = m_inventory;
        if (!inventory.ContainsItem(item)) return;
        ToggleEquipped(item);
    }
}
