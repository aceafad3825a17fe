// Stand-in for UnityEngine.UI.Text: keeps the text and its settings; sizes are estimated from the character count.
using System;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;

        // No glyphs are measured: a character is taken as half the font size wide, a line as the font size high.
        float CharWidth => fontSize * 0.5f;

        /// <summary>Width of the longest line.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in m_Text.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * CharWidth;
            }
        }

        /// <summary>Lines (wrapped at the rect's width when it has one) times the line height.</summary>
        public float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                int lines = 0;
                foreach (var line in m_Text.Split('\n'))
                    lines += width > 0f ? Math.Max(1, (int)Math.Ceiling(line.Length * CharWidth / width)) : 1;
                return lines * fontSize * lineSpacing;
            }
        }
    }
}
