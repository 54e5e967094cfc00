/*
 * Builds a row of three small buttons above the container panel and keeps it in step every frame.
 * Update builds the row on first use, shows it only when QuickStore allows, and shows each button
 * according to its own setting. OnLogout destroys the row and forgets it. Each button calls the
 * matching QuickStore action for the local player.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo;

/// <summary>
/// 容器面板上方的三个迷你按钮：快速入库、快速回补、整理，点击执行对应的快速存取操作。
/// </summary>
internal static class QuickStoreButtons
{
    private const float Width = 64f;
    private const float Height = 26f;
    private const float Gap = 6f;
    /// <summary>
    /// Static, so one row is shared across panels. All three buttons are set whenever the row is
    /// built.
    /// </summary>
    private static RectTransform? _root;
    private static Button? _stack;
    private static Button? _restock;
    private static Button? _sort;
    /// <summary>
    /// The font is created once and kept after logout, so rebuilt rows reuse it.
    /// </summary>
    private static Font? _font;

    internal static void Update(InventoryGui gui)
    {
        // With no container panel there is nothing to attach the row to.
        if (gui.m_container == null) return;
        // The row is built once per panel; a destroyed panel compares equal to null and is rebuilt.
        if (_root == null) Build(gui.m_container);
        bool visible = QuickStore.ButtonVisible;
        // Build always sets the root and all three buttons, so the null-forgiving accesses hold
        // after the check above.
        _root!.gameObject.SetActive(visible);
        if (!visible) return;
        _stack!.gameObject.SetActive(SolviZoPlugin.QuickStackEnabled.Value);
        _restock!.gameObject.SetActive(SolviZoPlugin.RestockEnabled.Value);
        _sort!.gameObject.SetActive(SolviZoPlugin.SortEnabled.Value);
    }

    // 退出登录时丢掉缓存的按钮，下次进世界重新创建
    internal static void OnLogout()
    {
        if (_root != null) Object.Destroy(_root.gameObject);
        // Clearing the fields makes the next Update rebuild the row.
        _root = null; _stack = null; _restock = null; _sort = null;
    }

    private static void Build(RectTransform panel)
    {
        var go = new GameObject("VELNEVEX_QuickStoreButtons", typeof(RectTransform));
        _root = (RectTransform)go.transform;
        _root.SetParent(panel, false);
        // Sits just above the panel's top edge, flush with its right side.
        _root.anchorMin = new Vector2(1f, 1f);
        _root.anchorMax = new Vector2(1f, 1f);
        _root.pivot = new Vector2(1f, 0f);
        // The pivot is at the bottom, so an offset of Gap puts the row 6 units above the panel's
        // top edge.
        _root.anchoredPosition = new Vector2(0f, Gap);
        // Width is 3 × 64 + 2 × 6 = 204 and height is 26.
        _root.sizeDelta = new Vector2(3f * Width + 2f * Gap, Height);
        _stack = MakeButton("入库", 0, () => QuickStore.DoQuickStack(Player.m_localPlayer));
        _restock = MakeButton("回补", 1, () => QuickStore.DoRestock(Player.m_localPlayer));
        _sort = MakeButton("整理", 2, () => QuickStore.DoSort(Player.m_localPlayer));
    }

    private static Button MakeButton(string text, int index, System.Action action)
    {
        var go = new GameObject("VELNEVEX_QuickStore_" + index, typeof(RectTransform), typeof(Image), typeof(Button));
        var rt = (RectTransform)go.transform;
        rt.SetParent(_root, false);
        rt.anchorMin = new Vector2(0f, 0f);
        // The anchors stretch vertically, so each button takes the row's height and sizeDelta only
        // sets its width.
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 0.5f);
        // Indexes 0, 1 and 2 give x positions of 0, 70 and 140.
        rt.anchoredPosition = new Vector2(index * (Width + Gap), 0f);
        rt.sizeDelta = new Vector2(Width, 0f);

        var labelGo = new GameObject("Text", typeof(RectTransform));
        var labelRt = (RectTransform)labelGo.transform;
        labelRt.SetParent(rt, false);
        labelRt.anchorMin = Vector2.zero;
        labelRt.anchorMax = Vector2.one;
        labelRt.offsetMin = Vector2.zero;
        labelRt.offsetMax = Vector2.zero;
        var label = labelGo.AddComponent<Text>();
        // The font is created from the first name in the list that the system has.
        if (_font == null) _font = Font.CreateDynamicFontFromOSFont(new[] { "Microsoft YaHei", "微软雅黑", "SimHei", "Arial" }, 14);
        label.font = _font;
        label.text = text;
        // Clicks go to the button's image, not the label.
        label.raycastTarget = false;

        var button = go.GetComponent<Button>();
        button.targetGraphic = go.GetComponent<Image>();
        VanillaUi.ApplyButtonStyle(button, 14);
        // A click with no local player (e.g. during logout) does nothing.
        button.onClick.AddListener(() => { if (Player.m_localPlayer != null) action(); });
        return button;
    }
}
