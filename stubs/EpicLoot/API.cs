// 替身（stand-in）：EpicLoot 模组的 API（材料来源扩展注册）。不是真品，只有本插件反射用到的成员。
using System;
using System.Collections.Generic;

namespace EpicLoot
{
    public sealed class InventoryProvider
    {
        public InventoryProvider(Func<List<ItemDrop.ItemData>> getItems, Func<string, int> countItem,
            Func<string, int, int> removeItem, Func<ItemDrop.ItemData, int, int> removeItemData)
        {
            GetItems = getItems;
            CountItem = countItem;
            RemoveItem = removeItem;
            RemoveItemData = removeItemData;
        }

        public Func<List<ItemDrop.ItemData>> GetItems { get; }

        public Func<string, int> CountItem { get; }

        public Func<string, int, int> RemoveItem { get; }

        public Func<ItemDrop.ItemData, int, int> RemoveItemData { get; }
    }

    public static class API
    {
        private static readonly Dictionary<string, InventoryProvider> Providers = new Dictionary<string, InventoryProvider>();

        // 已注册的材料来源，按注册名。
        public static IReadOnlyDictionary<string, InventoryProvider> InventoryProviders => Providers;

        // 同名来源已注册时拒绝并返回 false。
        public static bool RegisterInventoryProvider(string name, Func<List<ItemDrop.ItemData>> getItems,
            Func<string, int> countItem, Func<string, int, int> removeItem, Func<ItemDrop.ItemData, int, int> removeItemData)
        {
            if (string.IsNullOrEmpty(name) || Providers.ContainsKey(name))
                return false;
            Providers[name] = new InventoryProvider(getItems, countItem, removeItem, removeItemData);
            return true;
        }
    }
}
