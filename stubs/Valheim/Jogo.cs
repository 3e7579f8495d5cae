// Stand-in for the game's start and data: ObjectDB (items, recipes, status effects), ZNetScene
// (prefabs and live objects by ZDOID), Localization ($tokens from a small table, selected
// language), FejdStartup (the main menu: the world content is loaded and Jotunn is told) and
// Game (the world starts: network, screens; the place where the mods register their RPCs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB m_instance;
    public static ObjectDB instance => m_instance;

    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    public void Awake()
    {
        m_instance = this;
        Jotunn.Managers.ItemManager.Instance.RegistrarNoObjectDB(this);
    }

    public GameObject GetItemPrefab(string name)
    {
        foreach (GameObject item in m_items)
            if (item != null && item.name == name) return item;
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect efeito in m_StatusEffects)
            if (efeito != null && efeito.NameHash() == nameHash) return efeito;
        return null;
    }
}

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene s_instance;
    public static ZNetScene instance => s_instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    public void Awake()
    {
        s_instance = this;
        Jotunn.Managers.PrefabManager.Instance.RegistrarNaZNetScene(this);
    }

    public GameObject GetPrefab(string name)
    {
        foreach (GameObject prefab in m_prefabs)
            if (prefab != null && prefab.name == name) return prefab;
        foreach (GameObject prefab in m_nonNetViewPrefabs)
            if (prefab != null && prefab.name == name) return prefab;
        return null;
    }

    public void Destroy(GameObject go)
    {
        Object.Destroy(go);
    }
}

public partial class Localization
{
    public static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();

    public static event Action OnLanguageChange;

    public string m_language = "English";
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    private static readonly Regex Token = new Regex(@"\$([A-Za-z0-9_]+)", RegexOptions.Compiled);

    public string GetSelectedLanguage() => m_language;

    public void SetLanguage(string language)
    {
        if (language == m_language) return;
        m_language = language;
        OnLanguageChange?.Invoke();
    }

    // Each $token of the table (words added here, then the world's own) is replaced; unknown
    // tokens stay as written.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        return Token.Replace(text, m =>
            m_translations.TryGetValue(m.Groups[1].Value, out string valor) || Mundo.Palavras.TryGetValue(m.Groups[1].Value, out valor)
                ? valor
                : m.Value);
    }
}

// The main menu: the game's content is there, so the mods can clone it.
public partial class FejdStartup : MonoBehaviour
{
    public static FejdStartup m_instance;

    public void Awake()
    {
        m_instance = this;
        Mundo.Preparar();
        Jotunn.Managers.GUIManager.Instance.CriarCamadas();
        Jotunn.Managers.PrefabManager.Instance.AvisarPrefabsDoJogo();
    }
}

// The world: the network as host, the screens, and the player's profile saved on request.
public partial class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_carryWeightRate = 1f;
    public static float m_eitrRate = 1f;

    public float m_worldLevelGearBaseDamage = 8f;
    public string m_perfil;
    public GameObject m_gui;
    public bool m_comecou;

    public void Awake()
    {
        instance = this;
    }

    public void Start()
    {
        if (m_comecou) return;
        m_comecou = true;
        Mundo.Preparar();
        if (ZNet.instance == null) new GameObject("_NetSceneRoot").AddComponent<ZNet>();
        if (ZRoutedRpc.instance == null) new ZRoutedRpc(true);
        if (GameCamera.instance == null) new GameObject("GameCamera", typeof(Camera)).AddComponent<GameCamera>();
        if (Hud.instance == null)
        {
            m_gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
            new GameObject("Hud", typeof(RectTransform)).transform.SetParent(m_gui.transform, false);
            m_gui.transform.Find("Hud").gameObject.AddComponent<Hud>();
            Criar<InventoryGui>("Inventory_screen");
            Criar<MessageHud>("MessageHud");
            Criar<UnifiedPopup>("UnifiedPopup");
            Criar<Console>("Console");
            Criar<DamageText>("DamageText");
        }
        Jotunn.Managers.GUIManager.Instance.CriarCamadas();
    }

    private T Criar<T>(string nome) where T : Component
    {
        var go = new GameObject(nome, typeof(RectTransform));
        go.transform.SetParent(m_gui.transform, false);
        return go.AddComponent<T>();
    }

    public void SavePlayerProfile(bool setLogoutPoint)
    {
        if (!string.IsNullOrEmpty(m_perfil) && Player.m_localPlayer != null) Mundo.SalvarJogador(m_perfil);
    }

    public void OnApplicationQuit()
    {
        SavePlayerProfile(true);
    }
}
