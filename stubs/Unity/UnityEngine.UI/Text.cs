// Stand-in for UnityEngine.UI.Text: keeps the text and its settings; sizes are estimated from the character count.
using System;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get; set; } = 14;

        // No glyphs are measured: a character is taken as half the font size wide, a line as the font size high.
        float CharWidth => fontSize * 0.5f;
    }
}
