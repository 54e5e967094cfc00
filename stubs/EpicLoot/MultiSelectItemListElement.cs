// 替身（stand-in）：EpicLoot 界面库的列表行 MultiSelectItemListElement / IListElement。不是真品，只有本插件反射用到的成员。
using UnityEngine;
using UnityEngine.UI;

namespace EpicLoot_UnityLib
{
    public interface IListElement
    {
        ItemDrop.ItemData GetItem();
    }

    // 替身自带的条目：一件物品，宿主拿它填列表行。
    public class ItemListElement : IListElement
    {
        private readonly ItemDrop.ItemData _item;

        public ItemListElement(ItemDrop.ItemData item) => _item = item;

        public ItemDrop.ItemData GetItem() => _item;
    }

    public class MultiSelectItemListElement : MonoBehaviour
    {
        public Text ItemName;

        private IListElement _item;

        // 填一行：记下条目并显示物品名。
        public void SetItem(IListElement item)
        {
            _item = item;
            if (ItemName != null)
                ItemName.text = item?.GetItem()?.m_shared?.m_name ?? string.Empty;
        }
    }
}
