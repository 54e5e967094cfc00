// 替身（stand-in）：游戏的 Beehive（蜂箱：蜂蜜数存在 ZDO 的 level 里）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Beehive : MonoBehaviour, Interactable
{
    public ItemDrop m_honeyItem;
    public int m_maxHoney = 4;

    private ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    // 替身里蜂蜜不随时间增长（由宿主写 level）；这里只把 level 限在 m_maxHoney 以内。
    public void UpdateBees()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
            return;
        int level = m_nview.GetZDO().GetInt(ZDOVars.s_level);
        if (level > m_maxHoney)
            m_nview.GetZDO().Set(ZDOVars.s_level, m_maxHoney);
    }

    // 短按：有权限（PrivateArea.CheckAccess）时取出蜂蜜。
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold)
            return false;
        if (PrivateArea.CheckAccess(transform.position))
            Extract();
        return true;
    }

    // 把全部蜂蜜作为一堆掉落物吐在蜂箱旁，level 清零。
    private void Extract()
    {
        if (m_nview == null || !m_nview.IsValid() || m_honeyItem == null)
            return;
        int level = m_nview.GetZDO().GetInt(ZDOVars.s_level);
        if (level <= 0)
            return;
        // Clears the level with no owner check or RPC in this stub; in the game, extraction is an
        // RPC that the hive's owner carries out.
        m_nview.GetZDO().Set(ZDOVars.s_level, 0);
        ItemDrop.ItemData item = m_honeyItem.m_itemData.Clone();
        item.m_dropPrefab = m_honeyItem.gameObject;
        ItemDrop.DropItem(item, level, transform.position + Vector3.up, Quaternion.identity);
    }
}
