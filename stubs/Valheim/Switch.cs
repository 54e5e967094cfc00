// 替身（stand-in）：游戏的 Switch（设备上的投料/加燃料开关）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Switch : MonoBehaviour, Interactable
{
    public string m_hoverText = "";

    public string GetHoverText()
    {
        return m_hoverText;
    }
}
