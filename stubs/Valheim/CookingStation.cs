// 替身（stand-in）：游戏的 CookingStation（烹饪台：槽位与燃料存在 ZDO 里）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class CookingStation : MonoBehaviour, Interactable
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    private enum Status
    {
        NotDone,
        Done,
    }

    public Switch m_addFoodSwitch;
    public Switch m_addFuelSwitch;
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 10;
    public bool m_requireFire;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    /// <summary>
    /// The slot array starts empty and nothing here fills it, so every slot loop does nothing and
    /// GetFreeSlot always gives -1. Adding food then always fails with the no-room message. The
    /// game's station gets its slot transforms from its prefab.
    /// </summary>
    private Transform[] m_slots = new Transform[0];
    private ZNetView m_nview;

    /// <summary>
    /// Unlike the game's Awake, this one schedules no repeating UpdateCooking, so nothing in the
    /// stub advances cooking.
    /// </summary>
    private void Awake()
    {
        if (m_addFuelSwitch != null)
            m_addFuelSwitch.m_onUse = OnAddFuelSwitch;
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null)
            return;
        m_nview.Register<string, bool>("RPC_AddItem", RPC_AddItem);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_nview.Register<Vector3, int>("RPC_RemoveDoneItem", RPC_RemoveDoneItem);
        m_nview.Register<int, string>("RPC_SetSlotVisual", RPC_SetSlotVisual);
    }

    private bool OnAddFuelSwitch(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        string fuelName = m_fuelItem?.m_itemData?.m_shared?.m_name;
        if (fuelName == null)
            return false;
        if (item == null)
            item = user.GetInventory().GetItem(fuelName);
        if (item == null || item.m_shared.m_name != fuelName)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + fuelName);
            return false;
        }
        if (GetFuel() > m_maxFuel - 1)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        return true;
    }

    // 短按交互由 OnInteract 处理；长按不做事。
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        return !hold && OnInteract(user);
    }

    private bool OnInteract(Humanoid user)
    {
        if (HaveDoneItem())
        {
            m_nview.InvokeRPC("RPC_RemoveDoneItem", user.transform.position, 1);
            return true;
        }
        ItemDrop.ItemData item = FindCookableItem(user.GetInventory());
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_nocookitems");
            return false;
        }
        return OnUseItem(user, item);
    }

    private bool OnUseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_requireFire && !IsFireLit())
        {
            user.Message(MessageHud.MessageType.Center, "$msg_needfire");
            return false;
        }
        if (GetFreeSlot() == -1)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_nocookroom");
            return false;
        }
        ItemConversion conversion = m_conversion.Find(c => c?.m_from?.m_itemData?.m_shared?.m_name == item.m_shared.m_name);
        if (conversion == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_cantcookthis");
            return false;
        }
        // 物品不在背包里（例如从箱子拉来的副本）时，这一步什么也不移除。
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddItem", conversion.m_from.name, false);
        return true;
    }

    // 拥有者按经过的时间给每个未熟的槽位加烹饪时间；到 m_cookTime 就换成熟食、状态 Done。
    private void UpdateCooking()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
            return;
        ZDO zdo = m_nview.GetZDO();
        float now = Time.time;
        float dt = now - zdo.GetFloat("lastTime", now);
        zdo.Set("lastTime", now);
        if (m_requireFire && !IsFireLit())
            return;
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out string itemName, out float cookedTime, out Status status, out bool cheated);
            if (string.IsNullOrEmpty(itemName) || status != Status.NotDone)
                continue;
            ItemConversion conversion = m_conversion.Find(c => c?.m_from != null && c.m_from.name == itemName);
            if (conversion == null)
                continue;
            cookedTime += dt;
            if (cookedTime >= conversion.m_cookTime && conversion.m_to != null)
                SetSlot(i, conversion.m_to.name, cookedTime, Status.Done, cheated);
            else
                SetSlot(i, itemName, cookedTime, Status.NotDone, cheated);
        }
    }

    private string HoverText()
    {
        if (m_fuelItem == null)
            return name;
        return name + " (" + Mathf.CeilToInt(GetFuel()) + "/" + m_maxFuel + ")";
    }

    private float GetFuel()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) : 0f;
    }

    private bool HaveDoneItem()
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out string itemName, out _, out _, out _);
            if (!string.IsNullOrEmpty(itemName) && IsItemDone(itemName))
                return true;
        }
        return false;
    }

    // 有燃料物的台子看自己的燃料；否则看附近（2 米内）有没有烧着的火堆。
    private bool IsFireLit()
    {
        if (m_fuelItem != null)
            return GetFuel() > 0f;
        foreach (Fireplace fire in FindObjectsOfType<Fireplace>())
        {
            if (Vector3.Distance(fire.transform.position, transform.position) > 2f)
                continue;
            ZNetView nview = fire.GetComponent<ZNetView>();
            if (fire.m_infiniteFuel || (nview != null && nview.IsValid() && nview.GetZDO().GetFloat(ZDOVars.s_fuel) > 0f))
                return true;
        }
        return false;
    }

    private int GetFreeSlot()
    {
        for (int i = 0; i < m_slots.Length; i++)
        {
            GetSlot(i, out string itemName, out _, out _, out _);
            if (string.IsNullOrEmpty(itemName))
                return i;
        }
        return -1;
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

    private bool IsItemDone(string itemName)
    {
        return m_conversion.Exists(c => c?.m_to != null && c.m_to.name == itemName);
    }

    private void GetSlot(int slot, out string itemName, out float cookedTime, out Status status, out bool cheated)
    {
        ZDO zdo = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;
        itemName = zdo?.GetString("slot" + slot) ?? "";
        cookedTime = zdo?.GetFloat("slot_time" + slot) ?? 0f;
        status = (Status)(zdo?.GetInt("slot_status" + slot) ?? 0);
        cheated = zdo?.GetBool("slot_cheated" + slot) ?? false;
    }

    private void SetSlot(int slot, string itemName, float cookedTime, Status status, bool cheated)
    {
        ZDO zdo = m_nview.GetZDO();
        zdo.Set("slot" + slot, itemName);
        zdo.Set("slot_time" + slot, cookedTime);
        zdo.Set("slot_status" + slot, (int)status);
        zdo.Set("slot_cheated" + slot, cheated);
    }

    private void RPC_AddItem(long sender, string itemName, bool cheated)
    {
        if (!m_nview.IsOwner() || !m_conversion.Exists(c => c?.m_from != null && c.m_from.name == itemName))
            return;
        int slot = GetFreeSlot();
        if (slot != -1)
            SetSlot(slot, itemName, 0f, Status.NotDone, cheated);
    }

    private void RPC_AddFuel(long sender)
    {
        if (m_nview.IsOwner())
            m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, GetFuel() + 1f));
    }

    // 把熟了的槽位变回掉落物（放在槽位处），最多 amount 份。
    private void RPC_RemoveDoneItem(long sender, Vector3 userPoint, int amount)
    {
        for (int i = 0; i < m_slots.Length && amount > 0; i++)
        {
            GetSlot(i, out string itemName, out _, out _, out _);
            ItemConversion conversion = m_conversion.Find(c => c?.m_to != null && c.m_to.name == itemName);
            if (string.IsNullOrEmpty(itemName) || conversion == null)
                continue;
            ItemDrop.ItemData item = conversion.m_to.m_itemData.Clone();
            item.m_dropPrefab = conversion.m_to.gameObject;
            Vector3 at = m_slots[i] != null ? m_slots[i].position : transform.position;
            ItemDrop.DropItem(item, 1, at, Quaternion.identity);
            SetSlot(i, "", 0f, Status.NotDone, false);
            m_nview.InvokeRPC(0L, "RPC_SetSlotVisual", i, "");
            amount--;
        }
    }

    // 只管外观，替身里没有模型。
    private void RPC_SetSlotVisual(long sender, int slot, string item)
    {
    }
}
