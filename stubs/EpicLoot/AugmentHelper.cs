// 替身（stand-in）：EpicLoot 模组的 Crafting.AugmentHelper。不是真品，只有本插件反射用到的成员。
using System.Collections.Generic;

namespace EpicLoot.Crafting
{
    public static class AugmentHelper
    {
        // 强化一个效果所花的材料与数量；宿主填写。
        public static readonly List<KeyValuePair<ItemDrop, int>> AugmentCost = new List<KeyValuePair<ItemDrop, int>>();

        // 附魔物品的某个已强化效果花掉的材料；不是附魔物品或该效果没强化过时为空。
        public static List<KeyValuePair<ItemDrop, int>> GetAugmentCosts(ItemDrop.ItemData item, int augmentIndex)
        {
            MagicItem magicItem = item.GetMagicItem();
            bool augmented = magicItem != null && augmentIndex >= 0 && (magicItem.AugmentedEffectIndex == augmentIndex
                || (magicItem.AugmentedEffectIndices != null && magicItem.AugmentedEffectIndices.Contains(augmentIndex)));
            if (!augmented)
                return new List<KeyValuePair<ItemDrop, int>>();
            // This stub gives every augmented effect the same host-filled AugmentCost; the mod
            // looks costs up by the item's rarity.
            return new List<KeyValuePair<ItemDrop, int>>(AugmentCost);
        }
    }
}
