// 替身（stand-in）：游戏的 UITooltip（悬停提示）。不是真品，只有本插件调用到的成员。
using TMPro;
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    private static UITooltip m_current;
    private static GameObject m_tooltip;

    public string m_topic = "";
    public string m_text = "";

    internal GameObject m_tooltipPrefab;
    private float m_showTimer;

    public void OnHoverStart(GameObject go)
    {
        HideTooltip();
        m_current = this;
        m_showTimer = 0f;
        if (m_tooltipPrefab != null)
        {
            m_tooltip = Instantiate(m_tooltipPrefab, transform);
            UpdateTextElements();
        }
    }

    // 把标题与正文（译过的）写进提示框的 Bkg/Topic 与 Bkg/Text。
    private void UpdateTextElements()
    {
        TMP_Text topic = m_tooltip.transform.Find("Bkg/Topic")?.GetComponent<TMP_Text>();
        if (topic != null)
            topic.text = Localization.instance.Localize(m_topic);
        TMP_Text text = m_tooltip.transform.Find("Bkg/Text")?.GetComponent<TMP_Text>();
        if (text != null)
            text.text = Localization.instance.Localize(m_text);
    }

    public static void HideTooltip()
    {
        if (m_tooltip != null)
            Destroy(m_tooltip);
        m_tooltip = null;
        m_current = null;
    }
}
