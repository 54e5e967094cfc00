using UnityEngine;

namespace SolviZo.MultiChest;

// 多人箱子：开关，以及按格子放入物品
internal static class MultiChestHelper
{
    internal static bool Enabled => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.MultiChestEnabled.Value
                                    && !SeneaLCompat.Suppress(SeneaLCompat.Features.MultiChest);

    /// <summary>
    /// Moves up to amount of item into cell (x, y): onto a stack of the same name and quality there,
    /// or as a copy into the empty cell. item.m_stack drops by exactly what moved. Returns true only
    /// when the whole amount moved.
    /// </summary>
    internal static bool AddItemAt(Inventory inventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        amount = Mathf.Min(amount, item.m_stack);
        if (inventory == null || amount <= 0)
            return false;
        int moved;
        ItemDrop.ItemData other = inventory.GetItemAt(x, y);
        if (other == null)
        {
            // 放进去的是副本：原物品仍留在来源背包里，由调用方按 m_stack 处理
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = amount;
            inventory.AddItem(copy, new Vector2i(x, y));
            if (inventory.GetItemAt(x, y) != copy)
                return false;
            moved = amount;
        }
        else
        {
            if (other.m_shared.m_name != item.m_shared.m_name || other.m_quality != item.m_quality)
                return false;
            moved = Mathf.Min(amount, other.m_shared.m_maxStackSize - other.m_stack);
            if (moved <= 0)
                return false;
            other.m_stack += moved;
            Access.InventoryChanged.Invoke(inventory, new object[] { false, false });
        }
        item.m_stack -= moved;
        return moved == amount;
    }
}
