// 替身（stand-in）：游戏的 Switch（设备上的投料/加燃料开关）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Switch : MonoBehaviour, Interactable
{
    // 设备在自己的 Awake 里把投料/加燃料的处理函数挂到开关上。
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);

    public Callback m_onUse;
    public string m_hoverText = "";

    // 短按：空手使用，交给设备挂上的处理函数。
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_onUse == null)
            return false;
        return m_onUse(this, user, null);
    }

    public string GetHoverText()
    {
        return m_hoverText;
    }
}
