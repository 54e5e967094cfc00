// 替身（stand-in）：EpicLoot 模组的附魔物品数据 MagicItem。不是真品，只有本插件反射用到的成员。
using System.Collections.Generic;

namespace EpicLoot
{
    public class MagicItem
    {
        // 已强化（augment）过的效果序号：单个（-1 为没有）与列表。
        public int AugmentedEffectIndex = -1;

        public List<int> AugmentedEffectIndices = new List<int>();
    }
}
