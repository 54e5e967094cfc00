// 替身（stand-in）：游戏的 Chat（聊天框）。不是真品，只有本插件调用到的成员。
using TMPro;

public class Chat : Terminal
{
    public static Chat instance;

    private float m_hideTimer = 10f;
    private bool m_focused;

    public void Awake()
    {
        instance = this;
        if (m_output == null)
            m_output = gameObject.AddComponent<TextMeshProUGUI>();
    }

    public bool HasFocus() => m_focused;
}
