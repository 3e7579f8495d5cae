// Stand-in for TMPro (TextMesh Pro): TMP_Text and TextMeshProUGUI as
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

    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set { value ??= ""; if (m_text == value) return; m_text = value; SetVerticesDirty(); } }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;

        private string Visivel() => richText ? Regex.Replace(m_text ?? "", "<[^>]+>", "") : m_text ?? "";
        private string[] Linhas() => Visivel().Split('\n');
        public float preferredWidth => Linhas().Select(l => l.Length * fontSize * 0.5f).DefaultIfEmpty(0f).Max();
        public float preferredHeight => string.IsNullOrEmpty(m_text) ? 0f : Linhas().Length * fontSize * 1.15f;
        public float renderedWidth => Mathf.Min(preferredWidth, rectTransform != null && rectTransform.rect.width > 0f ? rectTransform.rect.width : preferredWidth);
        public float renderedHeight => preferredHeight;

        /// <summary>The bounds of the visible glyphs in the text's local space (aligned as set).</summary>
        public Bounds textBounds
        {
            get
            {
                // TextMeshPro takes textBounds from the generated glyph geometry. Here the box is
                // built only from the rect, renderedWidth, renderedHeight and the alignment flags,
                // so it matches the real bounds only roughly.
                if (string.IsNullOrWhiteSpace(Visivel())) return new Bounds(Vector3.zero, Vector3.zero);
                Rect r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
                float w = renderedWidth, h = renderedHeight;
                int a = (int)alignment;
                float x = (a & 1) != 0 ? r.xMin + w / 2f : (a & 4) != 0 ? r.xMax - w / 2f : r.center.x;
                float y = (a & 256) != 0 ? r.yMax - h / 2f : (a & 1024) != 0 ? r.yMin + h / 2f : r.center.y;
                return new Bounds(new Vector3(x, y, 0f), new Vector3(w, h, 0f));
            }
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
