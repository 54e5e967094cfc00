// 替身（stand-in）：BepInEx 的配置值与文本互转。不是真品，只覆盖本插件配置用到的类型。
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    internal static class TomlTypeConverter
    {
        /// <summary>
        /// This stub converts only these seven kinds of value; BepInEx also handles the other
        /// integer and floating-point types, Vector2, Vector3, Vector4 and Quaternion.
        /// </summary>
        public static bool CanConvert(Type type) =>
            type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(string)
            || type.IsEnum || type == typeof(Color) || type == typeof(KeyboardShortcut);

        public static string Serialize(object value, Type type)
        {
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type == typeof(int)) return ((int)value).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(float)) return ((float)value).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(string)) return Escape((string)value ?? string.Empty);
            if (type.IsEnum) return value.ToString();
            if (type == typeof(Color)) return ColorToHex((Color)value);
            if (type == typeof(KeyboardShortcut)) return ((KeyboardShortcut)value).Serialize();
            throw new NotSupportedException(type.FullName);
        }

        public static object Deserialize(string text, Type type)
        {
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(string)) return Unescape(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Color)) return HexToColor(text);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            throw new NotSupportedException(type.FullName);
        }

        private static string ColorToHex(Color color)
        {
            static byte Channel(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
            return $"{Channel(color.r):X2}{Channel(color.g):X2}{Channel(color.b):X2}{Channel(color.a):X2}";
        }

        private static Color HexToColor(string text)
        {
            string hex = text.Trim().TrimStart('#');
            // Only six or eight hex digits are accepted here; BepInEx parses colours with Unity's
            // ColorUtility.TryParseHtmlString, which also takes the short #RGB and #RGBA forms and
            // colour names.
            if (hex.Length != 6 && hex.Length != 8)
                throw new FormatException("colour must be RRGGBB or RRGGBBAA hex");
            float Channel(int i) => byte.Parse(hex.AsSpan(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
            return new Color(Channel(0), Channel(1), Channel(2), hex.Length == 8 ? Channel(3) : 1f);
        }

        private static string Escape(string text)
        {
            var result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': result.Append("\\\\"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\t': result.Append("\\t"); break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    result.Append(c);
                    continue;
                }
                char next = text[++i];
                result.Append(next switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => next });
            }
            return result.ToString();
        }
    }
}
