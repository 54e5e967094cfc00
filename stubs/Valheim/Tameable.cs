// 替身（stand-in）：游戏的 Tameable（可驯服生物组件）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Tameable : MonoBehaviour
{
    private ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    // 驯服状态存在 ZDO 的 "tamed" 上。
    public bool IsTamed() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool("tamed");
}
