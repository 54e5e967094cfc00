// 替身（stand-in）：游戏的 Terminal（Chat 的基类：输出文字框与追加一行）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public TMP_Text m_output;

    protected readonly List<string> m_chatBuffer = new();

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
        if (m_output != null)
            m_output.text = string.Join("\n", m_chatBuffer);
    }
}
