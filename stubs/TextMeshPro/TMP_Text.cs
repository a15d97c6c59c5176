// Stand-in for TextMesh Pro's text components (TMPro): TMP_Text, TextMeshProUGUI and TextMeshPro keep their text and
// settings and draw nothing; the preferred size is a plain estimate from the text's length and the font size.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Justified = 528
    }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected Vector4 m_margin;

        public virtual string text { get { return m_text; } set { m_text = value; } }
        public void SetText(string sourceText) { text = sourceText; }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }
        public Vector4 margin { get { return m_margin; } set { m_margin = value; } }
        public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }
        public float preferredWidth { get { return TextSize.Width(m_text, m_fontSize) + m_margin.x + m_margin.z; } }
        public float preferredHeight { get { return TextSize.Height(m_text, m_fontSize) + m_margin.y + m_margin.w; } }
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
