// 替身（stand-in）：游戏的 Pickable（可采集物：是否已采存在 ZDO 的 picked 里）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Pickable : MonoBehaviour, Interactable
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    // 采一次：把 m_amount 个 m_itemPrefab 作为一堆掉落物吐出，并记为已采。
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_nview == null || !m_nview.IsValid() || m_nview.GetZDO().GetBool("picked"))
            return false;
        // Nothing in this stub ever clears picked, so a pickable stays picked for good, while in
        // the game many pickables grow back after a respawn time.
        m_nview.GetZDO().Set("picked", true);
        ItemDrop drop = m_itemPrefab != null ? m_itemPrefab.GetComponent<ItemDrop>() : null;
        if (drop != null)
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = m_itemPrefab;
            ItemDrop.DropItem(item, m_amount, transform.position + Vector3.up, Quaternion.identity);
        }
        return true;
    }
}
