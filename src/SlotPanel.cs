/*
 * Moves the inventory grid's trailing equipment and quick-slot elements out of the grid and lays
 * them out as columns of tiles in a separate layer, with a cloned background panel behind them.
 * Refresh is the entry point. It checks the player, the grid and the element list, then shrinks
 * the grid root to the normal rows and computes a vertical shift. Next it places each extra
 * element and finally sizes the background around everything placed. Place and BuildBkg share the
 * static layer, grid root, shift and list of placed tiles, so BuildBkg must run after the
 * placement loops of the same refresh.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo;

internal static class SlotPanel
{
    /// <summary>
    /// Tiles placed during the current refresh; cleared at the start of each one and read by
    /// BuildBkg to bound the background.
    /// </summary>
    private static readonly List<RectTransform> _placed = new();
    /// <summary>
    /// Shared four-corner buffer for GetWorldCorners, reused instead of allocating on every call.
    /// </summary>
    private static readonly Vector3[] _corners = new Vector3[4];
    private const float OriginX = 685f;
    private const float TileSize = 70f;
    private const int RowsPerColumn = 3;
    private const float BkgPadding = 35f;

    private static GameObject? _bkg;
    private static float _topShift;
    private static bool _bkgApplied;
    private static Vector3 _bkgPosition;
    private static Vector2 _bkgSize;
    private static RectTransform? _layer;
    private static RectTransform? _gridRoot;

    internal static void Refresh(InventoryGui gui)
    {
        if (!SlotLayout.Active || gui == null)
        {
            ClearBkg();
            return;
        }

        Player player = Player.m_localPlayer;
        if (player == null) return;
        Inventory inv = player.GetInventory();
        if (inv == null) return;
        InventoryGrid grid = gui.m_playerGrid;
        // Only acts when the grid is bound to the local player's own inventory, so a grid showing
        // any other inventory is left alone.
        if (grid == null || Access.InventoryGridMInventory.GetValue(grid) as Inventory != inv) return;
        if (SlotLayer(gui) == null || grid.m_gridRoot == null) return;
        _gridRoot = grid.m_gridRoot;

        IList? elements = Access.InventoryGridMElements.GetValue(grid) as IList;
        if (elements == null || elements.Count == 0) return;

        int width = inv.GetWidth();
        // The extra elements follow the normal rows: first the equipment rows, then 8 quick slots.
        // For example, width 8 with 4 normal rows and 2 equipment rows gives normalStart 32 and
        // last 47. With quick slots, last becomes 55, and a shorter element list aborts the
        // refresh.
        int normalStart = width * SlotLayout.NormalRows(inv);
        int last = normalStart + SlotLayout.EquipRows * width - 1;
        if (SlotLayout.QuickActive) last = normalStart + SlotLayout.EquipRows * width + QuickSlots.SlotCount - 1;
        if (last < normalStart || elements.Count <= last) return;

        float space = (float)Access.InventoryGridMElementSpace.GetValue(grid);
        float normalHeight = SlotLayout.NormalRows(inv) * space;
        // The grid root is sized to the normal rows only, since the extra rows no longer sit
        // inside it; the 0.5 tolerance avoids rewriting the size over tiny float differences on
        // every refresh.
        if (Mathf.Abs(grid.m_gridRoot.rect.height - normalHeight) > 0.5f)
            grid.m_gridRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, normalHeight);
        // Must be set before any Place call, because every placed position adds this shift.
        _topShift = TopShift(gui, elements);

        _placed.Clear();
        if (SlotLayout.EquipActive)
        {
            int end = SlotLayout.EquipRows * width;
            for (int i = 0; i < end; i++)
            {
                if (elements[normalStart + i] is not InventoryElement element) continue;
                // Elements past EquipSlotCount only pad out the last equipment row, so they are
                // hidden instead of placed.
                if (i < SlotLayout.EquipSlotCount)
                    Place(element, EquipPosition(i), SlotLayout.EquipNames[i]);
                else
                    Hide(element);
            }
        }
        if (SlotLayout.QuickActive)
        {
            int start = normalStart + SlotLayout.EquipRows * width;
            for (int i = 0; i < QuickSlots.SlotCount; i++)
                if (elements[start + i] is InventoryElement element)
                    Place(element, QuickPosition(i), QuickSlots.KeyText(i));
        }
        // Runs after both loops because it bounds the positions Place has just written.
        BuildBkg(gui);

        SlotLayout.ReturnUnequipped(player);
        SlotLayout.ProjectEquipped(player);
        SlotLayout.SyncSpecialEffects(player);
    }

    private static RectTransform? SlotLayer(InventoryGui gui)
    {
        Transform? anchor = gui.m_player;
        if (anchor == null) return null;
        // The layer is rebuilt when it is missing or no longer parented to the player panel; the
        // old one is destroyed first so a stale copy does not linger.
        if (_layer == null || _layer.parent != anchor)
        {
            if (_layer != null) Object.Destroy(_layer.gameObject);
            RectTransform layer = new GameObject("BianJieGongYi_SlotLayer", typeof(RectTransform)).transform as RectTransform;
            layer.SetParent(anchor, false);
            // Bottom-left anchors and pivot with zero size make the layer a bare container; its
            // children are positioned in world space by Place.
            layer.anchorMin = Vector2.zero;
            layer.anchorMax = Vector2.zero;
            layer.pivot = Vector2.zero;
            layer.anchoredPosition = Vector2.zero;
            layer.sizeDelta = Vector2.zero;
            layer.localScale = Vector3.one;
            _layer = layer;
        }
        return _layer;
    }

    private static Vector2 EquipPosition(int index)
    {
        // Equipment fills each column top to bottom, three rows per column; for example index 4
        // gives row 1, column 1, so (755, -70).
        int row = index % RowsPerColumn;
        int column = index / RowsPerColumn;
        return new Vector2(OriginX + column * TileSize, row * -TileSize);
    }

    private static Vector2 QuickPosition(int index)
    {
        // Quick slots start after the equipment columns plus a half-tile gap, and the column count
        // uses integer division; for example with 6 equipment slots equipColumns is 2, and index 4
        // gives x = 685 + 2.5 * 70 + 70 = 930, y = -70.
        int equipColumns = SlotLayout.EquipActive ? SlotLayout.EquipSlotCount / RowsPerColumn : 0;
        return new Vector2(OriginX + (equipColumns + 0.5f) * TileSize + index / RowsPerColumn * TileSize,
            (index % RowsPerColumn) * -TileSize);
    }

    private static void Place(InventoryElement element, Vector2 slot, string text)
    {
        if (element.transform is not RectTransform rect) return;
        if (!element.gameObject.activeSelf) element.gameObject.SetActive(true);
        // Reparenting keeps the world position, and the final position is then computed from
        // grid-root local coordinates, so tiles track the grid root even though they live in the
        // layer.
        if (rect.parent != _layer) rect.SetParent(_layer, true);
        Vector3 world = _gridRoot!.TransformPoint(new Vector3(slot.x, slot.y + _topShift, 0f));
        // Writes only on change, so an unchanged refresh does not dirty the layout.
        if (rect.position != world) rect.position = world;
        Label(element, text);
        _placed.Add(rect);
    }

    /// <summary>
    /// Returns the vertical gap between the top of the panel's Bkg child and a point BkgPadding
    /// (scaled) above the first element's top, divided by that element's vertical scale to give
    /// local units. For example, Bkg top 500, element top 430 and scale 1 give desired 465 and a
    /// shift of 35. A missing Bkg, missing element or zero scale gives 0.
    /// </summary>
    private static float TopShift(InventoryGui gui, IList elements)
    {
        RectTransform? bkg = gui.m_player != null ? gui.m_player.Find("Bkg") as RectTransform : null;
        RectTransform? slot = elements is { Count: > 0 } && elements[0] is InventoryElement element
            ? element.transform as RectTransform : null;
        if (bkg == null || slot == null) return 0f;
        float scale = Mathf.Abs(slot.lossyScale.y);
        if (scale <= 0f) return 0f;
        float desired = WorldTop(slot) + BkgPadding * scale;
        return (WorldTop(bkg) - desired) / scale;
    }

    private static float WorldTop(RectTransform rect)
    {
        rect.GetWorldCorners(_corners);
        float top = _corners[0].y;
        for (int i = 1; i < _corners.Length; i++) top = Mathf.Max(top, _corners[i].y);
        return top;
    }

    private static void Hide(InventoryElement element)
    {
        if (element.gameObject.activeSelf) element.gameObject.SetActive(false);
    }

    private static void BuildBkg(InventoryGui gui)
    {
        // With nothing placed there is nothing to frame, so any existing clone is removed.
        if (_placed.Count == 0) { ClearBkg(); return; }
        Transform? source = gui.m_player != null ? gui.m_player.Find("Bkg") : null;
        // If the source panel or its Image is missing, the current clone is left untouched rather
        // than cleared.
        if (source == null || source.GetComponent<Image>() == null) return;
        Transform parent = _layer!;
        if (_bkg == null || _bkg.transform.parent != parent)
        {
            ClearBkg();
            Transform clone = Object.Instantiate(source, parent);
            clone.name = "BianJieGongYi_SlotBkg";
            // First sibling so it draws behind the tiles; raycastTarget is switched off so it does
            // not catch clicks meant for them.
            clone.SetSiblingIndex(0);
            Image? image = clone.GetComponent<Image>();
            if (image != null) image.raycastTarget = false;
            RectTransform rect = (RectTransform)clone;
            // Centred anchors and pivot mean that setting the world position to the bounds centre
            // and sizeDelta to the local size covers the bounds exactly.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            _bkg = clone.gameObject;
        }
        Vector3 min = new(float.MaxValue, float.MaxValue, 0f);
        Vector3 max = new(float.MinValue, float.MinValue, 0f);
        // Union of the world corners of every placed tile.
        for (int i = 0; i < _placed.Count; i++)
        {
            _placed[i].GetWorldCorners(_corners);
            for (int c = 0; c < 4; c++) { min = Vector3.Min(min, _corners[c]); max = Vector3.Max(max, _corners[c]); }
        }
        // 物品区与图标区同等留白
        float padding = BkgPadding * Mathf.Abs(_placed[0].lossyScale.x);
        RectTransform bg = (RectTransform)_bkg.transform;
        Vector3 center = new((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, bg.position.z);
        // World extents plus padding on both sides are divided by the clone's lossy scale to get
        // sizeDelta; for example a 300-unit span, padding 35 and scale 0.5 give (300 + 70) / 0.5 =
        // 740.
        Vector3 parentScale = bg.lossyScale;
        Vector2 size = new((max.x - min.x + padding * 2f) / parentScale.x,
            (max.y - min.y + padding * 2f) / parentScale.y);
        // 鼠标停在格子上会反复对账；同一帧重复写位置/尺寸会搅动布局、持续引发重建
        if (!_bkgApplied || center != _bkgPosition || size != _bkgSize)
        {
            _bkgApplied = true;
            _bkgPosition = center;
            _bkgSize = size;
            bg.position = center;
            bg.sizeDelta = size;
        }
    }

    private static void ClearBkg()
    {
        // Resetting the flag forces the next BuildBkg to write position and size even if they
        // match the cached values.
        _bkgApplied = false;
        if (_bkg == null) return;
        Object.Destroy(_bkg);
        _bkg = null;
    }

    private static void Label(InventoryElement element, string text)
    {
        // The binding child and its text are looked up once and cached in the element's kit; an
        // element without them gets no label.
        ElementKit kit = ElementKit.Of(element);
        if (kit.Label == null)
        {
            Transform? binding = element.transform.Find("binding");
            if (binding == null) return;
            kit.Binding = binding as RectTransform;
            kit.Label = binding.GetComponent<TMP_Text>();
            if (kit.Label == null) return;
        }
        TMP_Text label = kit.Label;
        // Skips every layout write when the label is already showing this text.
        if (label.enabled && label.text == text) return;
        // 绑定键容器铺满整个格子，文字才能落在格内。
        if (kit.Binding != null)
        {
            kit.Binding.anchorMin = Vector2.zero;
            kit.Binding.anchorMax = Vector2.one;
            kit.Binding.offsetMin = Vector2.zero;
            kit.Binding.offsetMax = Vector2.zero;
            kit.Binding.sizeDelta = Vector2.zero;
            kit.Binding.anchoredPosition = Vector2.zero;
        }
        label.enabled = true;
        label.overflowMode = TextOverflowModes.Overflow;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        // 编号拼不进预制的 14pt 内（直接放大会溢出格子）——让 TMP 在格内逐级缩小
        label.fontSizeMin = 10f;
        label.fontSizeMax = 14f;
        label.enableAutoSizing = true;
        label.text = text;
        label.horizontalAlignment = HorizontalAlignmentOptions.Center;
        label.verticalAlignment = VerticalAlignmentOptions.Top;
    }
}
