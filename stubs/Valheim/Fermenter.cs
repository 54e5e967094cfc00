// 替身（stand-in）：游戏的 Fermenter（发酵桶：内容物存在 ZDO 里）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Fermenter : MonoBehaviour, Interactable
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    /// <summary>
    /// Only Empty and Fermenting exist here, so a filled barrel never becomes ready to tap; the
    /// game also has Exposed and Ready states.
    /// </summary>
    private enum Status
    {
        Empty,
        Fermenting,
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private ZNetView m_nview;
    // 替身没有射线检测，屋顶与露天状态由宿主设置；UpdateCover 保持原值。
    private bool m_hasRoof;
    private bool m_exposed;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null)
            m_nview.Register<int, bool>("RPC_AddItem", RPC_AddItem);
    }

    // 空桶时放入 1 份随身可发酵物。
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_nview == null || !m_nview.IsValid() || GetStatus() != Status.Empty)
            return false;
        UpdateCover(0f, true);
        if (!m_hasRoof || m_exposed)
        {
            user.Message(MessageHud.MessageType.Center, "$piece_fermenter_exposed");
            return false;
        }
        ItemDrop.ItemData item = FindCookableItem(user.GetInventory());
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
            return false;
        }
        ItemConversion conversion = m_conversion.Find(c => c?.m_from?.m_itemData?.m_shared?.m_name == item.m_shared.m_name);
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddItem", conversion.m_from.name.GetStableHashCode(), false);
        return true;
    }

    private Status GetStatus()
    {
        string content = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString("Content") : "";
        return string.IsNullOrEmpty(content) ? Status.Empty : Status.Fermenting;
    }

    private void UpdateCover(float dt, bool forceUpdate)
    {
    }

    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion conversion in m_conversion)
        {
            string fromName = conversion?.m_from?.m_itemData?.m_shared?.m_name;
            ItemDrop.ItemData item = fromName != null ? inventory.GetItem(fromName) : null;
            if (item != null)
                return item;
        }
        return null;
    }

    private void RPC_AddItem(long sender, int prefabHash, bool cheated)
    {
        if (!m_nview.IsOwner() || GetStatus() != Status.Empty)
            return;
        ItemConversion conversion = m_conversion.Find(c => c?.m_from != null && c.m_from.name.GetStableHashCode() == prefabHash);
        if (conversion == null)
            return;
        m_nview.GetZDO().Set("Content", conversion.m_from.name);
        // This stub stores local Time.time as a float, while the game stores networked time as
        // ticks.
        m_nview.GetZDO().Set("StartTime", Time.time);
    }
}
