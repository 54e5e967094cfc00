// 替身（stand-in）：EpicLoot 模组的 PlayerExtensions。不是真品，只有本插件反射用到的成员。
using System.Collections.Generic;

namespace EpicLoot
{
    public static class PlayerExtensions
    {
        // 玩家身上穿戴着的物品：背包里 m_equipped 为真的那些。
        public static List<ItemDrop.ItemData> GetEquipment(this Player player)
        {
            var result = new List<ItemDrop.ItemData>();
            Inventory inventory = player != null ? player.GetInventory() : null;
            if (inventory == null)
                return result;
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item != null && item.m_equipped)
                    result.Add(item);
            }
            return result;
        }
    }
}
