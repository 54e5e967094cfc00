// 替身（stand-in）：EpicLoot 界面库的 InventoryManagement。不是真品，本插件只用它的存在判断 EpicLoot 是否已加载；
// 下面两个方法是附魔台等界面数材料、扣材料的那一步（宿主用它驱动已注册的材料来源）。
using System.Collections.Generic;
using EpicLoot;

namespace EpicLoot_UnityLib
{
    public class InventoryManagement
    {
        // 数材料：本地玩家背包里的，加上各个已注册来源报的数。
        public static int CountItem(string itemName)
        {
            int total = Player.m_localPlayer?.GetInventory()?.CountItems(itemName) ?? 0;
            foreach (InventoryProvider provider in API.InventoryProviders.Values)
                total += provider.CountItem?.Invoke(itemName) ?? 0;
            return total;
        }

        // 扣材料：先扣背包，不够的依次向各个来源要；返回实际扣到的数。
        public static int RemoveItem(string itemName, int amount)
        {
            Inventory inventory = Player.m_localPlayer?.GetInventory();
            int removed = inventory == null ? 0 : System.Math.Min(amount, inventory.CountItems(itemName));
            if (removed > 0)
                inventory.RemoveItem(itemName, removed);
            foreach (KeyValuePair<string, InventoryProvider> pair in API.InventoryProviders)
            {
                if (removed >= amount)
                    break;
                removed += pair.Value.RemoveItem?.Invoke(itemName, amount - removed) ?? 0;
            }
            return removed;
        }
    }
}
