// 替身（stand-in）：游戏的 WearNTear（建筑件的耐久与支撑：血量存在 ZDO 的 health 里）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;

    private ZNetView m_nview;
    private float m_support;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    // 替身没有结构计算：支撑只读回 ZDO 里存的值。
    public void UpdateSupport()
    {
        if (m_nview != null && m_nview.IsValid())
            m_support = m_nview.GetZDO().GetFloat(ZDOVars.s_support, m_support);
    }

    public float GetHealthPercentage()
    {
        if (m_nview == null || !m_nview.IsValid() || m_health <= 0f)
            return 1f;
        return Mathf.Clamp01(m_nview.GetZDO().GetFloat("health", m_health) / m_health);
    }
}
