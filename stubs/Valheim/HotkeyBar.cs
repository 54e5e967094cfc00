// 替身（stand-in）：游戏的 HotkeyBar（屏幕下方的快捷栏）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class HotkeyBar : MonoBehaviour
{
    private GameObject m_elementPrefab;
    private float m_elementSpace = 70f;

    private void Awake()
    {
        if (m_elementPrefab == null)
            m_elementPrefab = InventoryElement.CreateTemplate(transform);
    }
}
