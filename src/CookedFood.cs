/*
 * Empties finished cooking-station slots into the player's inventory or a nearby container,
 * depending on Target. Target is the session override set by CycleTarget while a station is
 * hovered, or the configured value when there is no override. AutoTake repeatedly finds a done
 * slot and tries the chosen destination. If that fails, it removes the item through the station's
 * own drop. Slots are read and cleared by reflection: SlotItemName passes an argument array whose
 * second entry comes back holding the item name, and ClearSlot empties the slot and sends a visual
 * RPC.
 */
using System;
using UnityEngine;

namespace SolviZo
{
    // When a cooking station finishes an item, move it to the player's inventory or a nearby
    // container, falling back to the vanilla drop.
    internal static class CookedFood
    {
        // Per-session override of the configured target; not synced or saved.
        private static CookedFoodTargetEnum? _override;

        /// <summary>
        /// The session override wins over the config; until CycleTarget first runs, the configured
        /// value is used.
        /// </summary>
        internal static CookedFoodTargetEnum Target => _override ?? SolviZoPlugin.CookedFoodTarget.Value;

        internal static void AutoTake(CookingStation station, ZNetView nview)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            CookedFoodTargetEnum target = Target;
            // Iterations are capped at the slot count, so a done slot that never gets cleared
            // cannot keep the loop running.
            int remaining = Slots(station).Length;
            while (remaining-- > 0)
            {
                int doneSlot = FindDoneSlot(station);
                if (doneSlot < 0)
                {
                    return;
                }
                // If the target is 放进背包 and the inventory add fails, the item goes straight to the
                // ground drop; no container is tried.
                if (target == CookedFoodTargetEnum.放进背包 && TakeToInventory(station, nview, player, doneSlot))
                {
                    continue;
                }
                if (target == CookedFoodTargetEnum.送进附近箱子 && TakeToContainer(station, nview, doneSlot))
                {
                    continue;
                }
                // Last resort: the vanilla pile on the ground.
                Access.CookingStationRemoveDoneItem.Invoke(station, new object[] { 0L, player.transform.position, 1 });
            }
        }

        // Toggles where the next batch goes while a cooking station is hovered.
        internal static void CycleTarget(Player player)
        {
            GameObject hover = player.GetHoverObject();
            if ((hover != null ? hover.GetComponentInParent<CookingStation>() : null) == null)
            {
                return;
            }
            int count = Enum.GetValues(typeof(CookedFoodTargetEnum)).Length;
            // Steps to the next enum value and wraps after the last one, which relies on the
            // values being numbered 0 to count-1. With three values, 2 becomes (2+1)%3 = 0.
            _override = (CookedFoodTargetEnum)(((int)Target + 1) % count);
            player.Message(MessageHud.MessageType.Center, "熟食去向：" + _override.ToString());
        }

        internal static string HoverLine()
        {
            return "\n[<color=yellow><b>" + KeyboardExtensions.KeyText(SolviZoPlugin.CookedFoodTargetKey.Value) + "</b></color>] 熟食去向：<color=orange>" + Target + "</color>";
        }

        private static int FindDoneSlot(CookingStation station)
        {
            int slotCount = Slots(station).Length;
            for (int i = 0; i < slotCount; i++)
            {
                string itemName = SlotItemName(station, i);
                // Empty slots have a null or empty name and are skipped before the done check.
                if (!string.IsNullOrEmpty(itemName) && (bool)Access.CookingStationIsItemDone.Invoke(station, new object[] { itemName }))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool TakeToInventory(CookingStation station, ZNetView nview, Player player, int slot)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(SlotItemName(station, slot));
            // When the prefab is unknown or AddItem refuses the item, false is returned and the
            // slot is left untouched, so AutoTake can fall back.
            if (prefab == null || !player.GetInventory().AddItem(prefab, 1))
            {
                return false;
            }
            ClearSlot(station, nview, slot);
            return true;
        }

        private static bool TakeToContainer(CookingStation station, ZNetView nview, int slot)
        {
            string itemName = SlotItemName(station, slot);
            // Nearby containers are tried in the order SortForStorage gives; the first one that
            // allows the item and accepts it wins.
            foreach (IContainer container in Boxes.SortForStorage(Boxes.GetNearby(station, SolviZoPlugin.OutputCollectRange.Value), station, itemName))
            {
                if (container != null && Boxes.CanItemBePulled(container.GetPrefabName(), itemName) && container.TryAddItem(itemName, 1))
                {
                    ClearSlot(station, nview, slot);
                    return true;
                }
            }
            return false;
        }

        private static void ClearSlot(CookingStation station, ZNetView nview, int slot)
        {
            // Resets the slot to an empty name, zero time and status value 0, then tells clients
            // to clear the slot's visual.
            Access.CookingStationSetSlot.Invoke(station, new object[] { slot, "", 0f, Enum.ToObject(Access.CookingStationStatus, 0), false });
            nview.InvokeRPC(0L, "RPC_SetSlotVisual", new object[] { slot, "" });
        }

        private static string SlotItemName(CookingStation station, int slot)
        {
            // The array doubles as output parameters: after Invoke, args[1] holds the slot's item
            // name, and the other entries are only placeholders.
            object[] args = new object[] { slot, "", 0f, Enum.ToObject(Access.CookingStationStatus, 0), false };
            Access.CookingStationGetSlot.Invoke(station, args);
            return args[1] as string;
        }

        private static Transform[] Slots(CookingStation station)
        {
            // The slot transforms' array length is the station's slot count, which both the scan
            // and the AutoTake cap rely on.
            return (Transform[])Access.CookingStationSlots.GetValue(station);
        }
    }
}
