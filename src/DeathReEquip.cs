using UnityEngine;

namespace SolviZo
{
    // Marks what the player had equipped when dying and equips it again as the items come back.
    internal static class DeathReEquip
    {
        /// <summary>
        /// Stored in the item's custom data, so the flag travels with the item itself.
        /// </summary>
        private const string MarkKey = "VELNEVEX_ReEquip";

        internal static bool Active => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.DeathReEquip.Value;

        internal static void Mark(Player player)
        {
            if (!Active)
            {
                return;
            }
            Inventory inventory = player.GetInventory();
            if (inventory == null)
            {
                return;
            }
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item.m_equipped)
                {
                    // Only flags here. The actual equip happens in Restore once the item is back
                    // in an inventory.
                    item.m_customData[MarkKey] = "1";
                }
            }
            // Items in the equipment-slot mod's dedicated slots.
            if (SlotLayout.EquipActive)
            {
                // Checks slot indices 0 through 8 of the equipment-slot layout.
                for (int slotIndex = 0; slotIndex < SlotLayout.EquipSlotCount; slotIndex++)
                {
                    if (SlotLayout.IsDedicatedSlot(slotIndex))
                    {
                        MarkItem(SlotLayout.ItemInSlot(inventory, slotIndex));
                    }
                }
            }
        }

        private static void MarkItem(ItemDrop.ItemData item)
        {
            if (item != null)
            {
                item.m_customData[MarkKey] = "1";
            }
        }

        // Only acts on an item with the flag set - see DeathReEquip.Mark().
        internal static void Restore(Inventory inventory, ItemDrop.ItemData item)
        {
            // Ignores anything but flagged items arriving in the player's own inventory.
            if (item == null || !Active || !SlotLayout.IsPlayerInventory(inventory) || !item.m_customData.ContainsKey(MarkKey))
            {
                return;
            }
            Player player = Player.m_localPlayer;

            int dedicatedSlot = SlotLayout.EquipActive ? SlotLayout.DedicatedSlotOf(item) : -1;
            if (dedicatedSlot >= 0)
            {
                Vector2i pos = SlotLayout.EquipmentPos(inventory, dedicatedSlot);
                // Only place the item if the slot is still empty.
                if (inventory.GetItemAt(pos.x, pos.y) != null)
                {
                    // The flag stays, so a later call can still place the item.
                    return;
                }
                item.m_gridPos = pos;
                item.m_customData.Remove(MarkKey);
                // Moving the item into the slot does not go through EquipItem, so status effects
                // are refreshed here.
                Access.HumanoidUpdateEquipmentStatusEffects.Invoke(player, null);
                return;
            }

            player.EquipItem(item, false);
            if (!item.m_equipped)
            {
                return; // keep the flag so a later call can retry
            }
            item.m_customData.Remove(MarkKey);
        }
    }
}
