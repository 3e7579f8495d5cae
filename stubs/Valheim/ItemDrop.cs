// Stand-in for the game's ItemDrop: an item lying in the world, and its ItemData (one stack:
// quality, durability, equipped) with the SharedData every copy of the item shares (name, type,
// damages, attacks, food values, price). Damage grows with quality and world level.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;

    [Serializable]
    public partial class ItemData
    {
        public enum ItemType
        {
            None = 0,
            Material = 1,
            Consumable = 2,
            OneHandedWeapon = 3,
            Bow = 4,
            Shield = 5,
            Helmet = 6,
            Chest = 7,
            Ammo = 9,
            Customization = 10,
            Legs = 11,
            Hands = 12,
            Trophy = 13,
            TwoHandedWeapon = 14,
            Torch = 15,
            Misc = 16,
            Shoulder = 17,
            Utility = 18,
            Tool = 19,
            Attach_Atgeir = 20,
            Fish = 21,
            TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23,
            Trinket = 24,
        }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public string m_description = "";
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_questItem;
            public float m_equipDuration = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_canBeReparied = true;
            public float m_movementModifier;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_toolTier;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public bool m_dodgeable;
            public bool m_blockable;
            public StatusEffect m_consumeStatusEffect;
            public float m_blockPower = 10f;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public float m_blockAdrenaline;
            public float m_perfectBlockAdrenaline;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public string m_ammoType = "";
            public ItemDrop m_appendToolTip;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public SharedData m_shared = new SharedData();
        public Vector2i m_gridPos = Vector2i.zero;
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        [NonSerialized] public GameObject m_dropPrefab;

        // Another stack of the same item: the shared data stays shared.
        public ItemData Clone()
        {
            ItemData copia = (ItemData)MemberwiseClone();
            copia.m_customData = new Dictionary<string, string>(m_customData);
            return copia;
        }

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon:
                case ItemType.TwoHandedWeapon:
                case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow:
                case ItemType.Shield:
                case ItemType.Torch:
                case ItemType.Tool:
                case ItemType.Helmet:
                case ItemType.Chest:
                case ItemType.Legs:
                case ItemType.Shoulder:
                case ItemType.Utility:
                case ItemType.Trinket:
                case ItemType.Ammo:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsWeapon()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon:
                case ItemType.TwoHandedWeapon:
                case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow:
                case ItemType.Torch:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsTwoHanded() => m_shared.m_itemType == ItemType.TwoHandedWeapon
                                     || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft
                                     || m_shared.m_itemType == ItemType.Bow;

        public bool HaveSecondaryAttack() => m_shared.m_secondaryAttack != null && !string.IsNullOrEmpty(m_shared.m_secondaryAttack.m_attackAnimation);

        public Sprite GetIcon() => m_shared.m_icons != null && m_shared.m_icons.Length > 0
            ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)]
            : null;

        public float GetWeight() => m_shared.m_weight * m_stack;

        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);

        // The base damage plus the per-level damage for each quality above the first.
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes dano = m_shared.m_damages;
            if (quality > 1) dano.Add(m_shared.m_damagesPerLevel, quality - 1);
            if (worldLevel > 0f && Game.instance != null)
                dano.IncreaseEqually(worldLevel * Game.instance.m_worldLevelGearBaseDamage, true);
            return dano;
        }

        public float GetBlockPower(float skillFactor) => GetBlockPower(m_quality, skillFactor);

        public float GetBlockPower(int quality, float skillFactor)
        {
            float poder = m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;
            return poder + poder * skillFactor * 0.5f;
        }

        public float GetBaseBlockPower(int quality) => m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;

        // Stamina per second while a bow is drawn.
        public float GetDrawStaminaDrain()
        {
            if (m_shared.m_attack.m_drawStaminaDrain <= 0f) return 0f;
            float skill = Player.m_localPlayer != null ? Player.m_localPlayer.GetSkillFactor(m_shared.m_skillType) : 0f;
            return m_shared.m_attack.m_drawStaminaDrain * (1f - 0.33f * skill);
        }

        // Eitr per second while a weapon is drawn.
        public float GetDrawEitrDrain()
        {
            if (m_shared.m_attack.m_drawEitrDrain <= 0f) return 0f;
            float skill = Player.m_localPlayer != null ? Player.m_localPlayer.GetSkillFactor(m_shared.m_skillType) : 0f;
            return m_shared.m_attack.m_drawEitrDrain * (1f - 0.33f * skill);
        }

        // Seconds a crossbow takes to reload.
        public float GetWeaponLoadingTime()
        {
            if (!m_shared.m_attack.m_requiresReload) return 1f;
            float skill = Player.m_localPlayer != null ? Player.m_localPlayer.GetSkillFactor(m_shared.m_skillType) : 0f;
            return Mathf.Lerp(m_shared.m_attack.m_reloadTime, m_shared.m_attack.m_reloadTime * 0.5f, skill);
        }

        public string GetTooltip(int stackOverride = -1) => GetTooltip(this, m_quality, false, m_worldLevel, stackOverride, false);

        // The text the inventory shows for an item: description, then the numbers that apply.
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool showDetails = true)
        {
            // This stub ignores stackOverride and showDetails, and writes fewer lines than the
            // game's tooltip, which also lists details such as durability and the crafter's name.
            var texto = new System.Text.StringBuilder(256);
            texto.Append(item.m_shared.m_description);
            texto.Append("\n");
            if (item.m_shared.m_questItem) texto.Append("\n$item_questitem");
            if (!item.m_shared.m_teleportable) texto.Append("\n$item_noteleport");
            if (item.m_shared.m_value > 0) texto.AppendFormat("\n$item_value: <color=orange>{0}</color>", item.m_shared.m_value * item.m_stack);
            texto.AppendFormat("\n$item_weight: <color=orange>{0:0.0}</color>", item.GetWeight());
            if (item.m_shared.m_maxQuality > 1 && !crafting) texto.AppendFormat("\n$item_quality: <color=orange>{0}</color>", qualityLevel);
            if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f)
            {
                if (item.m_shared.m_food > 0f) texto.AppendFormat("\n$item_food_health: <color=#ff8080ff>{0}</color>", item.m_shared.m_food);
                if (item.m_shared.m_foodStamina > 0f) texto.AppendFormat("\n$item_food_stamina: <color=#ffff80ff>{0}</color>", item.m_shared.m_foodStamina);
                if (item.m_shared.m_foodEitr > 0f) texto.AppendFormat("\n$item_food_eitr: <color=#9090ffff>{0}</color>", item.m_shared.m_foodEitr);
                texto.Append("\n$item_food_duration: <color=orange>" + GetDurationString(item.m_shared.m_foodBurnTime) + "</color>");
            }
            if (item.IsWeapon())
            {
                HitData.DamageTypes dano = item.GetDamage(qualityLevel, worldLevel);
                texto.Append("\n" + dano);
            }
            if (item.m_shared.m_attack != null && item.m_shared.m_attack.m_attackEitr > 0f)
                texto.AppendFormat("\n$item_eitruse: <color=orange>{0}</color>", item.m_shared.m_attack.m_attackEitr);
            if (item.m_shared.m_itemType == ItemType.Shield)
                texto.AppendFormat("\n$item_blockpower: <color=orange>{0}</color>", item.GetBaseBlockPower(qualityLevel));
            return texto.ToString();
        }

        // "20m" or "1h 5m"; seconds below a minute.
        public static string GetDurationString(float time)
        {
            int total = Mathf.CeilToInt(time);
            int horas = total / 3600;
            int minutos = total / 60 % 60;
            int segundos = total % 60;
            if (horas > 0) return horas + "h " + minutos + "m";
            if (minutos > 0) return segundos > 0 ? minutos + "m " + segundos + "s" : minutos + "m";
            return segundos + "s";
        }
    }

    public virtual void Awake()
    {
        // In this stub nothing is read from the ZNetView's ZDO; in the game a networked ItemDrop
        // loads and saves its stack and item data through that ZDO.
        s_instances.Add(this);
        m_nview = GetComponent<ZNetView>();
        // The item remembers the prefab it came from (by the object's name, without "(Clone)").
        if (ObjectDB.instance != null)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
            if (prefab != null && prefab != gameObject)
            {
                m_itemData.m_dropPrefab = prefab;
                m_itemData.m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            }
        }
        m_itemData.m_customData = new Dictionary<string, string>(m_itemData.m_customData);
    }

    public virtual void OnDestroy()
    {
        s_instances.Remove(this);
    }

    // A stack of this item in the world, where a creature died or a player dropped it.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item.m_dropPrefab == null) return null;
        GameObject go = Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_dropPrefab = item.m_dropPrefab;
        drop.m_itemData.m_equipped = false;
        if (amount > 0) drop.m_itemData.m_stack = amount;
        return drop;
    }
}

// The game's integer vector (inventory grid positions).
[Serializable]
public partial struct Vector2i : IEquatable<Vector2i>
{
    public static readonly Vector2i zero = new Vector2i(0, 0);

    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2i other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2i other && Equals(other);
    public override int GetHashCode() => x * 397 ^ y;
    public static bool operator ==(Vector2i a, Vector2i b) => a.Equals(b);
    public static bool operator !=(Vector2i a, Vector2i b) => !a.Equals(b);
    public override string ToString() => x + "," + y;
}
