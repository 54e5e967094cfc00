// 替身（stand-in）：EpicLoot 模组的 ItemDataExtensions。不是真品，只有本插件反射用到的成员。
using System.Collections.Generic;
using System.Text.Json;

namespace EpicLoot
{
    // 附魔数据以 JSON 存在物品的 m_customData["EpicLoot.MagicItem"] 里。
    public static class ItemDataExtensions
    {
        private const string CustomDataKey = "EpicLoot.MagicItem";
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        public static MagicItem GetMagicItem(this ItemDrop.ItemData itemData)
        {
            if (itemData?.m_customData == null || !itemData.m_customData.TryGetValue(CustomDataKey, out string text))
                return null;
            try
            {
                return JsonSerializer.Deserialize<MagicItem>(text, Json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // 宿主用它把一件物品变成附魔物品（null 则去掉附魔）。
        public static void SaveMagicItem(this ItemDrop.ItemData itemData, MagicItem magicItem)
        {
            itemData.m_customData ??= new Dictionary<string, string>();
            if (magicItem == null)
                itemData.m_customData.Remove(CustomDataKey);
            else
                itemData.m_customData[CustomDataKey] = JsonSerializer.Serialize(magicItem, Json);
        }
    }
}
