// 替身（stand-in）：游戏的 DropTable。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;

public class DropTable
{
    public List<ItemDrop> m_drops = new List<ItemDrop>();

    public bool IsEmpty()
    {
        return m_drops.Count == 0;
    }

    public List<ItemDrop.ItemData> GetDropListItems()
    {
        return new List<ItemDrop.ItemData>();
    }
}
