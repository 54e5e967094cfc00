/*
 * Harmony patches that hand equipment handling to SlotLayout, EquipAssist, DeathReEquip and
 * EquipRepair: drops into the grid are checked and followed up, equip and unequip may skip the
 * queue, and added items may be equipped again. Repair is also redirected.
 */
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches;

// 装备行：拖进装备槽的物品不合槽就不放；放下了就装上
[HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.DropItem))]
internal static class InventoryGridDropItemSlotPatch
{
    /// <summary>
    /// When SlotLayout refuses, returning false skips the original, which then reports failure
    /// through __result.
    /// </summary>
    private static bool Prefix(InventoryGrid __instance, ItemDrop.ItemData item, Vector2i pos, ref bool __result)
    {
        if (SlotLayout.CanDrop(__instance, item, pos))
            return true;
        __result = false;
        return false;
    }

    /// <summary>
    /// Receives either the original's result or the false that the prefix set.
    /// </summary>
    private static void Postfix(InventoryGrid __instance, Vector2i pos, bool __result)
        => SlotLayout.AfterDrop(__instance, pos, __result);
}

// 取消穿戴时间：直接装上/卸下，不进动作队列
[HarmonyPatch(typeof(Player), nameof(Player.QueueEquipAction))]
internal static class InstantEquipPatch
{
    /// <summary>
    /// When InstantEquip returns true the item is already handled, so the original queueing is
    /// skipped.
    /// </summary>
    private static bool Prefix(Player __instance, ItemDrop.ItemData item) => !EquipAssist.InstantEquip(__instance, item);
}

[HarmonyPatch(typeof(Player), nameof(Player.QueueUnequipAction))]
internal static class InstantUnequipPatch
{
    private static bool Prefix(Player __instance, ItemDrop.ItemData item) => !EquipAssist.InstantUnequip(__instance, item);
}

// 装上了：单手武器补盾；没装上：停在装备板块的物品挪回普通行
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
internal static class HumanoidEquipItemPatch
{
    private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
    {
        if (__result)
            EquipAssist.AutoEquipShield(__instance, item);
        else
            SlotLayout.ReturnToBackpack(__instance, item);
    }
}

// 物品进了玩家背包（拾取、购买、制作）：死时穿着的穿回去；对应装备槽空着的装备放进槽里穿上
[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData))]
internal static class InventoryAddItemEquipPatch
{
    private static void Postfix(Inventory __instance, ItemDrop.ItemData item, bool __result)
    {
        if (!__result)
            return;
        DeathReEquip.Restore(__instance, item);
        int slot = SlotLayout.FreeEquipSlotFor(__instance, item);
        // Stops when no slot is free (negative), the item is already worn, the option is off, or
        // the item is no longer in this inventory.
        if (slot < 0 || item.m_equipped || !SolviZoPlugin.AutoEquipPickups.Value || !__instance.ContainsItem(item))
            return;
        if (SlotLayout.IsDedicatedSlot(slot))
        {
            // Dedicated slots are filled through the local player.
            SlotLayout.MoveToDedicatedSlot(Player.m_localPlayer, item, slot);
            return;
        }
        // The item is moved to its equipment cell before it is equipped, so it sits in the
        // equipment row.
        item.m_gridPos = SlotLayout.EquipmentPos(__instance, slot);
        Player.m_localPlayer.EquipItem(item, false);
    }
}

// 一键修理：修理按钮修好全部
[HarmonyPatch(typeof(InventoryGui), "RepairOneItem")]
internal static class RepairAllButtonPatch
{
    private static bool Prefix()
    {
        // When the feature is off, the original repairs a single item.
        if (!EquipRepair.Enabled)
            return true;
        EquipRepair.RepairAll(Player.m_localPlayer);
        return false;
    }
}

// 打开可修理的工作台时自动修理
[HarmonyPatch(typeof(Player), nameof(Player.SetCraftingStation))]
internal static class AutoRepairStationPatch
{
    private static void Postfix(Player __instance, CraftingStation station)
    {
        // Leaving a station passes null, so no repair runs then.
        if (station && EquipRepair.AutoEnabled)
            EquipRepair.RepairAll(__instance);
    }
}
