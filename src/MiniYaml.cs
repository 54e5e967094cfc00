/*
 * Parses a small indentation-based text format into a two-level map of top-level keys, then
 * section keys, then lists of strings. Parse strips a leading BOM, unifies line endings and passes
 * the lines to Tokenize, which drops comments and blank lines and turns the rest into (indent,
 * body, line number) triples. Parse then walks the unindented tokens and hands each following run
 * of indented tokens to ParseSection, which reads either an inline list after a key or a block of
 * "- item" lines under it. Keys are cut at FindKeyColon and values pass through Unquote. Duplicate
 * keys at either level log a warning and the later one wins, and rejected forms throw
 * ParseException with the 1-based line number.
 */
using System;
using System.Collections.Generic;

namespace SolviZo
{
    // ============================================================
    //  极简 YAML 解析器（只支持白名单所需的那一小撮语法）
    // ------------------------------------------------------------
    // 只支持三件事，三件事够白名单用：
    //   1. 嵌套结构靠缩进空格数表达
    //   2. # 之后是注释
    //   3. 行内数组 [a, b, c] / 空数组 [] / 空对象 {}
    //
    // 读出来就是 Dictionary<string, Dictionary<string, List<string>>>。
    // 白名单正好只做两层（箱子 → {exclude:|include:}），不用写
    // 递归；认不得的写法一律抛异常，并带上行号。
    // ============================================================
    internal static class MiniYaml
    {
        /// <summary>
        /// Carries the line number inside the message text itself, so callers only need the
        /// exception message to point at the bad line.
        /// </summary>
        internal sealed class ParseException : Exception
        {
            internal ParseException(int line, string message)
                : base(string.Format("第 {0} 行：{1}", line, message))
            {
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only input returns an empty map; keys at both levels are
        /// compared ordinally, so "Chest" and "chest" are different keys.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, List<string>>> Parse(string text)
        {
            var result = new Dictionary<string, Dictionary<string, List<string>>>(StringComparer.Ordinal);
            if (text == null)
            {
                return result;
            }

            // The BOM is removed before the whitespace check and before tokenizing, so it never
            // ends up as part of the first key.
            if (text.Length > 0 && text[0] == '\uFEFF')
            {
                text = text.Substring(1); // BOM
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                return result;
            }

            // CRLF is replaced before lone CR; in the other order "a\r\nb" would become "a\n\nb",
            // and every later line number would be off by one.
            var tokens = Tokenize(text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));

            int i = 0;
            while (i < tokens.Count)
            {
                var t = tokens[i];
                // Every indented token after a key is consumed by a block loop below, so an
                // indented token reaching here means the file starts indented or follows an inline
                // {} or [] value, as in "a: {}" followed by "  b: []".
                if (t.Indent != 0)
                {
                    throw new ParseException(t.Line, "顶层的键不能有缩进：「" + t.Body + "」");
                }

                // Text before the colon is trimmed and unquoted, so "\"piece_chest\":" yields the
                // key piece_chest.
                int colon = FindKeyColon(t.Body, t.Line);
                string key = Unquote(t.Body.Substring(0, colon).Trim());
                if (key.Length == 0)
                {
                    throw new ParseException(t.Line, "键名不能为空");
                }

                // 出现同名键时用后一份，并在日志里留一句话
                if (result.ContainsKey(key))
                {
                    SolviZoPlugin.Log.LogWarning(
                        string.Format("yaml 第 {0} 行：顶层键「{1}」重复，以后出现的那一份为准", t.Line, key));

                    // A duplicate's body is the run of indented tokens after it, and it replaces
                    // the earlier section wholesale. It is parsed when the key line has nothing
                    // after the colon and a body follows; otherwise the section becomes empty. An
                    // inline value other than [] or {} throws, as it does for the first occurrence.
                    string dupRest = t.Body.Substring(colon + 1).Trim();
                    if (dupRest.Length > 0 && !IsEmptyFlow(dupRest))
                    {
                        throw new ParseException(t.Line,
                            "顶层键「" + key + "」的值应为嵌套结构，不能直接写「" + dupRest + "」");
                    }

                    int dupEnd = i + 1;
                    while (dupEnd < tokens.Count && tokens[dupEnd].Indent > 0)
                    {
                        dupEnd++;
                    }

                    if (dupRest.Length == 0 && dupEnd > i + 1)
                    {
                        result[key] = ParseSection(tokens, i + 1, dupEnd, key);
                    }
                    else
                    {
                        result[key] = new Dictionary<string, List<string>>(StringComparer.Ordinal);
                    }

                    // Skips past the duplicate's body so none of its indented lines are read as
                    // top-level keys.
                    i = dupEnd;
                    continue;
                }

                var rest = t.Body.Substring(colon + 1).Trim();
                if (rest.Length > 0)
                {
                    // IsEmptyFlow also accepts [], so "piece_chest: []" gives an empty section
                    // too.
                    if (IsEmptyFlow(rest))
                    {
                        // 「piece_chest: {}」——显式的空对象，等价于下面「什么都没写」
                        result[key] = new Dictionary<string, List<string>>(StringComparer.Ordinal);
                        i++;
                    }
                    else
                    {
                        throw new ParseException(t.Line,
                            "顶层键「" + key + "」的值应为嵌套结构，不能直接写「" + rest + "」");
                    }
                }
                else
                {
                    // The block ends at the next unindented token; a key with nothing below it
                    // gives start == end, and ParseSection then returns an empty section.
                    int blockStart = i + 1;
                    int blockEnd = blockStart;
                    while (blockEnd < tokens.Count && tokens[blockEnd].Indent > 0)
                    {
                        blockEnd++;
                    }

                    result[key] = ParseSection(tokens, blockStart, blockEnd, key);

                    i = blockEnd;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads tokens in [start, end), all indented, as one section. Each entry is a key followed
        /// either by an inline list or by dash items indented deeper than the key.
        /// </summary>
        private static Dictionary<string, List<string>> ParseSection(
            List<(int Indent, string Body, int Line)> tokens, int start, int end, string parentKey)
        {
            var section = new Dictionary<string, List<string>>(StringComparer.Ordinal);

            // The first token's indent becomes the sibling level. Only deeper indents are
            // rejected, so a later key indented less than the first but still above zero is taken
            // as a sibling.
            int baseIndent = start < end ? tokens[start].Indent : 0;
            int i = start;
            while (i < end)
            {
                var t = tokens[i];
                if (t.Indent > baseIndent)
                {
                    throw new ParseException(t.Line,
                        "「" + parentKey + "」下面嵌套太深了，白名单只支持两层"
                        + "（如 piece_chest: / exclude: / - 物品名）");
                }

                // A dash item at sibling level has no key above it. This also catches "- a"
                // written at the same indent as its key, because the block loop only takes items
                // deeper than the key.
                if (t.Body.StartsWith("- ", StringComparison.Ordinal) || t.Body == "-")
                {
                    throw new ParseException(t.Line,
                        "「" + parentKey + "」下面直接出现了数组项「" + t.Body + "」，"
                        + "它上面缺少一个键（如 exclude:）");
                }

                int colon = FindKeyColon(t.Body, t.Line);
                string key = Unquote(t.Body.Substring(0, colon).Trim());
                if (key.Length == 0)
                {
                    throw new ParseException(t.Line, "键名不能为空");
                }

                string rest = t.Body.Substring(colon + 1).Trim();
                List<string> values;
                if (rest.Length > 0)
                {
                    // An inline value makes the entry a single line, so only i advances.
                    values = ParseInlineList(rest, t.Line);
                    i++;
                }
                else
                {
                    values = new List<string>();
                    int j = i + 1;
                    // Takes every following token deeper than the key as an item. For "  exclude:"
                    // followed by "    - Wood", the list is ["Wood"].
                    while (j < end && tokens[j].Indent > t.Indent)
                    {
                        var item = tokens[j];
                        if (!item.Body.StartsWith("- ", StringComparison.Ordinal) && item.Body != "-")
                        {
                            throw new ParseException(item.Line,
                                "「" + key + "」下面的「" + item.Body + "」不是数组项，"
                                + "请检查缩进（同一层要写 - 物品名）");
                        }

                        // A bare "-" has length 1 and gives an empty value, which is then left out
                        // of the list.
                        string value = item.Body.Length > 1
                            ? item.Body.Substring(2).Trim()
                            : string.Empty;
                        if (value.Length > 0)
                        {
                            values.Add(Unquote(value));
                        }

                        j++;
                    }

                    i = j;
                }

                // The later list replaces the earlier one completely; the two are not merged.
                if (section.ContainsKey(key))
                {
                    SolviZoPlugin.Log.LogWarning(
                        string.Format("yaml 第 {0} 行：「{1}」下的「{2}」重复，以后出现的那一份为准", t.Line, parentKey, key));
                }

                section[key] = values;
            }

            return section;
        }

        /// <summary>
        /// Accepts [] or {} as empty, otherwise needs outer brackets. "[Wood, \"Stone\", ]" splits
        /// on every comma and gives Wood and Stone, with the trailing empty item dropped. Because
        /// it is a plain comma split, a quoted item cannot hold a comma.
        /// </summary>
        private static List<string> ParseInlineList(string value, int line)
        {
            var list = new List<string>();
            if (IsEmptyFlow(value))
            {
                return list;
            }

            if (!value.StartsWith("[", StringComparison.Ordinal) || !value.EndsWith("]", StringComparison.Ordinal))
            {
                throw new ParseException(line,
                    "「" + value + "」不是合法的值：要写数组请用 [] 或 [a, b]，要写嵌套结构请留空");
            }

            string inner = value.Substring(1, value.Length - 2);
            foreach (var part in inner.Split(','))
            {
                string item = Unquote(part.Trim());
                if (item.Length > 0)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        private static bool IsEmptyFlow(string value)
        {
            return value == "[]" || value == "{}";
        }

        /// <summary>
        /// Line numbers are array index + 1 and so match the editor's lines. The tab check runs on
        /// the raw line before comment stripping, so a tab inside a comment or a value also throws.
        /// </summary>
        private static List<(int Indent, string Body, int Line)> Tokenize(string[] lines)
        {
            var tokens = new List<(int Indent, string Body, int Line)>();
            for (int i = 0; i < lines.Length; i++)
            {
                string raw = lines[i];
                int lineNo = i + 1;
                if (raw.IndexOf('\t') >= 0)
                {
                    throw new ParseException(lineNo, "YAML 不允许用 Tab 缩进，请改用空格");
                }

                string stripped = StripComment(raw);
                // Lines that are blank or hold only a comment produce no token, yet keep their
                // place in the numbering.
                if (stripped.Trim().Length == 0)
                {
                    continue;
                }

                int indent = 0;
                while (indent < stripped.Length && stripped[indent] == ' ')
                {
                    indent++;
                }

                string body = stripped.Substring(indent).TrimEnd();
                if (body.Length == 0)
                {
                    continue;
                }

                // This is a prefix test, so a key that begins with "---" or "..." is rejected as
                // well.
                if (body.StartsWith("---", StringComparison.Ordinal) ||
                    body.StartsWith("...", StringComparison.Ordinal))
                {
                    throw new ParseException(lineNo, "不支持多文档（--- / ...）");
                }

                // Anchors and aliases are found by text pattern, so a value such as "key: *x" or
                // "key: &x" throws even where no anchor is meant.
                if (body.StartsWith("&", StringComparison.Ordinal) ||
                    body.StartsWith("*", StringComparison.Ordinal) ||
                    body.IndexOf(": &", StringComparison.Ordinal) >= 0 ||
                    body.IndexOf(": *", StringComparison.Ordinal) >= 0)
                {
                    throw new ParseException(lineNo, "不支持锚点与别名（& / *），请把内容直接写出来");
                }

                tokens.Add((indent, body, lineNo));
            }

            return tokens;
        }

        // 「#」只有在行首或者在空白之后才算注释，紧贴在别的字符后面的
        // 井号当成普通字符
        private static string StripComment(string line)
        {
            // Quotes are not tracked, so " #" inside a quoted value also starts a comment.
            // "Jotunn#1" is kept, while "a: [] # note" is cut to "a: [] ".
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '#' && (i == 0 || line[i - 1] == ' ' || line[i - 1] == '\t'))
                {
                    return line.Substring(0, i);
                }
            }

            return line;
        }

        // 冒号后面跟空格或到行尾才算键的结束：这样 Jotunn::Vegvisir
        // 之类带冒号的键就不会被误切开
        private static int FindKeyColon(string body, int line)
        {
            // For "Jotunn::Vegvisir: []", the colons at 6 and 7 are followed by ':' and 'V' and
            // are skipped, so the colon after Vegvisir is returned. A body with no such colon
            // throws.
            for (int i = 0; i < body.Length; i++)
            {
                if (body[i] == ':' && (i + 1 >= body.Length || body[i + 1] == ' '))
                {
                    return i;
                }
            }

            throw new ParseException(line, "「" + body + "」不是合法的「键: 值」写法");
        }

        private static string Unquote(string value)
        {
            // Removes one matching pair of outer quotes without handling escapes; mixed quotes
            // such as "a' are left unchanged.
            if (value.Length >= 2 &&
                ((value[0] == '"' && value[value.Length - 1] == '"') ||
                 (value[0] == '\'' && value[value.Length - 1] == '\'')))
            {
                return value.Substring(1, value.Length - 2);
            }

            return value;
        }
    }
}
