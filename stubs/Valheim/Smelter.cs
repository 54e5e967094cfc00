// 替身（stand-in）：游戏的 Smelter（熔炉类加工设备：矿石队列与燃料存在 ZDO 里）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public Switch m_addOreSwitch;
    public Switch m_addWoodSwitch;
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public float m_secPerProduct = 10f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private ZNetView m_nview;

    public void Awake()
    {
        if (m_addOreSwitch != null)
            m_addOreSwitch.m_onUse = OnAddOre;
        if (m_addWoodSwitch != null)
            m_addWoodSwitch.m_onUse = OnAddFuel;
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null)
            return;
        m_nview.Register<string, bool>("RPC_AddOre", RPC_AddOre);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
    }

    public bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        ItemConversion conversion = null;
        foreach (ItemConversion c in m_conversion)
        {
            string fromName = c?.m_from?.m_itemData?.m_shared?.m_name;
            if (fromName == null)
                continue;
            if (item == null)
                item = user.GetInventory().GetItem(fromName);
            if (item != null && item.m_shared.m_name == fromName)
            {
                conversion = c;
                break;
            }
        }
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
            return false;
        }
        if (conversion == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wontwork");
            return false;
        }
        if (GetQueueSize() >= m_maxOre)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddOre", conversion.m_from.name, false);
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        return true;
    }

    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        string fuelName = m_fuelItem?.m_itemData?.m_shared?.m_name;
        if (fuelName == null)
            return false;
        if (item == null)
            item = user.GetInventory().GetItem(fuelName);
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + fuelName);
            return false;
        }
        if (item.m_shared.m_name != fuelName)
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
        user.Message(MessageHud.MessageType.Center, "$msg_added " + fuelName);
        return true;
    }

    // 拥有者按经过的时间处理队列：每 m_secPerProduct 秒一块矿石（有燃料物时耗 1 燃料），产物先在 ZDO 里累积。
    public void UpdateSmelter()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
            return;
        ZDO zdo = m_nview.GetZDO();
        float now = Time.time;
        // Elapsed time here comes from Time.time. The game measures it with the network clock, so
        // its smelters also count time that passed while unloaded.
        float acc = zdo.GetFloat("accTime") + (now - zdo.GetFloat("lastTime", now));
        zdo.Set("lastTime", now);
        while (m_secPerProduct > 0f && acc >= m_secPerProduct && GetQueueSize() > 0
               && (m_fuelItem == null || GetFuel() >= 1f))
        {
            acc -= m_secPerProduct;
            int queued = GetQueueSize();
            string ore = zdo.GetString("item0");
            for (int i = 1; i < queued; i++)
                zdo.Set("item" + (i - 1), zdo.GetString("item" + i));
            zdo.Set("item" + (queued - 1), "");
            zdo.Set("queued", queued - 1);
            // Each product always takes one fuel here, while the game takes the smelter's
            // fuel-per-product setting.
            if (m_fuelItem != null)
                zdo.Set(ZDOVars.s_fuel, GetFuel() - 1f);

            if (zdo.GetInt(ZDOVars.s_spawnAmount) > 0 && zdo.GetString("SpawnOre") != ore)
                SpawnProcessed();
            zdo.Set("SpawnOre", ore);
            int amount = zdo.GetInt(ZDOVars.s_spawnAmount) + 1;
            zdo.Set(ZDOVars.s_spawnAmount, amount);
            ItemDrop product = GetItemConversion(ore)?.m_to;
            if (product == null || amount >= product.m_itemData.m_shared.m_maxStackSize)
                SpawnProcessed();
        }
        if (GetQueueSize() == 0 || (m_fuelItem != null && GetFuel() < 1f))
            acc = 0f;
        zdo.Set("accTime", acc);
    }

    public void Spawn(string ore, int stack)
    {
        ItemDrop product = GetItemConversion(ore)?.m_to;
        if (product == null)
            return;
        ItemDrop.ItemData item = product.m_itemData.Clone();
        item.m_dropPrefab = product.gameObject;
        ItemDrop.DropItem(item, stack, transform.position, Quaternion.identity);
    }

    private void RPC_AddOre(long sender, string name, bool cheated)
    {
        if (!m_nview.IsOwner() || GetQueueSize() >= m_maxOre || GetItemConversion(name) == null)
            return;
        ZDO zdo = m_nview.GetZDO();
        int queued = GetQueueSize();
        zdo.Set("item" + queued, name);
        zdo.Set("queued", queued + 1);
    }

    private void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner())
            return;
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, GetFuel() + 1f));
    }

    private float GetFuel()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) : 0f;
    }

    private int GetQueueSize()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt("queued") : 0;
    }

    private ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion conversion in m_conversion)
        {
            if (conversion?.m_from != null && conversion.m_from.name == itemName)
                return conversion;
        }
        return null;
    }

    // 把 ZDO 里累积的产物一次吐出（经 Spawn）。
    private void SpawnProcessed()
    {
        ZDO zdo = m_nview.GetZDO();
        int amount = zdo.GetInt(ZDOVars.s_spawnAmount);
        if (amount <= 0)
            return;
        string ore = zdo.GetString("SpawnOre");
        zdo.Set(ZDOVars.s_spawnAmount, 0);
        zdo.Set("SpawnOre", "");
        Spawn(ore, amount);
    }
}
