// 替身（stand-in）：游戏的 DropTable（掉落表）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;

public class DropTable
{
    /// <summary>
    /// The game stores weighted DropData entries with stack ranges here, not plain ItemDrops.
    /// </summary>
    public List<ItemDrop> m_drops = new List<ItemDrop>();

    public bool IsEmpty()
    {
        return m_drops.Count == 0;
    }

    // 游戏按几率随机抽取；替身没有随机，表里每一项各掉一份。
    public List<ItemDrop.ItemData> GetDropListItems()
    {
        List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();
        foreach (ItemDrop drop in m_drops)
        {
            if (drop != null)
                items.Add(drop.m_itemData.Clone());
        }
        return items;
    }
}
