// 替身（stand-in）：游戏的 ZSyncTransform（把位置/朝向同步到 ZDO 的组件）。不是真品，只有本插件调用到的成员。
using UnityEngine;

/// <summary>
/// SyncNow writes position and Euler rotation to the ZDO, owner only.
/// </summary>
public class ZSyncTransform : MonoBehaviour
{
    private ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    // 立刻把当前位置和朝向写进 ZDO。
    public void SyncNow()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        zdo.Set("pos", transform.position);
        zdo.Set("rot", transform.rotation.eulerAngles);
    }
}
