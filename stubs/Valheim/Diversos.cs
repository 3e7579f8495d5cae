// Stand-in for the smaller game classes the mod touches: EffectList (effects spawned at a point),
// VisEquipment (what the hands show), ZSyncAnimation, CharacterAnimEvent (its CustomLateUpdate runs
// each frame from its LateUpdate), ZSyncTransform, CharacterDrop (loot rolled on death), Recipe
// and Piece.Requirement, Trader, OfferingBowl, ItemStand, Door, Smelter, CookingStation,
// Fermenter, ZoneSystem with its locations (SoftReference), Pickable, TreeBase, TreeLog,
// MineRock, MineRock5, Destructible, GameCamera, Utils, ZInput and DamageText.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[Serializable]
public partial class EffectList
{
    [Serializable]
    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_scale;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    // Each enabled effect is instantiated at the point (attached to the parent when asked).
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID owner = default)
    {
        var criados = new List<GameObject>();
        foreach (EffectData efeito in m_effectPrefabs)
        {
            if (efeito == null || !efeito.m_enabled || efeito.m_prefab == null) continue;
            if (efeito.m_variant >= 0 && variant >= 0 && efeito.m_variant != variant) continue;
            GameObject go = Object.Instantiate(efeito.m_prefab, basePos, baseRot);
            if (efeito.m_attach && baseParent != null) go.transform.SetParent(baseParent, true);
            if (efeito.m_scale) go.transform.localScale *= scale;
            criados.Add(go);
        }
        return criados.ToArray();
    }
}

// What the hands show: an object named after the held item under each hand.
public partial class VisEquipment : MonoBehaviour
{
    public Transform m_leftHand;
    public Transform m_rightHand;
    public int m_currentLeftItemHash;
    public int m_currentRightItemHash;
    public GameObject m_leftItemInstance;
    public GameObject m_rightItemInstance;
    public string m_leftItem = "";
    public string m_rightItem = "";

    public void SetRightItem(string name)
    {
        m_rightItem = name ?? "";
        int hash = string.IsNullOrEmpty(m_rightItem) ? 0 : m_rightItem.GetStableHashCode();
        if (hash == m_currentRightItemHash) return;
        m_currentRightItemHash = hash;
        if (m_rightItemInstance != null) Destroy(m_rightItemInstance);
        m_rightItemInstance = Segurar(m_rightItem, m_rightHand);
    }

    public void SetLeftItem(string name, int variant)
    {
        m_leftItem = name ?? "";
        int hash = string.IsNullOrEmpty(m_leftItem) ? 0 : m_leftItem.GetStableHashCode();
        if (hash == m_currentLeftItemHash) return;
        m_currentLeftItemHash = hash;
        if (m_leftItemInstance != null) Destroy(m_leftItemInstance);
        m_leftItemInstance = Segurar(m_leftItem, m_leftHand);
    }

    private GameObject Segurar(string nome, Transform mao)
    {
        if (string.IsNullOrEmpty(nome)) return null;
        // In this stub the hand holds an empty object named after the item, whereas the game
        // instantiates the item's model from its prefab.
        var go = new GameObject(nome);
        go.transform.SetParent(mao != null ? mao : transform, false);
        return go;
    }
}

public partial class ZSyncAnimation : MonoBehaviour
{
    public readonly List<string> m_triggers = new List<string>();

    public void SetTrigger(string name) => m_triggers.Add(name);
}

public partial class ZSyncTransform : MonoBehaviour
{
}

// The animation events of a character's model; the game calls CustomLateUpdate each frame.
public partial class CharacterAnimEvent : MonoBehaviour
{
    public bool m_footIK;
    public Transform[] m_eyes;
    public Animator m_animator;
    public Character m_character;

    public void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_animator = GetComponent<Animator>();
    }

    public void LateUpdate()
    {
        CustomLateUpdate(Time.deltaTime);
    }

    /// <summary>
    /// CustomLateUpdate does nothing in this stub, whereas the game's updates foot IK and the look
    /// of the head and eyes here.
    /// </summary>
    public void CustomLateUpdate(float deltaTime)
    {
    }
}

// The loot a creature drops when it dies.
public partial class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public partial class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    public Vector3 m_spawnOffset = Vector3.zero;
    public List<Drop> m_drops = new List<Drop>();
    public bool m_dropsEnabled = true;
    public Character m_character;

    public void Start()
    {
        m_character = GetComponent<Character>();
    }

    // Each drop rolls its chance; the amount grows with the creature's level.
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var lista = new List<KeyValuePair<GameObject, int>>();
        int nivel = m_character != null ? m_character.GetLevel() : 1;
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null || Random.value > drop.m_chance) continue;
            int quantos = Random.Range(drop.m_amountMin, Mathf.Max(drop.m_amountMin, drop.m_amountMax) + 1);
            if (drop.m_levelMultiplier) quantos *= nivel;
            if (quantos > 0) lista.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, quantos));
        }
        return lista;
    }

    public void OnDeath()
    {
        if (m_character == null) m_character = GetComponent<Character>();
        if (!m_dropsEnabled) return;
        Vector3 centro = transform.position + m_spawnOffset;
        foreach (KeyValuePair<GameObject, int> par in GenerateDropList())
        {
            ItemDrop modelo = par.Key.GetComponent<ItemDrop>();
            if (modelo == null) continue;
            ItemDrop.ItemData item = modelo.m_itemData.Clone();
            item.m_dropPrefab = par.Key;
            Vector3 onde = centro + new Vector3(Random.Range(-0.5f, 0.5f), 0.3f, Random.Range(-0.5f, 0.5f));
            ItemDrop.DropItem(item, par.Value, onde, Quaternion.identity);
        }
    }
}

public partial class Piece : MonoBehaviour
{
    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public partial class Trader : MonoBehaviour
{
    [Serializable]
    public partial class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
    }

    public string m_name = "";
    public List<TradeItem> m_items = new List<TradeItem>();
}

// The altar: the boss item (or the item stands around it) summons the boss.
public partial class OfferingBowl : MonoBehaviour
{
    public string m_name = "Offer";
    public ItemDrop m_bossItem;
    public int m_bossItems = 1;
    public GameObject m_bossPrefab;
    public bool m_useItemStands;
    public string m_itemStandPrefix = "";
    public float m_itemstandMaxRange = 20f;
}

public partial class ItemStand : MonoBehaviour
{
    public List<ItemDrop> m_supportedItems = new List<ItemDrop>();
}

public partial class Door : MonoBehaviour
{
    public ItemDrop m_keyItem;
}

public partial class Smelter : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public ItemDrop m_fuelItem;
    public int m_fuelPerProduct = 4;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public partial class CookingStation : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public partial class Fermenter : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

public static partial class SoftReferenceableAssets
{
    public enum LoadResult
    {
        Succeeded,
        Failed,
    }
}

// A reference to an asset that is loaded only while it is read.
[Serializable]
public partial struct SoftReference<T> where T : Object
{
    public T m_asset;
    public string m_name;
    public bool m_loaded;

    public SoftReference(T asset)
    {
        m_asset = asset;
        m_name = asset != null ? asset.name : "";
        m_loaded = false;
    }

    public bool IsValid => m_asset != null;
    public string Name => m_name;
    public T Asset => m_asset;
    /// <summary>
    /// Load in this stub only checks that the asset is set and loads nothing, and Release does
    /// nothing, whereas the game loads the asset on demand and frees it on release.
    /// </summary>
    public SoftReferenceableAssets.LoadResult Load() => m_asset != null ? SoftReferenceableAssets.LoadResult.Succeeded : SoftReferenceableAssets.LoadResult.Failed;
    public void Release() { }
}

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem m_instance;
    public static ZoneSystem instance => m_instance;

    [Serializable]
    public partial class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName = "";
        public SoftReference<GameObject> m_prefab;
    }

    public List<ZoneLocation> m_locations = new List<ZoneLocation>();

    public void Awake()
    {
        m_instance = this;
    }

    // The world is flat: the ground is at height 0.
    public float GetGroundHeight(Vector3 p) => 0f;
}

public partial class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public bool m_picked;
    public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.GetZDO() != null) m_nview.Register<int>("RPC_Pick", RPC_Pick);
    }

    // A pick asks the owner to drop the item, with the bonus amount sent along.
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_nview == null || !m_nview.IsValid() || m_picked) return false;
        int bonus = 0;
        m_nview.InvokeRPC("RPC_Pick", bonus);
        return true;
    }

    public void RPC_Pick(long sender, int bonus)
    {
        if (m_picked || m_itemPrefab == null) return;
        m_picked = true;
        ItemDrop modelo = m_itemPrefab.GetComponent<ItemDrop>();
        if (modelo != null)
        {
            ItemDrop.ItemData item = modelo.m_itemData.Clone();
            item.m_dropPrefab = m_itemPrefab;
            ItemDrop.DropItem(item, m_amount + bonus, transform.position + Vector3.up * 0.2f, Quaternion.identity);
        }
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}

// What a weapon's swing hits besides characters.
public interface IDestructible
{
    void Damage(HitData hit);
}

// Trees, logs, rocks and other destructibles: their health goes down with the hit.
public partial class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 100f;

    public void Damage(HitData hit)
    {
        // In this stub the hit's raw chop damage is subtracted with no tool tier, resistance or
        // drops, whereas the game's tree checks the tool tier, applies its damage modifiers and
        // drops wood when it falls.
        m_health -= hit.m_damage.m_chop;
        if (m_health <= 0f) Destroy(gameObject);
    }
}

public partial class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 60f;

    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_chop;
        if (m_health <= 0f) Destroy(gameObject);
    }
}

public partial class MineRock : MonoBehaviour, IDestructible
{
    public float m_health = 100f;

    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_pickaxe;
        if (m_health <= 0f) Destroy(gameObject);
    }
}

public partial class MineRock5 : MonoBehaviour, IDestructible
{
    public float m_health = 100f;

    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_pickaxe;
        if (m_health <= 0f) Destroy(gameObject);
    }
}

public partial class Destructible : MonoBehaviour, IDestructible
{
    public float m_health = 10f;

    public void Damage(HitData hit)
    {
        m_health -= hit.GetTotalDamage() + hit.m_damage.m_chop + hit.m_damage.m_pickaxe;
        if (m_health <= 0f) Destroy(gameObject);
    }
}

public partial class GameCamera : MonoBehaviour
{
    public static GameCamera m_instance;
    public static GameCamera instance => m_instance;

    public Camera m_camera;
    public float m_shake;

    public void Awake()
    {
        m_instance = this;
        m_camera = GetComponent<Camera>();
    }

    public void AddShake(Vector3 point, float range, float strength, bool continous)
    {
        // AddShake ignores the point, range and continous flag in this stub and keeps only the
        // strongest strength, whereas the game skips shakes beyond the range and weakens them with
        // distance.
        m_shake = Mathf.Max(m_shake, strength);
    }
}

public static partial class Utils
{
    public static Camera GetMainCamera() => GameCamera.instance != null ? GameCamera.instance.m_camera : Camera.main;

    // The prefab's name of an instance: its name without "(Clone)".
    public static string GetPrefabName(GameObject gameObject)
    {
        string nome = gameObject.name;
        int i = nome.IndexOf("(Clone)", StringComparison.Ordinal);
        return (i >= 0 ? nome.Substring(0, i) : nome).Trim();
    }
}

// The game's named buttons over Unity's input.
public static partial class ZInput
{
    public static Vector3 pointerPosition => Input.mousePosition;

    /// <summary>
    /// In this stub buttons map to fixed mouse buttons and keys, and any other name gives false,
    /// whereas the game reads rebindable bindings and gamepad input.
    /// </summary>
    public static bool GetButton(string name) => name switch
    {
        "Attack" => Input.GetMouseButton(0),
        "SecondaryAttack" => Input.GetMouseButton(2),
        "Block" => Input.GetMouseButton(1),
        "Use" => Input.GetKey(KeyCode.E),
        "Jump" => Input.GetKey(KeyCode.Space),
        "Inventory" => Input.GetKey(KeyCode.Tab),
        _ => false,
    };

    public static bool GetButtonDown(string name) => name switch
    {
        "Attack" => Input.GetMouseButtonDown(0),
        "SecondaryAttack" => Input.GetMouseButtonDown(2),
        "Block" => Input.GetMouseButtonDown(1),
        "Use" => Input.GetKeyDown(KeyCode.E),
        "Jump" => Input.GetKeyDown(KeyCode.Space),
        "Inventory" => Input.GetKeyDown(KeyCode.Tab),
        _ => false,
    };

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
}

// The numbers that rise over a hit; they are recorded and printed.
public partial class DamageText : MonoBehaviour
{
    public enum TextType
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Heal,
        TooHard,
        Blocked,
        Bonus,
    }

    public static DamageText m_instance;
    public static DamageText instance => m_instance;

    public readonly List<string> m_textos = new List<string>();

    public void Awake()
    {
        m_instance = this;
    }

    public void ShowText(HitData.DamageModifier type, Vector3 pos, float dmg, bool player = false)
    {
        TextType tipo = type switch
        {
            HitData.DamageModifier.Resistant or HitData.DamageModifier.VeryResistant or HitData.DamageModifier.SlightlyResistant => TextType.Resistant,
            HitData.DamageModifier.Weak or HitData.DamageModifier.VeryWeak or HitData.DamageModifier.SlightlyWeak => TextType.Weak,
            HitData.DamageModifier.Immune => TextType.Immune,
            _ => TextType.Normal,
        };
        ShowText(tipo, pos, dmg, player);
    }

    public void ShowText(TextType type, Vector3 pos, float dmg, bool player = false)
    {
        ShowText(type, pos, dmg.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture), player);
    }

    /// <summary>
    /// In this stub the text is only recorded, keeping the last 50 lines, and nothing is shown,
    /// whereas the game spawns floating text at the point.
    /// </summary>
    public void ShowText(TextType type, Vector3 pos, string text, bool player = false)
    {
        m_textos.Add(type + " " + text);
        if (m_textos.Count > 50) m_textos.RemoveAt(0);
    }
}

// A camera shake near a point (no camera moves here).
public partial class CamShaker : MonoBehaviour
{
    public float m_strength = 1f;
    public float m_range = 50f;
}

// A sound effect (nothing plays here).
public partial class ZSFX : MonoBehaviour
{
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
}

// A creature's mind: who it hunts and whether it is alert.
public partial class BaseAI : MonoBehaviour
{
    public bool m_alerted;
    public Character m_character;

    public virtual void Awake()
    {
        m_character = GetComponent<Character>();
    }

    public void SetAlerted(bool alert)
    {
        m_alerted = alert;
    }

    public bool IsAlerted() => m_alerted;
}

public partial class MonsterAI : BaseAI
{
    public Character m_targetCreature;
}
