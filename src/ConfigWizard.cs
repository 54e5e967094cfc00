/*
 * Builds a modal Unity UI overlay for editing the plugin's BepInEx config entries. It consists of
 * a darkened mask and a centred panel with a header row, a left list pane, a scrollable right pane
 * and a footer button row. Open creates the root object, and Build snapshots the current values,
 * lays out the fixed chrome once and shows the intro screen. After that, the page and manage views
 * are redrawn by tearing down and rebuilding both list contents through RenderCurrent, which
 * dispatches on the current Phase. Each rebuild re-registers its clickable rows in
 * _selectable/_rows in order, and Update drives keyboard and gamepad navigation purely by index
 * into that registry. Closing writes the config file (after restoring the snapshot when
 * cancelling) and destroys the object, whose OnDestroy clears the static Opened/_active flags.
 */
using System; using System.Collections.Generic; using BepInEx.Configuration; using UnityEngine; using UnityEngine.EventSystems; using UnityEngine.UI;
// ReSharper disable InconsistentNaming
namespace SolviZo
{
    /// <summary>
    /// Component placed on the wizard root by Open; the static Opened and _active fields track the
    /// single live instance.
    /// </summary>
    internal sealed class ConfigWizard : MonoBehaviour
    {
        /// <summary>
        /// Shared dynamic font for every label, created lazily by GetFont on first use.
        /// </summary>
        private static Font _font;
        /// <summary>
        /// All positions inside the panel are measured from its top-left corner with y going
        /// negative downward, because Place anchors and pivots at the top-left.
        /// </summary>
        private const float PanelW = 1040f, PanelH = 720f;
        private const float Gutter = 16f;   // 左右列的间距
        private const float Margin = 22f;   // 跟面板边框的距离
        /// <summary>
        /// The left column, the gutter and the right column together fill the panel width minus
        /// both margins.
        /// </summary>
        private const float LeftW = 356f, RightW = PanelW - 2f * Margin - Gutter - LeftW;   // 624
        private const float FooterH = 44f, FooterPad = 14f;
        /// <summary>
        /// The body spans y = -96 down to -654, which leaves 8px before the footer row at -662.
        /// </summary>
        private const float BodyTop = -96f, BodyH = 558f;   // 列表区
        /// <summary>
        /// The footer buttons are 44 high, so they end at -706, which is FooterPad (14px) above the
        /// panel's 720 bottom.
        /// </summary>
        private const float FooterY = -662f;
        // 标题这一行的分工：起点/取名/按钮都锚在这里
        private const float TitleW = 260f, TitleGap = 12f;
        private const float HeaderBtnW = 100f, HeaderBtnGap = 8f;
        /// <summary>
        /// 3 * 100 + 2 * 8 = 316px for the three right-aligned header buttons.
        /// </summary>
        private const float ButtonsW = 3f * HeaderBtnW + 2f * HeaderBtnGap;   // 三个表头按钮
        /// <summary>
        /// 1040 - 44 - 260 - 24 - 316 = 396, so the progress label runs from x = 294 to 690 and
        /// stops one TitleGap short of the first header button at 702.
        /// </summary>
        private const float ProgressW = PanelW - 2f * Margin - TitleW - 2f * TitleGap - ButtonsW;
        private const float LeftInset = 8f, LeftViewW = 320f;   // 左栏视口：右侧给滚动条留 28px
        private const float RightInset = 12f, RightViewW = 580f;
        /// <summary>
        /// Left rows are 312 wide, which fits inside the 320px left viewport.
        /// </summary>
        private const float LeftRowW = 312f;
        private const float RightRowW = 580f;
        private const float RowPadTop = 4f;          // 行顶 → 标题首行顶边
        private const float RowNameGap = 2f;         // 标题底边 → 说明首行顶边
        private const float RowPadBottom = 4f;       // 说明底边 → 行底
        private const float NameLineH0 = 22f;        // 单行标题高度
        /// <summary>
        /// RowH is the height of the standalone right-pane buttons made by MakeRightButton;
        /// RowHName is the fixed height of every left-pane row.
        /// </summary>
        private const float RowH = 47f;
        private const float RowHName = 30f;
        private const float HintLineH = 15f;         // 12px 字号下相邻说明行顶的竖向间距
        private const float NameLineH = 20f;         // 15px 字号下相邻标题行顶的竖向间距
        private const float SliderH = 20f;
        private const float SliderTrackH = 6f;       // 轨道细一点
        private const float SliderHandleW = 7f;      // 把手宽度
        private const float SliderHandleH = 7f;      // 把手高度
        /// <summary>
        /// Vertical gap after each row; the builders subtract one trailing gap when they turn the
        /// running y into a content height.
        /// </summary>
        private const float RowGap = 6f;
        /// <summary>
        /// Width given to each scrollbar's RectTransform in MakeScrollView.
        /// </summary>
        internal const float ScrollbarWidth = 8f;            // 细滚动条
        internal const float ScrollbarHandleWidth = 10f;
        /// <summary>
        /// Vertical step per slider row: the name label at y, then the 20px slider 22px below it,
        /// totalling 42px, with the remainder as spacing.
        /// </summary>
        private const float LevelH = 54f;

        private static readonly Color PanelColor = new Color(0.12f, 0.1f, 0.08f, 0.98f);
        private static readonly Color LeftPaneColor = new Color(0f, 0f, 0f, 0.35f);
        private static readonly Color RightPaneColor = new Color(0f, 0f, 0f, 0.35f);
        /// <summary>
        /// RowOnColor tints rows whose item is enabled and RowOffColor tints disabled ones;
        /// PageActiveColor marks both the current page in the left list and rows with a live state
        /// text.
        /// </summary>
        private static readonly Color RowOnColor = new Color(0.35f, 0.75f, 0.35f, 0.35f);
        private static readonly Color RowOffColor = new Color(1f, 1f, 1f, 0.06f);
        private static readonly Color PageActiveColor = new Color(1f, 0.8f, 0.35f, 0.45f);
        private static readonly Color ButtonColor = new Color(0.2f, 0.17f, 0.13f, 0.95f);
        private static readonly Color TrackColor = new Color(0.12f, 0.11f, 0.09f, 0.95f);
        private static readonly Color HandleColor = new Color(0.9f, 0.88f, 0.84f, 1f);
        private static readonly Color AccentColor = VanillaUi.VanillaOrange;
        private static readonly Color GrayText = new Color(0.9f, 0.88f, 0.84f, 1f);
        private static readonly Color HintColor = new Color(0.72f, 0.7f, 0.66f, 1f);
        private static readonly Color BrightText = Color.white;

        /// <summary>
        /// Intro is the start screen, Manage lists items that were enabled on entry, and Page shows
        /// one page of toggles and sliders; RenderCurrentCore and ShowNext branch on this.
        /// </summary>
        private enum Phase { Intro, Manage, Page }

        /// <summary>
        /// Set to true just before a redraw caused by a tap or reset, so that the next
        /// SetScrollHeight keeps the scroll offset; RenderCurrent clears it afterwards, so it lasts
        /// for exactly one render.
        /// </summary>
        private bool _keepScroll;
        /// <summary>
        /// Lets the static IsWizardScroll reach this instance's two scroll rects.
        /// </summary>
        private static ConfigWizard _active;
        private Dictionary<ConfigEntryBase, object> _original;   // 打开向导时各项的值，取消时原样写回
        private List<WizardPage> _pages;
        private Phase _phase;
        /// <summary>
        /// Survives phase changes, so leaving the manage view reopens the page last shown.
        /// </summary>
        private int _pageIndex;
        /// <summary>
        /// Index into _selectable/_rows; indices below _leftRowCount are left-pane rows and the
        /// rest belong to the right pane.
        /// </summary>
        private int _selected;
        private List<WizardItem> _manageItems;   // 「只管理已开启的功能」视图专用
        /// <summary>
        /// Registry index of the first slider row in the current render; slider k sits at
        /// _sliderIndexBase + k, which NudgeSlider and IsOnSliderRow rely on.
        /// </summary>
        private int _sliderIndexBase;
        /// <summary>
        /// Number of left-pane rows registered in the current render; this is the boundary
        /// FocusOnLeft uses.
        /// </summary>
        private int _leftRowCount;
        private Text _title, _intro, _progress, _rightTitle, _footer;
        private ScrollRect _leftScroll, _rightScroll;
        private RectTransform _leftList, _rightList;
        private Button _prev; private Text _prevText;
        private Button _next; private Text _nextText;

        // 手柄导航用的登记表：每次渲染都跟着重建，HandleNavigation 直接照用
        private readonly List<Action> _selectable = new List<Action>();
        private readonly List<GameObject> _rows = new List<GameObject>();   // 跟 _selectable 同序，给当前项描边
        /// <summary>
        /// _sliders and _sliderLevels are parallel lists filled together in MakeSlider, so the same
        /// index refers to the same level.
        /// </summary>
        private readonly List<Slider> _sliders = new List<Slider>();
        private readonly List<WizardLevel> _sliderLevels = new List<WizardLevel>();

        /// <summary>
        /// Guards Open against a second wizard; it is set in Build and cleared in OnDestroy.
        /// </summary>
        internal static bool Opened;

        // 第 i 个表头按钮的左边缘（右对齐排布）：i=0 是最右边的
        private static float HeaderButtonX(int indexFromRight) => PanelW - Margin - HeaderBtnW - indexFromRight * (HeaderBtnW + HeaderBtnGap);
        // 行高：标题块 + 说明行
        private static float RowHeightFor(string name, string sub, float rowWidth)
        {
            // For a one-line title with a one-line hint: 4 + 22 + 2 + 1 * 15 + 4 = 47, which is
            // the same as RowH.
            return RowPadTop + NameBlockH(name, rowWidth) + RowNameGap + HintLineCount(sub, rowWidth) * HintLineH + RowPadBottom;
        }
        // 标题块高：行顶 → 说明顶之间的距离
        private static float NameBlockH(string name, float rowWidth)
        {
            // A three-line title gives 22 + 2 * 20 = 62.
            return NameLineH0 + Mathf.Max(0, NameLineCount(name, rowWidth) - 1) * NameLineH;
        }
        // 说明行的顶边：标题块底之下
        private static float HintTopFor(string name, float rowWidth)
        {
            // Negative because rows lay children out downward; a one-line title puts the hint at
            // -(4 + 22 + 2) = -28.
            return -(RowPadTop + NameBlockH(name, rowWidth) + RowNameGap);
        }
        // 标题按实际宽度估行数：Text 的 Best Fit 会把整行字号一起缩，不要用它
        private static int NameLineCount(string name, float rowWidth)
        {
            // The width used is NameWidthFor's, which grows with the text, so the count only
            // exceeds one once that width hits its 70% clamp.
            if (string.IsNullOrEmpty(name)) return 1;
            var innerW = NameWidthFor(name, rowWidth) - 6f;   // 行内左右各留 3px
            if (innerW <= 1f) return 1;
            var perLine = innerW / 8f;   // 15px 字号下中英文混排的大致每行容量
            // ASCII characters count as one unit and all others as two. Example: 30 non-ASCII
            // characters in a 580 row get width min(30*17+6, 406) = 406, so innerW is 400 and
            // perLine is 50; 60 units give 2 lines.
            var units = 0f; foreach (var ch in name) units += ch < 0x80 ? 1 : 2;
            return Mathf.Max(1, Mathf.CeilToInt(units / perLine));
        }
        // 说明的行数估算
        private static int HintLineCount(string sub, float rowWidth)
        {
            // An empty hint still reserves one line of height.
            if (string.IsNullOrEmpty(sub)) return 1;
            // The 24px matches MakeListRow, which places the hint 12px in and makes it 24px
            // narrower than the row.
            var innerW = rowWidth - 24f;
            if (innerW <= 1f) return 1;
            var perLine = innerW / 6f;   // 12px 字号下中英文混排的大致每行字符容量
            // Example: 580 - 24 = 556, so perLine is about 92.7; a 50-character non-ASCII hint is
            // 100 units and gets 2 lines.
            var units = 0f; foreach (var ch in sub) units += ch < 0x80 ? 1 : 2;   // 全角多算一格
            return Mathf.Max(1, Mathf.CeilToInt(units / perLine));
        }

        // 标题区宽度：按字数估算，夹在行宽的 35%~70% 之间
        private static float NameWidthFor(string text, float rowWidth)
        {
            // An empty title gets a fixed 42% of the row width.
            if (string.IsNullOrEmpty(text)) return rowWidth * 0.42f;
            var units = 0f; foreach (var ch in text) units += ch < 0x80 ? 0.55f : 1f;
            // Example: 4 non-ASCII characters give 4*17 + 6 = 74, which on a 312 left row is
            // raised to the 35% floor of 109.2.
            return Mathf.Clamp(units * 17f + 6f, rowWidth * 0.35f, rowWidth * 0.7f);
        }

        internal static void Open(Transform parent)
        {
            // Only one wizard can be open at a time.
            if (Opened) return;
            var go = new GameObject("VELNEVEX_ConfigWizard", typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            // The root fills the whole parent, so the mask below covers everything.
            Stretch(rt, 0f, 0f, 0f, 0f);
            // Moving it to the last sibling draws it above the other children of the parent.
            rt.SetAsLastSibling();
            go.AddComponent<ConfigWizard>().Build();
        }

        // ---- 搭建 -----------------------------------------------------------

        private void Build()
        {
            // Opened and _active are set before anything else, and OnDestroy clears them again.
            Opened = true;
            _active = this;
            // The page list is fetched once; the rows read and write values through the items'
            // delegates on every render.
            _pages = WizardQuestions.Pages();
            WizardQuestions.Levels();
            // Restore in CancelAndClose uses this snapshot.
            _original = WizardQuestions.Snapshot();   // 打开向导时各项的值，取消时原样写回

            // 蒙层
            var mask = Rect(Box(transform, "Mask", new Color(0f, 0f, 0f, 0.65f)).gameObject);
            Stretch(mask, 0f, 0f, 0f, 0f);

            // 主面板
            var panelImg = Box(transform, "Panel", PanelColor);
            var panel = Rect(panelImg.gameObject);
            // Centre anchors and pivot keep the fixed-size panel centred at any screen resolution.
            panel.anchorMin = new Vector2(0.5f, 0.5f); panel.anchorMax = new Vector2(0.5f, 0.5f); panel.pivot = new Vector2(0.5f, 0.5f);
            panel.anchoredPosition = Vector2.zero; panel.sizeDelta = new Vector2(PanelW, PanelH);
            VanillaUi.ApplyPanelBackground(panelImg);
            // An Outline offset 2px right and 2px down in a dark gold tone.
            var panelShadow = panelImg.gameObject.AddComponent<Outline>();
            panelShadow.effectColor = new Color(0.45f, 0.36f, 0.18f, 1f);
            panelShadow.effectDistance = new Vector2(2f, -2f);

            // 标题 / 进度 / 说明
            _title = Label(panelImg.transform, "Title", "", 24, AccentColor, TextAnchor.MiddleLeft);
            // The title, progress text and header buttons all share the header band near y = -20.
            Place(Rect(_title.gameObject), Margin, -18f, TitleW, 32f);
            _progress = LabelNoWrap(panelImg.transform, "Progress", "", 15, GrayText, TextAnchor.MiddleRight);
            Place(Rect(_progress.gameObject), Margin + TitleW + TitleGap, -20f, ProgressW, 28f);
            _intro = Label(panelImg.transform, "Intro", "", 15, GrayText, TextAnchor.UpperLeft);
            Place(Rect(_intro.gameObject), Margin, -54f, PanelW - 2f * Margin, 38f);

            // 右上角三颗表头操作
            var btnCancel = MakeButton(panelImg.transform, "取消", HeaderButtonX(2), -20f, HeaderBtnW, 28f, CancelAndClose);
            // HeaderButtonX counts from the right edge: Save is at 918, Reset at 810 and Cancel at
            // 702.
            var btnReset = MakeButton(panelImg.transform, "重置为默认", HeaderButtonX(1), -20f, HeaderBtnW, 28f, ResetToDefaults);
            var btnSave = MakeButton(panelImg.transform, "保存并关闭", HeaderButtonX(0), -20f, HeaderBtnW, 28f, ApplyAndClose);
            // 表头三颗按钮的标签统一到 14 号
            foreach (var header in new[] { btnCancel, btnReset, btnSave })
                foreach (var tx in header.GetComponentsInChildren<Text>()) tx.fontSize = 14;

            // 左侧板块区
            var leftImg = Box(panelImg.transform, "LeftPane", LeftPaneColor);
            Place(Rect(leftImg.gameObject), Margin, BodyTop, LeftW, BodyH);
            VanillaUi.ApplyPanelBackground(leftImg);
            _leftScroll = MakeScrollView(leftImg.transform, "Left", LeftInset, LeftInset, 28f, LeftInset);
            // Page rows are parented to this content rect; ClearLeft destroys its children on
            // every rebuild.
            _leftList = _leftScroll.content;

            // 右侧内容区
            var rightImg = Box(panelImg.transform, "RightPane", RightPaneColor);
            Place(Rect(rightImg.gameObject), Margin + LeftW + Gutter, BodyTop, RightW, BodyH);
            VanillaUi.ApplyPanelBackground(rightImg);
            _rightTitle = Label(rightImg.transform, "SubTitle", "", 18, AccentColor, TextAnchor.MiddleLeft);
            Place(Rect(_rightTitle.gameObject), RightInset, -8f, RightW - 2f * RightInset, 26f);
            // MakeScrollView stretches the viewport to the pane, and the Place call below then
            // replaces that with a fixed rect under the subtitle, 508px tall (558 - 40 - 10).
            _rightScroll = MakeScrollView(rightImg.transform, "Right");
            Place(Rect(_rightScroll.gameObject), RightInset, -40f, RightViewW, BodyH - 40f - 10f);
            _rightList = _rightScroll.content;

            // 底部按钮行
            const float SideW = 150f;   // 两颗同宽
            _prev = MakeButton(panelImg.transform, "上一个板块", Margin, FooterY, SideW, FooterH, ShowPrev);
            _prevText = _prev.GetComponentInChildren<Text>();
            // The Next button's x is 1040 - 22 - 150 = 868, mirroring Prev at the left margin.
            _next = MakeButton(panelImg.transform, "下一页", PanelW - Margin - SideW, FooterY, SideW, FooterH, ShowNext);
            _nextText = _next.GetComponentInChildren<Text>();
            _footer = Label(panelImg.transform, "Footer", "", 14, GrayText, TextAnchor.MiddleCenter);
            // The footer text fills the 696px between the two side buttons; the 11px drop centres
            // its 24px height within the 44px button row.
            Place(Rect(_footer.gameObject), Margin + SideW, FooterY + 11f, PanelW - 2f * (Margin + SideW), 24f);

            // The wizard always starts on the intro screen.
            ShowIntro();
        }

        // ---- 鼠标滚轮 ---------------------------------------------------------

        internal static bool IsWizardScroll(ScrollRect scroll) =>
            scroll != null && _active != null && (scroll == _active._leftScroll || scroll == _active._rightScroll);
        // 拨一格 = 53px；带小数的 delta（触控板）按比例放大
        internal static void ScrollByWheel(ScrollRect scroll, float delta)
        {
            // Wheel deltas of magnitude 0.5 or more are rounded to whole notches; smaller
            // fractional deltas are scaled by ten. Example: 1.4 becomes 1 notch (53px), and 0.03
            // becomes 0.3 notch (about 15.9px).
            if (scroll == null || scroll.content == null) return;
            var notches = Mathf.Abs(delta) >= 0.5f ? Mathf.Round(delta) : delta * 10f;
            // Content is pivoted at its top, so lowering anchoredPosition.y for a positive delta
            // moves the view back toward the first rows.
            var p = scroll.content.anchoredPosition; p.y -= notches * 53f; scroll.content.anchoredPosition = p;
        }

        // ---- 滚动容器（裁剪窗口 + 画布自动伸高 + 窄滚动条）-------------------

        // 建一个裁剪窗口 + 自动伸高的 ScrollRect，滚动条外观交给 VanillaUi.BuildScrollbar。
        private static ScrollRect MakeScrollView(Transform parent, string name, float left = 8f, float bottom = 8f, float right = 8f, float top = 8f)
        {
            // 裁剪窗口
            var viewGo = Make(parent, name + "Viewport");
            var view = Rect(viewGo);
            Stretch(view, left, bottom, right, top);
            viewGo.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.001f);   // 近乎全透明，用来接住滚轮和拖动
            // RectMask2D clips rows that have scrolled outside the viewport.
            viewGo.AddComponent<RectMask2D>();

            var contentGo = Make(view, "Content");
            var content = Rect(contentGo);
            // The content is stretched across the width and pinned to the top, so rows placed with
            // negative y hang below its top edge and raising anchoredPosition.y scrolls downward.
            content.anchorMin = new Vector2(0f, 1f); content.anchorMax = new Vector2(1f, 1f); content.pivot = new Vector2(0f, 1f);
            // The content starts at zero height; SetScrollHeight gives it a real height after each
            // rebuild.
            content.anchoredPosition = Vector2.zero; content.sizeDelta = new Vector2(0f, 0f);

            var scroll = viewGo.AddComponent<ScrollRect>();
            scroll.content = content;
            scroll.viewport = view;
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            // With inertia off, content stops as soon as the drag ends.
            scroll.inertia = false;
            scroll.scrollSensitivity = 0f;   // 滚轮由 ScrollByWheel 处理

            // The scrollbar is parented to the pane rather than the viewport, so RectMask2D does
            // not clip it.
            var scrollbar = VanillaUi.BuildScrollbar(parent, name + "Scrollbar");
            // When no scrollbar comes back, the ScrollRect works without one.
            if (scrollbar != null)
            {
                var sbRt = (RectTransform)scrollbar.transform;
                sbRt.anchorMin = new Vector2(1f, 0f); sbRt.anchorMax = new Vector2(1f, 1f); sbRt.pivot = new Vector2(1f, 1f);
                // The scrollbar is anchored to the pane's right edge, 2px in, with 8px trimmed at
                // the top and bottom.
                sbRt.offsetMin = new Vector2(-2f, 8f); sbRt.offsetMax = new Vector2(-2f, -8f); sbRt.sizeDelta = new Vector2(ScrollbarWidth, sbRt.sizeDelta.y);
                scrollbar.gameObject.AddComponent<ScrollbarFollower>().Bind(view);
                scroll.verticalScrollbar = scrollbar;
                scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
                scroll.verticalScrollbarSpacing = 0f;
            }

            return scroll;
        }

        // 给滚动容器设定内容高度（超过视口则出现滚动条、能滚动）。
        // keepPosition=false 滚动条始终从顶端开始（换页后相当于窗口自动滚动到最顶部）
        private static void SetScrollHeight(ScrollRect scroll, float contentHeight, bool keepPosition = false)
        {
            if (scroll == null || scroll.content == null) return;
            var c = scroll.content;
            // Negative heights are floored at zero.
            c.sizeDelta = new Vector2(0f, Mathf.Max(0f, contentHeight));
            var viewH = scroll.viewport != null ? scroll.viewport.rect.height : 0f;
            // The 0.5px tolerance keeps the scrollbar hidden when the content only matches the
            // viewport height up to rounding. Example: ten page rows give 354px against a left
            // viewport of 542px, so no scrollbar is shown.
            bool needScroll = contentHeight > viewH + 0.5f;
            if (scroll.verticalScrollbar != null) scroll.verticalScrollbar.gameObject.SetActive(needScroll);   // 内容放得下就隐藏滚动条
            // Unless the caller asks to keep the position, the content snaps back so the first row
            // is at the top.
            if (!keepPosition) c.anchoredPosition = new Vector2(c.anchoredPosition.x, 0f);
        }

        // ---- 首屏 -----------------------------------------------------------

        private void ShowIntro()
        {
            _phase = Phase.Intro;
            _title.text = SolviZoPlugin.ModName;
            _intro.text = "本向导用于快速配置「sysavex：便捷工艺」的功能与数值。　作者：sysavex　·　交流群：123456789";
            _progress.text = "设置向导";
            // This clears both panes and resets the navigation registry, so the left page rows get
            // indices 0 to N-1 again.
            ClearLists();
            _rightTitle.text = "怎么用";
            _footer.text = "";

            // No page is highlighted here, because BuildPageList only marks the current page
            // outside the Intro phase.
            BuildPageList();   // 左列：可点击的板块列表
            // The count is taken before the buttons so the manage button's label reflects the
            // current values.
            int enabled = CountEnabled();

            // Sections sit 92px apart; a heading plus three 21px lines needs at most 26 + 63 =
            // 89px.
            RightSection(0f, "功能概览", new[] { "覆盖材料拉取、堆叠与重量、容器与背包扩容、连锁挖矿、技能与死亡损失、",
                                                 "掉落物清理、食物与增益时长、随行传送等数十项功能。" });
            RightSection(-92f, "使用流程", new[] { "左边点一个板块，右边就能勾选该板块的功能，并在下方直接调数值。",
                                                   "勾选状态按你当前的配置显示，没碰过的功能不会被改动。" });
            RightSection(-184f, "保存与生效", new[] { "改动写入 BepInEx/config 下的 lanbefen_BianJieGongYi.cfg，", "与按 F1 打开配置管理器改的是同一个文件。", "手柄：左右切栏，上下移动，A / B 确认，返回键保存并退出。" });

            ShowIntroButtons(enabled);
            // There is nothing before the intro, so Prev is hidden.
            _prev.gameObject.SetActive(false);
            _next.gameObject.SetActive(true); _next.interactable = true;
            _nextText.text = "开始配置";
        }

        // 首屏右侧的两颗入口按钮
        private void ShowIntroButtons(int enabled)
        {
            // The two 47px entry buttons sit at -292 and -342, 3px apart; registering them after
            // the page rows makes them the right-pane entries in navigation.
            MakeRightButton(-292f, "开始配置功能", () => ShowPage(_pageIndex, true));
            // Entering the manage view always rescans, so it lists exactly what is enabled at that
            // moment.
            MakeRightButton(-342f, enabled > 0 ? $"只管理已开启的功能（{enabled} 项）" : "管理已开启的功能（当前没有开启任何功能）", () => ShowManage(true));
        }

        private int CountEnabled()
        {
            int n = 0;
            // Items are counted across every page, checking each one live through Get.
            foreach (var pg in _pages) foreach (var it in pg.Items) if (it.Get()) n++;
            return n;
        }

        // 右侧一段纯文字（不占用 _selectable）
        private void RightSection(float y, string title, params string[] lines)
        {
            // Plain text is never registered, so gamepad navigation skips it.
            var head = Label(_rightList, "Head", title, 17, AccentColor, TextAnchor.MiddleLeft);
            Place(Rect(head.gameObject), 0f, y, RightViewW, 24f);
            float cy = y - 26f;
            foreach (var l in lines)
            {
                var t = Label(_rightList, "Body", l, 14, GrayText, TextAnchor.UpperLeft);
                Place(Rect(t.gameObject), 0f, cy, RightViewW, 22f);
                // Each body line advances 21px within its 22px label.
                cy -= 21f;
            }
        }

        private void MakeRightButton(float y, string text, Action onClick)
        {
            var btn = MakeButton(_rightList, text, 0f, y, RightRowW, RowH, onClick);
            // Registration order sets the navigation order, so right-pane buttons must be added
            // after the left rows.
            RegisterSelectable(btn.gameObject, onClick);
        }

        // ---- 板块列表（左栏）-----------------------------------------------

        // 左栏：每个板块一行，点了切到对应板块；当前板块高亮，已开启项数写在标题后
        private void BuildPageList()
        {
            // Only the left pane's objects are cleared here; callers clear the registry first so
            // that these rows take the lowest indices.
            ClearLeft();
            _leftRowCount = 0;
            float cy = 0f;
            for (int i = 0; i < _pages.Count; i++)
            {
                var pg = _pages[i];
                int on = CountEnabledIn(pg);
                // In the Intro phase no row is marked, even though _pageIndex is 0.
                bool current = _phase != Phase.Intro && i == _pageIndex;
                var title = on > 0 ? $"{pg.Title}　({on})" : pg.Title;
                // A per-iteration copy, because the for-loop variable i is a single variable that
                // every lambda would otherwise share.
                int idx = i;
                MakeListRow(_leftList, LeftRowW, RowHName, cy, current ? PageActiveColor : RowOffColor, title, null, AccentColor, () => ShowPage(idx, true));
                _leftRowCount++;
                // Each row advances 36px, so after n rows cy is -36n and the content height comes
                // to 36n - 6 once the trailing gap is dropped.
                cy -= RowHName + RowGap;
            }
            // 除非要求保留位置，否则拉回顶端
            SetScrollHeight(_leftScroll, -cy - RowGap, keepPosition: _keepScroll);
        }

        private int CountEnabledIn(WizardPage page) { int n = 0; foreach (var it in page.Items) if (it.Get()) n++; return n; }

        // ---- 板块内容（右栏）------------------------------------------------

        private void ShowPage(int index, bool resetSelection = false)
        {
            _phase = Phase.Page;
            // Out-of-range indices are clamped to the first or last page.
            _pageIndex = Mathf.Clamp(index, 0, _pages.Count - 1);
            if (resetSelection) _selected = 0;
            RenderCurrent();
        }

        private void RenderCurrent()
        {
            // The finally block makes sure a one-shot _keepScroll is consumed even if building the
            // view throws.
            try
            {
                RenderCurrentCore();
            }
            finally
            {
                _keepScroll = false;
            }
        }

        private void RenderCurrentCore()
        {
            if (_phase == Phase.Intro)
            {
                // The whole intro is rebuilt, so its entry buttons stay registered and show the new count.
                ShowIntro();
                return;
            }
            // Every other phase renders as a page.
            if (_phase == Phase.Manage) { RenderManage(); return; }
            RenderPage();
        }

        private void RenderPage()
        {
            var page = _pages[_pageIndex];
            int n = page.Items.Count;
            _title.text = SolviZoPlugin.ModName;
            _intro.text = page.Intro;
            // The progress text shows the page as 1-based, together with how many of its items are
            // enabled.
            _progress.text = $"第 {_pageIndex + 1} / {_pages.Count} 个板块　·　{CountEnabledIn(page)} 项已开启";
            _rightTitle.text = page.Title;
            ClearRight();
            // ClearRight has already emptied the registry, so the page rows are registered before
            // any right-pane row, which keeps FocusOnLeft correct.
            BuildPageList();   // 左侧板块列表常驻

            var visibleLevels = new List<WizardLevel>();
            // Levels are filtered through When on every render, so toggling an item can show or
            // hide sliders right after the redraw.
            foreach (var l in page.Levels) if (l.When()) visibleLevels.Add(l);

            // 上半段：本板块条目
            float y = 0f;
            // Each MakeRow returns the y just below its row, so rows stack without overlap.
            for (int i = 0; i < n; i++) y = MakeRow(page.Items[i], y);
            if (n == 0)
            {
                var empty = Label(_rightList, "Empty", "本板块没有可勾选的条目。", 15, GrayText, TextAnchor.MiddleLeft);
                Place(Rect(empty.gameObject), 0f, 0f, RightViewW, 24f);
                // An empty page still moves y down so the slider section starts below the notice.
                y -= 53f;
            }

            if (visibleLevels.Count > 0)
            {
                // The slider section starts 8px below the last item row, under a heading 30px
                // tall.
                float levelY = y - 8f;
                var headLabel = Label(_rightList, "LevelHead", "数值调整", 16, AccentColor, TextAnchor.MiddleLeft);
                Place(Rect(headLabel.gameObject), 0f, levelY, RightViewW, 24f);
                levelY -= RowHName;
                // Slider rows are registered after every item row, which keeps them contiguous
                // from _sliderIndexBase.
                foreach (var lv in visibleLevels) { MakeLevelRow(lv, levelY); levelY -= LevelH; }
                y = levelY;
            }

            // 底部按钮行单独放在视口外，所以内容到底就结束
            SetScrollHeight(_rightScroll, -y - RowGap, keepPosition: _keepScroll);

            // Prev is hidden on the first page because there is nothing before it.
            _prev.gameObject.SetActive(_pageIndex > 0); _prev.interactable = _pageIndex > 0; _prevText.text = "上一个板块";
            _next.gameObject.SetActive(true);
            // On the last page, Next becomes save-and-close, matching ShowNext.
            _nextText.text = _pageIndex == _pages.Count - 1 ? "完成并保存" : "下一个板块";
            _footer.text = "左边点板块切换　·　右边点条目开关　·　内容多时可拖动右侧滚动条";
        }

        private void MakeSlider(WizardLevel level, Text valueLabel, float current, float y, float width)
        {
            var sliderGo = Make(_rightList, "Slider");
            Place(Rect(sliderGo), 0f, y, width, SliderH);
            var s = sliderGo.AddComponent<Slider>();

            // 轨道与填充条上下各收进 7px
            var trackRt = Rect(Box(sliderGo.transform, "Track", TrackColor).gameObject);
            // The track and the fill area use the same inset, so the orange fill lines up exactly
            // with the 6px track.
            Stretch(trackRt, 0f, (SliderH - SliderTrackH) / 2f, 0f, (SliderH - SliderTrackH) / 2f);

            var fillAreaRt = Rect(Make(sliderGo.transform, "Fill Area"));
            Stretch(fillAreaRt, 0f, (SliderH - SliderTrackH) / 2f, 0f, (SliderH - SliderTrackH) / 2f);
            var fillRt = Rect(Box(fillAreaRt.transform, "Fill", VanillaUi.VanillaOrange).gameObject);
            Stretch(fillRt, 0f, 0f, 0f, 0f);

            // 把手滑动区两端各缩进半个把手宽
            var handleAreaRt = Rect(Make(sliderGo.transform, "Handle Slide Area"));
            // Insetting the handle area by half a handle width keeps the handle from overhanging
            // the track ends at min and max.
            Stretch(handleAreaRt, SliderHandleW / 2, (SliderH - SliderTrackH) / 2f, SliderHandleW / 2, (SliderH - SliderTrackH) / 2f);
            var handleRt = Rect(Box(handleAreaRt.transform, "Handle", HandleColor).gameObject);
            handleRt.sizeDelta = new Vector2(SliderHandleW, 0f);

            s.fillRect = fillRt;
            s.handleRect = handleRt;
            // With no transition, the handle and track keep their colours while hovered or
            // pressed.
            s.transition = Selectable.Transition.None;

            s.direction = Slider.Direction.LeftToRight;
            // Levels with zero digits snap to integers.
            s.wholeNumbers = level.Digits == 0;
            // Min and max are set before value because Slider clamps value to its current range,
            // which is 0 to 1 by default.
            s.minValue = level.Min; s.maxValue = level.Max; s.value = current;
            VanillaUi.ApplySliderStyle(s, SliderHandleW, SliderHandleH);
            // last holds the last rounded value written. The listener skips Set while a drag stays
            // within the same step, and because it is added after value is assigned, building the
            // slider writes nothing back.
            float last = Round(current, level.Digits);
            s.onValueChanged.AddListener(v =>
            {
                // Example: with one digit, a raw 2.34 becomes 2.3 for both the label and the
                // stored value.
                float actual = Round(v, level.Digits);
                valueLabel.text = FormatValue(level, actual);
                if (actual == last) return;
                last = actual;
                level.Set(actual);
            });
            // Added in the same order as the slider rows are registered, so registry offset and
            // list index match.
            _sliders.Add(s); _sliderLevels.Add(level);
        }

        // 滑块获得焦点时，方向键按「最小变化量」移动
        private void NudgeSlider(int direction)
        {
            if (_sliders.Count == 0) return;
            // Maps the selection to a slider index, clamped into range; a selection above the
            // slider block falls back to slider 0.
            int sliderIndex = _selected >= _sliderIndexBase ? Mathf.Clamp(_selected - _sliderIndexBase, 0, _sliders.Count - 1) : 0;
            var s = _sliders[sliderIndex]; var level = _sliderLevels[sliderIndex];
            // Integer levels move by 1. Others move by the larger of a per-digit minimum and 1/50
            // of the range: 0 to 10 with one digit steps 0.2, and 0 to 1 with two digits steps
            // 0.02.
            float step = level.Digits == 0 ? 1f : Mathf.Max(level.Digits == 1 ? 0.1f : 0.01f, (level.Max - level.Min) / 50f);
            float v = Mathf.Clamp(s.value + step * direction, level.Min, level.Max);
            // Assigning value fires the slider's onValueChanged, so the listener in MakeSlider
            // updates the label and writes the level.
            s.value = Round(v, level.Digits);
        }

        private static float Round(float value, int digits)
        {
            // Example: Round(3.14159, 2) scales to 314.159, rounds to 314 and returns 3.14.
            var k = Mathf.Pow(10f, digits);
            return Mathf.Round(value * k) / k;
        }

        /// <summary>
        /// The value is printed with exactly Digits decimals, followed by the level's unit text as
        /// given.
        /// </summary>
        private static string FormatValue(WizardLevel level, float value) => value.ToString("F" + level.Digits) + level.Unit;

        // 一行数值（名字 / 当前值 / 下面一根滑块）
        private void MakeLevelRow(WizardLevel level, float y)
        {
            // Clamping keeps a stored value outside the slider's range from being shown beyond the
            // track ends.
            float current = Mathf.Clamp(level.Get(), level.Min, level.Max);
            var name = Label(_rightList, "LevelName", level.Title, 14, GrayText, TextAnchor.MiddleLeft);
            // The name takes the left 319px and the right-aligned value label takes the remaining
            // 261px of the row.
            Place(Rect(name.gameObject), 0f, y, 319f, 20f);
            var valueLabel = Label(_rightList, "LevelValue", FormatValue(level, current), 15, BrightText, TextAnchor.MiddleRight);
            Place(Rect(valueLabel.gameObject), 319f, y, RightViewW - 319f, 20f);
            // The first slider row of a render records its registry index; the slider rows that
            // follow are then registered consecutively.
            if (_sliders.Count == 0) _sliderIndexBase = _selectable.Count;
            MakeSlider(level, valueLabel, current, y - 22f, RightViewW);
            // 滑块行点了不做事（左右键移动滑块），只登记给手柄导航描边
            _selectable.Add(() => { }); _rows.Add(name.gameObject);
            // The name label gets the selection outline, because the slider itself is not a
            // registered row.
            var hl = name.gameObject.AddComponent<Outline>();
            hl.effectColor = AccentColor;
            hl.effectDistance = new Vector2(2f, -2f);
            // Outlines start disabled; RefreshSelectionHighlight turns on only the selected one.
            hl.enabled = false;
        }

        // 点「管理已开启的功能」时截出来的条目表：关掉的项留在原位而不是从表里删掉
        private void ShowManage(bool rescan = true)
        {
            _phase = Phase.Manage;
            // Passing rescan as false reuses the earlier snapshot, so items switched off since
            // entry keep their place.
            if (_manageItems == null || rescan)
            {
                _manageItems = new List<WizardItem>();
                // Only items that are enabled at this moment are captured, in page order.
                foreach (var pg in _pages) foreach (var it in pg.Items) if (it.Get()) _manageItems.Add(it);
            }
            RenderCurrent();
        }

        private void RenderManage()
        {
            int n = _manageItems.Count;
            int enabled = CountEnabled();
            _title.text = SolviZoPlugin.ModName;
            // The message text depends on whether anything was captured; the counts use the live
            // enabled total.
            _intro.text = n == 0 ? "当前没有任何功能处于开启状态。可以回到「开始配置」逐板块勾选。"
                                 : "这里只列出进入本页时已开启的功能，点一下即可开 / 关；关掉的项会留在原位（勾选符号变空）。";
            _progress.text = n == 0 ? "" : $"已开启 {enabled} 项";
            _rightTitle.text = "已开启的功能";
            ClearRight();
            // In this view the left pane lists the captured items instead of the pages.
            ClearLeft();
            // Item rows are registered first after ClearRight, so _leftRowCount marks them as the
            // left pane for navigation.
            _leftRowCount = 0;

            float cy = 0f;
            for (int i = 0; i < n; i++)
            {
                var item = _manageItems[i];
                bool on = item.Get();
                // A tap flips the item, keeps the scroll offset and redraws without rescanning;
                // item is declared inside the loop, so each lambda captures its own.
                MakeListRow(_leftList, LeftRowW, RowHName, cy, on ? RowOnColor : RowOffColor, (on ? "● " : "○ ") + item.Label, null, on ? AccentColor : GrayText,
                    () => { item.Set(!item.Get()); _keepScroll = true; ShowManage(false); });
                _leftRowCount++;
                cy -= RowHName + RowGap;
            }

            // The left content height is computed the same way as in BuildPageList: 36 per row
            // minus the trailing gap.
            SetScrollHeight(_leftScroll, -cy - RowGap, keepPosition: _keepScroll);

            RightSection(0f, "说明", new[] { "左栏点一下即可开 / 关这一项。", "这里的条目是按你进入本页时的状态筛出来的，", "所以关掉之后它仍留在原位，方便反悔或对比。" });
            // The buttons start at -110, below the three-line section that ends near -89.
            MakeRightButton(-110f, "返回功能配置", () => ShowPage(_pageIndex, true));
            MakeRightButton(-160f, "保存并退出", ApplyAndClose);

            _prev.gameObject.SetActive(false);
            _next.gameObject.SetActive(true);
            // Next returns to the page view at _pageIndex, as ShowNext does in this phase.
            _nextText.text = "返回功能配置";
            _footer.text = n == 0 ? "" : $"共 {n} 项已开启　·　内容多时可拖动右侧滚动条";
        }

        // 一行条目：名字（带勾选符号或当前状态）+ 说明，点击切换开关
        private float MakeRow(WizardItem item, float y)
        {
            bool on = item.Get();
            var hint = item.Hint;
            // A remembered value is appended to the hint only while the item is off, and only if
            // it provides the optional HasRememberedValue delegate.
            if (!on && item.HasRememberedValue != null && item.HasRememberedValue())
            {
                float remembered = item.RememberedValue();
                // Whole values print without decimals and others with up to two: 3.0 shows as "3"
                // and 2.5 as "2.5".
                var shownValue = Mathf.Approximately(remembered, Mathf.Round(remembered)) ? Mathf.RoundToInt(remembered).ToString() : remembered.ToString("0.##");
                hint = hint + "　（已记住 " + shownValue + "）";
            }
            // Items with a CurrentState delegate show that text instead of a check mark and use
            // the highlight colours.
            bool dynamic = item.CurrentState != null; var state = dynamic ? item.CurrentState() : null;
            // A tap flips the item and redraws the current view in place, keeping the scroll
            // offset.
            var onTap = new Action(() => { item.Set(!item.Get()); _keepScroll = true; RenderCurrent(); });
            var mainText = dynamic ? $"▸ {item.Label}：{state}" : (on ? "● " : "○ ") + item.Label;
            // The height comes from the same estimates MakeListRow uses for layout, so the title
            // and hint fit the row.
            float rowH = RowHeightFor(mainText, hint, RightRowW);
            MakeListRow(_rightList, RightRowW, rowH, y, dynamic ? PageActiveColor : on ? RowOnColor : RowOffColor, mainText, hint, dynamic ? BrightText : on ? BrightText : GrayText, onTap);
            // Returns the top y for the next row.
            return y - rowH - RowGap;
        }

        // 可点的列表行：底色按钮 + 标题 + 可选的说明，并登记给手柄导航
        private void MakeListRow(RectTransform parent, float width, float height, float y, Color bgColor, string main, string sub, Color mainColor, Action onClick)
        {
            var bg = Box(parent, "Row", bgColor);
            Place(Rect(bg.gameObject), 0f, y, width, height);
            var btn = bg.gameObject.AddComponent<Button>();
            // The row's own background Image is the button's target graphic.
            btn.targetGraphic = bg;
            btn.onClick.AddListener(() => onClick());
            // When the style call returns true, a non-raycast overlay in the row colour is
            // stretched over the background; clicks still reach the button underneath.
            if (VanillaUi.ApplyButtonStyle(btn, 16))
            {
                var state = Box(bg.transform, "State", bgColor);
                Stretch(Rect(state.gameObject), 0f, 0f, 0f, 0f);
                state.raycastTarget = false;
            }

            var nameW = NameWidthFor(main, width);
            var nameH = NameBlockH(main, width);
            var name = Label(bg.transform, "Name", main, 16, mainColor, TextAnchor.MiddleLeft);
            // The title is inset 12px from the left and RowPadTop from the top, using the same
            // width and height estimates as the row height.
            Place(Rect(name.gameObject), 12f, -RowPadTop, nameW, nameH);
            if (!string.IsNullOrEmpty(sub))
            {
                var hintTop = HintTopFor(main, width);
                // Example: a 47px row with a one-line title gives a hint top of -28 and a height
                // of 47 - 28 - 4 = 15, which is one hint line.
                var hintH = height + hintTop - RowPadBottom;
                var hintLabel = Label(bg.transform, "Hint", sub, 12, HintColor, TextAnchor.UpperLeft);
                Place(Rect(hintLabel.gameObject), 12f, hintTop, width - 24f, hintH);
            }
            // Every list row is registered, so its position in the registry follows build order.
            RegisterRow(bg.gameObject, onClick);
        }

        // 独立按钮的登记：注册 + 高亮描边（当前选中的项会亮）
        private void RegisterSelectable(GameObject go, Action onClick)
        {
            // The Outline added here is the one RefreshSelectionHighlight finds with GetComponent
            // and toggles.
            _selectable.Add(onClick);
            _rows.Add(go);
            var hl = go.AddComponent<Outline>();
            hl.effectColor = AccentColor;
            hl.effectDistance = new Vector2(2f, -2f);
            hl.enabled = false;
        }

        // 可点行的登记：注册 + 高亮描边（当前选中的项会亮）
        private void RegisterRow(GameObject go, Action onClick)
        {
            // This does the same registration as RegisterSelectable, for rows built by
            // MakeListRow.
            _selectable.Add(onClick);
            _rows.Add(go);
            var hl = go.AddComponent<Outline>();
            hl.effectColor = AccentColor;
            hl.effectDistance = new Vector2(2f, -2f);
            hl.enabled = false;
        }

        // ---- 换页 -----------------------------------------------------------

        private void ShowPrev() { if (_phase == Phase.Page && _pageIndex > 0) ShowPage(_pageIndex - 1, true); }
        /// <summary>
        /// From Intro, Next opens the first page; from Manage, it returns to the remembered page;
        /// on a page, it advances, or saves and closes on the last one.
        /// </summary>
        private void ShowNext()
        {
            if (_phase == Phase.Intro) { ShowPage(0, true); return; }
            if (_phase == Phase.Manage)
            {
                // 「管理已开启的功能」这一级：回到配置
                ShowPage(_pageIndex, true);
                return;
            }
            if (_phase == Phase.Page)
            {
                if (_pageIndex >= _pages.Count - 1) { ApplyAndClose(); return; }   // 最后一页：直接保存并关闭
                ShowPage(_pageIndex + 1, true);
            }
        }

        // ---- 落盘 -----------------------------------------------------------

        private void ApplyAndClose()
        {
            // Values were already written to the entries while editing; this persists them to the
            // config file.
            SolviZoPlugin.CfgFile.Save();
            SolviZoPlugin.Log.LogInfo("设置向导已把改动写入配置文件");
            // Destroying the object runs OnDestroy, which frees the single-instance guard.
            Destroy(gameObject);
        }

        // 「取消」：把本次向导里的所有改动（条目 + 数值）原样写回磁盘。
        private void CancelAndClose()
        {
            try
            {
                // The snapshot is restored before saving, so the file ends up with the values it
                // had before the wizard opened.
                WizardQuestions.Restore(_original);
                SolviZoPlugin.CfgFile.Save();
                SolviZoPlugin.Log.LogInfo("设置向导已取消：所有改动已还原为打开向导前的值");
            }
            catch (Exception err)
            {
                SolviZoPlugin.Log.LogError($"设置向导取消时回滚出错（向导仍会关闭）：{err}");
            }
            // The wizard closes even if restoring fails.
            Destroy(gameObject);
        }

        private void ResetToDefaults()
        {
            try
            {
                // The defaults are only written to the entries here; the file changes on a later
                // save.
                WizardQuestions.ResetToDefaults();
                SolviZoPlugin.Log.LogInfo("设置向导已重置为默认值（尚未写盘，需按「保存并关闭」）");
            }
            catch (Exception err) { SolviZoPlugin.Log.LogError($"设置向导重置时出错：{err}"); }
            _keepScroll = true;   // 重绘时保持滚动位置
            // The redraw makes rows and sliders show the reset values.
            RenderCurrent();
        }

        // ---- 退出 -----------------------------------------------------------

        private void Update()
        {
            // Escape saves and closes rather than cancelling.
            if (ZInput.GetKeyDown(KeyCode.Escape, true))
            {
                ApplyAndClose();
                return;
            }
            // The navigation result is not used here.
            HandleNavigation();
        }

        /// <summary>
        /// Inputs are checked in a fixed order, and only the first one that matches is handled in a
        /// frame.
        /// </summary>
        private bool HandleNavigation()
        {
            // Tab / LB / RB：左右栏切换
            if (ZInput.GetKeyDown(KeyCode.Tab, false) || ZInput.GetButtonDown("JoyLBumper") || ZInput.GetButtonDown("JoyRBumper"))
            {
                TogglePane();
                return true;
            }

            if (ZInput.GetButtonDown("JoyDPadLeft") || ZInput.GetButtonDown("JoyLStickLeft") ||
                ZInput.GetButtonDown("JoyDPadRight") || ZInput.GetButtonDown("JoyLStickRight"))
            {
                // Right on the D-pad or stick means +1; left means -1.
                int dir = (ZInput.GetButtonDown("JoyDPadRight") || ZInput.GetButtonDown("JoyLStickRight")) ? 1 : -1;
                // On the left pane, left and right step between pages; on a slider row they nudge
                // its value; on other right-pane rows in a page they act as Prev and Next.
                if (FocusOnLeft())
                    SelectPageBy(dir);              // 左栏：在板块之间按顺序跳
                else if (IsOnSliderRow())
                    NudgeSlider(dir);               // 滑块条目：调数值
                else if (_phase == Phase.Page)
                { if (dir > 0) ShowNext(); else ShowPrev(); }   // 右栏：普通条目左右键 = 上 / 下一页
                return true;
            }
            // Down and up move the selection and wrap around the registry.
            if (ZInput.GetButtonDown("JoyDPadDown") || ZInput.GetButtonDown("JoyLStickDown")) { MoveSelection(1); return true; }
            if (ZInput.GetButtonDown("JoyDPadUp") || ZInput.GetButtonDown("JoyLStickUp")) { MoveSelection(-1); return true; }
            // A, B, Return and keypad Enter all run the selected row's action.
            if (ZInput.GetButtonDown("JoyButtonA") || ZInput.GetButtonDown("JoyButtonB") || ZInput.GetKeyDown(KeyCode.Return, false) || ZInput.GetKeyDown(KeyCode.KeypadEnter, false)) { ActivateSelection(); return true; }
            return false;
        }

        // 左栏的左右键：板块页里跳到相邻板块；管理页里只重绘
        private void SelectPageBy(int dir)
        {
            // In a page, the target is one page over, ignored at either end; in Intro, nothing
            // happens.
            if (_phase == Phase.Page)
            {
                int target = _pageIndex + dir;
                if (target >= 0 && target < _pages.Count && target != _pageIndex) ShowPage(target, true);
                return;
            }
            if (_phase == Phase.Manage)
            {
                // In the manage view, this only redraws using the existing snapshot.
                ShowManage(false);
            }
        }

        /// <summary>
        /// Left-pane rows always take the first _leftRowCount registry slots.
        /// </summary>
        private bool FocusOnLeft() => _selected < _leftRowCount;
        /// <summary>
        /// Slider rows form the tail of the registry, starting at _sliderIndexBase.
        /// </summary>
        private bool IsOnSliderRow() => _sliders.Count > 0 && !FocusOnLeft() && _selected >= _sliderIndexBase;

        // 换栏：左栏 → 右栏第一项，右栏 → 左栏第一项
        private void TogglePane()
        {
            // With nothing registered, there is nothing to move between.
            if (_selectable.Count == 0) return;
            if (FocusOnLeft())
            { if (_leftRowCount < _selectable.Count) _selected = _leftRowCount; }    // 右栏第一项
            else
            { _selected = 0; }   // 左栏第一项
            // Focus jumps to the first right row, or back to index 0; if the right pane is empty,
            // the selection stays where it is.
            RefreshSelectionHighlight();
        }

        private void MoveSelection(int delta)
        {
            int n = _selectable.Count;
            if (n == 0) return;
            // The double modulo wraps negative values: with 5 entries, moving up from 0 gives ((-1
            // % 5) + 5) % 5 = 4.
            _selected = ((_selected + delta) % n + n) % n;
            RefreshSelectionHighlight();
        }

        private void ActivateSelection()
        {
            // When nothing is registered, activate behaves like Next.
            if (_selectable.Count == 0) { ShowNext(); return; }
            // The index is clamped so a stale selection cannot run past the registry.
            _selectable[Mathf.Clamp(_selected, 0, _selectable.Count - 1)]();
        }

        // ---- 手柄导航：高亮（当前项亮一个描边）

        private void RefreshSelectionHighlight()
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                // Null entries are skipped; every other row shows its outline only when its index
                // equals _selected.
                if (_rows[i] == null) continue;
                var hl = _rows[i].GetComponent<Outline>();
                if (hl != null) hl.enabled = i == _selected;
            }
        }

        private void OnDestroy()
        {
            // This clears the guards so that Open can build a new wizard, and releases the static
            // reference unless another instance has taken it.
            Opened = false;
            if (_active == this) _active = null;
        }

        // ---- 绘图小工具 ------------------------------------------------------

        private static Font GetFont()
        {
            // The font is created once from the first installed OS font in the list, at size 16;
            // each label sets its own fontSize.
            if (_font == null) _font = Font.CreateDynamicFontFromOSFont(new[] { "Microsoft YaHei", "微软雅黑", "SimHei", "Arial" }, 16);
            return _font;
        }

        /// <summary>
        /// The cast holds for everything built by Make, which always adds a RectTransform.
        /// </summary>
        private static RectTransform Rect(GameObject go) => (RectTransform)go.transform;

        private static GameObject Make(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false to SetParent keeps the child's local layout values instead of
            // preserving its world position.
            go.transform.SetParent(parent, false);
            return go;
        }

        private static Image Box(Transform parent, string name, Color color)
        {
            var img = Make(parent, name).AddComponent<Image>();
            img.color = color;
            return img;
        }

        private static Text Label(Transform parent, string name, string text, int size, Color color, TextAnchor anchor)
        {
            var t = Make(parent, name).AddComponent<Text>();
            t.font = GetFont(); t.text = text; t.fontSize = size; t.color = color; t.alignment = anchor;
            // Text wraps horizontally and is cut off at the rect's bottom, so the row height
            // estimates decide what stays visible.
            t.horizontalOverflow = HorizontalWrapMode.Wrap; t.verticalOverflow = VerticalWrapMode.Truncate;
            return t;
        }

        // 单行文本，不换行
        private static Text LabelNoWrap(Transform parent, string name, string text, int size, Color color, TextAnchor anchor)
        {
            var t = Label(parent, name, text, size, color, anchor);
            // The progress label lets text run past its rect rather than wrapping or truncating.
            t.horizontalOverflow = HorizontalWrapMode.Overflow; t.verticalOverflow = VerticalWrapMode.Overflow;
            return t;
        }

        private static Button MakeButton(Transform parent, string text, float x, float y, float w, float h, Action onClick)
        {
            var img = Box(parent, "Button", ButtonColor);
            Place(Rect(img.gameObject), x, y, w, h);
            var btn = img.gameObject.AddComponent<Button>();
            btn.targetGraphic = img;
            btn.onClick.AddListener(() => onClick());
            var lbl = Label(img.transform, "Text", text, 16, BrightText, TextAnchor.MiddleCenter);
            // The button label fills the button, inset 4px horizontally and 2px vertically.
            Stretch(Rect(lbl.gameObject), 4f, 2f, 4f, 2f);
            VanillaUi.ApplyButtonStyle(btn, 16);
            return btn;
        }

        private static void Stretch(RectTransform rt, float left, float bottom, float right, float top)
        {
            // Stretch anchors all four corners and sets inset margins. Example: Stretch(rt, 8, 8,
            // 28, 8) gives offsetMin (8, 8) and offsetMax (-28, -8).
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(-right, -top);
        }

        private static void Place(RectTransform rt, float x, float y, float w, float h)
        {
            // Top-left anchor and pivot make x and y offsets from the parent's top-left corner,
            // with y negative going down.
            rt.anchorMin = new Vector2(0f, 1f); rt.anchorMax = new Vector2(0f, 1f); rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(w, h);
        }

        private static void ClearPane(RectTransform pane)
        {
            if (pane == null) return;
            // This destroys every child object of the pane; the pane itself stays.
            for (int i = pane.childCount - 1; i >= 0; i--) Destroy(pane.GetChild(i).gameObject);
        }

        private void ClearLeft() => ClearPane(_leftList);
        /// <summary>
        /// The navigation registry and slider lists belong to a single render, so they are reset
        /// together with the right pane and the selection returns to index 0.
        /// </summary>
        private void ClearRight()
        {
            ClearPane(_rightList);
            _selectable.Clear(); _rows.Clear(); _sliders.Clear(); _sliderLevels.Clear(); _sliderIndexBase = 0; _selected = 0;
        }

        /// <summary>
        /// This resets everything a render builds, including the left-pane row count.
        /// </summary>
        private void ClearLists()
        {
            ClearLeft();
            ClearRight();
            _leftRowCount = 0;
        }
    }
}
