// 替身（stand-in）：游戏的 Fireplace（营火/火把：燃料存在 ZDO 的 fuel 里）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Fireplace : MonoBehaviour, Interactable
{
    public ItemDrop m_fuelItem;
    public float m_maxFuel = 10f;
    public bool m_canRefill = true;
    public bool m_infiniteFuel;
    public bool m_canTurnOff;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null)
            m_nview.Register<float>("RPC_AddFuelAmount", RPC_AddFuelAmount);
    }

    // 放入 1 份随身燃料。
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Holding never adds fuel in this stub; the game keeps refilling while the key is held.
        if (hold || !m_canRefill || m_infiniteFuel || m_nview == null || !m_nview.IsValid())
            return false;
        string fuelName = m_fuelItem?.m_itemData?.m_shared?.m_name;
        ItemDrop.ItemData item = fuelName != null ? user.GetInventory().GetItem(fuelName) : null;
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_outof " + fuelName);
            return false;
        }
        if (m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) > m_maxFuel - 1f)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_cantaddmore " + fuelName);
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddFuelAmount", 1f);
        user.Message(MessageHud.MessageType.Center, "$msg_fireadding " + fuelName);
        return true;
    }

    // 替身里燃料不随时间烧掉；本插件只在这之前挂补充逻辑。
    public void UpdateFireplace()
    {
    }

    public string GetHoverText()
    {
        if (m_nview == null || !m_nview.IsValid() || m_infiniteFuel)
            return name;
        return name + " (" + Mathf.CeilToInt(m_nview.GetZDO().GetFloat(ZDOVars.s_fuel)) + "/" + (int)m_maxFuel + ")";
    }

    private void RPC_AddFuelAmount(long sender, float amount)
    {
        if (!m_nview.IsOwner())
            return;
        float fuel = m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Clamp(fuel + amount, 0f, m_maxFuel));
    }
}
