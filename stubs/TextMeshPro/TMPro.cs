// Stand-in for TextMeshPro (TMPro): text components that keep their values and count characters as TMP does.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public partial class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
    }

    public partial class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        // A tag is removed from the shown text; a <sprite...> tag shows as one character.
        private static readonly Regex Tag = new Regex(@"<(/?[a-zA-Z#][^<>]*)>");

        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private int m_maxVisibleCharacters = 99999;
        [SerializeField] private bool m_isRichText = true;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();

        public TMP_TextInfo GetTextInfo(string text) => new TMP_TextInfo { characterCount = Shown(text).Length };

        // Layout is only looks: an estimate from the font size (half an em per character, 1.2 em per line).
        public Vector2 GetPreferredValues() => GetPreferredValues(m_text, Mathf.Infinity, Mathf.Infinity);

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float em = m_fontSize * 0.5f, widest = 0f;
            int lines = 0;
            foreach (var line in Shown(text).Split('\n'))
            {
                float w = line.Length * em;
                int rows = w > width && width > 0f ? Mathf.CeilToInt(w / width) : 1;
                widest = Mathf.Max(widest, rows > 1 ? width : w);
                lines += rows;
            }
            return new Vector2(widest, lines * m_fontSize * 1.2f);
        }

        private string Shown(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            if (!m_isRichText) return s;
            // This stub drops any tag the pattern matches, whether TextMeshPro knows it or not.
            // TextMeshPro shows a tag it doesn't recognise as plain text, so counts and sizes here
            // can come out shorter.
            return Tag.Replace(s, m => m.Groups[1].Value.StartsWith("sprite", StringComparison.OrdinalIgnoreCase) ? "\u25a0"
                : m.Groups[1].Value.Equals("br", StringComparison.OrdinalIgnoreCase) ? "\n" : "");
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TextMeshPro : TMP_Text { }
}
