/*
 * Tests the quick-stack, restock, sort, lock, keep-amount, trash and recycle features against a
 * running test host, driving them by key presses, panel buttons and clicks on grid cells. Each
 * test builds its own chests and backpack items with Chest and Put, acts once, then checks grid
 * positions, stack counts and on-screen messages. Config changes and other global edits are
 * recorded as undo actions in _undo, and spawned objects in _made, so Dispose can roll them back.
 * Dispose also empties the bag, clears wood's keep amount and lock, and fails the test if the
 * engine logged new errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviZo.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SolviZo.Tests.TestHost;

namespace SolviZo.Tests
{
    public class QuickStoreTests : IDisposable
    {
        /// <summary>
        /// Chest objects and ground drops created by a test; Dispose destroys them so later tests
        /// don't find them as nearby containers.
        /// </summary>
        private readonly List<GameObject> _made = new();
        /// <summary>
        /// Restore actions for config entries, item values and the recipe list, run in Dispose in
        /// the order they were added.
        /// </summary>
        private readonly List<Action> _undo = new();
        /// <summary>
        /// Error count taken when the test instance is built; Dispose compares against it, so only
        /// errors raised during this test fail it.
        /// </summary>
        private readonly int _errors = EngineLoop.Errors.Count;
        private static Player P => GameHost.Player;
        private static Inventory Bag => P.GetInventory();
        private static InventoryGui Gui => InventoryGui.instance;
        private static List<string> Messages => MessageHud.instance.m_shownMessages;
        private static Button TrashButton => Find(Gui.m_player, "VELNEVEX_TrashButton");
        /// <summary>
        /// Transform.Find gives null once the confirm dialog is gone, which the trash test relies
        /// on after hiding the GUI.
        /// </summary>
        private static Transform Dialog => Gui.transform.Find("VELNEVEX_TrashConfirm");

        public QuickStoreTests()
        {
            TestHost.Ensure();
            // Messages from earlier tests would otherwise satisfy Assert.Contains checks.
            Messages.Clear();
        }

        public void Dispose()
        {
            Gui.Hide();
            // Keys held by an interrupted Press or Click are released so no key stays down into
            // the next test.
            foreach (KeyCode key in new[] { KeyCode.LeftAlt, KeyCode.P, KeyCode.L, KeyCode.O, KeyCode.Delete }) Input.SetKey(key, false);
            GameHost.Frames(1);
            foreach (GameObject go in _made) UnityEngine.Object.Destroy(go);
            foreach (Action undo in _undo) undo();
            // Items are unequipped before the list is cleared, so the player keeps no equipped
            // item that is no longer in the bag.
            foreach (ItemDrop.ItemData item in Bag.GetAllItems().ToList()) P.UnequipItem(item, false);
            Bag.GetAllItems().Clear();
            KeepAmount.Set(P, "$item_wood", 0);
            // Item builds a fresh wood item only to ask whether the wood name is locked; Toggle
            // runs only when it is, so the lock always ends off.
            if (ItemLock.IsLocked(Item("Wood", 1))) ItemLock.Toggle(Item("Wood", 1));
            GameHost.Frames(1);
            Assert.Equal(_errors, EngineLoop.Errors.Count);
        }

        /// <summary>
        /// Writes a config value for this test only; the old value is captured now and put back by
        /// Dispose.
        /// </summary>
        private void Set<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            entry.Value = value;
            _undo.Add(() => entry.Value = old);
        }

        private static ItemDrop.ItemData Item(string prefab, int stack, int quality = 1)
        {
            GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
            // The prefab's item data is cloned so changing stack and quality does not touch the
            // prefab's own data.
            ItemDrop.ItemData item = go.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = go;
            item.m_stack = stack;
            item.m_quality = quality;
            return item;
        }

        private static ItemDrop.ItemData Put(Inventory inventory, string prefab, int stack, int x, int y, int quality = 1)
        {
            ItemDrop.ItemData item = Item(prefab, stack, quality);
            // AddItem must accept the exact cell; a false result fails the test at once instead of
            // leaving a later count off.
            Assert.True(inventory.AddItem(item, new Vector2i(x, y)));
            return item;
        }

        // 玩家建的箱子，离玩家 x 米；items：(预制体, 数量, 格 x, 格 y)
        private Inventory Chest(float x, params (string, int, int, int)[] items)
        {
            var go = new GameObject("piece_chest_wood");
            go.transform.position = new Vector3(x, 0f, 0f);
            // The creator field is set to the local player's ID, which makes the object count as a
            // chest the player built.
            go.AddComponent<ZNetView>().GetZDO().Set("creator", Game.instance.GetPlayerProfile().GetPlayerID());
            _made.Add(go);
            Inventory inventory = go.AddComponent<Container>().GetInventory();
            foreach (var (prefab, stack, cx, cy) in items) Put(inventory, prefab, stack, cx, cy);
            // One frame lets the new container register before the test looks for nearby chests.
            GameHost.Frames(1);
            return inventory;
        }

        /// <summary>
        /// Single throws if no container, or more than one, holds this inventory, which catches
        /// setup mistakes.
        /// </summary>
        private static Container Of(Inventory chest) => Container.FindObjectsOfType<Container>().Single(c => c.GetInventory() == chest);

        private static int Count(Inventory inventory, string prefab) => inventory.CountItems(Item(prefab, 1).m_shared.m_name);
        /// <summary>
        /// Items ordered by row, then column, each as "name stack"; for example wood 40 at (0,0)
        /// and a club at (1,0) give "$item_wood 40", "$item_club 1".
        /// </summary>
        private static string[] Names(Inventory inventory) => inventory.GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).Select(i => i.m_shared.m_name + " " + i.m_stack).ToArray();
        /// <summary>
        /// Inactive buttons are included, so tests can find a hidden button and check activeSelf.
        /// </summary>
        private static Button Find(Transform root, string name) => root.GetComponentsInChildren<Button>(true).First(b => b.name == name);

        // 玩家背包格子（界面打开后格网才建好）
        private static UIInputHandler Cell(int x, int y)
        {
            GameHost.Frames(1);
            return Gui.m_playerGrid.GetComponentsInChildren<InventoryElement>().First(e => e.Position.x == x && e.Position.y == y).GetComponent<UIInputHandler>();
        }

        // 点格子；alt：按住锁定键点
        private static void Click(UIInputHandler cell, bool right = false, bool alt = false)
        {
            Input.SetKey(KeyCode.LeftAlt, alt);
            (right ? cell.m_onRightDown : cell.m_onLeftDown)(cell);
            Input.SetKey(KeyCode.LeftAlt, false);
        }

        // 只动普通行里可堆叠的物品：快捷栏（第 0 行）、末尾的槽位行与不可堆叠的不动
        [Fact]
        public void QuickStackKeyStoresIntoNearbyChestsThatAlreadyHoldTheItem()
        {
            // Setup traced: the hotbar wood (row 0), the club (not stackable), the stone (no chest
            // holds stone) and the wood in the first row past the normal rows must all stay. Only
            // the 30 wood in row 1 moves, to the 2 m chest: 10 + 30 = 40.
            Put(Bag, "Wood", 5, 0, 0);
            Put(Bag, "Wood", 30, 0, 1);
            Put(Bag, "Stone", 20, 1, 1);
            Put(Bag, "Club", 1, 2, 1);
            Put(Bag, "Wood", 5, 0, SlotLayout.NormalRows(Bag));
            // The 30 m chest also holds wood and must get none, and the 3 m chest holds only coal,
            // so neither receives anything.
            Inventory near = Chest(2f, ("Wood", 10, 0, 0), ("Club", 1, 1, 0)), other = Chest(3f, ("Coal", 1, 0, 0)), far = Chest(30f, ("Wood", 1, 0, 0));

            Press(KeyCode.P);

            Assert.Equal(new[] { "$item_wood 40", "$item_club 1" }, Names(near));
            Assert.Equal(new[] { "$item_coal 1" }, Names(other));
            Assert.Equal(1, Count(far, "Wood"));
            Assert.Equal(new[] { "$item_wood 5", "$item_stone 20", "$item_club 1", "$item_wood 5" }, Names(Bag));
            // One stack moved, so the message counts one group.
            Assert.Contains("已入库 1 组物品", Messages);
        }

        [Fact]
        public void RestockKeyTopsUpPartialStacksFromChests()
        {
            ItemDrop.ItemData meat = Put(Bag, "CookedMeat", 10, 0, 1);
            // Stack set to 30 below the maximum, so restock takes 30 of the chest's 50 meat,
            // leaving 20.
            meat.m_stack = meat.m_shared.m_maxStackSize - 30;
            Inventory chest = Chest(2f, ("CookedMeat", 50, 0, 0));

            Press(KeyCode.L);

            Assert.Equal(meat.m_shared.m_maxStackSize, meat.m_stack);
            Assert.Equal(20, Count(chest, "CookedMeat"));
            Assert.Contains("已回补 1 / 1 件物品", Messages);
        }

        [Fact]
        public void SortKeyMergesAndOrdersTheOpenChest()
        {
            Inventory chest = Chest(2f, ("Wood", 30, 0, 0), ("Club", 1, 1, 0), ("Wood", 30, 2, 0), ("CookedMeat", 5, 3, 0));
            Gui.Show(Of(chest));

            Press(KeyCode.O);

            // The two 30-wood stacks merge into one 60 stack before ordering.
            Assert.Equal(new[] { "$item_wood 60", "$item_boar_meat_cooked 5", "$item_club 1" }, Names(chest));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SortKeyWithNoChestSortsOnlyTheNormalRowsOfTheBackpack(bool topDown)
        {
            Set(SolviZoPlugin.SortTopDown, topDown);
            // Target row: row 1, the first row under the hotbar, when sorting top-down; otherwise
            // the last normal row.
            int normal = SlotLayout.NormalRows(Bag), row = topDown ? 1 : normal - 1;
            // The club in hotbar row 0 and the wood two rows past the normal rows must keep their
            // exact cells.
            ItemDrop.ItemData hotbar = Put(Bag, "Club", 1, 0, 0), tail = Put(Bag, "Wood", 5, 0, normal + 2);
            Put(Bag, "Stone", 5, 3, 1);
            Put(Bag, "Coal", 5, 4, 2);
            Gui.Show(null);

            Press(KeyCode.O);

            Assert.Equal(new Vector2i(0, 0), hotbar.m_gridPos);
            Assert.Equal(new Vector2i(0, normal + 2), tail.m_gridPos);
            // Stone at (3,1) and coal at (4,2) end up packed from column 0 of the target row, coal
            // before stone.
            Assert.Equal("$item_coal", Bag.GetItemAt(0, row).m_shared.m_name);
            Assert.Equal("$item_stone", Bag.GetItemAt(1, row).m_shared.m_name);
        }

        [Fact]
        public void SortingAChestOwnedByAnotherPlayerIsDoneByItsOwner()
        {
            Inventory chest = Chest(2f, ("Wood", 10, 3, 1));
            // Owner set to ID 2, which is not the local player; the sort must still move the wood
            // from (3,1) to (0,0).
            Of(chest).GetComponent<ZNetView>().GetZDO().SetOwner(2L);
            Gui.Show(Of(chest));

            Press(KeyCode.O);

            Assert.Equal(new Vector2i(0, 0), chest.GetAllItems().Single().m_gridPos);
        }

        [Fact]
        public void ChestPanelButtonsRunTheirActions()
        {
            Inventory chest = Chest(2f, ("Wood", 10, 3, 1), ("Stone", 50, 0, 1));
            Put(Bag, "Wood", 30, 0, 1);
            Gui.Show(Of(chest));
            GameHost.Frames(1);

            // Button 0 stores: the bag's 30 wood join the chest's 10.
            Find(Gui.m_container, "VELNEVEX_QuickStore_0").onClick.Invoke();
            Assert.Equal(40, Count(chest, "Wood"));
            ItemDrop.ItemData stone = Put(Bag, "Stone", 1, 1, 1);
            Find(Gui.m_container, "VELNEVEX_QuickStore_1").onClick.Invoke();
            // Button 1 restocks: the single stone takes all 50 from the chest, making 51.
            Assert.Equal(51, stone.m_stack);
            Find(Gui.m_container, "VELNEVEX_QuickStore_2").onClick.Invoke();
            // Button 2 sorts the chest, moving the wood from (3,1) to (0,0).
            Assert.Equal(new Vector2i(0, 0), chest.GetItem("$item_wood").m_gridPos);
        }

        [Fact]
        public void AltLeftClickLocksAnItemNameAndQuickStoreLeavesItAlone()
        {
            Put(Bag, "Wood", 30, 0, 1);
            Inventory chest = Chest(2f, ("Wood", 10, 0, 0));
            Gui.Show(null);
            UIInputHandler cell = Cell(0, 1);

            Click(cell, alt: true);
            GameHost.Frames(1);

            Assert.Contains("已锁定：$item_wood", Messages);
            Assert.True(cell.GetComponent<ElementKit>().LockMark.enabled);
            // With wood locked, none of store, restock or sort may touch it: the counts stay 30
            // and 10 and the stack stays at (0,1).
            foreach (KeyCode key in new[] { KeyCode.P, KeyCode.L, KeyCode.O }) Press(key);
            Assert.Equal(30, Count(Bag, "Wood"));
            Assert.Equal(10, Count(chest, "Wood"));
            Assert.Equal(new Vector2i(0, 1), Bag.GetItem("$item_wood").m_gridPos);
            Click(cell, alt: true);
            Assert.Contains("已解锁：$item_wood", Messages);
        }

        [Fact]
        public void AltRightClickSetsAKeepAmountThatQuickStackAndRestockHonour()
        {
            Put(Bag, "Wood", 50, 0, 1);
            Inventory chest = Chest(2f, ("Wood", 10, 0, 0));
            Gui.Show(null);
            UIInputHandler cell = Cell(0, 1);

            // Alt plus right click opens the text input where the keep amount is typed.
            Click(cell, right: true, alt: true);
            Assert.True(TextInput.IsVisible());
            TextInput.instance.OnEnter("20");
            GameHost.Frames(1);

            Assert.Contains("保留数量：20　$item_wood", Messages);
            Assert.Contains("保留数量：20（按住", Bag.GetItem("$item_wood").GetTooltip());
            Assert.Equal("20", cell.GetComponent<ElementKit>().KeepMark.text);
            Press(KeyCode.P);
            // Keep amount 20 of 50: quick stack stores 30, so the chest goes from 10 to 40.
            Assert.Equal(new[] { 20, 40 }, new[] { Count(Bag, "Wood"), Count(chest, "Wood") });
            Bag.GetItem("$item_wood").m_stack = 5;
            // With the bag cut to 5, restock refills only up to the keep amount of 20, taking 15
            // and leaving the chest 25.
            Press(KeyCode.L);
            Assert.Equal(new[] { 20, 25 }, new[] { Count(Bag, "Wood"), Count(chest, "Wood") });

            Click(cell, right: true, alt: true);
            // An empty entry clears the keep amount to 0 and hides the number on the cell.
            TextInput.instance.OnEnter("");
            GameHost.Frames(1);
            Assert.Equal(0, KeepAmount.OfName("$item_wood"));
            Assert.False(cell.GetComponent<ElementKit>().KeepMark.gameObject.activeSelf);
        }

        [Fact]
        public void TrashButtonDiscardsTheSliderAmountOfTheHeldItem()
        {
            Put(Bag, "Wood", 30, 0, 1);
            Gui.Show(null);
            GameHost.Frames(1);
            // With nothing held, the button shows only a hint and opens no dialog.
            TrashButton.onClick.Invoke();
            Assert.Contains("请先用鼠标拿起要丢弃的物品", Messages);

            // A plain left click picks up the whole stack, which the trash button then acts on.
            Click(Cell(0, 1));
            TrashButton.onClick.Invoke();
            Assert.True(Dialog.gameObject.activeSelf);
            Dialog.GetComponentInChildren<Slider>().value = 12;
            // The slider picks 12 of the 30, so 18 remain.
            Find(Dialog, "ok").onClick.Invoke();

            Assert.False(Dialog.gameObject.activeSelf);
            Assert.Equal(18, Count(Bag, "Wood"));
            Gui.Hide();
            GameHost.Frames(1);
            // Hiding the inventory removes the dialog, so the lookup returns null.
            Assert.Null(Dialog);
        }

        [Fact]
        public void DeleteKeyDiscardsTheHeldItemAtOnceUnequippingIt()
        {
            ItemDrop.ItemData club = Put(Bag, "Club", 1, 0, 1);
            P.EquipItem(club);
            Gui.Show(null);
            Click(Cell(0, 1));

            // Delete discards without a dialog; the equipped club must also be unequipped so the
            // right hand is empty.
            Press(KeyCode.Delete);

            Assert.False(club.m_equipped);
            Assert.Null(P.GetRightItem());
            Assert.Empty(Bag.GetAllItems());
        }

        [Fact]
        public void TrashCanOffHidesTheButtonAndIgnoresDelete()
        {
            Set(SolviZoPlugin.TrashCanEnabled, false);
            Put(Bag, "Wood", 30, 0, 1);
            Gui.Show(null);
            Click(Cell(0, 1));

            Press(KeyCode.Delete);

            // The switch hides the button and also makes Delete do nothing; all 30 wood stay.
            Assert.False(TrashButton.gameObject.activeSelf);
            Assert.Equal(30, Count(Bag, "Wood"));
        }

        // 回收按钮：放得下的材料进背包，放不下的掉在地上
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RecycleButtonReturnsMaterialsToTheBagOrTheGround(bool full)
        {
            Set(SolviZoPlugin.RecycleEnabled, true);
            // The fill loop runs only when full is true; cell (0,1) is then emptied again for the
            // arrows, leaving no free slot for the returned wood.
            for (int y = 0; y < (full ? Bag.GetHeight() : 0); y++)
                for (int x = 0; x < Bag.GetWidth(); x++)
                    Put(Bag, "Stone", 1, x, y);
            Bag.GetAllItems().RemoveAll(i => i.m_gridPos.x == 0 && i.m_gridPos.y == 1);
            Put(Bag, "ArrowWood", 30, 0, 1);
            Gui.Show(null);
            Click(Cell(0, 1));
            TrashButton.onClick.Invoke();
            // 27 of the 30 arrows are recycled, leaving 3, and 5 wood come back.
            Dialog.GetComponentInChildren<Slider>().value = 27;
            Find(Dialog, "VELNEVEX_RecycleButton").onClick.Invoke();

            Assert.Equal(3, Count(Bag, "ArrowWood"));
            Assert.Contains("回收获得：$item_wood x5", Messages);
            Assert.Equal(full ? 0 : 5, Count(Bag, "Wood"));
            ItemDrop[] drops = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Where(d => d.m_itemData.m_shared.m_name == "$item_wood").ToArray();
            // Ground drops go into _made so Dispose destroys them; in the full case the 5 wood are
            // summed over the drops.
            _made.AddRange(drops.Select(d => d.gameObject));
            Assert.Equal(full ? 5 : 0, drops.Sum(d => d.m_itemData.m_stack));
        }

        [Theory]
        [InlineData(KeyCode.P, 0)]
        [InlineData(KeyCode.L, 1)]
        [InlineData(KeyCode.O, 2)]
        public void EachActionIsOffWithItsOwnSwitch(KeyCode key, int index)
        {
            // index picks the switch that matches the key and the button: 0 quick stack, 1
            // restock, 2 sort.
            Set(new[] { SolviZoPlugin.QuickStackEnabled, SolviZoPlugin.RestockEnabled, SolviZoPlugin.SortEnabled }[index], false);
            Inventory chest = Chest(2f, ("Wood", 10, 3, 1));
            Put(Bag, "Wood", 30, 0, 1);
            Gui.Show(Of(chest));

            Press(key);

            Assert.False(Find(Gui.m_container, "VELNEVEX_QuickStore_" + index).gameObject.activeSelf);
            // With the action off, the chest wood stays at (3,1) with 10; a working sort would
            // move it, store would add 30, and restock would take from it.
            Assert.Equal(new Vector2i(3, 1), chest.GetAllItems().Single().m_gridPos);
            Assert.Equal(10, Count(chest, "Wood"));
        }

        [Fact]
        public void QuickStackWithAChestOpenUsesOnlyThatChest()
        {
            Inventory open = Chest(2f, ("Stone", 1, 0, 0)), near = Chest(3f, ("Wood", 1, 0, 0));
            Put(Bag, "Stone", 5, 0, 1);
            Put(Bag, "Wood", 5, 1, 1);
            Gui.Show(Of(open));

            Press(KeyCode.P);

            // With a chest open, only it is used: stone 1 + 5 = 6, while the other chest's wood
            // stays at 1 even though the bag holds wood.
            Assert.Equal(6, Count(open, "Stone"));
            Assert.Equal(1, Count(near, "Wood"));
        }

        [Fact]
        public void QuickStackFindsNoChestOutOfRangeOrInUseByAnother()
        {
            // Multi-chest is turned off for this case.
            Set(SolviZoPlugin.MultiChestEnabled, false);
            Inventory busy = Chest(2f, ("Wood", 1, 0, 0));
            Chest(12f, ("Wood", 1, 0, 0));
            ZDO zdo = Of(busy).GetComponent<ZNetView>().GetZDO();
            zdo.SetOwner(2L);
            // Owned by ID 2 and flagged in use, the 2 m chest is skipped; the 12 m chest is
            // expected to be out of range, so nothing is stored.
            zdo.Set("InUse", true);
            Put(Bag, "Wood", 5, 0, 1);

            Press(KeyCode.P);

            Assert.Contains("附近没有可入库的容器", Messages);
            Assert.Equal(5, Count(Bag, "Wood"));
        }

        [Fact]
        public void StoreTopDownFillsTheChestFromTheTopRow()
        {
            Set(SolviZoPlugin.StoreTopDown, true);
            Inventory chest = Chest(2f, ("Wood", 1, 3, 1));
            ItemDrop.ItemData partial = chest.GetAllItems()[0];
            // The partial stack at (3,1) is 10 short: quick stack fills it first, then the other
            // 20 start a new stack at (0,0), the top row.
            partial.m_stack = partial.m_shared.m_maxStackSize - 10;
            Put(Bag, "Wood", 30, 0, 1);

            Press(KeyCode.P);

            Assert.Equal(partial.m_shared.m_maxStackSize, partial.m_stack);
            Assert.Equal(20, chest.GetItemAt(0, 0).m_stack);
        }

        [Fact]
        public void RestockCanBeLimitedToAmmoAndConsumablesAndMatchesQuality()
        {
            Set(SolviZoPlugin.RestockOnlyAmmoAndConsumables, true);
            Inventory chest = Chest(2f, ("Wood", 10, 0, 0), ("ArrowWood", 10, 1, 0), ("CookedMeat", 10, 2, 0));
            // A quality-2 arrow stack sits next to the quality-1 stack at (1,0); restock must draw
            // only from the quality that matches the bag.
            Put(chest, "ArrowWood", 10, 3, 0, quality: 2);
            Put(Bag, "Wood", 1, 0, 1);
            Put(Bag, "ArrowWood", 1, 1, 1, quality: 2);
            Put(Bag, "CookedMeat", 1, 2, 1);

            Press(KeyCode.L);

            // Wood is neither ammo nor consumable, so it stays at 1; arrows and meat each take the
            // chest's 10.
            Assert.Equal(new[] { "$item_wood 1", "$item_arrow_wood 11", "$item_boar_meat_cooked 11" }, Names(Bag));
            // The quality-1 arrows are left at 10.
            Assert.Equal(10, chest.GetItem("$item_arrow_wood", 1).m_stack);
        }

        [Theory]
        [InlineData(SortCriteriaEnum.Name, "$item_boar_meat_cooked", "$item_club", "$item_copperore", "$item_wood")]
        [InlineData(SortCriteriaEnum.Weight, "$item_boar_meat_cooked", "$item_club", "$item_wood", "$item_copperore")]
        [InlineData(SortCriteriaEnum.Value, "$item_copperore", "$item_boar_meat_cooked", "$item_wood", "$item_club")]
        public void SortOrdersByTheCriterionThenByName(SortCriteriaEnum criterion, params string[] expected)
        {
            Set(SolviZoPlugin.SortCriteria, criterion);
            Inventory chest = Chest(2f, ("Club", 1, 0, 1), ("Wood", 1, 1, 1), ("CopperOre", 1, 2, 1), ("CookedMeat", 1, 3, 1));
            foreach (ItemDrop.ItemData item in chest.GetAllItems())
            {
                ItemDrop.ItemData.SharedData shared = item.m_shared;
                int value = shared.m_value;
                // Values are assigned by starting column: club 5, wood 3, copper ore 1, meat 2, so
                // Value order gives ore, meat, wood, club.
                shared.m_value = new[] { 5, 3, 1, 2 }[item.m_gridPos.x];
                // The old value of each item's shared data is captured separately and put back in
                // Dispose.
                _undo.Add(() => shared.m_value = value);
            }
            Gui.Show(Of(chest));

            Press(KeyCode.O);

            Assert.Equal(expected.Select(n => n + " 1"), Names(chest));
        }

        // Delete 键就是回收键：Club 配方 5 木头（升级每级多 1），木箭 8 木头出 20 支
        [Theory]
        [InlineData("Club", 1, 1, 50, true, 2)]
        [InlineData("Club", 1, 3, 50, true, 4)]
        [InlineData("Club", 1, 1, 10, true, 1)]
        [InlineData("Club", 1, 1, 10, false, 0)]
        [InlineData("ArrowWood", 20, 1, 10, true, 1)]
        [InlineData("ArrowWood", 3, 1, 50, true, 0)]
        [InlineData("ArrowWood", 27, 1, 50, true, 5)]
        public void RecycleReturnsTheRatioPerCraftedUnitRounded(string prefab, int stack, int quality, int ratio, bool roundUp, int wood)
        {
            Set(SolviZoPlugin.RecycleEnabled, true);
            Set(SolviZoPlugin.RecycleRatio, ratio);
            Set(SolviZoPlugin.RecycleRoundUp, roundUp);
            Put(Bag, prefab, stack, 0, 1, quality);
            Gui.Show(null);
            Click(Cell(0, 1));

            // In the rows below, the two Club rows at ratio 10 differ only in roundUp and give 1
            // and 0 wood; the quality-3 Club returns more than quality 1 at the same ratio.
            Press(KeyCode.Delete);

            // Whatever the return, the held stack is always removed from the bag.
            Assert.Equal(0, Count(Bag, prefab));
            Assert.Equal(wood, Count(Bag, "Wood"));
            // The message appears only when some wood comes back.
            Assert.Equal(wood > 0, Messages.Contains($"回收获得：$item_wood x{wood}"));
        }

        [Theory]
        [InlineData("Copper", true)]
        [InlineData("CookedMeat", true)]
        [InlineData("Club", false)]
        public void MaterialsFoodAndItemsWithoutRecipeAreOnlyDiscarded(string prefab, bool recipe)
        {
            Set(SolviZoPlugin.RecycleEnabled, true);
            List<Recipe> recipes = ObjectDB.instance.m_recipes;
            List<Recipe> before = recipes.ToList();
            // The recipe list is global, so a copy is taken and restored in Dispose.
            _undo.Add(() => { recipes.Clear(); recipes.AddRange(before); });
            // Every existing recipe for the item is removed; a 10-wood recipe is added back only
            // when recipe is true, yet in every case nothing is returned.
            recipes.RemoveAll(r => r.m_item.name == prefab);
            Recipe made = ScriptableObject.CreateInstance<Recipe>();
            made.m_item = ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();
            made.m_resources = new[] { new Piece.Requirement { m_resItem = ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>(), m_amount = 10 } };
            if (recipe) recipes.Add(made);
            Put(Bag, prefab, 1, 0, 1);
            Gui.Show(null);
            Click(Cell(0, 1));

            Press(KeyCode.Delete);

            Assert.Empty(Bag.GetAllItems());
            // No recycle message may appear; the item is only discarded, leaving the bag empty.
            Assert.DoesNotContain(Messages, m => m.StartsWith("回收获得"));
        }
    }
}
