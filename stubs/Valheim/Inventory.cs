// 替身（stand-in）：游戏的 Inventory（width x height 格子里的物品）。不是真品，只有本插件调用到的成员。
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    private string m_name;
    private Sprite m_bkg;
    internal int m_width;
    internal int m_height;
    private List<ItemDrop.ItemData> m_inventory = new();

    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public string GetName() => m_name;

    public Sprite GetBkg() => m_bkg;

    public int GetWidth() => m_width;

    public int GetHeight() => m_height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_gridPos.x == x && item.m_gridPos.y == y)
                return item;
        }
        return null;
    }

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (Matches(item, name, quality, isPrefabName))
                return item;
        }
        return null;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    // 有一件不能传送的物品（矿石、金属锭……）整个背包就不能传送。
    public bool IsTeleportable() => m_inventory.TrueForAll(item => item.m_shared.m_teleportable);

    public bool HaveItem(string name, bool matchWorldLevel = true)
    {
        return GetItem(name) != null;
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (Matches(item, name, quality, false))
                count += item.m_stack;
        }
        return count;
    }

    public void GetWornItems(List<ItemDrop.ItemData> worn)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability())
                worn.Add(item);
        }
    }

    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int row = 0; row < m_height; row++)
        {
            int y = topFirst ? row : m_height - 1 - row;
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                    return new Vector2i(x, y);
            }
        }
        return new Vector2i(-1, -1);
    }

    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0)
            stack = item.m_stack;
        return FreeRoomFor(item.m_shared.m_name, item.m_quality, item.m_shared.m_maxStackSize) >= stack;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop drop = prefab.GetComponent<ItemDrop>();
        return drop != null && CanAddItem(drop.m_itemData, stack);
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
            return false;
        int left = item.m_stack;
        foreach (ItemDrop.ItemData other in m_inventory)
        {
            if (left <= 0)
                break;
            if (!SameKind(other, item))
                continue;
            int moved = Mathf.Min(left, other.m_shared.m_maxStackSize - other.m_stack);
            if (moved <= 0)
                continue;
            other.m_stack += moved;
            left -= moved;
        }
        bool first = true;
        while (left > 0)
        {
            Vector2i pos = FindEmptySlot(true);
            if (pos.x < 0)
                break;
            ItemDrop.ItemData placed = first ? item : item.Clone();
            first = false;
            placed.m_stack = Mathf.Min(left, Mathf.Max(1, item.m_shared.m_maxStackSize));
            placed.m_gridPos = pos;
            left -= placed.m_stack;
            m_inventory.Add(placed);
        }
        Changed();
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (pos.x < 0 || pos.y < 0 || pos.x >= m_width || pos.y >= m_height)
            return false;
        ItemDrop.ItemData other = GetItemAt(pos.x, pos.y);
        if (other != null)
        {
            if (!SameKind(other, item) || other.m_stack + item.m_stack > other.m_shared.m_maxStackSize)
                return false;
            other.m_stack += item.m_stack;
        }
        else
        {
            item.m_gridPos = pos;
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool allowSwap = false)
    {
        amount = Mathf.Min(amount, item.m_stack);
        if (amount <= 0 || x < 0 || y < 0 || x >= m_width || y >= m_height)
            return false;
        ItemDrop.ItemData other = GetItemAt(x, y);
        if (other == null)
        {
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = amount;
            copy.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copy);
        }
        else
        {
            if (!SameKind(other, item))
                return false;
            int moved = Mathf.Min(amount, other.m_shared.m_maxStackSize - other.m_stack);
            if (moved <= 0)
                return false;
            other.m_stack += moved;
            amount = moved;
        }
        Changed();
        return true;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab.GetComponent<ItemDrop>();
        if (drop == null || !CanAddItem(drop.m_itemData, amount))
            return false;
        while (amount > 0)
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Mathf.Min(amount, Mathf.Max(1, item.m_shared.m_maxStackSize));
            amount -= item.m_stack;
            if (!AddItem(item))
                return false;
        }
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item))
            return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
            return false;
        amount = Mathf.Min(amount, item.m_stack);
        item.m_stack -= amount;
        if (item.m_stack <= 0)
            m_inventory.Remove(item);
        Changed();
        return true;
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            ItemDrop.ItemData item = m_inventory[i];
            if (!Matches(item, name, itemQuality, false))
                continue;
            int taken = Mathf.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0)
                m_inventory.RemoveAt(i);
        }
        Changed();
    }

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        amount = Mathf.Min(amount, item.m_stack);
        if (amount <= 0 || x < 0 || y < 0 || x >= m_width || y >= m_height)
            return false;
        ItemDrop.ItemData other = GetItemAt(x, y);
        if (other == null)
        {
            if (amount == item.m_stack)
            {
                fromInventory.m_inventory.Remove(item);
                item.m_gridPos = new Vector2i(x, y);
                m_inventory.Add(item);
            }
            else
            {
                ItemDrop.ItemData copy = item.Clone();
                copy.m_stack = amount;
                copy.m_gridPos = new Vector2i(x, y);
                m_inventory.Add(copy);
                item.m_stack -= amount;
            }
        }
        else
        {
            if (other == item || !SameKind(other, item))
                return false;
            amount = Mathf.Min(amount, other.m_shared.m_maxStackSize - other.m_stack);
            if (amount <= 0)
                return false;
            other.m_stack += amount;
            item.m_stack -= amount;
            if (item.m_stack <= 0)
                fromInventory.m_inventory.Remove(item);
        }
        fromInventory.Changed();
        Changed();
        return true;
    }

    /// <summary>
    /// This stub writes no format version and no crafter data, which the game's save does write, so
    /// packages from one are not read correctly by the other.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_customData.Count);
            foreach (KeyValuePair<string, string> pair in item.m_customData)
            {
                pkg.Write(pair.Key);
                pkg.Write(pair.Value);
            }
        }
    }

    // 按存档重建物品：每件都是新的 ItemData 实例（预制体在 ObjectDB 里找不到的物品丢弃）。
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string prefabName = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            Vector2i pos = pkg.ReadVector2i();
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            int variant = pkg.ReadInt();
            Dictionary<string, string> customData = new();
            int dataCount = pkg.ReadInt();
            for (int j = 0; j < dataCount; j++)
            {
                string key = pkg.ReadString();
                customData[key] = pkg.ReadString();
            }
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
                continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack;
            item.m_durability = durability;
            item.m_gridPos = pos;
            item.m_equipped = equipped;
            item.m_quality = quality;
            item.m_variant = variant;
            item.m_customData = customData;
            m_inventory.Add(item);
        }
        Changed();
    }

    /// <summary>
    /// fromLoad and fromRpc are ignored here, and only m_onChanged runs; the game's Changed also
    /// recomputes the total weight.
    /// </summary>
    public void Changed(bool fromLoad = false, bool fromRpc = false)
    {
        m_onChanged?.Invoke();
    }

    private int FreeRoomFor(string name, int quality, int maxStack)
    {
        int room = (m_width * m_height - m_inventory.Count) * Mathf.Max(1, maxStack);
        foreach (ItemDrop.ItemData other in m_inventory)
        {
            if (other.m_shared.m_name == name && other.m_quality == quality)
                room += Mathf.Max(0, other.m_shared.m_maxStackSize - other.m_stack);
        }
        return room;
    }

    private static bool SameKind(ItemDrop.ItemData a, ItemDrop.ItemData b)
    {
        return a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_shared.m_maxStackSize > 1;
    }

    private static bool Matches(ItemDrop.ItemData item, string name, int quality, bool isPrefabName)
    {
        string itemName = isPrefabName ? (item.m_dropPrefab != null ? item.m_dropPrefab.name : null) : item.m_shared.m_name;
        return itemName == name && (quality < 0 || item.m_quality == quality);
    }
}
