/*
 * Reworks the build HUD and draws an on-screen clock. In the old layout, BuildHud.Update mounts a
 * 15-column scrollable piece grid whenever the game's build UI is active. Mounting hides that UI's
 * original children and unmounting restores them. RebuildPieceList fills the grid through
 * reflective Access members and scrolls to the selection, while wheel scrolling goes through
 * ScrollRows. In the new layout the code only heightens the background bar. All state is static
 * and kept across frames, and the click delegates are rebound for each new Hud. Clock draws a
 * draggable IMGUI label whose position is saved as screen fractions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SolviZo
{
    // ===== HUD 建造界面（操作单元，见 SolviZoPlugin.cs）=====
    internal static class BuildHud
    {
        const float ScrollbarWidth = 12f;

        const float ScrollbarInset = 2f;

        /// <summary>
        /// Fixed grid width; every index-to-cell mapping uses i % Columns for the column and i /
        /// Columns for the row.
        /// </summary>
        const int Columns = 15;

        /// <summary>
        /// True while the custom grid replaces the original build UI; only Mount and Unmount change
        /// it.
        /// </summary>
        static bool _mounted;

        static ScrollRect _scrollRect;

        static RectTransform _gridRect;

        /// <summary>
        /// Set on mount and on a category change, and cleared by ScrollToRow once that method runs.
        /// </summary>
        static bool _scrollToSelected;

        /// <summary>
        /// Row count from the latest RebuildPieceList; ApplyGridLayout and ScrollRows do nothing
        /// while it is 0.
        /// </summary>
        static int _rows;

        static RectTransform _barRect;

        /// <summary>
        /// Bar height and y as first seen, so the extra height is always added to the original size
        /// and never stacked on an already enlarged bar.
        /// </summary>
        static float _barBaseHeight;
        static float _barBaseY;

        /// <summary>
        /// Delegates bound to the current Hud's private click and hover handlers, shared by every
        /// icon.
        /// </summary>
        static Action<UIInputHandler> _onLeftClick;

        static Action<UIInputHandler> _onRightClick;

        static Action<UIInputHandler> _onHover;

        static Action<UIInputHandler> _onHoverExit;

        /// <summary>
        /// The original build UI children, each paired with its active state at mount time, so
        /// Unmount can restore them.
        /// </summary>
        static readonly List<KeyValuePair<GameObject, bool>> HiddenChildren = new List<KeyValuePair<GameObject, bool>>();

        /// <summary>
        /// Last frame on which SkipPlacement reports true; -1 keeps it false until a piece is
        /// clicked.
        /// </summary>
        static int _skipPlacementUntilFrame = -1;

        internal static bool OldGridActive
        {
            get
            {
                return SolviZoPlugin.ModEnabled.Value
                    && SolviZoPlugin.BuildHudEnabled.Value
                    && SolviZoPlugin.BuildHudLayout.Value == BuildHudLayoutEnum.老版界面
                    && !SeneaLCompat.Suppress(SeneaLCompat.Features.BuildHudOld);
            }
        }

        /// <summary>
        /// True on the click frame and the frame after it, because OnPieceClick sets the limit to
        /// frameCount + 1.
        /// </summary>
        internal static bool SkipPlacement
        {
            get { return UnityEngine.Time.frameCount <= _skipPlacementUntilFrame; }
        }

        internal static void Update(Hud hud)
        {
            bool enabled = SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.BuildHudEnabled.Value;
            // Any state other than enabled with the old layout tears the grid down; the new layout
            // gets the taller bar instead.
            if (!enabled || SolviZoPlugin.BuildHudLayout.Value == BuildHudLayoutEnum.新版界面)
            {
                if (_mounted)
                {
                    Unmount(hud);
                }
                if (enabled)
                {
                    ApplyNewPanelHeight(hud);
                }
                return;
            }

            // Mount and unmount follow the build UI's own visibility, so the grid appears and
            // disappears together with it.
            bool showing = hud.m_buildUi.gameObject.activeSelf;
            if (showing && !_mounted)
            {
                Mount(hud);
            }
            else if (!showing && _mounted)
            {
                Unmount(hud);
            }

            if (_mounted)
            {
                // Runs every frame, so any original child that becomes active again is switched
                // off at once.
                HideChildren();
                HandleCategoryKeys();
            }
        }

        static void HandleCategoryKeys()
        {
            Player player = Player.m_localPlayer;
            PieceTable tool = player ? player.GetBuildTool() : null;
            if (tool == null)
            {
                return;
            }

            // Q steps back and E steps forward through build categories; only one of them fires
            // per frame.
            if (ZInput.GetKeyDown(KeyCode.Q, true))
            {
                tool.PrevCategory();
            }
            else if (ZInput.GetKeyDown(KeyCode.E, true))
            {
                tool.NextCategory();
            }
        }

        static void Mount(Hud hud)
        {
            _mounted = true;
            _scrollToSelected = true;

            // States are recorded only when the list is empty, so a second Mount without an
            // Unmount cannot record already hidden children as inactive and lose their real state.
            if (HiddenChildren.Count == 0)
            {
                foreach (Transform child in hud.m_buildUi.transform)
                {
                    HiddenChildren.Add(new KeyValuePair<GameObject, bool>(child.gameObject, child.gameObject.activeSelf));
                }
            }
            HideChildren();

            // 选择窗口必须激活，游戏自己的 Update 才会跑建造状态刷新
            hud.m_pieceSelectionWindow.SetActive(true);
            // Sibling index 0 places the close button first among its siblings, so it is drawn
            // beneath them.
            hud.m_closePieceSelectionButton.transform.SetSiblingIndex(0);
            hud.m_closePieceSelectionButton.gameObject.SetActive(true);

            EnsureScroll(hud);
        }

        static void HideChildren()
        {
            foreach (KeyValuePair<GameObject, bool> entry in HiddenChildren)
            {
                if (entry.Key != null && entry.Key.activeSelf)
                {
                    entry.Key.SetActive(false);
                }
            }
        }

        static void Unmount(Hud hud)
        {
            _mounted = false;
            hud.m_pieceSelectionWindow.SetActive(false);
            hud.m_closePieceSelectionButton.gameObject.SetActive(false);
            foreach (KeyValuePair<GameObject, bool> entry in HiddenChildren)
            {
                if (entry.Key != null)
                {
                    entry.Key.SetActive(entry.Value);
                }
            }
            // Cleared so that the next Mount records fresh states.
            HiddenChildren.Clear();
        }

        internal static void RebuildPieceList(Hud hud, Player player, Vector2Int selectedNr, Piece.PieceCategory category, bool updateAllBuildStatuses)
        {
            List<Piece> pieces = player.GetBuildPieces();
            int cols = Columns;
            // At least one row even with no pieces; for example, 31 pieces give ceil(31 / 15) = 3
            // rows and 45 icons.
            int rows = Mathf.Max(1, Mathf.CeilToInt(pieces.Count / (float)cols));
            _rows = rows;

            IList icons = (IList)Access.HudMPieceIcons.GetValue(hud);
            // Icons are rebuilt only when the slot count changes; otherwise the existing icons are
            // reused and just refilled.
            bool regridded = icons.Count != cols * rows;
            if (regridded)
            {
                foreach (object data in icons)
                {
                    UnityEngine.Object.Destroy(Go(data));
                }
                icons.Clear();
                // 行优先填充，保持 gamepad 导航顺序
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        icons.Add(CreateIcon(hud, r, c));
                    }
                }
            }

            object lastSelected = Access.HudMLastSelectedPiece.GetValue(hud);
            for (int i = 0; i < icons.Count; i++)
            {
                object data = icons[i];
                // Index to cell: icon 17 is column 2, row 1, compared against selectedNr as (x,
                // y).
                bool selected = new Vector2Int(i % cols, i / cols) == selectedNr;
                Marker(data).SetActive(selected);
                // When the selection lands on a different icon, that icon is stored back as the
                // Hud's last selected piece and the global select feedback is spawned once.
                if (selected && lastSelected != data)
                {
                    lastSelected = data;
                    Access.HudMLastSelectedPiece.SetValue(hud, data);
                    UnityEngine.Object.Instantiate(GamepadRumble.instance.GetGlobalSelectSfxVibration());
                }

                // Slots past the last piece stay in the grid with their icon hidden, no tooltip
                // text and no upgrade badge.
                if (i < pieces.Count)
                {
                    Piece piece = pieces[i];
                    Image icon = Icon(data);
                    icon.sprite = piece.m_icon;
                    icon.enabled = true;
                    Tooltip(data).m_text = piece.m_name;
                    Upgrade(data).SetActive(piece.m_isUpgrade);
                }
                else
                {
                    Icon(data).enabled = false;
                    Tooltip(data).m_text = "";
                    Upgrade(data).SetActive(false);
                }
            }

            Access.HudUpdatePieceBuildStatus.Invoke(hud, new object[] { pieces, player });
            // The full status refresh runs only on request or right after a regrid, when the icons
            // were just created.
            if (updateAllBuildStatuses || regridded)
            {
                Access.HudUpdatePieceBuildStatusAll.Invoke(hud, new object[] { pieces, player });
            }

            // A category change is recorded on the Hud, refreshes every status, plays the category
            // effect and requests a scroll to the selection.
            if (!Equals(Access.HudMLastPieceCategory.GetValue(hud), category))
            {
                Access.HudMLastPieceCategory.SetValue(hud, category);
                Access.HudUpdatePieceBuildStatusAll.Invoke(hud, new object[] { pieces, player });
                ((EffectList)Access.HudMSelectItemCategoryEffect.GetValue(hud)).Create(hud.transform.position, Quaternion.identity);
                _scrollToSelected = true;
            }

            // Grid size is set before scrolling, because ScrollToRow reads the grid height.
            ApplyGridLayout(hud);
            if (regridded || _scrollToSelected)
            {
                ScrollToRow(hud, selectedNr.y);
            }
        }

        static object CreateIcon(Hud hud, int row, int col)
        {
            GameObject go = UnityEngine.Object.Instantiate((GameObject)Access.HudMPieceIconPrefab.GetValue(hud), hud.m_pieceListRoot);
            // Cells are placed from the top left; column 3, row 2 with a spacing of 70 lands at
            // (210, -140).
            go.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(col * hud.m_pieceIconSpacing, -row * hud.m_pieceIconSpacing);

            object data = Activator.CreateInstance(Access.PieceIconDataType);
            Access.PieceIconGo.SetValue(data, go);
            Access.PieceIconTooltip.SetValue(data, go.GetComponent<UITooltip>());
            Access.PieceIconIcon.SetValue(data, go.transform.Find("icon").GetComponent<Image>());
            Access.PieceIconMarker.SetValue(data, go.transform.Find("selected").gameObject);
            Access.PieceIconUpgrade.SetValue(data, go.transform.Find("upgrade").gameObject);

            Icon(data).color = new Color(1f, 0f, 1f, 0f);

            EnsureHandlers(hud);
            UIInputHandler handler = go.GetComponent<UIInputHandler>();
            // Left clicks pass through OnPieceClick, which marks placement skipping first, while
            // the other handlers call the Hud directly; Delegate.Combine appends to whatever
            // handlers the prefab already had.
            handler.m_onLeftDown = (Action<UIInputHandler>)Delegate.Combine(handler.m_onLeftDown, new Action<UIInputHandler>(OnPieceClick));
            handler.m_onRightDown = (Action<UIInputHandler>)Delegate.Combine(handler.m_onRightDown, _onRightClick);
            handler.m_onPointerEnter = (Action<UIInputHandler>)Delegate.Combine(handler.m_onPointerEnter, _onHover);
            handler.m_onPointerExit = (Action<UIInputHandler>)Delegate.Combine(handler.m_onPointerExit, _onHoverExit);
            return data;
        }

        static void OnPieceClick(UIInputHandler ih)
        {
            // Covers the click frame and the next one, so SkipPlacement stays true across both
            // frames.
            _skipPlacementUntilFrame = UnityEngine.Time.frameCount + 1;
            _onLeftClick(ih);
        }

        static void EnsureHandlers(Hud hud)
        {
            // Bound again for each new Hud, as after going back to the main menu and loading a world.
            if (_onLeftClick != null && _onLeftClick.Target == (object)hud)
            {
                return;
            }
            Type handlerType = typeof(Action<UIInputHandler>);
            _onLeftClick = (Action<UIInputHandler>)Delegate.CreateDelegate(handlerType, hud, Access.HudOnLeftClickPiece);
            _onRightClick = (Action<UIInputHandler>)Delegate.CreateDelegate(handlerType, hud, Access.HudOnRightClickPiece);
            _onHover = (Action<UIInputHandler>)Delegate.CreateDelegate(handlerType, hud, Access.HudOnHoverPiece);
            _onHoverExit = (Action<UIInputHandler>)Delegate.CreateDelegate(handlerType, hud, Access.HudOnHoverPieceExit);
        }

        static GameObject Go(object data)
        {
            return (GameObject)Access.PieceIconGo.GetValue(data);
        }

        static Image Icon(object data)
        {
            return (Image)Access.PieceIconIcon.GetValue(data);
        }

        static GameObject Marker(object data)
        {
            return (GameObject)Access.PieceIconMarker.GetValue(data);
        }

        static GameObject Upgrade(object data)
        {
            return (GameObject)Access.PieceIconUpgrade.GetValue(data);
        }

        static UITooltip Tooltip(object data)
        {
            return (UITooltip)Access.PieceIconTooltip.GetValue(data);
        }

        internal static Vector2Int SelectedGrid(Hud hud, UIInputHandler ih)
        {
            int cols = Columns;
            IList icons = (IList)Access.HudMPieceIcons.GetValue(hud);
            for (int i = 0; i < icons.Count; i++)
            {
                if (Go(icons[i]) == ih.gameObject)
                {
                    return new Vector2Int(i % cols, i / cols);
                }
            }
            // Returns (-1, -1) when the handler belongs to no icon in the list.
            return new Vector2Int(-1, -1);
        }

        /// <summary>按当前行数调整网格容器的尺寸。</summary>
        static void ApplyGridLayout(Hud hud)
        {
            if (_rows <= 0 || _gridRect == null)
            {
                return;
            }
            float spacing = hud.m_pieceIconSpacing;
            Vector2 size = new Vector2(Columns * spacing, _rows * spacing);
            // The size is written only when it actually differs.
            if (_gridRect.sizeDelta != size)
            {
                _gridRect.sizeDelta = size;
            }
        }

        static void ScrollToRow(Hud hud, int row)
        {
            if (_scrollRect == null || _gridRect == null)
            {
                return;
            }
            // Cleared before the fit check, so a scroll request is used up even when no scrolling
            // is needed.
            _scrollToSelected = false;

            float viewport = hud.m_pieceListMask.rect.height;
            float gridHeight = _gridRect.rect.height;
            if (gridHeight <= viewport)
            {
                return; // 放得下，不滚
            }

            float spacing = hud.m_pieceIconSpacing;
            // Centers the row in the view. With spacing 70, a viewport of 280 and 6 rows, the grid
            // is 420 high and the range is 140. Row 2 gives 140 - 105 = 35, so the position is 1 -
            // 35 / 140 = 0.75. Row 4 clamps to 140, which gives position 0, the bottom.
            float offset = Mathf.Clamp(row * spacing - (viewport - spacing) * 0.5f, 0f, gridHeight - viewport);
            _scrollRect.verticalNormalizedPosition = 1f - offset / (gridHeight - viewport);
        }

        /// <summary>按整行滚动网格。</summary>
        internal static void ScrollRows(int rows)
        {
            if (_scrollRect == null || _gridRect == null || _rows <= 0)
            {
                return;
            }
            float viewport = _scrollRect.viewport.rect.height;
            float gridHeight = _gridRect.rect.height;
            float range = gridHeight - viewport;
            if (range <= 0f)
            {
                return;
            }
            // One row in normalized units: a 420-high grid of 6 rows in a 280 viewport moves 70 /
            // 140 = 0.5 per row. Positive rows move toward the top, and the result is clamped to
            // 0..1.
            float rowHeight = gridHeight / _rows;
            float normalizedDelta = (rowHeight * rows) / range;
            _scrollRect.verticalNormalizedPosition = Mathf.Clamp01(_scrollRect.verticalNormalizedPosition + normalizedDelta);
        }

        /// <summary>鼠标滚轮滚动，挂在滚动视口上。</summary>
        internal sealed class BuildHudScroller : MonoBehaviour, IScrollHandler
        {
            public void OnScroll(PointerEventData eventData)
            {
                float scroll = eventData.scrollDelta.y;
                if (scroll != 0f)
                {
                    // Each wheel event moves exactly one row whatever its magnitude, and scrolling
                    // up moves toward the top.
                    ScrollRows(scroll > 0f ? 1 : -1);
                }
            }
        }

        /// <summary>给建造列表套上滚动视图和滚动条。</summary>
        static void EnsureScroll(Hud hud)
        {
            RectTransform viewport = hud.m_pieceListMask;
            // Built once per mask; a new Hud brings a new mask, so the scroll view is built again
            // for it.
            if (_scrollRect != null && _scrollRect.gameObject == viewport.gameObject)
            {
                return;
            }

            GameObject holderGo = new GameObject("VELNEVEX_Grid", typeof(RectTransform));
            _gridRect = holderGo.transform.GetComponent<RectTransform>();
            _gridRect.SetParent(viewport, false);
            // Top-left anchor and pivot make anchoredPosition 0 the top edge, so rows grow
            // downward inside the viewport.
            _gridRect.anchorMin = new Vector2(0f, 1f);
            _gridRect.anchorMax = new Vector2(0f, 1f);
            _gridRect.pivot = new Vector2(0f, 1f);
            _gridRect.anchoredPosition = Vector2.zero;

            RectTransform listRoot = hud.m_pieceListRoot;
            // The original list root moves under the holder, so scrolling the holder moves every
            // icon.
            listRoot.SetParent(_gridRect, false);
            listRoot.anchoredPosition = Vector2.zero;

            _scrollRect = viewport.gameObject.AddComponent<ScrollRect>();
            _scrollRect.content = _gridRect;
            _scrollRect.viewport = viewport;
            _scrollRect.horizontal = false;
            _scrollRect.vertical = true;
            _scrollRect.movementType = ScrollRect.MovementType.Clamped;
            // The ScrollRect's own wheel handling is zeroed, so BuildHudScroller's whole-row steps
            // are the only wheel scrolling.
            _scrollRect.scrollSensitivity = 0f;
            viewport.gameObject.AddComponent<BuildHudScroller>();
            _scrollRect.verticalScrollbar = CreateScrollbar(viewport.parent as RectTransform, viewport);
            // AutoHide hides the bar whenever the grid fits inside the viewport.
            _scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
        }

        static Scrollbar CreateScrollbar(RectTransform parent, RectTransform mask)
        {
            GameObject go = new GameObject("VELNEVEX_BuildScrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(1f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(1f, 0.5f);
            // Sits at the right edge of the mask's parent, as tall as the mask, level with it and
            // ScrollbarInset in from the edge.
            rect.sizeDelta = new Vector2(ScrollbarWidth, mask.rect.height);
            rect.anchoredPosition = new Vector2(-ScrollbarInset, mask.anchoredPosition.y);
            go.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.35f);

            GameObject handleGo = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            RectTransform handle = (RectTransform)handleGo.transform;
            handle.SetParent(rect, false);
            handle.anchorMin = Vector2.zero;
            handle.anchorMax = Vector2.one;
            handle.sizeDelta = Vector2.zero;
            Image handleImage = handleGo.GetComponent<Image>();
            handleImage.color = new Color(1f, 1f, 1f, 0.7f);

            Scrollbar bar = go.GetComponent<Scrollbar>();
            bar.handleRect = handle;
            bar.targetGraphic = handleImage;
            // BottomToTop makes value 1 the top, which matches verticalNormalizedPosition.
            bar.direction = Scrollbar.Direction.BottomToTop;
            return bar;
        }

        /// <summary>新界面加高背景栏（bar），搜索框和特殊按钮保持原来的屏幕高度。</summary>
        static void ApplyNewPanelHeight(Hud hud)
        {
            Transform barTransform = hud.m_buildUi.transform.Find("bar");
            if (barTransform == null)
            {
                return;
            }

            RectTransform bar = (RectTransform)barTransform;
            if (_barRect != bar)
            {
                _barRect = bar;
                _barBaseHeight = bar.sizeDelta.y;
                _barBaseY = bar.anchoredPosition.y;
            }

            Component search = Access.BuildUiSearchField.GetValue(hud.m_buildUi) as Component;
            RectTransform searchRect = search != null ? search.transform as RectTransform : null;
            RectTransform specialRect = Access.BuildUiSpecialButtons.GetValue(hud.m_buildUi) as RectTransform;
            // The search field and special buttons have their world y captured before the bar
            // changes, so HoldY can put them back afterward.
            float searchY = searchRect != null ? searchRect.position.y : 0f;
            float specialY = specialRect != null ? specialRect.position.y : 0f;

            float extra = SolviZoPlugin.BuildHudExtraHeight.Value;
            Vector2 size = new Vector2(bar.sizeDelta.x, _barBaseHeight + extra);
            // A base height of 100 at y 50 with an extra 40 gives height 140 at y 30, because the
            // shift is half the extra.
            Vector2 pos = new Vector2(bar.anchoredPosition.x, _barBaseY - extra * 0.5f);
            if (bar.sizeDelta != size || bar.anchoredPosition != pos)
            {
                bar.sizeDelta = size;
                bar.anchoredPosition = pos;
            }

            HoldY(searchRect, searchY);
            HoldY(specialRect, specialY);
        }

        static void HoldY(RectTransform rect, float y)
        {
            if (rect == null)
            {
                return;
            }
            float shift = y - rect.position.y;
            // Differences under 0.01 are ignored, so the position is not rewritten every frame for
            // rounding noise.
            if (Mathf.Abs(shift) < 0.01f)
            {
                return;
            }
            Vector3 position = rect.position;
            position.y += shift;
            rect.position = position;
        }
    }

    internal static class Clock
    {
        /// <summary>
        /// While dragging, _center follows the mouse and is not reloaded from config; _grab is the
        /// cursor's offset from the center at mouse down.
        /// </summary>
        static bool _dragging;
        static Vector2 _grab;
        static Vector2 _center;

        static GUIStyle _style;

        /// <summary>
        /// True only when the mod, the clock feature and the visibility toggle are all on.
        /// </summary>
        internal static bool Enabled
        {
            get { return SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.ClockEnabled.Value && SolviZoPlugin.ShowClock.Value; }
        }

        internal static void UpdateLocal()
        {
            if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.ClockEnabled.Value)
            {
                return;
            }
            // The toggle key works while the clock is hidden, because only the mod and clock
            // switches are checked here.
            if (KeyboardExtensions.IsKeyDown(SolviZoPlugin.ClockToggleKey.Value))
            {
                SolviZoPlugin.ShowClock.Value = !SolviZoPlugin.ShowClock.Value;
            }
        }

        internal static void Draw()
        {
            if (!Enabled || Player.m_localPlayer == null)
            {
                return;
            }
            Hud hud = Hud.instance;
            if (hud == null || !hud.IsVisible())
            {
                return;
            }
            EnvMan env = EnvMan.instance;
            if (env == null)
            {
                return;
            }

            if (!_dragging)
            {
                // Config holds the center as screen fractions; 0.5 and 0.1 on a 1920 by 1080
                // screen give (960, 108).
                _center = new Vector2(SolviZoPlugin.ClockPositionX.Value * Screen.width, SolviZoPlugin.ClockPositionY.Value * Screen.height);
            }

            string text = TimeText(env, SolviZoPlugin.ShowClockDay.Value);

            GUIStyle style = Style();
            Vector2 textSize = style.CalcSize(new GUIContent(text));
            // Padding equals the font size and is added once to each dimension of the text size.
            float pad = SolviZoPlugin.ClockFontSize.Value;
            Vector2 size = new Vector2(textSize.x + pad, textSize.y + pad);
            Rect rect = new Rect(_center - size * 0.5f, size);
            // Drag is handled before the final position is set, so a drag event moves the label in
            // the same pass.
            HandleDrag(rect);
            rect.position = _center - size * 0.5f;

            GUI.Label(rect, text, style);
        }

        static string TimeText(EnvMan env, bool showDay)
        {
            // Day fraction to minutes: 0.7549 gives 1087.06, which is floored to 1087 and shown as
            // 18:07.
            int totalMinutes = Mathf.FloorToInt(env.GetDayFraction() * 24f * 60f);
            string clock = string.Format("{0:00}:{1:00}", totalMinutes / 60, totalMinutes % 60);
            if (!showDay)
            {
                return clock;
            }
            // The day counter is shown one-based.
            return string.Format("第 {0} 天 {1}", env.GetDay() + 1, clock);
        }

        /// <summary>左键拖动时钟，松开后保存位置。</summary>
        static void HandleDrag(Rect rect)
        {
            Event e = Event.current;
            if (e == null)
            {
                return;
            }
            if (e.type == EventType.MouseDown && e.button == 0 && rect.Contains(e.mousePosition))
            {
                _dragging = true;
                // Storing the offset keeps the clock from jumping to put its center under the
                // cursor.
                _grab = e.mousePosition - _center;
                e.Use();
            }
            else if (_dragging && e.type == EventType.MouseDrag)
            {
                _center = e.mousePosition - _grab;
                e.Use();
            }
            else if (_dragging && e.type == EventType.MouseUp)
            {
                _dragging = false;
                // Saved as fractions clamped to 0..1, so a center dragged past the screen edge is
                // stored at that edge.
                SolviZoPlugin.ClockPositionX.Value = Mathf.Clamp01(_center.x / Screen.width);
                SolviZoPlugin.ClockPositionY.Value = Mathf.Clamp01(_center.y / Screen.height);
                e.Use();
            }
        }

        static GUIStyle Style()
        {
            if (_style == null)
            {
                // Created only once, from the label skin; richText off keeps the text literal, and
                // Overflow lets it extend past the rect.
                _style = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Bold,
                    richText = false,
                    clipping = TextClipping.Overflow
                };
            }
            // Size and color are applied again on every call, so config changes show without
            // recreating the style.
            _style.fontSize = SolviZoPlugin.ClockFontSize.Value;
            _style.normal.textColor = SolviZoPlugin.ClockColor.Value;
            return _style;
        }
    }
}
