// 替身（stand-in）：游戏的 Chat（聊天框）。不是真品，只有本插件调用到的成员。
using TMPro;
using UnityEngine;

public class Chat : Terminal
{
    public static Chat instance;

    // 聊天窗（装着输出文字框）；没在输入时，m_hideTimer 走过 m_hideDelay 秒就隐藏。
    public RectTransform m_chatWindow;
    public float m_hideDelay = 10f;

    private float m_hideTimer = 10f;
    private bool m_focused;

    public void Awake()
    {
        instance = this;
        if (m_chatWindow == null)
            m_chatWindow = (RectTransform)InventoryElement.NewChild(transform, "Chat_box").transform;
        if (m_output == null)
            m_output = InventoryElement.NewChild(m_chatWindow, "Output", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
    }

    // 回车（"Chat" 按钮）打开输入框、聊天框获得焦点，再按回车或 Esc 关闭。
    public void Update()
    {
        if (ZInput.GetButtonDown("Chat"))
            m_focused = !m_focused;
        else if (m_focused && ZInput.GetKeyDown(KeyCode.Escape))
            m_focused = false;
        // Nothing here resets m_hideTimer, so after m_hideDelay the window shows only while
        // focused; in the game, new messages restart it.
        m_hideTimer += Time.deltaTime;
        m_chatWindow.gameObject.SetActive(m_focused || m_hideTimer < m_hideDelay);
    }

    public bool HasFocus() => m_focused;
}
