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

namespace SolviZo.Tests
{
    public class ScreensTests
    {
        public ScreensTests() => TestHost.Ensure();

        private static string CfgPath => Path.Combine(TestHost.ConfigPath, "lanbefen_BianJieGongYi.cfg");
        private static Hud Hud => Hud.instance;

        private static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            GameHost.Frames(1);
            Input.SetKey(key, false);
            GameHost.Frames(1);
        }

        private static Vector3 Center(Component c)
        {
            var corners = new Vector3[4];
            ((RectTransform)c.transform).GetWorldCorners(corners);
            return (corners[0] + corners[2]) * 0.5f;
        }

        private static Button Labeled(GameObject root, string text) =>
            root.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text.StartsWith(text));

        // 主菜单场景：铺满屏幕的画布上的 FejdStartup，菜单列表里「开始游戏」「退出」两个按钮
        private sealed class MainMenu : IDisposable
        {
            internal readonly GameObject Root = new GameObject("Menu", typeof(RectTransform));
            internal readonly GameObject List;
            internal int StartClicks;

            internal MainMenu()
            {
                Root.SetActive(false);
                var rt = (RectTransform)Root.transform;
                rt.pivot = Vector2.zero;
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                Root.AddComponent<Canvas>();
                var main = new GameObject("MainMenu", typeof(RectTransform));
                main.transform.SetParent(Root.transform, false);
                List = new GameObject("MenuList", typeof(RectTransform));
                List.transform.SetParent(main.transform, false);
                MenuButton("开始游戏", 0f).onClick.AddListener(() => StartClicks++);
                MenuButton("退出", -48f);
                var startup = Root.AddComponent<FejdStartup>();
                startup.m_mainMenu = main;
                AccessTools.Field(typeof(FejdStartup), "m_menuList").SetValue(startup, List);
                Root.SetActive(true);
            }

            private Button MenuButton(string text, float y)
            {
                var go = new GameObject(text, typeof(RectTransform), typeof(Image), typeof(Button));
                go.transform.SetParent(List.transform, false);
                var rt = (RectTransform)go.transform;
                rt.sizeDelta = new Vector2(200f, 40f);
                rt.anchoredPosition = new Vector2(0f, y);
                var label = new GameObject("Text", typeof(RectTransform), typeof(Text));
                label.transform.SetParent(go.transform, false);
                label.GetComponent<Text>().text = text;
                return go.GetComponent<Button>();
            }

            internal GameObject Wizard => Root.transform.Find("VELNEVEX_ConfigWizard")?.gameObject;

            // 玩家用鼠标点主菜单上的向导按钮
            internal GameObject OpenWizard()
            {
                Input.mousePosition = Center(List.transform.Find("VELNEVEX_WizardButton"));
                Input.SetKey(KeyCode.Mouse0, true);
                GameHost.Frames(1);
                Input.SetKey(KeyCode.Mouse0, false);
                GameHost.Frames(1);
                return Wizard;
            }

            public void Dispose()
            {
                Input.mousePosition = Vector3.zero;
                Object.Destroy(Root);
            }
        }

        // 向导里点按钮，跑一帧（换页时旧行在帧末销毁）
        private static void Tap(GameObject wizard, string label)
        {
            Labeled(wizard, label).onClick.Invoke();
            GameHost.Frames(1);
        }

        private static Slider FontSlider(GameObject wizard) => wizard.GetComponentsInChildren<Slider>().Single(s => s.minValue == 8f && s.maxValue == 72f);
        private static string Saved(string key) => File.ReadAllLines(CfgPath).Single(l => l.StartsWith(key + " = "));

        // 跑完把这些设置放回原值
        private static void Keeping(Action body, params ConfigEntryBase[] entries)
        {
            object[] before = entries.Select(e => e.BoxedValue).ToArray();
            try { body(); }
            finally { for (int i = 0; i < entries.Length; i++) entries[i].BoxedValue = before[i]; }
        }

        private static bool Logged(int from, string text) => GameHost.LogLines.Skip(from).Any(l => l.Contains(text));

        [Fact]
        public void WizardFromTheMainMenuHasAPagePerSectionChangesSettingsAtOnceAndSaves()
        {
            using var menu = new MainMenu();
            Keeping(() =>
            {
                Transform copy = menu.List.transform.Find("VELNEVEX_WizardButton");
                Assert.Equal("便捷工艺 设置向导", copy.GetComponentInChildren<Text>().text);
                Assert.Equal(-48f - 48f - 36f, ((RectTransform)copy).anchoredPosition.y);

                GameObject wizard = menu.OpenWizard();
                Assert.Equal(0, menu.StartClicks);
                Tap(wizard, "开始配置功能");
                int sections = SolviZoPlugin.CfgFile.Where(p => p.Value.SettingType == typeof(bool) || p.Value.Description.AcceptableValues is AcceptableValueRange<int> or AcceptableValueRange<float>)
                    .Select(p => p.Key.Section).Distinct().Count();
                Assert.Equal(sections, wizard.transform.Find("Panel/LeftPane/LeftViewport/Content").childCount);

                // 时钟一页：三个开关一行一个，三个带范围的数值各一根滑块（按键与颜色不在向导里）
                Tap(wizard, "25 - 时钟");
                Transform right = wizard.transform.Find("Panel/RightPane/RightViewport/Content");
                Assert.Equal(new[] { "● 启用时钟", "● 显示时钟", "● 显示天数" }, right.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text));
                Assert.Equal(3, right.GetComponentsInChildren<Slider>().Length);
                Tap(wizard, "● 显示天数");
                Assert.False(SolviZoPlugin.ShowClockDay.Value);
                FontSlider(wizard).value = 30f;
                Assert.Equal(30, SolviZoPlugin.ClockFontSize.Value);

                int lines = GameHost.LogLines.Count;
                Tap(wizard, "保存并关闭");
                Assert.Null(menu.Wizard);
                Assert.False(ConfigWizard.Opened);
                Assert.True(Logged(lines, "设置向导已把改动写入配置文件"));
                Assert.Equal(("时钟字号 = 30", "显示天数 = false"), (Saved("时钟字号"), Saved("显示天数")));
            }, SolviZoPlugin.ShowClockDay, SolviZoPlugin.ClockFontSize);
        }

        [Fact]
        public void ResetSetsTheDefaultsAndCancelPutsBackTheValuesFromOpening()
        {
            using var menu = new MainMenu();
            Keeping(() =>
            {
                SolviZoPlugin.ClockFontSize.Value = 40;
                GameObject wizard = menu.OpenWizard();
                Tap(wizard, "25 - 时钟");
                Tap(wizard, "● 启用时钟");
                Assert.False(SolviZoPlugin.ClockEnabled.Value);

                Tap(wizard, "重置为默认");
                Assert.True(SolviZoPlugin.ClockEnabled.Value);
                Assert.Equal(24, SolviZoPlugin.ClockFontSize.Value);
                Assert.Equal(24f, FontSlider(wizard).value);
                Assert.Same(wizard, menu.Wizard);
                Tap(wizard, "● 启用时钟");

                int lines = GameHost.LogLines.Count;
                Tap(wizard, "取消");
                Assert.Null(menu.Wizard);
                Assert.True(Logged(lines, "设置向导已取消"));
                Assert.True(SolviZoPlugin.ClockEnabled.Value);
                Assert.Equal(40, SolviZoPlugin.ClockFontSize.Value);
                Assert.Equal("时钟字号 = 40", Saved("时钟字号"));
            }, SolviZoPlugin.ClockEnabled, SolviZoPlugin.ClockFontSize);
        }

        [Theory]
        [InlineData(KeyCode.Return)]
        [InlineData(KeyCode.JoystickButton0)]
        public void WhileTheWizardIsOpenTheMenuIgnoresKeysAndEscapeSavesAndCloses(KeyCode key)
        {
            using var menu = new MainMenu();
            Keeping(() =>
            {
                try
                {
                    GameObject wizard = menu.OpenWizard();
                    Press(key);
                    Assert.Equal(0, menu.StartClicks);
                    Tap(wizard, "25 - 时钟");
                    FontSlider(wizard).value = 50f;

                    int lines = GameHost.LogLines.Count;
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
            }, SolviZoPlugin.ClockFontSize);
        }

        // ---- HUD 时钟 ----

        // 把世界时间拨到第 day 天（从 0 起）的 fraction 处；返回原来的偏移，用来拨回去
        private static double SetWorldTime(int day, double fraction)
        {
            var field = AccessTools.Field(typeof(EnvMan), "m_startTime");
            double before = (double)field.GetValue(EnvMan.instance);
            field.SetValue(EnvMan.instance, (day + fraction) * EnvMan.instance.m_dayLengthSec - Time.time);
            return before;
        }

        private static (Rect rect, string text, GUIStyle style)? ClockDrawn() =>
            GUI.Drawn.Cast<(Rect rect, string text, GUIStyle style)?>().LastOrDefault();

        [Fact]
        public void ClockDrawsTheGameTimeWhereTheSettingsSayHomeTogglesItAndDraggingMovesIt()
        {
            double before = SetWorldTime(2, 0.271);
            SolviZoPlugin.ClockPositionX.Value = 0.25f;
            SolviZoPlugin.ClockPositionY.Value = 0.5f;
            SolviZoPlugin.ClockFontSize.Value = 30;
            SolviZoPlugin.ClockColor.Value = Color.red;
            try
            {
                GameHost.Frames(1);
                var drawn = ClockDrawn().Value;
                Assert.Equal("第 3 天 06:30", drawn.text);
                Assert.Equal(new Vector2(480f, 540f), drawn.rect.center);
                Assert.Equal(30, drawn.style.fontSize);
                Assert.Equal(Color.red, drawn.style.normal.textColor);

                Press(KeyCode.Home);
                Assert.False(SolviZoPlugin.ShowClock.Value);
                Assert.Null(ClockDrawn());
                Assert.Equal("显示时钟 = false", Saved("显示时钟"));
                Press(KeyCode.Home);
                Assert.Equal("第 3 天 06:30", ClockDrawn().Value.text);

                // 按住左键从时钟中心拖动 (+96, 下移 54) 再松开
                Input.mousePosition = new Vector3(480f, 540f, 0f);
                Input.SetKey(KeyCode.Mouse0, true);
                GameHost.Frames(1);
                Input.mousePosition = new Vector3(576f, 486f, 0f);
                GameHost.Frames(1);
                Assert.Equal(new Vector2(576f, 594f), ClockDrawn().Value.rect.center);
                Assert.Equal(0.25f, SolviZoPlugin.ClockPositionX.Value);
                Input.SetKey(KeyCode.Mouse0, false);
                GameHost.Frames(1);
                Assert.Equal(0.3f, SolviZoPlugin.ClockPositionX.Value, 4);
                Assert.Equal(0.55f, SolviZoPlugin.ClockPositionY.Value, 4);
            }
            finally
            {
                Input.SetKey(KeyCode.Mouse0, false);
                Input.mousePosition = Vector3.zero;
                AccessTools.Field(typeof(EnvMan), "m_startTime").SetValue(EnvMan.instance, before);
                SolviZoPlugin.ShowClock.Value = true;
                SolviZoPlugin.ClockPositionX.Value = 0.5f;
                SolviZoPlugin.ClockPositionY.Value = 0.04f;
                SolviZoPlugin.ClockFontSize.Value = 24;
                SolviZoPlugin.ClockColor.Value = Color.white;
            }
        }

        [Theory]
        [InlineData(0, 0.0, true, "第 1 天 00:00")]
        [InlineData(4, 0.75, true, "第 5 天 18:00")]
        [InlineData(4, 0.999, false, "23:58")]
        [InlineData(9, 0.5, false, "12:00")]
        public void ClockTextIsTheDayFractionOnA24HourDialWithTheDayCountedFromOne(int day, double fraction, bool showDay, string expected)
        {
            double before = SetWorldTime(day, fraction);
            SolviZoPlugin.ShowClockDay.Value = showDay;
            try
            {
                GameHost.Frames(1);
                Assert.Equal(expected, ClockDrawn().Value.text);
            }
            finally
            {
                AccessTools.Field(typeof(EnvMan), "m_startTime").SetValue(EnvMan.instance, before);
                SolviZoPlugin.ShowClockDay.Value = true;
            }
        }

        [Fact]
        public void ClockSwitchedOffDrawsNothingAndHomeDoesNothing()
        {
            SolviZoPlugin.ClockEnabled.Value = false;
            try
            {
                Press(KeyCode.Home);
                Assert.Null(ClockDrawn());
                Assert.True(SolviZoPlugin.ShowClock.Value);
            }
            finally
            {
                SolviZoPlugin.ClockEnabled.Value = true;
            }
        }

        // ---- 建造菜单 ----

        // 玩家右手拿着一把工具锤：建造分类里 building 个建筑件、家具分类里 furniture 个；建造列表的视口能看见两行
        private sealed class Hammer : IDisposable
        {
            internal readonly PieceTable Table;
            private readonly ItemDrop.ItemData _item;
            private readonly Vector2 _maskSize = Hud.instance.m_pieceListMask.sizeDelta;
            private readonly Vector2 _windowAt = Window.anchoredPosition;
            private static RectTransform Window => (RectTransform)Hud.instance.m_pieceSelectionWindow.transform;

            internal Hammer(int building, int furniture = 2)
            {
                Table = new GameObject("_HammerPieceTable").AddComponent<PieceTable>();
                for (int i = 0; i < building + furniture; i++)
                {
                    Piece piece = GameObject.Prefab("piece_" + i).AddComponent<Piece>();
                    piece.m_name = "$piece_" + i;
                    piece.m_category = i < building ? Piece.PieceCategory.Building : Piece.PieceCategory.Furniture;
                    Table.m_pieces.Add(piece.gameObject);
                }
                Table.m_selectedCategory = Piece.PieceCategory.Building;
                _item = new ItemDrop.ItemData { m_shared = new() { m_name = "$item_hammer", m_itemType = ItemDrop.ItemData.ItemType.Tool, m_buildPieces = Table } };
                GameHost.Player.EquipItem(_item);
                Hud.instance.m_pieceListMask.sizeDelta = new Vector2(960f, 128f);
                // 选择窗口放在屏幕中间（没有别的界面压在上面）
                Window.anchoredPosition = new Vector2(960f, 540f);
            }

            public void Dispose()
            {
                Hud.instance.m_buildUi.gameObject.SetActive(false);
                GameHost.Frames(1);
                GameHost.Player.UnequipItem(_item);
                Hud.instance.m_pieceListMask.sizeDelta = _maskSize;
                Window.anchoredPosition = _windowAt;
                Object.Destroy(Table.gameObject);
            }
        }

        private static Transform[] Icons() => Hud.m_pieceListRoot.Cast<Transform>().ToArray();
        private static ScrollRect Grid => Hud.m_pieceListMask.GetComponent<ScrollRect>();
        private static RectTransform Bar => (RectTransform)Hud.m_buildUi.transform.Find("bar");

        // 指针停在一个图标上拨一下滚轮（正数向上）
        private static void Wheel(Transform over, float delta)
        {
            Input.mousePosition = Center(over);
            Input.mouseScrollDelta = new Vector2(0f, delta);
            GameHost.Frames(1);
            Input.mousePosition = Vector3.zero;
        }

        [Fact]
        public void OldGridShowsFifteenPiecesARowScrollsByRowsChangesCategoryAndAClickSelectsWithoutPlacing()
        {
            using var hammer = new Hammer(40);
            SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.老版界面;
            var ghostField = AccessTools.Field(typeof(Player), "m_placementGhost");
            GameObject ghost = new GameObject("ghost_piece");
            ghost.transform.position = new Vector3(0f, 0f, 80f);
            ghost.AddComponent<Piece>();
            var placed = new System.Collections.Generic.List<Piece>();
            try
            {
                Hud.m_buildUi.OpenBuildMenu();
                GameHost.Frames(1);
                Assert.True(Hud.m_pieceSelectionWindow.activeSelf);
                Assert.False(Bar.gameObject.activeSelf);
                Transform[] icons = Icons();
                Assert.Equal(45, icons.Length);
                Assert.Equal("$piece_17", icons[17].GetComponent<UITooltip>().m_text);
                Assert.Equal(new Vector2(2 * 64f, -64f), ((RectTransform)icons[17]).anchoredPosition);
                Assert.False(icons[40].Find("icon").GetComponent<Image>().enabled);
                Assert.Equal(1f, Grid.verticalNormalizedPosition);

                // 滚轮向下一格显示下一行，向上一格回到上面那行；拖滚动条到底也到最后一行
                Wheel(icons[0], -1f);
                Assert.Equal(64f, Grid.content.anchoredPosition.y);
                Wheel(icons[0], 1f);
                Assert.Equal(0f, Grid.content.anchoredPosition.y);
                Grid.verticalScrollbar.value = 0f;
                GameHost.Frames(1);
                Assert.Equal(64f, Grid.content.anchoredPosition.y);

                Press(KeyCode.E);
                Assert.Equal(Piece.PieceCategory.Furniture, hammer.Table.m_selectedCategory);
                Assert.Equal(new[] { "$piece_40", "$piece_41", "" }, Icons().Take(3).Select(i => i.GetComponent<UITooltip>().m_text));
                Press(KeyCode.Q);
                Assert.Equal(Piece.PieceCategory.Building, hammer.Table.m_selectedCategory);
                icons = Icons();
                Assert.Equal(45, icons.Length);

                // 左键点第 2 行第 4 个：选中它，同一帧的左键不放下虚影
                ghostField.SetValue(GameHost.Player, ghost);
                Input.SetKey(KeyCode.Mouse0, true);
                UIInputHandler handler = icons[18].GetComponent<UIInputHandler>();
                handler.m_onLeftDown(handler);
                GameHost.Frames(1);
                Input.SetKey(KeyCode.Mouse0, false);
                GameHost.Frames(1);
                Assert.Equal(new Vector2Int(3, 1), hammer.Table.m_selectedPiece);
                Assert.True(icons[18].Find("selected").gameObject.activeSelf);
                Assert.False(icons[0].Find("selected").gameObject.activeSelf);
                Piece.GetAllPiecesInRadius(ghost.transform.position, 0.5f, placed);
                Assert.Single(placed);
                Press(KeyCode.Mouse0);
                placed.Clear();
                Piece.GetAllPiecesInRadius(ghost.transform.position, 0.5f, placed);
                Assert.Equal(2, placed.Count);
            }
            finally
            {
                ghostField.SetValue(GameHost.Player, null);
                placed.Clear();
                Piece.GetAllPiecesInRadius(ghost.transform.position, 0.5f, placed);
                foreach (Piece p in placed) Object.Destroy(p.gameObject);
                SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.新版界面;
            }
        }

        [Fact]
        public void NewLayoutMakesTheBuildPanelTallerByTheExtraHeight()
        {
            var search = (Component)AccessTools.Field(typeof(BuildUi), "m_searchField").GetValue(Hud.m_buildUi);
            float height = Bar.sizeDelta.y, y = Bar.anchoredPosition.y, searchY = search.transform.position.y;
            try
            {
                Hud.m_buildUi.OpenBuildMenu();
                SolviZoPlugin.BuildHudExtraHeight.Value = 170;
                GameHost.Frames(1);
                Assert.Equal(height + 100f, Bar.sizeDelta.y);
                Assert.Equal(y - 50f, Bar.anchoredPosition.y);
                Assert.Equal(searchY, search.transform.position.y);
                Assert.False(Hud.m_pieceSelectionWindow.activeSelf);
            }
            finally
            {
                SolviZoPlugin.BuildHudExtraHeight.Value = 70;
                Hud.m_buildUi.gameObject.SetActive(false);
                GameHost.Frames(1);
            }
            Assert.Equal(height, Bar.sizeDelta.y);
        }

        [Fact]
        public void SwitchedOffTheGamesBuildPanelStaysAsItIs()
        {
            using var hammer = new Hammer(40);
            SolviZoPlugin.BuildHudEnabled.Value = false;
            SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.老版界面;
            float height = Bar.sizeDelta.y;
            try
            {
                Hud.m_buildUi.OpenBuildMenu();
                SolviZoPlugin.BuildHudExtraHeight.Value = 300;
                GameHost.Frames(2);
                Assert.False(Hud.m_pieceSelectionWindow.activeSelf);
                Assert.True(Bar.gameObject.activeSelf);
                Assert.Equal(height, Bar.sizeDelta.y);
            }
            finally
            {
                SolviZoPlugin.BuildHudEnabled.Value = true;
                SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.新版界面;
                SolviZoPlugin.BuildHudExtraHeight.Value = 70;
            }
        }

        // 打开时把选中的那一行滚进视口中间（视口两行，放得下就不滚）
        [Theory]
        [InlineData(75, 0, 1f)]
        [InlineData(75, 1, 0.8333f)]
        [InlineData(75, 2, 0.5f)]
        [InlineData(75, 4, 0f)]
        [InlineData(20, 1, 1f)]
        public void OpeningTheOldGridScrollsTheSelectedRowIntoView(int pieces, int row, float position)
        {
            using var hammer = new Hammer(pieces);
            hammer.Table.m_selectedPiece = new Vector2Int(0, row);
            SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.老版界面;
            try
            {
                Hud.m_buildUi.OpenBuildMenu();
                GameHost.Frames(1);
                Assert.Equal(position, Grid.verticalNormalizedPosition, 3);
            }
            finally
            {
                SolviZoPlugin.BuildHudLayout.Value = BuildHudLayoutEnum.新版界面;
            }
        }
    }
}
