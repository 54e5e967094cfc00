// 替身（stand-in）：游戏的 UITooltip（悬停提示）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    private static UITooltip m_current;
    private static GameObject m_tooltip;

    public string m_topic = "";
    public string m_text = "";

    private GameObject m_tooltipPrefab;
    private float m_showTimer;

    public void OnHoverStart(GameObject go)
    {
        HideTooltip();
        m_current = this;
        m_showTimer = 0f;
        if (m_tooltipPrefab != null)
            m_tooltip = Instantiate(m_tooltipPrefab, transform);
    }

    public static void HideTooltip()
    {
        if (m_tooltip != null)
            Destroy(m_tooltip);
        m_tooltip = null;
        m_current = null;
    }
}
