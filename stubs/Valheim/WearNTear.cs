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

    // 替身的结构计算：贴地（y ≤ 0）的件支撑为 100；悬空的件取 1.5 米内其它件里最高的支撑减 20。
    // 结果写进 ZDO；低于 10 就塌掉（本机拥有时销毁）。
    public void UpdateSupport()
    {
        if (m_nview == null || !m_nview.IsValid())
            return;
        float support = 0f;
        if (transform.position.y <= 0f)
            support = 100f;
        else
            foreach (WearNTear other in FindObjectsOfType<WearNTear>())
                if (other != this && Vector3.Distance(other.transform.position, transform.position) <= 1.5f)
                    support = Mathf.Max(support, other.m_support - 20f);
        m_support = support;
        m_nview.GetZDO().Set(ZDOVars.s_support, support);
        if (support < 10f && m_nview.IsOwner())
            m_nview.Destroy();
    }

    // 修理：受损时 ZDO 血量回满并返回 true；满血时返回 false。
    public bool Repair()
    {
        if (GetHealthPercentage() >= 1f)
            return false;
        m_nview.GetZDO().Set("health", m_health);
        return true;
    }

    public float GetHealthPercentage()
    {
        if (m_nview == null || !m_nview.IsValid() || m_health <= 0f)
            return 1f;
        return Mathf.Clamp01(m_nview.GetZDO().GetFloat("health", m_health) / m_health);
    }
}
