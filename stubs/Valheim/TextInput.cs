// 替身（stand-in）：游戏的 TextInput（文字输入对话框）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    private TextReceiver m_queuedSign;
    private string m_topic = "";
    private int m_charLimit;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_topic = topic;
        m_charLimit = charLimit;
        m_visible = true;
    }

    public void OnEnter(string text)
    {
        m_visible = false;
        if (m_charLimit > 0 && text.Length > m_charLimit)
            text = text.Substring(0, m_charLimit);
        m_queuedSign?.SetText(text);
        m_queuedSign = null;
    }
}
