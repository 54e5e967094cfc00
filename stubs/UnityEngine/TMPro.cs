// 替身（stand-in）：Unity 引擎的 TMPro（TextMeshPro）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Imitates TextMeshPro types without any layout: textInfo is rebuilt from text by a regex on
    /// every read instead of by a mesh update, and FindIntersectingLink maps a point's horizontal
    /// share of the rect to a character instead of testing glyph positions.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public enum HorizontalAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignmentOptions
    {
        Top,
        Middle,
        Bottom
    }

    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis,
        Truncate
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public struct TMP_LinkInfo
    {
        internal string id;
        internal int firstCharacterIndex;
        internal int length;

        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public int linkCount;
        public int characterCount;
    }

    public class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tag = new("<(/?)([a-zA-Z]+)(?:=\"?([^\">]*)\"?)?>", RegexOptions.Compiled);

        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public float fontSizeMin;
        public float fontSizeMax;
        public bool enableAutoSizing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public HorizontalAlignmentOptions horizontalAlignment;
        public VerticalAlignmentOptions verticalAlignment;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        // 由当前 text 解析：去掉富文本标签后的字符数，以及每个 <link="id">…</link> 覆盖的字符区间。
        public TMP_TextInfo textInfo
        {
            get
            {
                // Each read returns a new TMP_TextInfo, whereas TextMeshPro hands back one cached
                // instance that its mesh update refills.
                var info = new TMP_TextInfo();
                var links = new List<TMP_LinkInfo>();
                string s = text ?? "";
                int visible = 0;
                int pos = 0;
                int open = -1;
                foreach (Match m in Tag.Matches(s))
                {
                    visible += m.Index - pos;
                    pos = m.Index + m.Length;
                    if (!m.Groups[2].Value.Equals("link", System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (m.Groups[1].Value.Length == 0)
                    {
                        links.Add(new TMP_LinkInfo { id = m.Groups[3].Value, firstCharacterIndex = visible });
                        open = links.Count - 1;
                    }
                    else if (open >= 0)
                    {
                        TMP_LinkInfo l = links[open];
                        l.length = visible - l.firstCharacterIndex;
                        links[open] = l;
                        open = -1;
                    }
                }
                visible += s.Length - pos;
                info.characterCount = visible;
                info.linkInfo = links.ToArray();
                info.linkCount = links.Count;
                return info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // 没有真正的排版：点在文字矩形外返回 -1；在矩形内时，按横向比例把点对应到第几个可见字符，返回覆盖它的链接序号。
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rt = text.rectTransform;
            if (rt == null)
            {
                return -1;
            }
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float width = corners[2].x - corners[0].x;
            if (position.x < corners[0].x || position.x > corners[2].x || position.y < corners[0].y || position.y > corners[2].y || width <= 0f)
            {
                return -1;
            }
            TMP_TextInfo info = text.textInfo;
            // With 10 characters, a point 30% across picks character 3; height and line breaks
            // play no part here.
            int index = Mathf.Min(info.characterCount - 1, Mathf.FloorToInt((position.x - corners[0].x) / width * info.characterCount));
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo l = info.linkInfo[i];
                if (index >= l.firstCharacterIndex && index < l.firstCharacterIndex + l.length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
