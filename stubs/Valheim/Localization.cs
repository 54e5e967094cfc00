// 替身（stand-in）：游戏的 Localization（把文字里的 $词条 换成译文）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization s_instance;

    /// <summary>
    /// Never filled here, so every $token stays as written; the game loads translations.
    /// </summary>
    private readonly Dictionary<string, string> m_translations = new();

    public static Localization instance => s_instance ??= new Localization();

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        return Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}
