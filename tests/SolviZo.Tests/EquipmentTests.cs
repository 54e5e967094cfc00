/*
 * Tests the plugin's backpack layout: extra normal rows, then two equipment rows and a quick-slot
 * row, along with their hotkeys, HUD bar, auto-equip, repair and chest-panel drag. The constructor
 * records the backpack height, clears the player, and calls OnSpawned so the plugin resizes the
 * backpack. Dispose undoes the test: it hides the GUI, removes added recipes, destroys created
 * objects, releases keys, clears the player again, and restores the saved height. Settings change
 * only through With, which restores them even when an assertion throws. Private game fields and
 * methods are reached through AccessTools reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Type = ItemDrop.ItemData.ItemType;
using static SolviZo.Tests.TestHost;

namespace SolviZo.Tests
{
    public class EquipmentTests : IDisposable
    {
        /// <summary>
        /// These are the Humanoid fields for every worn item; Clear unequips each one.
        /// </summary>
        private static readonly string[] Hands = { "m_rightItem", "m_leftItem", "m_helmetItem", "m_chestItem", "m_legItem", "m_shoulderItem", "m_utilityItem", "m_trinketItem" };
        private readonly List<UnityEngine.Object> _made = new();
        private readonly List<Recipe> _recipes = new();
        /// <summary>
        /// The height before the plugin resizes the backpack; Dispose writes it back directly.
        /// </summary>
        private readonly int _height;
        private static Player P => GameHost.Player;
        private static Inventory Bag => P.GetInventory();
        private static InventoryGui Gui => InventoryGui.instance;

        public EquipmentTests()
        {
            TestHost.Ensure();
            _height = Bag.GetHeight();
            Clear();
            P.OnSpawned(false); // 游戏生成玩家：背包按插件的行数展开
        }

        public void Dispose()
        {
            Gui.Hide();
            P.SetCraftingStation(null);
            foreach (Recipe r in _recipes) ObjectDB.instance.m_recipes.Remove(r);
            foreach (UnityEngine.Object o in _made) UnityEngine.Object.Destroy(o);
            foreach (KeyCode k in new[] { KeyCode.LeftAlt, KeyCode.Z, KeyCode.Alpha1, KeyCode.E, KeyCode.LeftShift }) Input.SetKey(k, false);
            Clear();
            P.UpdateEquipmentStatusEffects();
            GameHost.Frames(1);
            // Inventory has no height setter, so the field is written through reflection, after
            // the items are gone.
            AccessTools.Field(typeof(Inventory), "m_height").SetValue(Bag, _height);
        }

        private static void Clear()
        {
            foreach (string f in Hands) P.UnequipItem(Hand(f));
            // m_equipped is reset by hand so that removed items are not left flagged as worn.
            foreach (ItemDrop.ItemData item in Bag.GetAllItems().ToArray()) { item.m_equipped = false; Bag.RemoveItem(item); }
            ((IList)AccessTools.Field(typeof(Player), "m_actionQueue").GetValue(P)).Clear();
        }

        // 改一项设置跑完 body 再改回去
        private static void With<T>(ConfigEntry<T> entry, T value, Action body)
        {
            T old = entry.Value;
            entry.Value = value;
            try { body(); }
            finally { entry.Value = old; }
        }

        private static ItemDrop.ItemData Hand(string field) => (ItemDrop.ItemData)AccessTools.Field(typeof(Humanoid), field).GetValue(P);
        /// <summary>
        /// True while an equip or unequip for the item is still waiting in the player's action
        /// queue.
        /// </summary>
        private static bool Queued(ItemDrop.ItemData item) => (bool)AccessTools.Method(typeof(Player), "IsEquipActionQueued").Invoke(P, new object[] { item });
        private static List<InventoryElement> Elements() => (List<InventoryElement>)AccessTools.Field(typeof(InventoryGrid), "m_elements").GetValue(Gui.m_playerGrid);
        /// <summary>
        /// Reads the text under the cell's "binding" child, which holds the slot label or key.
        /// </summary>
        private static string Binding(Component c) => c.transform.Find("binding").GetComponent<TMP_Text>().text;

        private static ItemDrop.ItemData Gear(Type type, string name = null) =>
            new() { m_shared = new() { m_name = name ?? "$" + type, m_itemType = type, m_useDurability = true } };

        /// <summary>
        /// Returns null when the cell is blocked, so an assert on the result catches a failed
        /// placement.
        /// </summary>
        private static ItemDrop.ItemData Put(ItemDrop.ItemData item, int x, int y) => Bag.AddItem(item, new Vector2i(x, y)) ? item : null;

        private static void Open()
        {
            Gui.Show(null);
            // Assertions are read two frames after Show.
            GameHost.Frames(2);
        }

        // 点格子：空手拿起，手上有东西就放下
        private static void Click(int x, int y)
        {
            UIInputHandler handler = Elements().First(e => e.Position.x == x && e.Position.y == y).GetComponent<UIInputHandler>();
            handler.m_onLeftDown(handler);
        }

        [Fact]
        public void SpawnSizesTheBackpackAndASettingChangeReappliesItKeepingItems()
        {
            // With default settings: 4 normal rows + 5 extra rows, then 2 equipment rows and 1
            // quick row, giving 12.
            Assert.Equal(4 + 5 + 2 + 1, Bag.GetHeight());
            var wood = Put(Gear(Type.Material), 3, 8);
            With(SolviZoPlugin.InventoryExtraRows, 0, () =>
            {
                // With no extra rows the height is 4 + 3. The wood at row 8 must be moved into the
                // remaining normal rows, not dropped.
                Assert.Equal(4 + 3, Bag.GetHeight());
                Assert.True(Bag.ContainsItem(wood) && wood.m_gridPos.y < 4);
            });
            Assert.Equal(12, Bag.GetHeight());
        }

        [Fact]
        public void PastNineRowsTheBigBackpackScrollsByWheelAndScrollbar() => With(SolviZoPlugin.BigBackpackEnabled, true, () => With(SolviZoPlugin.InventoryExtraRows, 10, () =>
        {
            // 4 + 10 extra rows gives 14 normal rows, past the 9 that show without scrolling.
            Assert.Equal(14 + 3, Bag.GetHeight());
            Open();
            RectTransform content = Gui.m_playerGrid.m_gridRoot;
            // The mouse sits over a grid cell so the wheel input applies to the backpack.
            Input.mousePosition = Elements()[8].transform.position;
            Input.mouseScrollDelta = new Vector2(0f, -1f);
            GameHost.Frames(1);
            Assert.Equal(5 * 70f, content.anchoredPosition.y);
            // Setting the scrollbar to 1 returns the content to the top.
            Gui.m_player.Find("BianJieGongYi_ScrollBar").GetComponent<Scrollbar>().value = 1f;
            GameHost.Frames(1);
            Assert.Equal(0f, content.anchoredPosition.y);
        }));

        [Fact]
        public void TheSlotCellsMoveAsideWithTheirLabelsAndWornGearShowsInItsSlot()
        {
            var helmet = Put(Gear(Type.Helmet), 0, 0);
            P.EquipItem(helmet);
            Open();
            // The worn helmet is moved from (0,0) to the helmet slot at (0,9).
            Assert.Equal(new Vector2i(0, 9), helmet.m_gridPos);
            List<InventoryElement> cells = Elements();
            // With a width of 8, cells 72 to 80 are row 9 plus (0,10): the nine equipment slots,
            // all re-parented onto the slot layer.
            Assert.All(cells.Skip(72).Take(9), e => Assert.Equal("BianJieGongYi_SlotLayer", e.transform.parent.name));
            Assert.Equal(SlotLayout.EquipNames, cells.Skip(72).Take(9).Select(Binding));
            // Cell 81, at (1,10), is unused and hidden.
            Assert.False(cells[81].gameObject.activeSelf);
            // Cell 88 is the first quick slot, at (0,11).
            Assert.Equal("Alt + Z", Binding(cells[88]));
            Assert.True(cells[72].transform.Find("icon").GetComponent<Image>().enabled);
            Transform layer = cells[72].transform.parent;
            Assert.NotNull(layer.Find("BianJieGongYi_SlotBkg"));
            // 装备行与快捷槽都关掉：克隆的背景清掉
            With(SolviZoPlugin.EquipmentRowEnabled, false, () => With(SolviZoPlugin.QuickSlotsEnabled, false, () =>
            {
                GameHost.Frames(2);
                Assert.Null(layer.Find("BianJieGongYi_SlotBkg"));
            }));
        }

        // 戴上的头盔要进装备格，格里躺着一顶没戴的：有空格就把它挪走；普通格全满时两顶都不动，不叠在一格里
        [Theory]
        [InlineData(false, 0, 9, 1, 0)]
        [InlineData(true, 0, 0, 0, 9)]
        public void WornGearTakesItsCellOnlyWhenTheOccupantCanMoveAside(bool full, int x, int y, int oldX, int oldY)
        {
            var old = Put(Gear(Type.Helmet, "$old"), 0, 9);
            // The worn helmet starts at (0,0) while an unworn one sits in its slot.
            var helmet = Put(Gear(Type.Helmet), 0, 0);
            // Filling i = 1 to 71 at (i % 8, i / 8) covers every normal cell except (0,0), so the
            // old helmet has nowhere to go.
            for (int i = 1; full && i < 72; i++) Put(Gear(Type.Material), i % 8, i / 8);
            P.EquipItem(helmet);
            Open();
            // With room, the old helmet ends at (1,0). When the bag is full, both helmets stay
            // where they were.
            Assert.Equal((new Vector2i(x, y), new Vector2i(oldX, oldY)), (helmet.m_gridPos, old.m_gridPos));
        }

        [Theory]
        [InlineData(Type.Helmet, 0, 9, true)]
        [InlineData(Type.Helmet, 1, 9, false)]
        [InlineData(Type.Material, 0, 9, false)]
        public void DroppingIntoASlotEquipsAFittingItemAndRefusesOthers(Type type, int x, int y, bool fits)
        {
            var item = Put(Gear(type), 0, 0);
            Open();
            Click(0, 0);
            Click(x, y);
            Assert.Equal(fits ? new Vector2i(x, y) : new Vector2i(0, 0), item.m_gridPos);
            Assert.Equal(fits, item.m_equipped);
        }

        [Theory]
        [InlineData("$item_wishbone", 5, 9)]
        [InlineData("$item_demister", 6, 9)]
        [InlineData("SilverRing", 0, 10)]
        public void AnItemInItsDedicatedCellAddsItsEquipEffect(string name, int x, int y)
        {
            var effect = ScriptableObject.CreateInstance<StatusEffect>();
            // The effect is named so it can be found in the status-effect manager by name.
            effect.name = "SE_" + name;
            _made.Add(effect);
            Put(Gear(Type.Utility, name), 0, 0).m_shared.m_equipStatusEffect = effect;
            Open();
            Click(0, 0);
            // The dedicated cells are the wishbone at (5,9), the demister at (6,9) and the ring at
            // (0,10).
            Click(x, y);
            GameHost.Frames(1);
            var seman = (SEMan)AccessTools.Field(typeof(Character), "m_seman").GetValue(P);
            Assert.Contains(seman.GetStatusEffects(), se => se.name == effect.name);
        }

        [Fact]
        public void TheHudBarMirrorsTheQuickRowAndAltZUsesQuickSlotOne()
        {
            var club = Put(Gear(Type.OneHandedWeapon), 0, 11);
            GameHost.Frames(1);
            Transform bar = Hud.instance.transform.Find("hudroot/LLCB_QuickSlotBar");
            // Only children that carry an InventoryElement are quick-slot cells; other children of
            // the bar are ignored.
            List<Transform> cells = bar.Cast<Transform>().Where(t => t.GetComponent<InventoryElement>() != null).ToList();
            Assert.Equal(8, cells.Count);
            // The club in quick slot 1 shows an icon only in the first HUD cell.
            Assert.True(cells[0].Find("icon").gameObject.activeSelf);
            Assert.False(cells[1].Find("icon").gameObject.activeSelf);
            Press(KeyCode.LeftAlt, KeyCode.Z);
            Assert.True(Queued(club));
            // The queued equip finishes within these frames and puts the club in the right hand.
            GameHost.Frames(30);
            Assert.Same(club, Hand("m_rightItem"));
        }

        [Theory]
        [InlineData("inventory")]
        [InlineData("menu")]
        [InlineData("chat")]
        public void QuickSlotKeysDoNothingWhileAMenuChatOrTheInventoryIsOpen(string ui)
        {
            var club = Put(Gear(Type.OneHandedWeapon), 0, 11);
            if (ui == "inventory") Gui.Show(null);
            // Creating a Menu object counts as an open menu.
            if (ui == "menu") _made.Add(new GameObject("Menu", typeof(Menu)));
            if (ui == "chat") Press(KeyCode.Return);
            try
            {
                Press(KeyCode.LeftAlt, KeyCode.Z);
                Assert.False(Queued(club));
            }
            finally { if (ui == "chat") Press(KeyCode.Escape); }
        }

        [Fact]
        public void AnAltDigitComboUsesTheQuickSlotAndNotTheHotbarDigit()
        {
            var hotbar = Put(Gear(Type.OneHandedWeapon, "$a"), 0, 0);
            var quick = Put(Gear(Type.OneHandedWeapon, "$b"), 0, 11);
            // Alt+1 is bound to the first quick slot, while plain 1 still belongs to the game's
            // hotbar.
            With(SolviZoPlugin.QuickSlotKeys[0], new KeyboardShortcut(KeyCode.Alpha1, KeyCode.LeftAlt), () =>
            {
                Press(KeyCode.LeftAlt, KeyCode.Alpha1);
                Assert.True(Queued(quick));
                // The combo triggers only the quick slot; the hotbar item in (0,0) is not queued.
                Assert.False(Queued(hotbar));
                Press(KeyCode.Alpha1);
                Assert.True(Queued(hotbar));
            });
        }

        [Theory]
        [InlineData(KeyCode.E, "Use", false)]
        [InlineData(KeyCode.LeftShift, "Run", true)]
        public void WhileAComboIsHeldTheGameButtonOnItsMainKeyIsReset(KeyCode main, string button, bool stillOn) =>
            With(SolviZoPlugin.QuickSlotKeys[0], new KeyboardShortcut(main, KeyCode.LeftAlt), () =>
            {
                Input.SetKey(KeyCode.LeftAlt, true);
                Input.SetKey(main, true);
                GameHost.Frames(1);
                Assert.Equal(stillOn, ZInput.GetButton(button));
            });

        [Fact]
        public void HoldingLeftAltDragsTheChestPanelByTheMouseDelta()
        {
            var chest = new GameObject("piece_chest_wood", typeof(Container));
            _made.Add(chest);
            Gui.Show(chest.GetComponent<Container>());
            RectTransform panel = Gui.m_container;
            Vector2 start = panel.anchoredPosition;
            try
            {
                // The panel moves only by mouse changes made while Alt is held: 100 to 130 adds
                // 30, and 130 to 200 with Alt released adds nothing.
                foreach ((bool alt, float x) in new[] { (false, 100f), (true, 130f), (false, 200f) })
                {
                    Input.SetKey(KeyCode.LeftAlt, alt);
                    Input.mousePosition = new Vector3(x, x, 0f);
                    GameHost.Frames(1);
                }
                Assert.Equal(start + new Vector2(30f, 30f), panel.anchoredPosition);
            }
            finally { panel.anchoredPosition = start; }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APickedUpHelmetGoesIntoAFreeHelmetSlotAndIsWorn(bool slotTaken)
        {
            // An old helmet already in the slot means the picked-up one can neither take the cell
            // nor be worn.
            if (slotTaken) Put(Gear(Type.Helmet, "$old"), 0, 9);
            var go = new GameObject("HelmetBronze");
            _made.Add(go);
            var helmet = go.AddComponent<ItemDrop>().m_itemData;
            helmet.m_shared = Gear(Type.Helmet).m_shared;
            Assert.True(P.Pickup(go));
            Assert.Equal(!slotTaken, helmet.m_equipped);
            Assert.Equal(!slotTaken, helmet.m_gridPos == new Vector2i(0, 9));
        }

        [Fact]
        public void GearWornAtDeathIsWornAgainFromTheTombstoneButChestGearIsNot() => With(SolviZoPlugin.AutoEquipPickups, false, () =>
        {
            var helmet = Put(Gear(Type.Helmet), 0, 0);
            P.EquipItem(helmet);
            Container[] before = UnityEngine.Object.FindObjectsOfType<Container>();
            P.CreateTombStone();
            Container tomb = UnityEngine.Object.FindObjectsOfType<Container>().Except(before).Single();
            _made.Add(tomb.gameObject);
            // Creating the tombstone takes off the helmet.
            Assert.False(helmet.m_equipped);
            var chest = new GameObject("piece_chest_wood", typeof(Container));
            _made.Add(chest);
            var legs = Gear(Type.Legs);
            chest.GetComponent<Container>().GetInventory().AddItem(legs);

            tomb.TakeAll(P);
            // The same take-all from an ordinary chest leaves its legs unworn in the bag.
            chest.GetComponent<Container>().TakeAll(P);
            Assert.Same(helmet, Hand("m_helmetItem"));
            Assert.True(Bag.ContainsItem(legs) && !legs.m_equipped);
        });

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NoEquipDelayEquipsAndUnequipsAtOnce(bool noDelay) => With(SolviZoPlugin.NoEquipDelay, noDelay, () =>
        {
            var club = Put(Gear(Type.OneHandedWeapon), 0, 0);
            // Without the setting, the first use only queues the equip; after 30 frames it has
            // happened either way.
            P.UseItem(null, club, false);
            Assert.Equal(noDelay, club.m_equipped);
            GameHost.Frames(30);
            Assert.True(club.m_equipped);
            P.UseItem(null, club, false);
            // A second use unequips at once only with the setting on; otherwise the unequip is
            // still queued.
            Assert.Equal(!noDelay, club.m_equipped);
        });

        [Theory]
        [InlineData(true, false, Type.Shield)]
        [InlineData(false, false, Type.None)]
        [InlineData(true, true, Type.Torch)]
        public void AOneHandedWeaponWithTheLeftHandEmptyBringsAShield(bool haveShield, bool torch, Type leftHand)
        {
            // The shield sits in the bag, not in a hand, so only the auto-shield setting can equip
            // it.
            if (haveShield) Put(Gear(Type.Shield), 1, 0);
            if (torch)
            {
                P.EquipItem(Put(Gear(Type.OneHandedWeapon, "$knife"), 2, 0));
                // A torch already in the left hand is kept; the shield is brought only when the
                // left hand is empty.
                P.EquipItem(Put(Gear(Type.Torch), 3, 0));
            }
            With(SolviZoPlugin.AutoShield, true, () => P.EquipItem(Put(Gear(Type.OneHandedWeapon), 0, 0)));
            Assert.Equal(leftHand, Hand("m_leftItem")?.m_shared.m_itemType ?? Type.None);
        }

        // 受损的装备，配方在 madeAt 做
        private ItemDrop.ItemData Damaged(Type type, string madeAt, float durability, int x)
        {
            var item = Put(Gear(type), x, 0);
            item.m_durability = durability;
            GameObject prefab = GameObject.Prefab("Test" + type);
            _made.Add(prefab);
            // The prefab shares the item's m_shared, so the recipe lookup finds this item and its
            // crafting station.
            prefab.AddComponent<ItemDrop>().m_itemData.m_shared = item.m_shared;
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = prefab.GetComponent<ItemDrop>();
            // The station name decides which station can repair the item.
            recipe.m_craftingStation = Station(madeAt);
            ObjectDB.instance.m_recipes.Add(recipe);
            _recipes.Add(recipe);
            return item;
        }

        private CraftingStation Station(string name)
        {
            var go = new GameObject(name, typeof(CraftingStation));
            _made.Add(go);
            go.GetComponent<CraftingStation>().m_name = name;
            return go.GetComponent<CraftingStation>();
        }

        [Theory]
        [InlineData(true, 100f)]
        [InlineData(false, 40f)]
        public void TheRepairButtonRepairsEveryWornItemTheStationCanRepair(bool all, float legsAfter)
        {
            // Helmet and legs come from the forge; the axe comes from the workbench, so the forge
            // never repairs it.
            var helmet = Damaged(Type.Helmet, "$piece_forge", 30f, 0);
            var legs = Damaged(Type.Legs, "$piece_forge", 40f, 1);
            var axe = Damaged(Type.OneHandedWeapon, "$piece_workbench", 40f, 2);
            float skill = P.GetSkillFactor(Skills.SkillType.Crafting);
            // Auto-repair is off so the button alone does the repairs. Otherwise opening the
            // station would repair everything first.
            With(SolviZoPlugin.AutoRepairEnabled, false, () => With(SolviZoPlugin.RepairAllEnabled, all, () =>
            {
                P.SetCraftingStation(Station("$piece_forge"));
                Open();
                Assert.True(Gui.m_repairButton.gameObject.activeSelf);
                Gui.m_repairButton.onClick.Invoke();
            }));
            // The helmet is always repaired. The legs reach 100 only with repair-all on, and the
            // axe stays at 40.
            Assert.Equal(new[] { 100f, legsAfter, 40f }, new[] { helmet.m_durability, legs.m_durability, axe.m_durability });
            Assert.Equal(all, P.GetSkillFactor(Skills.SkillType.Crafting) > skill);
        }

        [Fact]
        public void OpeningAStationThatCanRepairRepairsWornGear()
        {
            var helmet = Damaged(Type.Helmet, "$piece_forge", 30f, 0);
            P.SetCraftingStation(Station("$piece_forge"));
            // No button is pressed: setting the station alone repairs the helmet.
            Assert.Equal(100f, helmet.m_durability);
        }

        [Theory]
        [InlineData(Type.Helmet, "$x", 0, true)]
        [InlineData(Type.Helmet, "$x", 1, false)]
        [InlineData(Type.Trinket, "$x", 7, true)]
        [InlineData(Type.Utility, "$item_wishbone", 4, false)]
        [InlineData(Type.Utility, "$item_wishbone", 5, true)]
        [InlineData(Type.Material, "silverring", 8, true)]
        public void SlotValidityFollowsTypeAndDedicatedNames(Type type, string name, int slot, bool valid)
            => Assert.Equal(valid, SlotLayout.ValidForSlot(slot, Gear(type, name)));

        [Theory]
        [InlineData(" GoldRubyRing ;SilverRing|", "silverRING", 8)]
        [InlineData("", "SilverRing", -1)]
        public void RingNamesComeFromTheSettingTrimmedAndCaseInsensitive(string setting, string name, int slot) =>
            With(SolviZoPlugin.RingSlotItems, setting, () => Assert.Equal(slot, SlotLayout.DedicatedSlotOf(Gear(Type.Material, name))));

        [Theory]
        [InlineData("2", 10, false, 9)]
        [InlineData("30", 28, true, 32)]
        [InlineData("x", 0, false, 4)]
        public void NormalRowsAreTheSavedRowsPlusTheExtraRowsCappedAtNineWithoutScrolling(string saved, int extra, bool big, int rows)
        {
            var keys = (Dictionary<string, string>)AccessTools.Field(typeof(Player), "m_uniqueKeyValues").GetValue(P);
            if (saved != null) keys["invrows"] = saved;
            try { With(SolviZoPlugin.InventoryExtraRows, extra, () => With(SolviZoPlugin.BigBackpackEnabled, big, () => Assert.Equal(rows, PlayerInventoryRows.NormalRows(P)))); }
            finally { keys.Remove("invrows"); }
        }

        [Theory]
        [InlineData(true, true, 12, 11)]
        [InlineData(false, true, 10, 9)]
        [InlineData(true, false, 11, -1)]
        public void TheTailRowsFollowTheNormalRows(bool equip, bool quick, int height, int quickRow) =>
            With(SolviZoPlugin.EquipmentRowEnabled, equip, () => With(SolviZoPlugin.QuickSlotsEnabled, quick, () =>
            {
                Assert.Equal(height, Bag.GetHeight());
                // (0,10) is ring slot 8 only while the equipment rows exist; (1,10) is never a
                // slot.
                Assert.Equal(equip, SlotLayout.TryEquipmentSlot(Bag, new Vector2i(0, 10), out int ring) && ring == 8);
                Assert.False(SlotLayout.TryEquipmentSlot(Bag, new Vector2i(1, 10), out _));
                Assert.Equal(quickRow >= 0, SlotLayout.TryQuickSlot(Bag, new Vector2i(3, quickRow), out int index) && index == 3);
            }));

        [Theory]
        [InlineData(new[] { KeyCode.N }, new KeyCode[0], true)]
        [InlineData(new[] { KeyCode.LeftAlt, KeyCode.N }, new KeyCode[0], false)]
        [InlineData(new[] { KeyCode.N }, new[] { KeyCode.LeftAlt }, false)]
        [InlineData(new[] { KeyCode.LeftAlt, KeyCode.LeftControl, KeyCode.N }, new[] { KeyCode.LeftAlt }, true)]
        public void AKeyWithoutModifiersGivesWayToHeldModifiers(KeyCode[] held, KeyCode[] modifiers, bool down)
        {
            foreach (KeyCode k in held) Input.SetKey(k, true);
            try { Assert.Equal(down, new KeyboardShortcut(KeyCode.N, modifiers).IsKeyDown()); }
            finally { foreach (KeyCode k in held) Input.SetKey(k, false); }
        }
    }
}
