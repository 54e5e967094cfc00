/*
 * Postfixes on InventoryGui build the trash button lazily, show or hide it according to the
 * settings, pass Delete-key handling to Trash, and call Trash.Cleanup on Hide. The button is
 * cached in a static field.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo.Patches;

/// <summary>
/// 垃圾桶按钮：玩家背包面板上的按钮，点击丢弃鼠标上拿着的物品；面板打开时每帧处理 Delete 键，关背包时清理弹窗。
/// </summary>
[HarmonyPatch(typeof(InventoryGui))]
internal static class TrashButtonPatch
{
    private static Button _button;

    [HarmonyPatch(nameof(InventoryGui.Update)), HarmonyPostfix]
    private static void Update(InventoryGui __instance)
    {
        // While the panel is hidden, nothing is built and the hotkey is not checked.
        if (!InventoryGui.IsVisible()) return;
        // 面板销毁后按钮随之失效（与 null 相等），重新创建
        if (_button == null) _button = Build(__instance);
        // Turning the option off only deactivates the button; it is not destroyed.
        _button.gameObject.SetActive(SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.TrashCanEnabled.Value);
        Trash.Hotkey(__instance);
    }

    [HarmonyPatch(nameof(InventoryGui.Hide)), HarmonyPostfix]
    private static void Hide() => Trash.Cleanup();

    // 贴在玩家背包面板右下角外侧
    private static Button Build(InventoryGui gui)
    {
        var go = new GameObject("VELNEVEX_TrashButton", typeof(RectTransform), typeof(Image), typeof(Button));
        var rt = (RectTransform)go.transform;
        rt.SetParent(gui.m_player, false);
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(1f, 0f);
        // The pivot and anchor are both at the bottom-right. Moving 70 right with a width of 64
        // leaves the button's left edge 6 units outside the panel.
        rt.anchoredPosition = new Vector2(70f, 0f);
        rt.sizeDelta = new Vector2(64f, 64f);
        var label = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
        label.transform.SetParent(rt, false);
        label.text = "垃圾桶";
        label.raycastTarget = false;
        var button = go.GetComponent<Button>();
        button.targetGraphic = go.GetComponent<Image>();
        VanillaUi.ApplyButtonStyle(button, 14);
        // The click passes on the gui that was captured when the button was built.
        button.onClick.AddListener(() => Trash.Click(gui));
        return button;
    }
}
