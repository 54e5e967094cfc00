/*
 * Harmony patches that change the game's inventory GUI, containers, humanoids, player death,
 * building support, plant hover text and hotbar input, each gated by plugin config flags or
 * feature checks. The multi-chest patches work together: UpdateContainer lets non-owners see a
 * chest, OnDropOutside turns a non-owner's drop from that chest into an RPC, Inventory.Load
 * rebinds a drag that a reload made stale, and Game.Start registers the RPC handlers. The death
 * patch keeps static state between its Prefix and Postfix. Player.Update carries two patches: a
 * Prefix that suppresses the vanilla hotbar each frame and a Postfix that handles the quick-store
 * hotkeys.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using SolviZo.MultiChest;
using UnityEngine;

namespace SolviZo.Patches;

/// <summary>
/// Rewrites the ownership test in UpdateContainer so the displayed container is judged by
/// CanOpenContainer rather than by Container.IsOwner alone.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer), typeof(Player))]
internal static class MultiChestUpdateContainerPatch
{
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        // MatchEndForward leaves the matcher on the last matched instruction, the IsOwner
        // callvirt. Only that call is swapped for CanOpenContainer, which takes the same Container
        // from the stack and returns a bool, so the stack stays balanced.
        CodeMatcher matcher = new CodeMatcher(instructions).MatchEndForward(
            new CodeMatch(i => i.opcode == OpCodes.Ldarg_0),
            new CodeMatch(i => i.opcode == OpCodes.Ldfld && ((FieldInfo)i.operand).Name == "m_currentContainer"),
            new CodeMatch(i => i.opcode == OpCodes.Callvirt && ((MethodInfo)i.operand).Name == nameof(Container.IsOwner)));
        // If the three-instruction pattern is not found, the method is returned unchanged, so only
        // the ownership behaviour is lost, not the GUI.
        if (matcher.IsInvalid)
        {
            SolviZoPlugin.Log.LogWarning("多人箱子：没能定位 InventoryGui.UpdateContainer 的所有权判断，非持有者将看不到别人的箱内容");
            return instructions;
        }
        // The inserted static call sits where the callvirt was, so the ldarg_0 and ldfld before it
        // still supply its Container argument.
        return matcher.RemoveInstructions(1)
            .Insert(new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MultiChestUpdateContainerPatch), nameof(CanOpenContainer))))
            .InstructionEnumeration();
    }

    /// <summary>
    /// When the MultiChest feature is suppressed this is plain IsOwner. Otherwise it is true
    /// whenever IgnoreInventory returns false, for example a chest owned by someone else, and falls
    /// back to IsOwner only when IgnoreInventory returns true.
    /// </summary>
    internal static bool CanOpenContainer(Container container)
        => SeneaLCompat.Suppress(SeneaLCompat.Features.MultiChest)
            ? container.IsOwner()
            : !MultiChestCompat.IgnoreInventory(container) || container.IsOwner();
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnDropOutside))]
internal static class MultiChestDropOutsidePatch
{
    /// <summary>
    /// Falls through to vanilla when the feature is off, nothing is dragged, the drag came from the
    /// player's own inventories, or there is no container or the local player owns it. Otherwise it
    /// sends the drop to the container's owner as an RPC and skips the original.
    /// </summary>
    private static bool Prefix(InventoryGui __instance)
    {
        if (!MultiChestHelper.Enabled)
            return true;
        if (Access.InventoryGuiMDragItem.GetValue(__instance) is not ItemDrop.ItemData item)
            return true;
        // Drags from any inventory that GetInventories returns for the player inventory count as
        // the player's own, so those drops stay vanilla.
        if (Access.InventoryGuiMDragInventory.GetValue(__instance) is Inventory dragInventory
            && MultiChestCompat.GetInventories(Player.m_localPlayer.GetInventory()).Contains(dragInventory))
            return true;
        if (Access.InventoryGuiMCurrentContainer.GetValue(__instance) is not Container container
            || !container || container.IsOwner())
            return true;
        // The request carries the grid position, the dragged amount and the local player's ZDOID,
        // so the receiver can find the slot and the requester.
        RequestDrop request = new RequestDrop(item.m_gridPos, (int)Access.InventoryGuiMDragAmount.GetValue(__instance), Player.m_localPlayer.GetZDOID());
        MultiChestRpc.InvokeRPC(Access.ContainerNview.GetValue(container) as ZNetView, MultiChestRpc.RequestItemDrop, request);
        // Clears the drag with a null item and inventory, so the GUI no longer holds the item once
        // the request has been sent.
        Access.InventoryGuiSetupDragItem.Invoke(__instance, [null, null, 1]);
        return false;
    }
}

[HarmonyPatch(typeof(Inventory), nameof(Inventory.Load), typeof(ZPackage))]
internal static class MultiChestInventoryLoadPatch
{
    private static void Postfix(Inventory __instance)
    {
        // Acts only on the open container's inventory while it is also the drag source. Any other
        // reload leaves the drag alone.
        if (!MultiChestHelper.Enabled || !InventoryGui.instance)
            return;
        InventoryGui gui = InventoryGui.instance;
        if (Access.InventoryGuiMDragItem.GetValue(gui) is not ItemDrop.ItemData dragItem)
            return;
        if (Access.InventoryGuiMCurrentContainer.GetValue(gui) is not Container container
            || !container || container.GetInventory() != __instance)
            return;
        // Load 重建了物品实例：按格子位置把拖拽中的物品重新绑定到新实例
        if ((Inventory)Access.InventoryGuiMDragInventory.GetValue(gui) != __instance)
            return;
        ItemDrop.ItemData sameItem = __instance.GetItemAt(dragItem.m_gridPos.x, dragItem.m_gridPos.y);
        // An empty slot after the reload means the dragged stack is gone, so the drag is cancelled
        // instead of pointing at a dead instance.
        if (sameItem == null)
        {
            Access.InventoryGuiSetupDragItem.Invoke(gui, [null, null, 1]);
            return;
        }
        // Clamps the drag amount to the new stack: dragging 20 when the reloaded stack holds 12
        // leaves 12.
        Access.InventoryGuiMDragAmount.SetValue(gui, Mathf.Min(sameItem.m_stack, (int)Access.InventoryGuiMDragAmount.GetValue(gui)));
        Access.InventoryGuiMDragItem.SetValue(gui, sameItem);
    }
}

[HarmonyPatch(typeof(Game), nameof(Game.Start))]
internal static class MultiChestRpcRegisterPatch
{
    private static void Postfix()
    {
        // RPC handlers are registered only when multi-chest is enabled at the moment the game
        // starts.
        if (MultiChestHelper.Enabled)
            MultiChestRpc.RegisterRPCs();
    }
}

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Awake))]
internal static class MultiChestHumanoidAwakePatch
{
    private static void Postfix(Humanoid __instance)
    {
        // The GetComponent check keeps one HumanoidExtend per humanoid even if Awake runs again.
        if (MultiChestHelper.Enabled && !__instance.GetComponent<HumanoidExtend>())
            __instance.gameObject.AddComponent<HumanoidExtend>();
    }
}

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup), typeof(GameObject), typeof(bool), typeof(bool))]
internal static class MultiChestPickupBlockPatch
{
    private static bool Prefix(Humanoid __instance, ref bool __result)
    {
        // While any slot of the humanoid's inventory is blocked, every pickup fails: the result is
        // forced to false and the original is skipped.
        if (!MultiChestHelper.Enabled || !InventoryBlock.Get(__instance.GetInventory()).IsAnySlotBlocked())
            return true;
        __result = false;
        return false;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.CreateTombStone))]
internal static class NoDropOnDeathPatch
{
    /// <summary>
    /// Holds the items lifted out of the equipment and quick-slot rows between Prefix and Postfix.
    /// It stays null when nothing was stashed.
    /// </summary>
    private static List<ItemDrop.ItemData> _stashedItems;

    /// <summary>
    /// With NoDropOnDeath on, no tombstone is made at all. With MinDeathPenalty on, the slot rows
    /// are removed before vanilla builds the tombstone, so those items stay behind.
    /// DeathReEquip.Mark runs whenever the tombstone proceeds.
    /// </summary>
    private static bool Prefix(Player __instance)
    {
        if (!SolviZoPlugin.ModEnabled.Value)
            return true;
        if (SolviZoPlugin.NoDropOnDeathEnabled.Value)
            return false;
        if (SolviZoPlugin.MinDeathPenaltyEnabled.Value)
            StashSlotRows(__instance);
        DeathReEquip.Mark(__instance);
        return true;
    }

    /// <summary>
    /// Harmony runs this even when the Prefix skipped the original. RestoreSlotRows then finds
    /// _stashedItems null and does nothing.
    /// </summary>
    private static void Postfix()
    {
        if (SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.MinDeathPenaltyEnabled.Value)
            RestoreSlotRows();
    }

    private static void StashSlotRows(Player player)
    {
        Inventory inventory = player.GetInventory();
        // An early return here leaves _stashedItems null, so the Postfix restores nothing.
        if (inventory == null || !SlotLayout.Active)
            return;
        _stashedItems = new List<ItemDrop.ItemData>();
        if (SlotLayout.EquipActive)
            for (int i = 0; i < SlotLayout.EquipSlotCount; ++i)
                Stash(inventory, SlotLayout.EquipmentPos(inventory, i));
        if (SlotLayout.QuickActive)
            for (int i = 0; i < QuickSlots.SlotCount; ++i)
                Stash(inventory, SlotLayout.QuickPos(inventory, i));
    }

    private static void Stash(Inventory inventory, Vector2i pos)
    {
        // Only items that RemoveItem actually took out are recorded, so the restore cannot add a
        // copy of an item that stayed in the inventory.
        if (inventory.GetItemAt(pos.x, pos.y) is { } item && inventory.RemoveItem(item))
            _stashedItems.Add(item);
    }

    private static void RestoreSlotRows()
    {
        if (_stashedItems == null)
            return;
        // Restores into the local player's inventory, not the player instance that the Prefix
        // stashed from.
        Player player = Player.m_localPlayer;
        if (player != null)
        {
            Inventory inventory = player.GetInventory();
            foreach (ItemDrop.ItemData item in _stashedItems)
            {
                if (item == null)
                    continue;
                inventory.AddItem(item, item.m_gridPos);
                // Items that land in equipment slots needing vanilla equip are equipped again
                // without effects. The status effects are refreshed once after the loop.
                if (SlotLayout.TryEquipmentSlot(inventory, item.m_gridPos, out int slot) && SlotLayout.NeedsVanillaEquip(slot))
                    player.EquipItem(item, triggerEquipEffects: false);
            }
            if (SlotLayout.EquipActive)
                Access.HumanoidUpdateEquipmentStatusEffects.Invoke(player, null);
        }
        // Cleared so a later death starts from an empty stash.
        _stashedItems = null;
    }
}

[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.UpdateSupport))]
internal static class NoGravityBuildPatch
{
    private const float ForcedSupport = 99999f;

    /// <summary>
    /// Replaces the whole support calculation with a fixed value and skips the original. The ZDO is
    /// written only when the field differs, so repeated updates do not rewrite it.
    /// </summary>
    private static bool Prefix(ref float ___m_support, ref ZNetView ___m_nview)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.NoGravityBuildEnabled.Value)
            return true;
        if (___m_support != ForcedSupport)
        {
            ___m_support = ForcedSupport;
            ___m_nview.GetZDO().Set(ZDOVars.s_support, ForcedSupport);
        }
        return false;
    }
}

[HarmonyPatch(typeof(Plant), nameof(Plant.GetHoverText))]
internal static class PlantTimerPatch
{
    /// <summary>
    /// Appends the remaining grow time for healthy plants that have a ZDO. The colour runs from red
    /// to green by progress: with 3000 s required and 1500 s elapsed, it shows "25m 0s" at the
    /// red-green midpoint. At or past the grow time it shows fixed text.
    /// </summary>
    private static void Postfix(Plant __instance, ref string __result)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.PlantTimerEnabled.Value
            || __instance.GetStatus() != Plant.Status.Healthy || __instance.GetComponent<ZNetView>().GetZDO() == null)
            return;
        double elapsed = (double)Access.PlantTimeSincePlanted.Invoke(__instance, null);
        float required = (float)Access.PlantGetGrowTime.Invoke(__instance, null);
        double remaining = required - elapsed;
        string time = remaining > 0 ? FormatTime(remaining) : "即将成熟";
        float progress = Mathf.Clamp01((float)(elapsed / required));
        __result += "\n（剩余 <color=#" + ColorUtility.ToHtmlStringRGB(Color.Lerp(Color.red, Color.green, progress)) + ">" + time + "</color>）";
    }

    /// <summary>
    /// Shows the two largest units. TimeSpan.Hours drops whole days, so 90000 s (one day and one
    /// hour) prints "1h 0m".
    /// </summary>
    private static string FormatTime(double seconds)
    {
        System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);
        if (time.Hours > 0)
            return $"{time.Hours}h {time.Minutes}m";
        if (time.Minutes > 0)
            return $"{time.Minutes}m {time.Seconds}s";
        return $"{time.Seconds}s";
    }
}

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropInvalidItems))]
internal static class HumanoidDropInvalidItemsPatch
{
    private static void Prefix(Humanoid __instance)
    {
        // Applies the player's inventory rows before vanilla DropInvalidItems runs, so the check
        // sees the configured layout.
        if (__instance is Player player)
            PlayerInventoryRows.Apply(player);
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
internal static class PlayerOnSpawnedPatch
{
    private static void Postfix(Player __instance)
    {
        PlayerInventoryRows.Apply(__instance);
    }
}

[HarmonyPatch(typeof(Inventory), nameof(Inventory.FindEmptySlot))]
internal static class InventoryFindEmptySlotPatch
{
    private static bool Prefix(Inventory __instance, ref Vector2i __result, bool topFirst)
    {
        // For the player inventory under an active slot layout, the empty-slot search (including
        // topFirst) is fully replaced. Every other inventory uses vanilla.
        if (!SlotLayout.Active || !SlotLayout.IsPlayerInventory(__instance))
            return true;
        __result = SlotLayout.FindEmptySlot(__instance, topFirst);
        return false;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
internal static class PlayerUseHotbarItemSuppressPatch
{
    private static bool Prefix(Player __instance, int index)
    {
        if (__instance != Player.m_localPlayer)
            return true;
        // Skips the vanilla hotbar use for the local player whenever QuickSlots says that slot
        // index should yield.
        return !QuickSlots.VanillaHotbarShouldYield(index);
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.Update))]
internal static class PlayerUpdateHotbarSuppressPatch
{
    private static void Prefix(Player __instance)
    {
        if (__instance != Player.m_localPlayer)
            return;
        // Runs every frame for the local player, before the Update body and before the quick-store
        // hotkey Postfix on the same method.
        QuickSlots.SuppressVanillaHotbarForThisFrame();
    }
}

[HarmonyPatch(typeof(Hud), nameof(Hud.Awake))]
internal static class HudAwakeQuickSlotBarPatch
{
    private static void Postfix(Hud __instance)
        => QuickSlots.CreateBar(__instance);
}

[HarmonyPatch(typeof(Container), nameof(Container.Awake))]
internal static class QuickStoreSortRpcPatch
{
    private static void Postfix(Container __instance)
    {
        // Unregistering first keeps a single sort handler on the view if Awake runs again. The
        // handler ignores the sender and sorts this container.
        if (Access.ContainerNview.GetValue(__instance) is not ZNetView nview || !nview)
            return;
        nview.Unregister(QuickStore.SortRpc);
        nview.Register(QuickStore.SortRpc, _ => QuickStore.RequestSort(__instance));
    }
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
internal static class QuickStoreButtonPatch
{
    private static void Postfix(InventoryGui __instance)
    {
        // The quick-store buttons are updated only on frames where the inventory GUI is visible.
        if (!InventoryGui.IsVisible())
            return;
        QuickStoreButtons.Update(__instance);
    }
}

[HarmonyPatch(typeof(Game), nameof(Game.Logout))]
internal static class QuickStoreLogoutPatch
{
    private static void Prefix()
        => QuickStoreButtons.OnLogout();
}

[HarmonyPatch(typeof(Player), nameof(Player.Update))]
internal static class QuickStoreHotkeyPatch
{
    private static void Postfix(Player __instance)
    {
        // All three keys are read first, but at most one action runs per frame, in the order
        // stack, restock, sort. Sort also needs the inventory GUI open.
        bool stack = SolviZoPlugin.QuickStackEnabled.Value && KeyboardExtensions.IsKeyDown(SolviZoPlugin.QuickStackKey.Value);
        bool restock = SolviZoPlugin.RestockEnabled.Value && KeyboardExtensions.IsKeyDown(SolviZoPlugin.RestockKey.Value);
        bool sort = SolviZoPlugin.SortEnabled.Value && InventoryGui.IsVisible() && KeyboardExtensions.IsKeyDown(SolviZoPlugin.SortKey.Value);
        if (!stack && !restock && !sort)
            return;
        if (!QuickStore.Enabled || __instance != Player.m_localPlayer || Blocked())
            return;
        if (stack)
            QuickStore.DoQuickStack(__instance);
        else if (restock)
            QuickStore.DoRestock(__instance);
        else if (sort)
            QuickStore.DoSort(__instance);
    }

    /// <summary>
    /// Returns true when the local player is missing, dead, teleporting, in a cutscene or placing,
    /// or when any menu, console, store, text input, minimap, password dialog, text viewer or
    /// focused chat is up, so the hotkeys never act then.
    /// </summary>
    private static bool Blocked()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || player.IsTeleporting() || player.InCutscene() || player.InPlaceMode())
            return true;
        if (ZNetScene.instance == null || Menu.IsVisible() || Console.IsVisible() || StoreGui.IsVisible()
            || TextInput.IsVisible() || Minimap.IsOpen() || (ZNet.instance != null && ZNet.instance.InPasswordDialog())
            || (TextViewer.instance != null && TextViewer.instance.IsVisible()))
            return true;
        return Chat.instance != null && Chat.instance.HasFocus();
    }
}
