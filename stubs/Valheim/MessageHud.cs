// 替身（stand-in）：游戏的 MessageHud（屏幕消息）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public enum MessageType
    {
        TopLeft,
        Center,
    }

    public readonly List<string> m_shownMessages = new();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Only records the text, unlike the game, which shows it on screen.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_shownMessages.Add(amount > 0 ? text + " x" + amount : text);
    }
}
