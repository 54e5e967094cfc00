/*
 * Drives the plugin's screens inside the shared test host by building UI objects, setting config
 * entries, setting mouse and key input and stepping frames, then checking what the plugin drew,
 * selected or saved. The tests fall into three groups: the settings wizard opened from a menu
 * built here, the HUD clock read back from recorded GUI draws, and the build menu under an
 * equipped hammer. Keeping wraps each body so the config entries it touches get their earlier
 * values back even when an assertion throws. The disposable MainMenu and Hammer helpers undo their
 * scene changes at the end of each using block.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static SolviZo.Tests.TestHost;

namespace SolviZo.Tests
{
    public class ScreensTests
    {
        /// <summary>
        /// Every test instance calls Ensure, but only the first call boots the host, so all tests
        /// share one loaded plugin and world.
        /// </summary>
        public ScreensTests() => TestHost.Ensure();

        private static string CfgPath => Path.Combine(TestHost.ConfigPath, "lanbefen_BianJieGongYi.cfg");
        private static Hud Hud => Hud.instance;

        /// <summary>
        /// Returns the world-space midpoint from the bottom-left (corner 0) and top-right (corner
        /// 2) corners, and tests put the mouse there to hit a control. The cast throws for a plain
        /// Transform.
        /// </summary>
        private static Vector3 Center(Transform t)
        {
            var corners = new Vector3[4];
            ((RectTransform)t).GetWorldCorners(corners);
            return (corners[0] + corners[2]) * 0.5f;
        }

        /// <summary>
        /// A RectTransform is prepended to the requested components, so the cast on return always
        /// succeeds. SetParent with false keeps the local layout rather than the world position,
        /// and a null parent leaves the object at the scene root.
        /// </summary>
        private static RectTransform UiObject(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        // 跑完把这些设置放回原值
        private static void Keeping(Action body, params ConfigEntryBase[] entries)
        {
            // Values are captured in argument order and written back in the same order in finally,
            // so a failing assertion inside body still restores them.
            object[] before = entries.Select(e => e.BoxedValue).ToArray();
            try { body(); }
            finally { for (int i = 0; i < entries.Length; i++) entries[i].BoxedValue = before[i]; }
        }

        /// <summary>
        /// Reads the saved line of a key from the cfg file on disk. Single throws if the key is
        /// missing or appears twice, which fails the test as well.
        /// </summary>
        private static string Saved(string key) => File.ReadAllLines(CfgPath).Single(l => l.StartsWith(key + " = "));
        /// <summary>
        /// Looks only at log lines written after index from, so output from earlier steps or tests
        /// can't satisfy the check.
        /// </summary>
        private static bool Logged(int from, string text) => GameHost.LogLines.Skip(from).Any(l => l.Contains(text));

        // ---- 设置向导 ----

        // 主菜单：铺满屏幕的画布上的 FejdStartup，菜单列表里「开始游戏」「退出」两个按钮；场景载入时 Awake
        private sealed class MainMenu : IDisposable
        {
            /// <summary>
            /// Root is the canvas sized to the whole screen, and everything else hangs under it, so
            /// Dispose removes the whole menu at once.
            /// </summary>
            internal readonly RectTransform Root = UiObject("Menu", null, typeof(Canvas));
            internal readonly RectTransform List;
            /// <summary>
            /// Counts clicks on the start button, which shows whether a key or mouse press got
            /// through to the menu instead of the wizard.
            /// </summary>
            internal int StartClicks;

            internal MainMenu()
            {
                // The root stays inactive until the FejdStartup fields are filled in, because
                // Unity delays Awake for a component added to an inactive object until that object
                // is activated.
                Root.gameObject.SetActive(false);
                (Root.pivot, Root.sizeDelta) = (Vector2.zero, new Vector2(Screen.width, Screen.height));
                // MenuList sits under a MainMenu object; that parent becomes m_mainMenu, and the
                // list becomes the private m_menuList, which is set through reflection.
                List = UiObject("MenuList", UiObject("MainMenu", Root));
                // Builds two buttons 48 apart vertically, each 200 by 40, with a Text child
                // holding the label; Find later looks them up by that name.
                foreach ((string text, float y) in new[] { ("开始游戏", 0f), ("退出", -48f) })
                {
                    RectTransform button = UiObject(text, List, typeof(Image), typeof(Button));
                    (button.sizeDelta, button.anchoredPosition) = (new Vector2(200f, 40f), new Vector2(0f, y));
                    UiObject("Text", button, typeof(Text)).GetComponent<Text>().text = text;
                }
                List.Find("开始游戏").GetComponent<Button>().onClick.AddListener(() => StartClicks++);
                var startup = Root.gameObject.AddComponent<FejdStartup>();
                startup.m_mainMenu = List.parent.gameObject;
                AccessTools.Field(typeof(FejdStartup), "m_menuList").SetValue(startup, List.gameObject);
                // Activation runs Awake with both fields already set; the first test then finds
                // VELNEVEX_WizardButton in this list.
                Root.gameObject.SetActive(true);
            }

            /// <summary>
            /// Returns null once the wizard has been closed and destroyed, which is how the tests
            /// check that it closed.
            /// </summary>
            internal GameObject Wizard => Root.Find("VELNEVEX_ConfigWizard")?.gameObject;

            // 玩家用鼠标点主菜单上的向导按钮
            internal GameObject OpenWizard()
            {
                // Clicks through input rather than onClick: the pointer goes to the button centre,
                // Mouse0 goes down for one frame and up for the next, and then the pointer moves
                // to the origin so it hovers nothing in later steps.
                Input.mousePosition = Center(List.Find("VELNEVEX_WizardButton"));
                Press(KeyCode.Mouse0);
                Input.mousePosition = Vector3.zero;
                return Wizard;
            }

            public void Dispose() => Object.Destroy(Root.gameObject);
        }

        // 点向导里以 label 开头的按钮
        private static void Tap(GameObject wizard, string label)
        {
            // Takes the first button whose label starts with the given text, so a prefix such as
            // 「25 - 时钟」 is enough; First throws if nothing matches. onClick is invoked directly,
            // and one frame is run after it.
            wizard.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text.StartsWith(label)).onClick.Invoke();
            GameHost.Frames(1);
        }

        /// <summary>
        /// The font size slider is the only one whose maximum is 72, and Single fails if another
        /// slider shares that maximum.
        /// </summary>
        private static Slider FontSlider(GameObject wizard) => wizard.GetComponentsInChildren<Slider>().Single(s => s.maxValue == 72f);

        [Fact]
        public void WizardFromTheMainMenuHasAPagePerSectionChangesSettingsAtOnceAndSaves()
        {
            using var menu = new MainMenu();
            Keeping(() =>
            {
                // The wizard button's label shows that FejdStartup's Awake put the button into the
                // menu list.
                Assert.Equal("便捷工艺 设置向导", menu.List.Find("VELNEVEX_WizardButton").GetComponentInChildren<Text>().text);
                GameObject wizard = menu.OpenWizard();
                // The mouse click that opens the wizard must not also press the start button.
                Assert.Equal(0, menu.StartClicks);
                Image panel = wizard.transform.Find("Panel").GetComponent<Image>();
                // The panel's sprite and material are checked by name.
                Assert.Equal(("woodpanel_settings", "litpanel"), (panel.sprite.name, panel.material.name));
                Tap(wizard, "开始配置功能");
                // Counts the sections that hold at least one bool entry or int/float ranged entry,
                // the only kinds the wizard edits. The left pane needs exactly one button per such
                // section.
                int sections = SolviZoPlugin.CfgFile.Where(p => p.Value.SettingType == typeof(bool) || p.Value.Description.AcceptableValues is AcceptableValueRange<int> or AcceptableValueRange<float>)
                    .Select(p => p.Key.Section).Distinct().Count();
                Assert.Equal(sections, wizard.transform.Find("Panel/LeftPane/LeftViewport/Content").childCount);
                // 板块多，左栏出现滚动条：上下两端与视口对齐
                Vector3[] bar = new Vector3[4], view = new Vector3[4];
                ((RectTransform)wizard.transform.Find("Panel/LeftPane/LeftScrollbar")).GetWorldCorners(bar);
                ((RectTransform)wizard.transform.Find("Panel/LeftPane/LeftViewport")).GetWorldCorners(view);
                // Corners 0 and 1 are the bottom-left and top-left, so both the lower and upper
                // ends of the scrollbar must equal those of the viewport.
                Assert.Equal((view[0].y, view[1].y), (bar[0].y, bar[1].y));

                // 时钟这页：三个开关各一行，三个带范围的数值各一根滑块（按键与颜色不进向导）
                Tap(wizard, "25 - 时钟");
                Transform right = wizard.transform.Find("Panel/RightPane/RightViewport/Content");
                // Each toggle row is a button labelled with a dot and the entry name; key and
                // colour entries get no row.
                Assert.Equal(new[] { "● 启用时钟", "● 显示时钟", "● 显示天数" }, right.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text));
                Assert.Equal(3, right.GetComponentsInChildren<Slider>().Length);
                Tap(wizard, "● 显示天数");
                // Tapping a row changes the entry immediately, before any save.
                Assert.False(SolviZoPlugin.ShowClockDay.Value);
                FontSlider(wizard).value = 30f;
                // The slider writes through as soon as it changes: a slider value of 30 gives a
                // font size of 30.
                Assert.Equal(30, SolviZoPlugin.ClockFontSize.Value);

                // Notes the current log length so that only the save's own message is searched.
                int lines = GameHost.LogLines.Count;
                Tap(wizard, "保存并关闭");
                Assert.Null(menu.Wizard);
                Assert.True(Logged(lines, "设置向导已把改动写入配置文件"));
                // Both edits reached the cfg file on disk under their keys.
                Assert.Equal(("时钟字号 = 30", "显示天数 = false"), (Saved("时钟字号"), Saved("显示天数")));
            }, SolviZoPlugin.ShowClockDay, SolviZoPlugin.ClockFontSize);
        }

        [Fact]
        public void ResetSetsTheDefaultsInMemoryOnlyAndCancelPutsBackTheValuesFromOpening()
        {
            using var menu = new MainMenu();
            Keeping(() =>
            {
                // Sets a non-default size before opening, so the values captured on opening (40)
                // differ from the default (24).
                SolviZoPlugin.ClockFontSize.Value = 40;
                GameObject wizard = menu.OpenWizard();
                Tap(wizard, "25 - 时钟");
                Tap(wizard, "● 启用时钟");
                Assert.False(SolviZoPlugin.ClockEnabled.Value);

                // Reset changes the in-memory values and the slider to the defaults (enabled true,
                // size 24). The file still says 40, and the wizard stays open.
                Tap(wizard, "重置为默认");
                Assert.Equal((true, 24, 24f), (SolviZoPlugin.ClockEnabled.Value, SolviZoPlugin.ClockFontSize.Value, FontSlider(wizard).value));
                Assert.Equal("时钟字号 = 40", Saved("时钟字号"));
                Assert.Same(wizard, menu.Wizard);
                // Switches the clock off again so that cancel has a change of its own to undo.
                Tap(wizard, "● 启用时钟");

                // Cancel closes without saving and returns the entries to their values at opening:
                // enabled true and size 40, not the reset 24.
                Tap(wizard, "取消");
                Assert.Null(menu.Wizard);
                Assert.Equal((true, 40), (SolviZoPlugin.ClockEnabled.Value, SolviZoPlugin.ClockFontSize.Value));
                Assert.Equal("时钟字号 = 40", Saved("时钟字号"));
            }, SolviZoPlugin.ClockEnabled, SolviZoPlugin.ClockFontSize);
        }

        /// <summary>
        /// Return and joystick button 0 press the start button once nothing blocks them, as the
        /// last assertion shows, so while the wizard is open they must be swallowed.
        /// </summary>
        [Theory]
        [InlineData(KeyCode.Return)]
        [InlineData(KeyCode.JoystickButton0)]
        public void WhileTheWizardIsOpenTheMenuIgnoresKeysAndEscapeSavesAndCloses(KeyCode key)
        {
            using var menu = new MainMenu();
            try
            {
                menu.OpenWizard();
                Press(key);
                Assert.Equal(0, menu.StartClicks);
                int lines = GameHost.LogLines.Count;
                // Escape saves, as the log line shows, and closes the wizard; after that the same
                // key reaches the menu, and StartClicks becomes 1.
                Press(KeyCode.Escape);
                Assert.Null(menu.Wizard);
                Assert.True(Logged(lines, "设置向导已把改动写入配置文件"));
                Press(key);
                Assert.Equal(1, menu.StartClicks);
            }
            finally
            {
                // 宿主的世界里回车也开关聊天框：关回去
                if (Chat.instance.HasFocus()) Press(KeyCode.Escape);
            }
        }

        // ---- HUD 时钟 ----

        // 把世界时间拨到第 day 天（从 0 起）的 fraction 处跑 body，再拨回去
        private static void AtWorldTime(int day, double fraction, Action body)
        {
            // m_startTime is private, so it is read and written by reflection, and the old value
            // comes back in finally.
            var field = AccessTools.Field(typeof(EnvMan), "m_startTime");
            object before = field.GetValue(EnvMan.instance);
            // The stored value plus Time.time equals (day + fraction) × m_dayLengthSec; for day 2
            // and fraction 0.271, that sum is 2.271 day lengths.
            field.SetValue(EnvMan.instance, (day + fraction) * EnvMan.instance.m_dayLengthSec - Time.time);
            try { body(); }
            finally { field.SetValue(EnvMan.instance, before); }
        }

        /// <summary>
        /// Takes the last draw recorded in GUI.Drawn as a nullable tuple, so an empty record gives
        /// null, which the tests use to check that nothing was drawn.
        /// </summary>
        private static (Rect rect, string text, GUIStyle style)? ClockDrawn() => GUI.Drawn.Cast<(Rect, string, GUIStyle)?>().LastOrDefault();

        [Fact]
        public void ClockDrawsTheGameTimeWhereTheSettingsSayHomeTogglesItAndDraggingMovesIt() => AtWorldTime(2, 0.271, () => Keeping(() =>
        {
            SolviZoPlugin.ClockPositionX.Value = 0.25f;
            SolviZoPlugin.ClockPositionY.Value = 0.5f;
            SolviZoPlugin.ClockFontSize.Value = 30;
            SolviZoPlugin.ClockColor.Value = Color.red;
            GameHost.Frames(1);
            var drawn = ClockDrawn().Value;
            // Positions are fractions of the screen, so 0.25 and 0.5 put the centre of the drawn
            // rect at 480 and 540, which is a quarter of 1920 and half of 1080.
            Assert.Equal(("第 3 天 06:30", new Vector2(480f, 540f)), (drawn.text, drawn.rect.center));
            Assert.Equal((30, Color.red), (drawn.style.fontSize, drawn.style.normal.textColor));

            // Home hides the clock and writes the hidden state to the cfg file; a second press
            // shows the clock again.
            Press(KeyCode.Home);
            Assert.Null(ClockDrawn());
            Assert.Equal("显示时钟 = false", Saved("显示时钟"));
            Press(KeyCode.Home);
            Assert.Equal("第 3 天 06:30", ClockDrawn().Value.text);

            // 按住左键从时钟中心向右 96、向下 54 拖，松开才写回设置
            try
            {
                // Holding Mouse0 over the clock centre starts a drag.
                Input.mousePosition = new Vector3(480f, 540f, 0f);
                Input.SetKey(KeyCode.Mouse0, true);
                GameHost.Frames(1);
                // Input y grows upward while GUI rects grow downward. Moving the pointer 96 right
                // and 54 down (486 = 540 − 54) moves the drawn centre to (576, 594), and the
                // setting stays 0.25 until the button is released.
                Input.mousePosition = new Vector3(576f, 486f, 0f);
                GameHost.Frames(1);
                Assert.Equal(new Vector2(576f, 594f), ClockDrawn().Value.rect.center);
                Assert.Equal(0.25f, SolviZoPlugin.ClockPositionX.Value);
                Input.SetKey(KeyCode.Mouse0, false);
                GameHost.Frames(1);
                // On release the centre is stored as fractions of the screen: 576 / 1920 = 0.3 and
                // 594 / 1080 = 0.55.
                Assert.Equal((0.3f, 0.55f), (SolviZoPlugin.ClockPositionX.Value, SolviZoPlugin.ClockPositionY.Value));
            }
            finally
            {
                // Releases the button and parks the pointer even when an assertion fails, so later
                // tests don't start in the middle of a drag.
                Input.SetKey(KeyCode.Mouse0, false);
                Input.mousePosition = Vector3.zero;
            }
        }, SolviZoPlugin.ShowClock, SolviZoPlugin.ClockPositionX, SolviZoPlugin.ClockPositionY, SolviZoPlugin.ClockFontSize, SolviZoPlugin.ClockColor));

        /// <summary>
        /// The time is the day fraction times 24 hours, cut down to whole minutes: fraction 0.999
        /// gives 23.976 hours, shown as 23:58. With the day shown, day index 4 reads 「第 5 天」.
        /// </summary>
        [Theory]
        [InlineData(0, 0.0, true, "第 1 天 00:00")]
        [InlineData(4, 0.75, true, "第 5 天 18:00")]
        [InlineData(4, 0.999, false, "23:58")]
        [InlineData(9, 0.5, false, "12:00")]
        public void ClockTextIsTheDayFractionOnA24HourDialWithTheDayCountedFromOne(int day, double fraction, bool showDay, string expected) =>
            AtWorldTime(day, fraction, () => Keeping(() =>
            {
                SolviZoPlugin.ShowClockDay.Value = showDay;
                GameHost.Frames(1);
                Assert.Equal(expected, ClockDrawn().Value.text);
            }, SolviZoPlugin.ShowClockDay));

        [Fact]
        public void ClockSwitchedOffDrawsNothingAndHomeDoesNothing() => Keeping(() =>
        {
            // With the clock feature off, Home neither draws the clock nor flips ShowClock, which
            // stays true.
            SolviZoPlugin.ClockEnabled.Value = false;
            Press(KeyCode.Home);
            Assert.Null(ClockDrawn());
            Assert.True(SolviZoPlugin.ShowClock.Value);
        }, SolviZoPlugin.ClockEnabled);

        // ---- 建造菜单 ----

        // 玩家右手拿着工具锤：建造分类 building 个建筑件、家具分类 2 个；建造列表的视口在屏幕中间，看得见两行
        private sealed class Hammer : IDisposable
        {
            /// <summary>
            /// The piece table lives on its own object; Dispose destroys that object and every
            /// piece prefab added to it.
            /// </summary>
            internal readonly PieceTable Table = new GameObject("_HammerPieceTable").AddComponent<PieceTable>();
            private readonly ItemDrop.ItemData _item;
            private static readonly System.Reflection.FieldInfo GhostField = AccessTools.Field(typeof(Player), "m_placementGhost");
            private static RectTransform Window => (RectTransform)Hud.instance.m_pieceSelectionWindow.transform;
            /// <summary>
            /// The window position and list mask size are captured when the field initialises,
            /// before the constructor changes them, and Dispose writes them back.
            /// </summary>
            private readonly (Vector2, Vector2) _layout = (Window.anchoredPosition, Hud.instance.m_pieceListMask.sizeDelta);

            internal Hammer(int building)
            {
                // Pieces 0 to building − 1 go into Building and the last two into Furniture. With
                // building 40 that means piece_0 to piece_39 are building pieces, and piece_40 and
                // piece_41 are furniture.
                for (int i = 0; i < building + 2; i++)
                {
                    Piece piece = GameObject.Prefab("piece_" + i).AddComponent<Piece>();
                    piece.m_name = "$piece_" + i;
                    piece.m_category = i < building ? Piece.PieceCategory.Building : Piece.PieceCategory.Furniture;
                    Table.m_pieces.Add(piece.gameObject);
                }
                Table.m_selectedCategory = Piece.PieceCategory.Building;
                // The equipped tool's shared data names this table as its build pieces.
                _item = new ItemDrop.ItemData { m_shared = new() { m_name = "$item_hammer", m_itemType = ItemDrop.ItemData.ItemType.Tool, m_buildPieces = Table } };
                GameHost.Player.EquipItem(_item);
                // Centres the selection window and makes the list mask 128 high, which is two rows
                // of 64, so the scroll numbers in the tests are fixed.
                Window.anchoredPosition = new Vector2(960f, 540f);
                Hud.instance.m_pieceListMask.sizeDelta = new Vector2(960f, 128f);
            }

            // 放置虚影：一个建筑件，放在远处
            internal Vector3 Ghost()
            {
                // Makes a Piece at (0, 0, 80) and sets it as the player's private placement ghost,
                // so PiecesAt counts it as one piece at that spot.
                var ghost = new GameObject("ghost_piece");
                ghost.transform.position = new Vector3(0f, 0f, 80f);
                GhostField.SetValue(GameHost.Player, ghost.AddComponent<Piece>().gameObject);
                return ghost.transform.position;
            }

            public void Dispose()
            {
                // Clears the ghost, destroys anything standing at its spot, closes the build UI
                // and runs a frame, and only then unequips the tool, restores the layout and
                // destroys the table.
                GhostField.SetValue(GameHost.Player, null);
                PiecesAt(new Vector3(0f, 0f, 80f)).ForEach(p => Object.Destroy(p.gameObject));
                Hud.instance.m_buildUi.gameObject.SetActive(false);
                GameHost.Frames(1);
                GameHost.Player.UnequipItem(_item);
                (Window.anchoredPosition, Hud.instance.m_pieceListMask.sizeDelta) = _layout;
                Table.m_pieces.ForEach(Object.Destroy);
                Object.Destroy(Table.gameObject);
            }
        }

        /// <summary>
        /// Returns the icon objects under the list root in child order, which in the old grid is
        /// row by row.
        /// </summary>
        private static Transform[] Icons() => Hud.m_pieceListRoot.Cast<Transform>().ToArray();
        private static ScrollRect Grid => Hud.m_pieceListMask.GetComponent<ScrollRect>();
        /// <summary>
        /// Returns the new layout's panel, found as the child named bar of the build UI.
        /// </summary>
        private static RectTransform Bar => (RectTransform)Hud.m_buildUi.transform.Find("bar");

        // 指针停在一个图标上拨一下滚轮（正数向上）
        private static void Wheel(Transform over, float delta)
        {
            // Points at the icon so the scroll lands on the grid, scrolls for one frame, then
            // moves the pointer away.
            Input.mousePosition = Center(over);
            Input.mouseScrollDelta = new Vector2(0f, delta);
            GameHost.Frames(1);
            Input.mousePosition = Vector3.zero;
        }

        private static System.Collections.Generic.List<Piece> PiecesAt(Vector3 at)
        {
            var pieces = new System.Collections.Generic.List<Piece>();
            // A radius of 0.5 around the ghost spot counts the ghost itself plus any piece placed
            // there.
            Piece.GetAllPiecesInRadius(at, 0.5f, pieces);
            return pieces;
        }

        [Fact]
        public void OldGridShowsFifteenPiecesARowScrollsByRowsChangesCategoryAndAClickSelectsWithoutPlacing()
        {
            // 40 building pieces at 15 per row make 3 rows, and the last row is padded with 5
            // blank cells, giving 45 icons.
            using var hammer = new Hammer(40);
            Keeping(() =>
            {
                SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.老版界面;
                Hud.m_buildUi.OpenBuildMenu();
                GameHost.Frames(1);
                Assert.True(Hud.m_pieceSelectionWindow.activeSelf);
                Assert.False(Bar.gameObject.activeSelf);
                Transform[] icons = Icons();
                Assert.Equal(45, icons.Length);
                Assert.Equal("$piece_17", icons[17].GetComponent<UITooltip>().m_text);
                // Icon 17 is in row 1, column 2 (17 = 15 + 2); cells are 64 apart, and rows run
                // downward.
                Assert.Equal(new Vector2(2 * 64f, -64f), ((RectTransform)icons[17]).anchoredPosition);
                // Icon 40 is a padding cell, so its image is switched off.
                Assert.False(icons[40].Find("icon").GetComponent<Image>().enabled);

                // 滚轮向下一格显示下一行，向上一格回到上面那行；滚动条拖到底也到最后一行
                Wheel(icons[0], -1f);
                Assert.Equal(64f, Grid.content.anchoredPosition.y);
                Wheel(icons[0], 1f);
                Assert.Equal(0f, Grid.content.anchoredPosition.y);
                // A scrollbar value of 0 is the bottom, which is the same 64 offset.
                Grid.verticalScrollbar.value = 0f;
                GameHost.Frames(1);
                Assert.Equal(64f, Grid.content.anchoredPosition.y);

                // E moves to the next category, Furniture, which shows piece_40, piece_41 and then
                // blanks; Q goes back to Building.
                Press(KeyCode.E);
                Assert.Equal(new[] { "$piece_40", "$piece_41", "" }, Icons().Take(3).Select(i => i.GetComponent<UITooltip>().m_text));
                Press(KeyCode.Q);
                Assert.Equal(Piece.PieceCategory.Building, hammer.Table.m_selectedCategory);

                // 左键点第 2 行第 4 个：选中它，同一帧的左键不放下虚影；之后再按左键才放
                Vector3 ghost = hammer.Ghost();
                Input.SetKey(KeyCode.Mouse0, true);
                UIInputHandler handler = Icons()[18].GetComponent<UIInputHandler>();
                handler.m_onLeftDown(handler);
                Press(KeyCode.Mouse0);
                // The selection is stored as (column, row), here (3, 1).
                Assert.Equal(new Vector2Int(3, 1), hammer.Table.m_selectedPiece);
                Assert.True(Icons()[18].Find("selected").gameObject.activeSelf);
                Assert.Single(PiecesAt(ghost));
                // A second, separate click places a piece at the ghost, which makes two pieces
                // there.
                Press(KeyCode.Mouse0);
                Assert.Equal(2, PiecesAt(ghost).Count);
            }, SolviZoPlugin.BuildHudLayout);
        }

        // 回主菜单再进世界：游戏换了一个新的 Hud，旧版网格里点建筑件照样选中
        [Fact]
        public void AfterLoadingAWorldAgainAClickInTheOldGridSelectsOnTheNewHud() => Keeping(() =>
        {
            SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.老版界面;
            // Opens the menu once on the first Hud before that Hud is replaced.
            using (new Hammer(20))
            {
                Hud.m_buildUi.OpenBuildMenu();
                GameHost.Frames(1);
            }
            // 新世界的 Hud，放在宿主的 GUI 画布最底下（背包界面与聊天框都在它上面），之后的测试都用它
            Object.Destroy(Hud.gameObject);
            var next = new GameObject("Hud");
            next.transform.SetParent(Chat.instance.transform.parent, false);
            next.transform.SetSiblingIndex(0);
            next.AddComponent<Hud>();
            using var hammer = new Hammer(20);
            Hud.m_buildUi.OpenBuildMenu();
            GameHost.Frames(1);

            UIInputHandler handler = Icons()[3].GetComponent<UIInputHandler>();
            handler.m_onLeftDown(handler);
            // Icon 3 is in row 0, column 3, and the selection must land in the table seen through
            // the new Hud.
            Assert.Equal(new Vector2Int(3, 0), hammer.Table.m_selectedPiece);
        }, SolviZoPlugin.BuildHudLayout);

        [Fact]
        public void NewLayoutMakesTheBuildPanelTallerByTheExtraHeight()
        {
            // The search field is private to BuildUi, so it is read by reflection in order to
            // compare its world position.
            var search = (Component)AccessTools.Field(typeof(BuildUi), "m_searchField").GetValue(Hud.m_buildUi);
            float height = Bar.sizeDelta.y, y = Bar.anchoredPosition.y, searchY = search.transform.position.y;
            Keeping(() =>
            {
                Hud.m_buildUi.OpenBuildMenu();
                SolviZoPlugin.BuildHudExtraHeight.Value += 100;
                GameHost.Frames(1);
                // The panel gains 100 in height and its anchored y drops by 50, half the gain,
                // while the search field keeps its world y.
                Assert.Equal((height + 100f, y - 50f), (Bar.sizeDelta.y, Bar.anchoredPosition.y));
                Assert.Equal(searchY, search.transform.position.y);
                // The new layout keeps the old selection window hidden.
                Assert.False(Hud.m_pieceSelectionWindow.activeSelf);
                Hud.m_buildUi.gameObject.SetActive(false);
            }, SolviZoPlugin.BuildHudExtraHeight);
            // With the build UI closed and the extra height restored, one frame is enough to bring
            // back the old panel height.
            GameHost.Frames(1);
            Assert.Equal(height, Bar.sizeDelta.y);
        }

        [Fact]
        public void SwitchedOffTheGamesBuildPanelStaysAsItIs()
        {
            using var hammer = new Hammer(40);
            float height = Bar.sizeDelta.y;
            Keeping(() =>
            {
                // With the feature off, neither the old layout nor the extra height applies: the
                // old window stays hidden, the panel stays visible, and its height is unchanged.
                SolviZoPlugin.BuildHudEnabled.Value = false;
                SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.老版界面;
                Hud.m_buildUi.OpenBuildMenu();
                SolviZoPlugin.BuildHudExtraHeight.Value = 300;
                GameHost.Frames(2);
                Assert.False(Hud.m_pieceSelectionWindow.activeSelf);
                Assert.True(Bar.gameObject.activeSelf);
                Assert.Equal(height, Bar.sizeDelta.y);
            }, SolviZoPlugin.BuildHudEnabled, SolviZoPlugin.BuildHudLayout, SolviZoPlugin.BuildHudExtraHeight);
        }

        // 打开旧版网格时把选中的那一行滚到视口中间（视口两行，放得下就不滚）
        [Theory]
        [InlineData(75, 0, 1f)]
        [InlineData(75, 1, 0.8333f)]
        [InlineData(75, 2, 0.5f)]
        [InlineData(75, 4, 0f)]
        [InlineData(20, 1, 1f)]
        public void OpeningTheOldGridScrollsTheSelectedRowIntoView(int pieces, int row, float position)
        {
            using var hammer = new Hammer(pieces);
            // Selects column 0 of the given row before the menu opens, so that opening scrolls to
            // it.
            hammer.Table.m_selectedPiece = new Vector2Int(0, row);
            Keeping(() =>
            {
                SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.老版界面;
                Hud.m_buildUi.OpenBuildMenu();
                GameHost.Frames(1);
                // The selected row's centre, (row + 0.5) × 64, is brought to the viewport centre
                // at 64 and clamped to the scroll range. 75 pieces make 5 rows, so the range is 3
                // × 64 = 192. Row 1 needs 32, which gives 1 − 32/192 = 0.8333; row 2 needs 96,
                // which gives 0.5; row 4 needs 224, clamped to 192, which gives 0; row 0 clamps to
                // 0, which gives 1. 20 pieces make 2 rows that fit, so there is no scroll.
                Assert.Equal(position, Grid.verticalNormalizedPosition, 3);
            }, SolviZoPlugin.BuildHudLayout);
        }
    }
}
