/*
 * Adapts a game Container to the IContainer interface so other code can count, take and add items
 * through one interface. Every call goes through the container's inventory; TakeItem and
 * TryAddItem save the container through Access.ContainerSave after each change. ItemCount and
 * TakeItem pass an item name to Inventory.CountItems, while TryAddItem takes a prefab name that it
 * looks up in ObjectDB.
 */
using UnityEngine;

// 原版箱子：把游戏自带的 Container 包装成 IContainer，取放物品后立即保存。
namespace SolviZo
{
    public class VanillaContainer : IContainer
    {
        private readonly Container _container;

        public VanillaContainer(Container container)
        {
            _container = container;
        }

        public int ItemCount(string itemName)
        {
            var inventory = GetInventory();
            // A container without an inventory counts as holding none.
            return inventory != null
                ? inventory.CountItems(itemName)
                : 0;
        }

        public Inventory GetInventory()
        {
            return _container.GetInventory();
        }

        public int TakeItem(string itemName, int amount)
        {
            if (amount <= 0)
            {
                return 0;
            }
            var inventory = GetInventory();
            if (inventory == null)
            {
                return 0;
            }
            // The count held is passed through Boxes.ApplyLeaveOne and then capped at the amount
            // asked for, so the result is what was actually removed, possibly less than asked.
            var takeable = Mathf.Min(
                Boxes.ApplyLeaveOne(inventory.CountItems(itemName)),
                amount);
            if (takeable <= 0)
            {
                return 0;
            }
            inventory.RemoveItem(itemName, takeable);
            Access.ContainerSave.Invoke(_container, null);
            return takeable;
        }

        public bool TryAddItem(string itemPrefab, int amount)
        {
            if (amount <= 0)
            {
                return false;
            }
            var inventory = GetInventory();
            var prefab = ObjectDB.instance != null
                ? ObjectDB.instance.GetItemPrefab(itemPrefab)
                : null;
            var itemDrop = prefab != null
                ? prefab.GetComponent<ItemDrop>()
                : null;
            // Fails when there is no inventory, the prefab is unknown, or its ItemDrop has no
            // shared data.
            if (inventory == null || itemDrop?.m_itemData?.m_shared == null)
            {
                return false;
            }
            // Adding is all-or-nothing: if the whole amount does not fit, nothing is added and
            // false is returned.
            if (!inventory.CanAddItem(itemDrop.m_itemData, amount))
            {
                return false;
            }
            inventory.AddItem(
                prefab,
                amount);
            Access.ContainerSave.Invoke(_container, null);
            return true;
        }

        public bool IsOwner()
        {
            return _container.IsOwner();
        }

        public Vector3 GetPosition()
        {
            return _container.transform.position;
        }

        public string GetPrefabName()
        {
            return Utils.GetPrefabName(_container.gameObject);
        }
    }
}
