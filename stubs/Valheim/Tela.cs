// Stand-in for the game's screens, built as plain UI objects the front end can read and click:
// Hud (guardian power frame, damage screen, status-effect list), InventoryGui with its
// InventoryGrid (one slot object per cell, clicked through UIInputHandler), the dragged item,
// MessageHud (records and prints the messages), UnifiedPopup with YesNoPopup (Yes and No buttons)
// and the game console (Terminal/Console) that runs Jotunn's commands and prints the answers.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Small helpers for building the screens.
public static partial class TelaKit
{
    public static RectTransform Painel(string nome, Transform pai)
    {
        var go = new GameObject(nome, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(pai, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return rect;
    }

    public static Text Texto(string nome, Transform pai, string texto)
    {
        var go = new GameObject(nome, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(pai, false);
        Text t = go.GetComponent<Text>();
        t.text = texto;
        return t;
    }

    public static Button Botao(string nome, Transform pai, string texto)
    {
        var go = new GameObject(nome, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(pai, false);
        Texto("Text", go.transform, texto);
        return go.GetComponent<Button>();
    }
}

public partial class Hud : MonoBehaviour
{
    public static Hud m_instance;
    public static Hud instance => m_instance;
    public static Color s_colorRedBlueZeroAlpha = new Color(1f, 0f, 1f, 0f);

    public GameObject m_rootObject;
    public RectTransform m_gpRoot;
    public Image m_gpIcon;
    public TMP_Text m_gpName;
    public TMP_Text m_gpCooldown;
    public Image m_damageScreen;
    public RectTransform m_radialMenu;
    public RectTransform m_statusEffectListRoot;
    public readonly List<RectTransform> m_statusEffects = new List<RectTransform>();
    public readonly List<StatusEffect> m_tempStatusEffects = new List<StatusEffect>();

    public void Awake()
    {
        m_instance = this;
        if (m_rootObject != null) return;
        m_rootObject = TelaKit.Painel("hudroot", transform).gameObject;
        m_gpRoot = TelaKit.Painel("GuardianPower", m_rootObject.transform);
        var icone = new GameObject("Icon", typeof(RectTransform), typeof(Image));
        icone.transform.SetParent(m_gpRoot, false);
        m_gpIcon = icone.GetComponent<Image>();
        var nome = new GameObject("Name", typeof(RectTransform), typeof(TextMeshProUGUI));
        nome.transform.SetParent(m_gpRoot, false);
        m_gpName = nome.GetComponent<TextMeshProUGUI>();
        var tempo = new GameObject("Cooldown", typeof(RectTransform), typeof(TextMeshProUGUI));
        tempo.transform.SetParent(m_gpRoot, false);
        m_gpCooldown = tempo.GetComponent<TextMeshProUGUI>();
        var dano = new GameObject("Damaged", typeof(RectTransform), typeof(Image));
        dano.transform.SetParent(m_rootObject.transform, false);
        m_damageScreen = dano.GetComponent<Image>();
        dano.SetActive(false);
        m_radialMenu = TelaKit.Painel("ValheimRadial", m_rootObject.transform);
        m_radialMenu.gameObject.SetActive(false);
        m_statusEffectListRoot = TelaKit.Painel("StatusEffects", m_rootObject.transform);
    }

    public void Update()
    {
        // Only the guardian power frame and the status-effect list are refreshed here; the game's
        // Hud also updates the health, stamina and food displays every frame.
        Player player = Player.m_localPlayer;
        if (player == null) return;
        UpdateGuardianPower(player);
        player.GetSEMan().GetHUDStatusEffects(m_tempStatusEffects);
        UpdateStatusEffects(m_tempStatusEffects);
    }

    // No forsaken power in this world: the game's frame stays hidden.
    public void UpdateGuardianPower(Player player)
    {
        if (m_gpRoot.gameObject.activeSelf) m_gpRoot.gameObject.SetActive(false);
    }

    // One entry per effect with an icon: its name and the time left.
    public void UpdateStatusEffects(List<StatusEffect> statusEffects)
    {
        while (m_statusEffects.Count < statusEffects.Count)
        {
            RectTransform item = TelaKit.Painel("StatusEffect", m_statusEffectListRoot);
            var icone = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            icone.transform.SetParent(item, false);
            TelaKit.Texto("Name", item, "");
            TelaKit.Texto("TimeText", item, "");
            m_statusEffects.Add(item);
        }
        while (m_statusEffects.Count > statusEffects.Count)
        {
            Destroy(m_statusEffects[m_statusEffects.Count - 1].gameObject);
            m_statusEffects.RemoveAt(m_statusEffects.Count - 1);
        }
        for (int i = 0; i < statusEffects.Count; i++)
        {
            StatusEffect efeito = statusEffects[i];
            RectTransform item = m_statusEffects[i];
            item.Find("Icon").GetComponent<Image>().sprite = efeito.m_icon;
            item.Find("Name").GetComponent<Text>().text = Localization.instance.Localize(efeito.m_name);
            item.Find("TimeText").GetComponent<Text>().text = efeito.GetIconText();
        }
    }

    public static bool InRadial() => m_instance != null && m_instance.m_radialMenu != null && m_instance.m_radialMenu.gameObject.activeSelf;

    /// <summary>
    /// These two are empty in this stub; in the game they flash the stamina or eitr bar when it
    /// runs out.
    /// </summary>
    public void StaminaBarEmptyFlash() { }
    public void EitrBarEmptyFlash() { }
}

// A chest's inventory, shown next to the player's.
public partial class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 4;
    public int m_height = 2;
    public Inventory m_inventory;

    public void Awake()
    {
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;
}

// One slot of an inventory grid, as a component of the slot's object.
public partial class InventoryElement : MonoBehaviour
{
    public Image m_icon;
    public Text m_amount;
    public Text m_quality;
    public Image m_equiped;
}

// A click on a UI object, left or right.
public partial class UIInputHandler : MonoBehaviour, IPointerClickHandler
{
    public Action<UIInputHandler> m_onLeftClick;
    public Action<UIInputHandler> m_onRightClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Any button other than the right one, the middle button included, counts as a left click
        // in this stub; the game's handler keeps a separate middle-click callback.
        if (eventData.button == PointerEventData.InputButton.Right) m_onRightClick?.Invoke(this);
        else m_onLeftClick?.Invoke(this);
    }
}

public partial class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Split,
        Move,
        Drop,
    }

    public partial class Element
    {
        public Vector2i m_pos;
        public GameObject m_go;
        public Image m_icon;
        public Text m_amount;
        public Text m_name;
        public Text m_quality;
        public Image m_equiped;
        public InventoryElement m_element;
        public bool m_used;
    }

    public RectTransform m_gridRoot;
    public Inventory m_inventory;
    public readonly List<Element> m_elements = new List<Element>();
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;

    public Inventory GetInventory() => m_inventory;

    // One slot object per cell, named by its position; the item's icon, name and amount in it.
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        if (m_gridRoot == null) m_gridRoot = (RectTransform)transform;
        int celulas = inventory.GetWidth() * inventory.GetHeight();
        if (m_elements.Count != celulas)
        {
            foreach (Element e in m_elements) Destroy(e.m_go);
            m_elements.Clear();
            for (int y = 0; y < inventory.GetHeight(); y++)
            {
                for (int x = 0; x < inventory.GetWidth(); x++)
                {
                    var go = new GameObject($"slot {x},{y}", typeof(RectTransform), typeof(Image), typeof(UIInputHandler), typeof(InventoryElement));
                    var rect = (RectTransform)go.transform;
                    rect.SetParent(m_gridRoot, false);
                    rect.anchoredPosition = new Vector2(x * 70f, -y * 70f);
                    rect.sizeDelta = new Vector2(64f, 64f);
                    var icone = new GameObject("icon", typeof(RectTransform), typeof(Image));
                    icone.transform.SetParent(rect, false);
                    var equipado = new GameObject("equiped", typeof(RectTransform), typeof(Image));
                    equipado.transform.SetParent(rect, false);
                    var elemento = new Element
                    {
                        m_pos = new Vector2i(x, y),
                        m_go = go,
                        m_icon = icone.GetComponent<Image>(),
                        m_equiped = equipado.GetComponent<Image>(),
                        m_name = TelaKit.Texto("name", rect, ""),
                        m_amount = TelaKit.Texto("amount", rect, ""),
                        m_quality = TelaKit.Texto("quality", rect, ""),
                    };
                    InventoryElement componente = go.GetComponent<InventoryElement>();
                    componente.m_icon = elemento.m_icon;
                    componente.m_amount = elemento.m_amount;
                    componente.m_quality = elemento.m_quality;
                    componente.m_equiped = elemento.m_equiped;
                    elemento.m_element = componente;
                    UIInputHandler entrada = go.GetComponent<UIInputHandler>();
                    entrada.m_onLeftClick = _ => OnLeftClick(elemento);
                    entrada.m_onRightClick = _ => OnRightClick(elemento);
                    m_elements.Add(elemento);
                }
            }
        }
        foreach (Element e in m_elements)
        {
            ItemDrop.ItemData item = inventory.GetItemAt(e.m_pos.x, e.m_pos.y);
            e.m_used = item != null;
            e.m_icon.gameObject.SetActive(item != null);
            e.m_icon.sprite = item?.GetIcon();
            e.m_name.text = item != null ? Localization.instance.Localize(item.m_shared.m_name) : "";
            e.m_amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack + "/" + item.m_shared.m_maxStackSize : "";
            e.m_quality.text = item != null && item.m_shared.m_maxQuality > 1 ? item.m_quality.ToString() : "";
            e.m_equiped.gameObject.SetActive(item != null && item.m_equipped);
            // The dragged item's slot looks empty-ish: only the icon stays.
            if (item != null && item == dragItem) e.m_name.text = "(" + e.m_name.text + ")";
        }
    }

    public void OnLeftClick(Element element)
    {
        ItemDrop.ItemData item = m_inventory?.GetItemAt(element.m_pos.x, element.m_pos.y);
        Modifier mod = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? Modifier.Split
            : Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ? Modifier.Move : Modifier.Select;
        m_onSelected?.Invoke(this, item, element.m_pos, mod);
    }

    public void OnRightClick(Element element)
    {
        ItemDrop.ItemData item = m_inventory?.GetItemAt(element.m_pos.x, element.m_pos.y);
        m_onRightClick?.Invoke(this, item, element.m_pos);
    }
}

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui m_instance;
    public static InventoryGui instance => m_instance;

    public RectTransform m_inventoryRoot;
    public RectTransform m_player;
    public RectTransform m_container;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public Container m_currentContainer;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;
    public GameObject m_dragGo;
    public bool m_visible;

    public void Awake()
    {
        m_instance = this;
        if (m_inventoryRoot != null) return;
        m_inventoryRoot = TelaKit.Painel("root", transform);
        m_player = TelaKit.Painel("Player", m_inventoryRoot);
        m_playerGrid = Grade("PlayerGrid", m_player);
        m_container = TelaKit.Painel("Container", m_inventoryRoot);
        m_containerGrid = Grade("ContainerGrid", m_container);
        m_container.gameObject.SetActive(false);
        m_inventoryRoot.gameObject.SetActive(false);
    }

    // The player's grid and a chest's: a click selects, a right click uses.
    private InventoryGrid Grade(string nome, RectTransform painel)
    {
        var go = new GameObject(nome, typeof(RectTransform));
        go.transform.SetParent(painel, false);
        InventoryGrid grade = go.AddComponent<InventoryGrid>();
        grade.m_gridRoot = (RectTransform)go.transform;
        grade.m_onSelected = OnSelectedItem;
        grade.m_onRightClick = OnRightClickItem;
        return grade;
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_visible;

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            if (m_visible) Hide();
            return;
        }
        if (m_visible)
        {
            if (ZInput.GetButtonDown("Inventory") || ZInput.GetKeyDown(KeyCode.Escape))
            {
                Hide();
                return;
            }
            UpdateInventory(player);
        }
        else if (ZInput.GetButtonDown("Inventory") && !Console.IsVisible() && !player.IsDead())
        {
            Show(null);
        }
    }

    public void UpdateInventory(Player player)
    {
        m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
        if (m_currentContainer != null) m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), null, m_dragItem);
    }

    public void Show(Container container, int activeGroup = 1)
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead()) return;
        m_currentContainer = container;
        m_container.gameObject.SetActive(container != null);
        m_inventoryRoot.gameObject.SetActive(true);
        m_visible = true;
        UpdateInventory(player);
    }

    public void Hide()
    {
        if (!m_visible) return;
        m_visible = false;
        m_currentContainer = null;
        SetupDragItem(null, null, 1);
        m_container.gameObject.SetActive(false);
        m_inventoryRoot.gameObject.SetActive(false);
    }

    // A click picks the item up to drag it; the next click puts it down (or stacks it) there.
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        if (m_dragItem != null)
        {
            if (m_dragItem.m_equipped && grid.GetInventory() != player.GetInventory()) return;
            grid.GetInventory().MoveItemToThis(m_dragInventory, m_dragItem, m_dragAmount, pos.x, pos.y);
            SetupDragItem(null, null, 1);
            UpdateInventory(player);
            return;
        }
        if (item == null) return;
        int quantos = mod == InventoryGrid.Modifier.Split && item.m_stack > 1 ? item.m_stack / 2 : item.m_stack;
        SetupDragItem(item, grid.GetInventory(), quantos);
    }

    // A right click uses the item: food is eaten, equipment is put on or taken off.
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        if (item == null || player == null) return;
        player.UseItem(grid.GetInventory(), item, true);
        UpdateInventory(player);
    }

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null)
        {
            Destroy(m_dragGo);
            m_dragGo = null;
        }
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
        if (item == null) return;
        m_dragGo = new GameObject("drag_item", typeof(RectTransform), typeof(Image));
        m_dragGo.transform.SetParent(transform, false);
        m_dragGo.GetComponent<Image>().sprite = item.GetIcon();
        TelaKit.Texto("name", m_dragGo.transform, Localization.instance.Localize(item.m_shared.m_name));
        TelaKit.Texto("amount", m_dragGo.transform, amount > 1 ? amount.ToString() : "");
    }
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud m_instance;
    public static MessageHud instance => m_instance;

    // Stand-in only: print each message to the standard output ("[Center] text").
    public static bool m_imprimir = true;

    public readonly List<string> m_registro = new List<string>();
    public Text m_messageCenterText;
    public Text m_messageText;

    public void Awake()
    {
        m_instance = this;
        m_messageCenterText = TelaKit.Texto("CenterMessage", transform, "");
        m_messageText = TelaKit.Texto("TopLeftMessage", transform, "");
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool notifyInCenter = false, bool playSound = false)
    {
        // The icon, notifyInCenter and playSound are ignored here, and each message simply
        // replaces the text shown; the game queues top-left messages and shows the icon beside
        // them.
        string texto = Localization.instance.Localize(text);
        if (amount > 1) texto += " x" + amount;
        m_registro.Add("[" + type + "] " + texto);
        if (type == MessageType.Center) m_messageCenterText.text = texto;
        else m_messageText.text = texto;
        if (m_imprimir) System.Console.Out.WriteLine("[" + type + "] " + texto);
    }
}

public delegate void PopupButtonCallback();

public abstract partial class PopupBase
{
    public string m_header = "";
    public string m_text = "";
}

// A question with Yes and No.
public partial class YesNoPopup : PopupBase
{
    public PopupButtonCallback m_yesCallback;
    public PopupButtonCallback m_noCallback;

    public YesNoPopup(string header, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback, bool localizeText = true, bool playSound = false)
    {
        m_header = localizeText ? Localization.instance.Localize(header) : header;
        m_text = localizeText ? Localization.instance.Localize(text) : text;
        m_yesCallback = yesCallback;
        m_noCallback = noCallback;
    }
}

// The game's popups, one on top of the other: the top one is shown with its buttons.
public partial class UnifiedPopup : MonoBehaviour
{
    public static UnifiedPopup m_instance;
    public static UnifiedPopup instance => m_instance;

    public readonly Stack<PopupBase> m_popupStack = new Stack<PopupBase>();
    public RectTransform m_popupUIParent;
    public Text m_headerText;
    public Text m_bodyText;
    public Button m_yesButton;
    public Button m_noButton;

    public void Awake()
    {
        m_instance = this;
        m_popupUIParent = TelaKit.Painel("Popup", transform);
        m_headerText = TelaKit.Texto("Header", m_popupUIParent, "");
        m_bodyText = TelaKit.Texto("Text", m_popupUIParent, "");
        m_yesButton = TelaKit.Botao("Yes", m_popupUIParent, "Yes");
        m_noButton = TelaKit.Botao("No", m_popupUIParent, "No");
        m_popupUIParent.gameObject.SetActive(false);
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_popupStack.Count > 0;

    public static void Push(PopupBase popup)
    {
        if (m_instance == null) return;
        m_instance.m_popupStack.Push(popup);
        m_instance.Mostrar();
    }

    public static void Pop()
    {
        if (m_instance == null || m_instance.m_popupStack.Count == 0) return;
        m_instance.m_popupStack.Pop();
        m_instance.Mostrar();
    }

    private void Mostrar()
    {
        if (m_popupStack.Count == 0)
        {
            m_popupUIParent.gameObject.SetActive(false);
            return;
        }
        PopupBase topo = m_popupStack.Peek();
        m_popupUIParent.gameObject.SetActive(true);
        m_headerText.text = topo.m_header;
        m_bodyText.text = topo.m_text;
        m_yesButton.onClick.RemoveAllListeners();
        m_noButton.onClick.RemoveAllListeners();
        if (topo is YesNoPopup pergunta)
        {
            m_yesButton.gameObject.SetActive(true);
            m_noButton.gameObject.SetActive(true);
            m_yesButton.onClick.AddListener(() => pergunta.m_yesCallback?.Invoke());
            m_noButton.onClick.AddListener(() => pergunta.m_noCallback?.Invoke());
        }
    }
}

// The game's console: a line is a command; the answers are printed.
public partial class Terminal : MonoBehaviour
{
    // Stand-in only: print each console line to the standard output ("[console] text").
    public static bool m_imprimir = true;

    public readonly List<string> m_chatBuffer = new List<string>();
    public bool m_visivel;

    public void Print(string text)
    {
        m_chatBuffer.Add(text);
        if (m_imprimir) System.Console.Out.WriteLine("[console] " + text);
    }

    // The mods' commands first (Jotunn), then the game's own help.
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        // Only Jotunn's commands and help answer here, and skipAllowedCheck is ignored; the game's
        // console also runs its own built-in commands and checks whether cheat commands are
        // allowed.
        string linha = (text ?? "").Trim();
        if (linha.Length == 0) return;
        Print("> " + linha);
        if (Jotunn.Managers.CommandManager.Instance.Executar(linha)) return;
        string nome = linha.Split(' ')[0];
        if (nome == "help")
        {
            foreach (Jotunn.Entities.ConsoleCommand comando in Jotunn.Managers.CommandManager.Instance.CustomCommands)
                Print(comando.Name + " - " + comando.Help);
            return;
        }
        if (!silentFail) Print("Unknown command: " + nome);
    }
}

public partial class Console : Terminal
{
    public static Console m_instance;
    public static Console instance => m_instance;

    public void Awake()
    {
        m_instance = this;
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_visivel;
}
