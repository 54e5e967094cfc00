/*
 * Tests the plugin's EpicLoot integration when EpicLoot is loaded into the test host after plugin
 * startup. The Installed fixture loads the assembly once for the whole class. When the class
 * finishes, it removes only the plugin's patches on EpicLoot methods. Each test builds its state
 * with Put, Gear, Chest and Set, which record created objects in _made and restore actions in
 * _undo. The per-test Dispose destroys those objects, runs the restores, unequips and empties the
 * backpack, then advances a frame. The first test starts a child process so it can cover EpicLoot
 * being present from the start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using EpicLoot;
using EpicLoot.Crafting;
using EpicLoot_UnityLib;
using HarmonyLib;
using SolviZo.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Type = ItemDrop.ItemData.ItemType;

namespace SolviZo.Tests
{
    // 装了 EpicLoot：插件 Awake 之后宿主才加载它（Awake 之前加载的情形见第一个测试，在子进程里）
    public class EpicLootTests : IDisposable, IClassFixture<EpicLootTests.Installed>
    {
        /// <summary>
        /// The EpicLoot assembly is expected beside the test binaries. The same path is passed to
        /// the child process through SOLVIZO_EPICLOOT.
        /// </summary>
        internal static readonly string Dll = Path.Combine(AppContext.BaseDirectory, "EpicLoot.dll");

        /// <summary>
        /// xUnit builds this fixture once for the class, before any test in it runs. It is disposed
        /// after the last test, so the patches stay in place for every test here.
        /// </summary>
        public sealed class Installed : IDisposable
        {
            private readonly Assembly _epicLoot;

            public Installed()
            {
                TestHost.Ensure();
                // The assembly is kept so Dispose can tell EpicLoot methods apart from the game's
                // own patched methods.
                _epicLoot = GameHost.LoadEpicLoot(Dll);
            }

            // 插件打在 EpicLoot 方法上的补丁摘掉，别的测试看到的补丁表和没装时一样
            public void Dispose()
            {
                // ToList takes a snapshot first, because unpatching changes what
                // GetAllPatchedMethods enumerates. Passing the plugin's GUID removes only the
                // plugin's own patches from each method.
                foreach (MethodBase method in Harmony.GetAllPatchedMethods().Where(m => m.DeclaringType.Assembly == _epicLoot).ToList())
                    SolviZoPlugin.Harmony.Unpatch(method, HarmonyPatchType.All, SolviZoPlugin.ModGUID);
            }
        }

        /// <summary>
        /// Every GameObject a test creates goes here; Dispose destroys them all.
        /// </summary>
        private readonly List<GameObject> _made = new();
        /// <summary>
        /// Restore actions run in the order they were added, after the created objects are
        /// destroyed.
        /// </summary>
        private readonly List<Action> _undo = new();
        private static Player P => GameHost.Player;
        private static Inventory Bag => P.GetInventory();
        private static InventoryGui Gui => InventoryGui.instance;

        public EpicLootTests() => TestHost.Ensure();

        public void Dispose()
        {
            // The GUI is hidden and the Delete key released first, so no open screen or held key
            // carries into the next test.
            Gui.Hide();
            Input.SetKey(KeyCode.Delete, false);
            foreach (GameObject go in _made) UnityEngine.Object.Destroy(go);
            foreach (Action undo in _undo) undo();
            // Items are unequipped before the backing list is cleared, so the player is not left
            // wearing items that are no longer in the backpack.
            foreach (ItemDrop.ItemData item in Bag.GetAllItems().ToList()) P.UnequipItem(item, false);
            Bag.GetAllItems().Clear();
            // Unity's Destroy takes effect at the end of a frame, so one frame passes before the
            // next test starts.
            GameHost.Frames(1);
        }

        /// <summary>
        /// The old value is captured before the change, so the queued restore puts back exactly
        /// what the test found.
        /// </summary>
        private void Set<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            entry.Value = value;
            _undo.Add(() => entry.Value = old);
        }

        private static ItemDrop.ItemData Put(string prefab, int stack, Vector2i pos)
        {
            GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
            // Cloning keeps the prefab's shared item data from being changed by the stack size or
            // by later test edits.
            ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
            (item.m_dropPrefab, item.m_stack) = (go, stack);
            // The assert makes a blocked or occupied cell fail the test immediately, instead of
            // leaving the item out of the bag.
            Assert.True(Bag.AddItem(item, pos));
            return item;
        }

        private static ItemDrop.ItemData Gear(Type type, string name, Vector2i pos, bool magic)
        {
            // A bare item with only a name and type is enough for the slot rules, which match on
            // those two fields.
            var item = new ItemDrop.ItemData { m_shared = new() { m_name = name, m_itemType = type } };
            // An empty MagicItem is what these tests use as an enchanted item; without it the item
            // counts as plain.
            if (magic) item.SaveMagicItem(new MagicItem());
            Assert.True(Bag.AddItem(item, pos));
            return item;
        }

        // 玩家建的木箱，离玩家 x 米，装着 wood 个木头
        private Inventory Chest(float x, int wood)
        {
            // The object name is the container key that the YAML exclusion test targets.
            var go = new GameObject("piece_chest_wood");
            go.transform.position = new Vector3(x, 0f, 0f);
            // The ZDO creator is set to the local player's ID, which marks the chest as
            // player-built.
            go.AddComponent<ZNetView>().GetZDO().Set("creator", Game.instance.GetPlayerProfile().GetPlayerID());
            _made.Add(go);
            Inventory inventory = go.AddComponent<Container>().GetInventory();
            inventory.AddItem(ObjectDB.instance.GetItemPrefab("Wood"), wood);
            // One frame lets the new components start before the test reads the chest.
            GameHost.Frames(1);
            return inventory;
        }

        /// <summary>
        /// Counts by the shared name token, so wood from any source is counted the same way.
        /// </summary>
        private static int Wood(Inventory inventory) => inventory.CountItems("$item_wood");

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoadedBeforeAwakeEpicLootIsJoinedAtOnceAndWithoutItNothingIsLogged(bool installed)
        {
            // A fresh temp directory holds a config that turns on the debug log, so the child
            // process prints the registration lines checked below.
            string dir = Path.Combine(Path.GetTempPath(), "solvizo-epicloot-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "lanbefen_BianJieGongYi.cfg"), "[1 - 通用]\n输出调试日志 = true\n");
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(GameHost).Assembly.Location}\" \"{dir}\"") { RedirectStandardOutput = true };
            // The child receives the EpicLoot path only in the installed case; without it,
            // EpicLoot is never loaded there.
            if (installed) start.Environment["SOLVIZO_EPICLOOT"] = Dll;
            using Process process = Process.Start(start);
            // Output is read to the end before waiting, so a full pipe buffer cannot stall the
            // child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Contains("欢迎使用懒濑的便捷工艺mod", output);
            Assert.DoesNotContain("[Error", output);
            Assert.Equal(installed, output.Contains("EpicLoot：附魔台材料来源扩展注册成功"));
            Assert.Equal(installed, output.Contains("EpicLoot：许愿骨/祛雾灯专属槽的附魔兼容已启用"));
            // With EpicLoot absent, no log line may carry the EpicLoot prefix at all.
            if (!installed) Assert.DoesNotContain("EpicLoot：", output);
        }

        [Fact]
        public void EpicLootScreensCountAndTakeMaterialsFromChestsInRange()
        {
            Put("Wood", 2, new Vector2i(0, 1));
            Inventory near = Chest(3f, 10), far = Chest(150f, 10);

            // Bag 2 plus the chest at 3 m (10) gives 12; the chest at 150 m is out of range.
            Assert.Equal(12, InventoryManagement.CountItem("$item_wood"));
            // Removing 7 empties the bag's 2 first, then takes 5 from the near chest, leaving 0, 5
            // and 10.
            Assert.Equal(7, InventoryManagement.RemoveItem("$item_wood", 7));
            Assert.Equal(new[] { 0, 5, 10 }, new[] { Wood(Bag), Wood(near), Wood(far) });
        }

        [Theory]
        [InlineData("range", 0, 10)]
        [InlineData("leaveOne", 9, 1)]
        [InlineData("toggle", 0, 10)]
        [InlineData("yaml", 0, 10)]
        public void ChestMaterialsFollowPullRangeLeaveOneTheToggleAndTheYaml(string rule, int counted, int left)
        {
            // A 2 m range excludes the chest at 3 m, so nothing is counted and all 10 remain.
            if (rule == "range") Set(SolviZoPlugin.PullRange, 2f);
            // Leave-one keeps a single wood in the chest, so 9 are counted and even a request for
            // 20 leaves 1.
            if (rule == "leaveOne") Set(SolviZoPlugin.LeaveOne, true);
            if (rule == "toggle")
            {
                // Setting the player's LLCB_PreventPulling entry to "0" turns chest pulling off;
                // the undo removes the key entirely.
                P.m_customData["LLCB_PreventPulling"] = "0";
                _undo.Add(() => P.m_customData.Remove("LLCB_PreventPulling"));
            }
            if (rule == "yaml")
            {
                string yaml = SolviZoPlugin.ContainerData.Value;
                // The YAML excludes Wood from containers named piece_chest_wood, which is the name
                // Chest gives its object.
                SolviZoPlugin.ContainerData.AssignLocalValue("piece_chest_wood:\n  exclude: [Wood]\n");
                _undo.Add(() => SolviZoPlugin.ContainerData.AssignLocalValue(yaml));
            }
            Inventory chest = Chest(3f, 10);

            Assert.Equal(counted, InventoryManagement.CountItem("$item_wood"));
            InventoryManagement.RemoveItem("$item_wood", 20);
            Assert.Equal(left, Wood(chest));
        }

        [Fact]
        public void EnchantedItemsInTheDedicatedCellsCountAsEquipmentOnceEach()
        {
            ItemDrop.ItemData helmet = Gear(Type.Helmet, "$helmet", new Vector2i(0, 1), false);
            P.EquipItem(helmet);
            // Slots 5, 6 and 8 are the wishbone, demister and ring cells; each item is enchanted.
            var dedicated = new[] { (5, "$item_wishbone"), (6, "$item_demister"), (8, "SilverRing") }
                .Select(s => Gear(Type.Utility, s.Item2, SlotLayout.EquipmentPos(Bag, s.Item1), true)).ToList();

            // The enchanted items follow the worn helmet in slot order.
            Assert.Equal(dedicated.Prepend(helmet), P.GetEquipment());
            // The second identical call shows that repeated queries do not add the slot items
            // again.
            Assert.Equal(dedicated.Prepend(helmet), P.GetEquipment());
        }

        [Theory]
        [InlineData(false, true, true, 1)]
        [InlineData(true, false, true, 1)]
        [InlineData(true, true, false, 2)]
        public void OnlyEnchantedSlotItemsAreAddedAndOnlyWhileTheSettingAndTheRowAreOn(bool enchant, bool row, bool magic, int listed)
        {
            P.EquipItem(Gear(Type.Helmet, "$helmet", new Vector2i(0, 1), false));
            Gear(Type.Utility, "$item_wishbone", SlotLayout.EquipmentPos(Bag, 5), magic);
            Gear(Type.Utility, "$item_demister", SlotLayout.EquipmentPos(Bag, 6), true);
            Set(SolviZoPlugin.EpicLootToolEnchant, enchant);
            Set(SolviZoPlugin.EquipmentRowEnabled, row);

            Assert.Equal(listed, P.GetEquipment().Count);
        }

        private MultiSelectItemListElement Row()
        {
            // A RectTransform is added up front because the row is a UI element.
            var go = new GameObject("ListRow", typeof(RectTransform));
            _made.Add(go);
            return go.AddComponent<MultiSelectItemListElement>();
        }

        [Theory]
        [InlineData("equip", "◆")]
        [InlineData("quick", "●")]
        [InlineData("normal", null)]
        public void EpicLootListRowsMarkItemsInEquipmentAndQuickSlots(string cell, string? mark)
        {
            // Equipment slot 0, quick slot 2, or an ordinary cell decides which mark the row
            // should show.
            Vector2i pos = cell == "equip" ? SlotLayout.EquipmentPos(Bag, 0) : cell == "quick" ? SlotLayout.QuickPos(Bag, 2) : new Vector2i(0, 1);
            ItemDrop.ItemData item = Put("Club", 1, pos);
            MultiSelectItemListElement row = Row();

            row.SetItem(new ItemListElement(item));

            // No mark child, or a null text, reads as no mark.
            Text text = row.transform.Find("VELNEVEX_EquipMark")?.GetComponent<Text>();
            Assert.Equal(mark, text?.text);
            if (mark != null)
                Assert.Equal(mark == "◆" ? new Color(1f, 0.84f, 0f, 1f) : new Color(0.35f, 1f, 1f, 1f), text.color);
        }

        [Fact]
        public void ARowRefilledWithAnUnslottedItemHidesItsMark()
        {
            MultiSelectItemListElement row = Row();
            row.SetItem(new ItemListElement(Put("Club", 1, SlotLayout.QuickPos(Bag, 0))));
            row.SetItem(new ItemListElement(Put("Club", 1, new Vector2i(0, 1))));

            // Refilling the same row reuses the mark object and deactivates it, rather than
            // removing it.
            Assert.False(row.transform.Find("VELNEVEX_EquipMark").gameObject.activeSelf);
        }

        private void AugmentCost(int rubies)
        {
            // Each augment is priced at the given number of rubies.
            AugmentHelper.AugmentCost.Add(new(ObjectDB.instance.GetItemPrefab("Ruby").GetComponent<ItemDrop>(), rubies));
            // The undo clears the whole cost list, since each test adds only this one entry.
            _undo.Add(AugmentHelper.AugmentCost.Clear);
        }

        // Delete 键回收手上的物品：Club 配方 5 木头；两个强化过的效果各花了 3 红宝石
        [Fact]
        public void RecyclingAnAugmentedItemAlsoReturnsTheAugmentMaterials()
        {
            // A 100% ratio returns the full recipe, so the club gives back its 5 wood.
            Set(SolviZoPlugin.RecycleEnabled, true);
            Set(SolviZoPlugin.RecycleRatio, 100);
            AugmentCost(3);
            ItemDrop.ItemData club = Put("Club", 1, new Vector2i(0, 1));
            // Two augmented indices at 3 rubies each give 6 rubies.
            club.SaveMagicItem(new MagicItem { AugmentedEffectIndices = { 0, 2 } });
            Gui.Show(null);
            GameHost.Frames(1);
            UIInputHandler cell = Gui.m_playerGrid.GetComponentsInChildren<InventoryElement>().First(e => e.Position == new Vector2i(0, 1)).GetComponent<UIInputHandler>();
            // A left-down on the club's cell picks it up, so the Delete key acts on the held item.
            cell.m_onLeftDown(cell);

            Input.SetKey(KeyCode.Delete, true);
            GameHost.Frames(1);

            Assert.False(Bag.ContainsItem(club));
            Assert.Equal(new[] { 5, 6 }, new[] { Wood(Bag), Bag.CountItems("$item_ruby") });
        }

        // 单个序号与序号列表都读；负数不算，重复的只算一次；数量不大于 0 的跳过；什么都没有时是 null
        [Theory]
        [InlineData(-1, new[] { -1, 1, 1 }, 3, 3)]
        [InlineData(1, new[] { 1, 2 }, 3, 6)]
        [InlineData(-1, new int[0], 3, null)]
        [InlineData(0, new int[0], 0, null)]
        public void AugmentMaterialsReadEachAugmentedIndexOnce(int single, int[] list, int rubies, int? total)
        {
            AugmentCost(rubies);
            var item = new ItemDrop.ItemData { m_shared = new() { m_name = "$item_club" } };
            item.SaveMagicItem(new MagicItem { AugmentedEffectIndex = single, AugmentedEffectIndices = list.ToList() });

            Assert.Equal(total, Patches.EpicLootRecycle.AugmentMaterials(item)?.Sum(p => p.Value));
        }
    }
}
