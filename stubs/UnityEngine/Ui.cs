// Stand-in for UnityEngine (the Unity engine) and UnityEngine.UI (uGUI): RectTransform, Canvas,
// CanvasGroup, Graphic/MaskableGraphic with VertexHelper, Image, Text, Font, Button,
// Selectable, Shadow/Outline, layout components and masks. Nothing is drawn; the canvas rebuild
// at the end of a frame runs OnPopulateMesh on the graphics marked dirty.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        [NonSerialized] internal Vector2 m_anchorMin = new(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_anchorMax = new(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_pivot = new(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_anchoredPosition;
        [NonSerialized] internal Vector2 m_sizeDelta = new(100f, 100f);

        internal override void CopiarLocal(Transform de)
        {
            base.CopiarLocal(de);
            if (de is RectTransform r)
            {
                m_anchorMin = r.m_anchorMin;
                m_anchorMax = r.m_anchorMax;
                m_pivot = r.m_pivot;
                m_anchoredPosition = r.m_anchoredPosition;
                m_sizeDelta = r.m_sizeDelta;
            }
            else
            {
                m_anchoredPosition = new Vector2(de.m_localPosition.x, de.m_localPosition.y);
            }
        }

        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set => m_anchoredPosition = value; }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }

        public Vector2 offsetMin
        {
            get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_sizeDelta -= d;
                m_anchoredPosition += Vector2.Scale(d, Vector2.one - m_pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_sizeDelta += d;
                m_anchoredPosition += Vector2.Scale(d, m_pivot);
            }
        }

        private Rect RetanguloDoPai() => m_parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Canvas c = m_gameObject?.GetComponent<Canvas>();
                if (c != null && c.isRootCanvas && c.renderMode != RenderMode.WorldSpace)
                {
                    float s = c.scaleFactor > 0f ? c.scaleFactor : 1f;
                    Vector2 tela = new(Screen.width / s, Screen.height / s);
                    return new Rect(-Vector2.Scale(tela, m_pivot), tela);
                }
                Vector2 tamanho = Vector2.Scale(RetanguloDoPai().size, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-Vector2.Scale(tamanho, m_pivot), tamanho);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Canvas c = m_gameObject?.GetComponent<Canvas>();
                if (c != null && c.isRootCanvas && c.renderMode != RenderMode.WorldSpace)
                    return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                Rect p = RetanguloDoPai();
                Vector2 ancora = p.position + Vector2.Scale(p.size, m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot));
                Vector2 v = ancora + m_anchoredPosition;
                return new Vector3(v.x, v.y, m_localPosition.z);
            }
            set
            {
                Rect p = RetanguloDoPai();
                Vector2 ancora = p.position + Vector2.Scale(p.size, m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot));
                m_anchoredPosition = new Vector2(value.x, value.y) - ancora;
                m_localPosition = new Vector3(m_localPosition.x, m_localPosition.y, value.z);
                hasChanged = true;
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }

    public static partial class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Always reports a hit and ignores cam: the point just goes through the rect's inverse
            // transform. Unity returns false when the screen ray misses the rect's plane, and for
            // a camera canvas it projects the point through that camera.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rts = child.GetComponentsInChildren<RectTransform>(false);
            if (rts.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = new(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = new(float.MinValue, float.MinValue, float.MinValue);
            Vector3[] cantos = new Vector3[4];
            foreach (RectTransform rt in rts)
            {
                rt.GetWorldCorners(cantos);
                foreach (Vector3 c in cantos)
                {
                    Vector3 l = root.InverseTransformPoint(c);
                    min = Vector3.Min(l, min);
                    max = Vector3.Max(l, max);
                }
            }
            Bounds b = new(min, Vector3.zero);
            b.Encapsulate(max);
            return b;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.activeInHierarchy && t.GetComponent<Canvas>() is Canvas c && c.enabled) return false;
                return true;
            }
        }
        public Canvas rootCanvas
        {
            get
            {
                Canvas r = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c.enabled) r = c;
                return r;
            }
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed partial class CanvasRenderer : Component
    {
        [NonSerialized] internal int m_vertices;
        private float m_alfa = 1f;
        public bool cull { get; set; }
        /// <summary>Its own alpha times the alpha of the CanvasGroups above it.</summary>
        public float GetInheritedAlpha()
        {
            float a = m_alfa;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool parar = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    a *= g.alpha;
                    parar |= g.ignoreParentGroups;
                }
                if (parar) break;
            }
            return a;
        }
        /// <summary>
        /// Only zeroes the vertex count that the rebuild records. Unity's Clear drops the mesh the
        /// renderer holds.
        /// </summary>
        public void Clear() => m_vertices = 0;
    }

    public partial struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
    }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8,
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public sealed partial class Font : Object
    {
        public Font() { }
    }
}

namespace UnityEngine.UI
{
    public partial class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_vertices = new();
        private readonly List<int> m_indices = new();

        public VertexHelper() { }

        public int currentVertCount => m_vertices.Count;

        public void Clear() { m_vertices.Clear(); m_indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(position, color, uv0, Vector4.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
            => m_vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_indices.Add(idx0);
            m_indices.Add(idx1);
            m_indices.Add(idx2);
        }
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int s = m_vertices.Count;
            m_vertices.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) m_indices.Add(s + i);
        }
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_indices) stream.Add(m_vertices[i]);
        }
        public void Dispose() { }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        private static readonly HashSet<Graphic> s_sujos = new();

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() { if (Vivo(this)) s_sujos.Add(this); }
        public virtual void SetMaterialDirty() { }
        /// <summary>
        /// Layout and material dirtying do nothing in this stub, where Unity queues a layout or
        /// material rebuild. Only SetVerticesDirty leads to a rebuild here.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetNativeSize() { }
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { s_sujos.Remove(this); canvasRenderer?.Clear(); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() => SetVerticesDirty();

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>The canvas update: runs OnPopulateMesh (and the mesh effects) on the dirty graphics.</summary>
        internal static void ReconstruirSujos()
        {
            Graphic[] sujos = s_sujos.ToArray();
            s_sujos.Clear();
            foreach (Graphic g in sujos)
            {
                if (!Vivo(g) || !g.isActiveAndEnabled) continue;
                VertexHelper vh = new();
                try
                {
                    g.OnPopulateMesh(vh);
                    foreach (IMeshModifier m in g.GetComponents<IMeshModifier>())
                        if (m is Behaviour b && b.enabled) m.ModifyMesh(vh);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                CanvasRenderer cr = g.canvasRenderer;
                if (cr != null) cr.m_vertices = vh.currentVertCount;
            }
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        /// <summary>
        /// type and preserveAspect are plain properties that mark nothing dirty, unlike Unity's
        /// setters, which dirty the vertices. Image does not override OnPopulateMesh, so every type
        /// draws the base one-quad mesh, not a sliced, tiled or filled sprite.
        /// </summary>
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        public override void SetNativeSize()
        {
            if (overrideSprite != null && rectTransform != null)
                rectTransform.sizeDelta = overrideSprite.rect.size;
        }
    }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set { value ??= ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
        /// <summary>
        /// font, fontSize, alignment and the other text settings are plain properties that mark
        /// nothing dirty; in Unity their setters trigger a vertex or layout rebuild. Here only a
        /// change of text dirties the graphic.
        /// </summary>
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        /// <summary>
        /// Always null, where Unity's Text returns its font's texture. With no OnPopulateMesh
        /// override, a Text builds the base quad, not glyph quads, so a Shadow or Outline on it
        /// gets just that quad's two triangles.
        /// </summary>
        public override Texture mainTexture => null;

        // Metrics of a plain font: a glyph is half the font size wide, a line 1.15 times its size.
        private string Visivel() => supportRichText ? Regex.Replace(m_Text ?? "", "<[^>]+>", "") : m_Text ?? "";
        private float LarguraDe(string linha) => linha.Length * fontSize * 0.5f;
        private List<string> Linhas(float largura)
        {
            List<string> linhas = new();
            foreach (string paragrafo in Visivel().Split('\n'))
            {
                if (largura <= 0f || horizontalOverflow == HorizontalWrapMode.Overflow) { linhas.Add(paragrafo); continue; }
                string atual = "";
                foreach (string palavra in paragrafo.Split(' '))
                {
                    string tentativa = atual.Length == 0 ? palavra : atual + " " + palavra;
                    if (atual.Length > 0 && LarguraDe(tentativa) > largura) { linhas.Add(atual); atual = palavra; }
                    else atual = tentativa;
                }
                linhas.Add(atual);
            }
            return linhas;
        }
        public float preferredWidth => Visivel().Split('\n').Select(LarguraDe).DefaultIfEmpty(0f).Max();
        public float preferredHeight
        {
            get
            {
                float largura = rectTransform != null ? rectTransform.rect.width : 0f;
                return Linhas(largura).Count * fontSize * 1.15f * lineSpacing;
            }
        }
    }

    public partial struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new()
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };

        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor
            && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
        public override bool Equals(object o) => o is ColorBlock c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(normalColor, highlightedColor, pressedColor, disabledColor);
        public static bool operator ==(ColorBlock a, ColorBlock b) => a.Equals(b);
        public static bool operator !=(ColorBlock a, ColorBlock b) => !a.Equals(b);
    }

    public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [NonSerialized] private bool m_sobre;
        [NonSerialized] private bool m_pressionado;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.enabled && g.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Pointer state is only recorded. No colour tint is applied to targetGraphic and nothing
        /// is selected through the EventSystem, though Unity's Selectable does both on pointer
        /// events.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_pressionado = true; }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_pressionado = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) => m_sobre = true;
        public virtual void OnPointerExit(PointerEventData eventData) => m_sobre = false;
    }

    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public partial class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();
        public virtual void ModifyMesh(VertexHelper vh) { }
        protected override void OnEnable() { base.OnEnable(); graphic?.SetVerticesDirty(); }
        protected override void OnDisable() { graphic?.SetVerticesDirty(); base.OnDisable(); }
    }

    public partial class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; graphic?.SetVerticesDirty(); } }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                UIVertex v = verts[i];
                verts.Add(v);
                Vector3 p = v.position;
                p.x += x;
                p.y += y;
                v.position = p;
                Color32 c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            List<UIVertex> verts = new();
            vh.GetUIVertexStream(verts);
            ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    public partial class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            List<UIVertex> verts = new();
            vh.GetUIVertexStream(verts);
            int n = verts.Count;
            ApplyShadow(verts, effectColor, 0, n, effectDistance.x, effectDistance.y);
            ApplyShadow(verts, effectColor, n, verts.Count, effectDistance.x, -effectDistance.y);
            ApplyShadow(verts, effectColor, n * 2, verts.Count, -effectDistance.x, effectDistance.y);
            ApplyShadow(verts, effectColor, n * 3, verts.Count, -effectDistance.x, -effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public partial class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        /// <summary>
        /// Plain properties: changing them marks no layout dirty, unlike Unity's setters. The
        /// layout groups and fitters in this stub have empty bodies and never read these values.
        /// </summary>
        public virtual int layoutPriority { get; set; } = 1;
    }

    public abstract partial class LayoutGroup : UIBehaviour
    {
    }

    public partial class ContentSizeFitter : UIBehaviour
    {
    }

    public partial class Mask : UIBehaviour
    {
    }

    public partial class RectMask2D : UIBehaviour
    {
    }
}

namespace UnityEngine
{
}
