// 替身（stand-in）：游戏的 ShieldGenerator（护盾发生器：燃料存在 ZDO 的 fuel 里）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ShieldGenerator : MonoBehaviour
{
    public Switch m_addFuelSwitch;
    public int m_maxFuel = 10;
    public List<ItemDrop> m_fuelItems = new List<ItemDrop>();

    private ZNetView m_nview;

    private void Awake()
    {
        if (m_addFuelSwitch != null)
            m_addFuelSwitch.m_onUse = OnAddFuel;
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null)
            m_nview.Register("RPC_AddFuel", RPC_AddFuel);
    }

    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null)
        {
            foreach (ItemDrop fuel in m_fuelItems)
            {
                string fuelName = fuel?.m_itemData?.m_shared?.m_name;
                item = fuelName != null ? user.GetInventory().GetItem(fuelName) : null;
                if (item != null)
                    break;
            }
        }
        if (item == null || !m_fuelItems.Exists(f => f?.m_itemData?.m_shared?.m_name == item.m_shared.m_name))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
            return false;
        }
        if (GetFuel() > m_maxFuel - 1)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        return true;
    }

    private float GetFuel()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) : 0f;
    }

    private void RPC_AddFuel(long sender)
    {
        if (m_nview.IsOwner())
            m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, GetFuel() + 1f));
    }
}
