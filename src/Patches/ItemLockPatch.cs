/*
 * Player-grid hooks for two per-item settings, both using the LockItemKey modifier. A left-click
 * with the key toggles ItemLock on the clicked item. A right-click opens a text prompt whose
 * KeepAmountReceiver stores a keep amount for that item name through KeepAmount. On each grid
 * redraw, slots get a yellow lock square and a blue keep number, created lazily and cached on the
 * element's ElementKit. The tooltip of stackable items in the player's inventory states the keep
 * amount.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo.Patches;

/// <summary>
/// 物品锁定：在玩家背包格子上按住键位左键，切换该物品的锁定状态。
/// </summary>
[HarmonyPatch(typeof(InventoryGrid), "OnLeftDown")]
internal static class ItemLockClickPatch
{
    /// <summary>
    /// Only a plain key-plus-click on the player's own grid is taken; any Ctrl or Shift, an item
    /// being dragged, or an empty slot falls through to vanilla click handling.
    /// </summary>
    private static bool Prefix(InventoryGrid __instance, UIInputHandler clickHandler)
    {
        if (!ItemLock.Enabled || __instance != InventoryGui.instance.m_playerGrid) return true;
        if (!SolviZoPlugin.LockItemKey.Value.IsKeyHeld()) return true;
        if (ZInput.GetKey(KeyCode.LeftControl, true) || ZInput.GetKey(KeyCode.LeftShift, true) ||
            ZInput.GetKey(KeyCode.RightControl, true) || ZInput.GetKey(KeyCode.RightShift, true)) return true;
        if (Access.InventoryGuiMDragGo.GetValue(InventoryGui.instance) != null) return true;

        if (Access.InventoryGridMInventory.GetValue(__instance) is not Inventory inventory) return true;
        // The slot is resolved from the clicked button through the grid's private GetButtonPos,
        // called by reflection.
        Vector2i pos = (Vector2i)Access.InventoryGridGetButtonPos.Invoke(__instance,
            new object[] { clickHandler.gameObject });
        ItemDrop.ItemData item = inventory.GetItemAt(pos.x, pos.y);
        if (item == null) return true;

        bool nowLocked = ItemLock.Toggle(item);
        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft,
            (nowLocked ? "已锁定：" : "已解锁：") + Localization.instance.Localize(item.m_shared.m_name));
        // Returning false keeps vanilla from picking the item up after the toggle.
        return false;
    }
}

/// <summary>
/// 在物品格子上显示锁定标记（右上）与保留数量（左上）。
/// </summary>
[HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
internal static class ItemLockMarkPatch
{
    private static readonly Color LockColor = new(1f, 0.85f, 0f);
    private static readonly Color KeepColor = new(0.55f, 0.85f, 1f);

    private static void Postfix(Player player, Inventory ___m_inventory, List<InventoryElement> ___m_elements)
    {
        // Only the grid showing the player's own inventory is marked; container grids return
        // early.
        if (player == null || player.GetInventory() != ___m_inventory) return;
        bool lockEnabled = ItemLock.Enabled;
        bool keepEnabled = KeepAmount.Enabled;
        if (!lockEnabled && !keepEnabled) return;

        foreach (InventoryElement element in ___m_elements)
        {
            ItemDrop.ItemData item = ___m_inventory.GetItemAt(element.Position.x, element.Position.y);
            ElementKit kit = ElementKit.Of(element);
            // The marker is reused per element and only toggled, so empty or unlocked slots hide
            // it instead of destroying it.
            if (lockEnabled) Marker(kit).enabled = item != null && ItemLock.IsLocked(item);
            if (keepEnabled) UpdateKeepMark(kit, item);
        }
    }

    private static Image Marker(ElementKit kit)
    {
        if (kit.LockMark != null) return kit.LockMark;

        GameObject go = new("VELNEVEX_LockMark", typeof(RectTransform), typeof(Image));
        go.transform.SetParent(kit.transform, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(1, 1);
        rt.anchorMax = new Vector2(1, 1);
        rt.pivot = new Vector2(1, 1);
        // The marker is anchored to the top-right corner and inset 3 units, as an 11×11 square.
        rt.anchoredPosition = new Vector2(-3, -3);
        rt.sizeDelta = new Vector2(11, 11);

        Image img = go.GetComponent<Image>();
        // raycastTarget is off so the overlay never swallows clicks meant for the slot.
        img.raycastTarget = false;
        img.color = LockColor;
        kit.LockMark = img;
        return img;
    }

    private static void UpdateKeepMark(ElementKit kit, ItemDrop.ItemData item)
    {
        // Non-stackable items and empty slots count as 0 and hide the number, matching the click
        // handler that ignores stack size 1.
        int amount = item != null && item.m_shared.m_maxStackSize > 1
            ? KeepAmount.OfName(item.m_shared.m_name)
            : 0;
        if (amount <= 0)
        {
            if (kit.KeepMark != null) kit.KeepMark.gameObject.SetActive(false);
            return;
        }

        TMP_Text keepMark = kit.KeepMark;
        if (keepMark == null)
        {
            GameObject go = new("VELNEVEX_KeepMark", typeof(RectTransform));
            go.transform.SetParent(kit.transform, false);
            // The new object starts inactive and is activated only after its text is set below.
            go.SetActive(false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(3, -1);
            rt.sizeDelta = new Vector2(46, 16);

            keepMark = go.AddComponent<TextMeshProUGUI>();
            keepMark.raycastTarget = false;
            // The font is borrowed from the slot's label, or from its binding child when the kit
            // has none, so the number matches the grid's text.
            TMP_Text stackText = kit.Label;
            if (stackText == null)
            {
                Transform stackTransform = kit.transform.Find("binding");
                if (stackTransform != null) stackText = stackTransform.GetComponent<TMP_Text>();
            }
            keepMark.font = stackText.font;
            keepMark.fontSize = 12f;
            keepMark.fontStyle = FontStyles.Bold;
            keepMark.color = KeepColor;
            keepMark.alignment = TextAlignmentOptions.TopLeft;
            kit.KeepMark = keepMark;
        }
        keepMark.text = amount.ToString();
        keepMark.gameObject.SetActive(true);
    }
}

/// <summary>
/// 保留数量：按住键位右键按物品名设置保留数量（0 取消）。
/// </summary>
[HarmonyPatch(typeof(InventoryGrid), "OnRightDown")]
internal static class ItemKeepAmountClickPatch
{
    /// <summary>
    /// CharLimit of 5 caps input at five characters, so the largest amount that can be typed is
    /// 99999.
    /// </summary>
    private const string Topic = "保留数量 (0 或留空 = 取消)";
    private const int CharLimit = 5;

    private static bool Prefix(InventoryGrid __instance, UIInputHandler element)
    {
        if (!KeepAmount.Enabled || __instance != InventoryGui.instance.m_playerGrid) return true;
        if (!SolviZoPlugin.LockItemKey.Value.IsKeyHeld()) return true;
        if (ZInput.GetKey(KeyCode.LeftControl, true) || ZInput.GetKey(KeyCode.LeftShift, true) ||
            ZInput.GetKey(KeyCode.RightControl, true) || ZInput.GetKey(KeyCode.RightShift, true)) return true;
        if (Access.InventoryGuiMDragGo.GetValue(InventoryGui.instance) != null) return true;

        if (Access.InventoryGridMInventory.GetValue(__instance) is not Inventory inventory) return true;
        Vector2i pos = (Vector2i)Access.InventoryGridGetButtonPos.Invoke(__instance,
            new object[] { element.gameObject });
        ItemDrop.ItemData item = inventory.GetItemAt(pos.x, pos.y);
        if (item == null || item.m_shared.m_maxStackSize <= 1) return true;

        // Keep amounts are stored by item name, so every stack of that item shares the value set
        // here.
        TextInput.instance.RequestText(new KeepAmountReceiver(item.m_shared.m_name),
            Topic, CharLimit);
        return false;
    }
}

/// <summary>
/// Text prompt bridge for one item name: GetText seeds the field with the current amount or leaves
/// it blank, and SetText stores the parsed result.
/// </summary>
internal sealed class KeepAmountReceiver : TextReceiver
{
    private readonly string _name;
    internal KeepAmountReceiver(string name) => _name = name;

    public string GetText()
    {
        int amount = KeepAmount.OfName(_name);
        return amount > 0 ? amount.ToString() : string.Empty;
    }

    public void SetText(string text)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        // Blank, non-numeric, zero or negative input all become 0, which the message reports as
        // cancelled; for example " 12 " trims to 12.
        int amount = int.TryParse(text?.Trim(), out int parsed) && parsed > 0 ? parsed : 0;
        KeepAmount.Set(player, _name, amount);
        player.Message(MessageHud.MessageType.TopLeft,
            (amount > 0 ? "保留数量：" + amount + "　" : "已取消保留数量：") +
            Localization.instance.Localize(_name));
    }
}

/// <summary>
/// 物品详情页：保留数量信息行。
/// </summary>
[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(ItemDrop.ItemData), typeof(int),
    typeof(bool), typeof(float), typeof(int), typeof(bool))]
internal static class KeepAmountTooltipPatch
{
    private static void Postfix(ItemDrop.ItemData item, bool crafting, bool appending, ref string __result)
    {
        // Skipped for crafting and appended tooltips and while ItemLinkTooltipPatch.SkipPatch is
        // set, so the line is added once, to the plain item tooltip.
        if (appending || crafting || ItemLinkTooltipPatch.SkipPatch || item == null || __result == null) return;

        Player player = Player.m_localPlayer;
        // The line appears only for stackable items that are in the local player's inventory, and
        // shows the amount or 未设置 plus the key to change it.
        if (KeepAmount.Enabled && item.m_shared.m_maxStackSize > 1 && player != null &&
            player.GetInventory() != null && player.GetInventory().ContainsItem(item))
        {
            int amount = KeepAmount.OfName(item.m_shared.m_name);
            __result += "\n\n<color=#ffffff70>保留数量：" +
                        (amount > 0 ? amount.ToString() : "未设置") +
                        "（按住 " + SolviZoPlugin.LockItemKey.Value.KeyText() + " + 右键修改）</color>";
        }
    }
}
