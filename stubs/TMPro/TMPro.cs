// Stand-in for TMPro (TextMesh Pro): TMP_Text, TextMeshProUGUI, TextMeshPro and TMP_FontAsset as
// data holders. Text metrics use a plain font: a glyph is half the font size wide, a line 1.15
// times its size.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public partial class TMP_Asset : ScriptableObject { }

    public partial class TMP_FontAsset : TMP_Asset
    {
        public Material material { get; set; }
        public static TMP_FontAsset CreateFontAsset(Font font) => font == null ? null : new TMP_FontAsset { name = font.name };
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set { value ??= ""; if (m_text == value) return; m_text = value; SetVerticesDirty(); } }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextWrappingModes textWrappingMode { get => enableWordWrapping ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; set => enableWordWrapping = value is TextWrappingModes.Normal or TextWrappingModes.PreserveWhitespace; }
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }
        public Color32 faceColor { get; set; } = new(255, 255, 255, 255);
        public Color outlineColor { get; set; } = Color.black;
        public float outlineWidth { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public bool isTextOverflowing => false;

        private string Visivel() => richText ? Regex.Replace(m_text ?? "", "<[^>]+>", "") : m_text ?? "";
        private string[] Linhas() => Visivel().Split('\n');
        public float preferredWidth => Linhas().Select(l => l.Length * fontSize * 0.5f).DefaultIfEmpty(0f).Max();
        public float preferredHeight => string.IsNullOrEmpty(m_text) ? 0f : Linhas().Length * fontSize * 1.15f;
        public Vector2 GetPreferredValues() => new(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string text) { string t = m_text; m_text = text; Vector2 v = GetPreferredValues(); m_text = t; return v; }
        public float renderedWidth => Mathf.Min(preferredWidth, rectTransform != null && rectTransform.rect.width > 0f ? rectTransform.rect.width : preferredWidth);
        public float renderedHeight => preferredHeight;

        /// <summary>The bounds of the visible glyphs in the text's local space (aligned as set).</summary>
        public Bounds textBounds
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Visivel())) return new Bounds(Vector3.zero, Vector3.zero);
                Rect r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
                float w = renderedWidth, h = renderedHeight;
                int a = (int)alignment;
                float x = (a & 1) != 0 ? r.xMin + w / 2f : (a & 4) != 0 ? r.xMax - w / 2f : r.center.x;
                float y = (a & 256) != 0 ? r.yMax - h / 2f : (a & 1024) != 0 ? r.yMin + h / 2f : r.center.y;
                return new Bounds(new Vector3(x, y, 0f), new Vector3(w, h, 0f));
            }
        }
        public Bounds bounds => textBounds;

        public void ForceMeshUpdate() { }
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) { }
        public void UpdateMeshPadding() { }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TextMeshPro : TMP_Text { }
}
