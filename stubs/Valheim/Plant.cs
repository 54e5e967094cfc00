// 替身（stand-in）：游戏的 Plant（种下的作物：种下时间存在 ZDO 里）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Plant : MonoBehaviour
{
    public enum Status
    {
        Healthy,
        NoSun,
        NotEnoughSpace,
        WrongBiome,
    }

    public float m_growTime = 10f;
    public float m_growRadius = 0.5f;
    public GameObject[] m_grownPrefabs = new GameObject[0];

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetFloat("plantTime", -1f) < 0f)
            m_nview.GetZDO().Set("plantTime", Time.time);
    }

    /// <summary>
    /// Returns only the object name in this stub; the game's hover text also reports how the plant
    /// is growing.
    /// </summary>
    public string GetHoverText()
    {
        return name;
    }

    // 替身没有生物群系与日照，作物总是健康。
    public Status GetStatus()
    {
        return Status.Healthy;
    }

    private double TimeSincePlanted()
    {
        if (m_nview == null || !m_nview.IsValid())
            return 0.0;
        return Time.time - m_nview.GetZDO().GetFloat("plantTime", Time.time);
    }

    private float GetGrowTime()
    {
        return m_growTime;
    }
}
