/*
 * Handles removing the item held on the cursor in the inventory screen. A click opens a
 * confirmation dialog cloned once from the game's split dialog, with an amount slider, discard and
 * cancel buttons, and a recycle button cloned from cancel that shows only when recycling is on.
 * The held item and its inventory are kept as pending state until Confirm or Cancel. The Delete
 * hotkey skips the dialog and removes the whole held amount. Cleanup destroys the dialog once the
 * inventory screen is closed.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SolviZo;

internal static class Trash
{
    private static SplitDialog? _dialog;
    private static Slider? _slider;
    private static Button? _recycle;
    private static RectTransform? _okRect;
    private static RectTransform? _cancelRect;
    private static Vector2 _okSize;
    private static Vector2 _okPos;
    private static Vector2 _cancelSize;
    private static Vector2 _cancelPos;
    /// <summary>
    /// World-space boxes of the unmodified OK and Cancel buttons, used as the fixed reference for
    /// the three-button layout.
    /// </summary>
    private static Rect _okBox;
    private static Rect _cancelBox;
    private const float ButtonGap = 8f;
    private static ItemDrop.ItemData? _pendingItem;
    private static Inventory? _pendingInventory;

    internal static bool Recycling => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.RecycleEnabled.Value;

    internal static void Click(InventoryGui gui)
    {
        ItemDrop.ItemData? item = DragItem(gui);
        if (item == null)
        {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, Recycling ? "请先用鼠标拿起要回收的物品" : "请先用鼠标拿起要丢弃的物品");
            return;
        }
        _pendingItem = item;
        // The dialog's buttons act on this pending pair, not on whatever the cursor holds when
        // they are clicked.
        _pendingInventory = DragInventory(gui);
        ShowDialog(gui, item, Dragged(gui, item));
    }

    internal static void Hotkey(InventoryGui gui)
    {
        if (!Input.GetKeyDown(KeyCode.Delete)) return;
        if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.TrashCanEnabled.Value) return;
        // Ignored while the confirmation dialog is open, so the hotkey cannot remove an item the
        // dialog is still handling.
        if (_dialog != null && _dialog.gameObject.activeSelf) return;

        ItemDrop.ItemData? item = DragItem(gui);
        if (item == null) return;
        // 快捷键就是平时的回收键，受同一开关约束
        Remove(gui, item, DragInventory(gui), Dragged(gui, item), recycle: true);
    }

    internal static void Cleanup()
    {
        if (_dialog == null || InventoryGui.IsVisible()) return;
        Object.Destroy(_dialog.gameObject);
        // The boxes are reset so a newly cloned dialog measures its own buttons again.
        _dialog = null; _slider = null; _recycle = null; _okBox = default; _cancelBox = default;
        Clear();
    }

    private static void ShowDialog(InventoryGui gui, ItemDrop.ItemData item, int amount)
    {
        if (_dialog == null)
        {
            _dialog = Object.Instantiate(Access.InventoryGuiMSplitDialog.GetValue(gui) as SplitDialog, gui.transform);
            _dialog.name = "VELNEVEX_TrashConfirm";
            _slider = (Slider)Access.SplitDialogMSplitSlider.GetValue(_dialog);
            _okRect = ((Button)Access.SplitDialogMSplitOkButton.GetValue(_dialog)).transform as RectTransform;
            _cancelRect = ((Button)Access.SplitDialogMSplitCancelButton.GetValue(_dialog)).transform as RectTransform;
            // The untouched sizes and positions are saved so the two-button layout can be restored
            // after a three-button one.
            _okSize = _okRect.sizeDelta;
            _okPos = _okRect.anchoredPosition;
            _cancelSize = _cancelRect.sizeDelta;
            _cancelPos = _cancelRect.anchoredPosition;
        }
        _dialog.SetActive(true);

        // 按钮的原始世界尺寸只在尚未记下时记录一次
        if (_okBox.width <= 0f || _cancelBox.width <= 0f) { _okBox = WorldBox(_okRect); _cancelBox = WorldBox(_cancelRect); }

        Button ok = (Button)Access.SplitDialogMSplitOkButton.GetValue(_dialog);
        // Listeners are cleared before adding so reopening the dialog does not stack handlers.
        ok.onClick.RemoveAllListeners();
        ok.onClick.AddListener(() => Confirm(recycle: false));
        ok.GetComponentInChildren<TMP_Text>()?.SetText("丢弃");

        Button cancel = (Button)Access.SplitDialogMSplitCancelButton.GetValue(_dialog);
        cancel.onClick.RemoveAllListeners();
        cancel.onClick.AddListener(Cancel);
        BuildRecycleButton(cancel);
        LayoutButtons(Recycling);

        // The slider spans 1 to the full stack and starts at the held amount, which Dragged has
        // already capped at the stack.
        _slider.minValue = 1;
        _slider.maxValue = item.m_stack;
        _slider.value = amount;
        ((TMP_Text)Access.SplitDialogMSplitAmount.GetValue(_dialog)).text = $"{amount}/{item.m_stack}";
        ((Image)Access.SplitDialogMSplitIcon.GetValue(_dialog)).sprite = item.GetIcon();
        ((TMP_Text)Access.SplitDialogMSplitIconName.GetValue(_dialog)).text = Localization.instance.Localize(item.m_shared.m_name);
    }

    private static void BuildRecycleButton(Button cancel)
    {
        if (_recycle == null)
        {
            _recycle = Object.Instantiate(cancel, cancel.transform.parent);
            _recycle.name = "VELNEVEX_RecycleButton";
            _recycle.onClick.RemoveAllListeners();
            _recycle.onClick.AddListener(() => Confirm(recycle: true));
            _recycle.GetComponentInChildren<TMP_Text>()?.SetText("回收");
        }
        // The button is created either way but shown only while recycling is enabled.
        _recycle.gameObject.SetActive(Recycling);
    }

    private static void LayoutButtons(bool three)
    {
        if (_okRect == null || _cancelRect == null) return;
        if (!three) { Restore(_okRect, _okSize, _okPos); Restore(_cancelRect, _cancelSize, _cancelPos); return; }

        Rect ok = _okBox, cancel = _cancelBox;
        // Width is the smaller of a third of the combined span minus two gaps and three quarters
        // of the narrower button. For example, boxes 100–200 and 220–320 with gap 8 give min(68,
        // 75) = 68, centre 210 and step 76. That puts recycle at 210, discard at 134 and cancel at
        // 286.
        float left = Mathf.Min(ok.xMin, cancel.xMin), right = Mathf.Max(ok.xMax, cancel.xMax), gap = ButtonGap * Mathf.Abs(_okRect.lossyScale.x);
        float width = Mathf.Min((right - left - gap * 2f) / 3f, Mathf.Min(ok.width, cancel.width) * 0.75f);
        float height = Mathf.Min(ok.height, cancel.height), centerX = (left + right) * 0.5f, centerY = (ok.center.y + cancel.center.y) * 0.5f;
        float step = width + gap;
        Place(_recycle!.transform as RectTransform, centerX, centerY, width, height);
        Place(_okRect, centerX - step, centerY, width, height);
        Place(_cancelRect, centerX + step, centerY, width, height);
    }

    private static void Place(RectTransform? rect, float centerX, float centerY, float width, float height)
    {
        Vector3 scale = rect.lossyScale;
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width / Mathf.Abs(scale.x));
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height / Mathf.Abs(scale.y));
        // Sizes are converted from world to local units by lossy scale, and the position is offset
        // by the pivot so the rect's centre lands on the given point; with a centred pivot it is
        // the point itself.
        rect.position = new Vector3(centerX + (rect.pivot.x - 0.5f) * width, centerY + (rect.pivot.y - 0.5f) * height, rect.position.z);
    }

    private static readonly Vector3[] _corners = new Vector3[4];
    /// <summary>
    /// Axis-aligned world bounds of the rect, built from its four corners.
    /// </summary>
    private static Rect WorldBox(RectTransform rect)
    {
        rect.GetWorldCorners(_corners);
        float minX = _corners[0].x, maxX = minX, minY = _corners[0].y, maxY = minY;
        for (int i = 1; i < _corners.Length; i++) { minX = Mathf.Min(minX, _corners[i].x); maxX = Mathf.Max(maxX, _corners[i].x); minY = Mathf.Min(minY, _corners[i].y); maxY = Mathf.Max(maxY, _corners[i].y); }
        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    private static void Restore(RectTransform rect, Vector2 size, Vector2 pos)
    {
        rect.sizeDelta = size;
        rect.anchoredPosition = pos;
    }

    private static void Confirm(bool recycle)
    {
        ItemDrop.ItemData? item = _pendingItem;
        Inventory? inventory = _pendingInventory;
        int amount = (int)_slider.value;
        // The pending item and inventory are read before Cancel, because Cancel clears them.
        Cancel();
        Remove(InventoryGui.instance, item, inventory, amount, recycle);
    }

    private static void Cancel()
    {
        Clear();
        if (_dialog != null) _dialog.SetActive(false);
    }

    private static void Remove(InventoryGui gui, ItemDrop.ItemData? item, Inventory? inventory, int amount, bool recycle)
    {
        if (item == null || !inventory.ContainsItem(item)) return;
        Player player = Player.m_localPlayer;
        // The item is unequipped before removal. An amount at or above the stack removes the whole
        // item; otherwise only that many are taken.
        player.RemoveEquipAction(item);
        player.UnequipItem(item, false);
        if (amount >= item.m_stack) inventory.RemoveItem(item);
        else inventory.RemoveItem(item, amount);
        // Clears the cursor's held item, then updates the crafting panel after the inventory
        // change.
        Access.InventoryGuiSetupDragItem.Invoke(gui, new object?[] { null, null, 0 });
        Access.InventoryGuiUpdateCraftingPanel.Invoke(gui, new object?[] { false });
        Recycle.OnDiscard(player, item, inventory, amount, recycle);
        // The log reports recycling only when both the request and the recycling setting are on.
        SolviZoPlugin.Log.LogDebug(recycle && Recycling ? $"垃圾桶：回收 {amount} 个 {item.m_shared.m_name}" : $"垃圾桶：丢弃 {amount} 个 {item.m_shared.m_name}");
    }

    private static ItemDrop.ItemData? DragItem(InventoryGui gui) => Access.InventoryGuiMDragItem.GetValue(gui) as ItemDrop.ItemData;
    private static Inventory? DragInventory(InventoryGui gui) => Access.InventoryGuiMDragInventory.GetValue(gui) as Inventory;
    /// <summary>
    /// The held amount is capped at the stack size.
    /// </summary>
    private static int Dragged(InventoryGui gui, ItemDrop.ItemData item) => Mathf.Min((int)Access.InventoryGuiMDragAmount.GetValue(gui), item.m_stack);

    private static void Clear() { _pendingItem = null; _pendingInventory = null; }
}
