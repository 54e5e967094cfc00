/*
 * Tests the plugin's chest and drop features against a shared game host: extra chest rows, chest
 * auto-pickup switched by a world key, opening another player's chest, held slots that block
 * pickups, timed and keyed cleanup of drops, instant looting, floating drops, building without
 * support, plant timers and the two death options. Each test sets a SolviZoPlugin setting, builds
 * objects and advances frames with GameHost.Frames before it asserts. The host, the player, the
 * settings and the world keys are shared across tests. For that reason most tests restore the
 * setting and destroy what they built in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using SolviZo.Example;
using SolviZo.MultiChest;
using UnityEngine;
using Xunit;

namespace SolviZo.Tests
{
    public class ChestsTests
    {
        /// <summary>
        /// Runs before every test, so each test starts with the shared host already up and uses the
        /// same player.
        /// </summary>
        public ChestsTests() => TestHost.Ensure();

        private static Player Me => GameHost.Player;
        private static GameObject Prefab(string name) => ObjectDB.instance.GetItemPrefab(name);
        /// <summary>
        /// Throws if no message has been shown yet, because Last on an empty sequence throws.
        /// </summary>
        private static string LastMessage => MessageHud.instance.m_shownMessages.Last();

        // 玩家建的箱子（ZDO 记着建造者），醒来前定好原版的宽高
        private static Container Chest(Vector3 at, int height = 2)
        {
            var go = new GameObject("piece_chest_wood");
            // Unity runs Awake only once the object is active, so the Container wakes at
            // SetActive(true), after m_height is set.
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<ZNetView>();
            go.AddComponent<Collider>();
            Container chest = go.AddComponent<Container>();
            chest.m_height = height;
            go.SetActive(true);
            Zdo(chest).Set("creator", 1L);
            return chest;
        }

        /// <summary>
        /// Gives the prefab's own ItemData, not a copy; tests that place an item in an inventory
        /// Clone it first, as in the death-penalty test.
        /// </summary>
        private static ItemDrop.ItemData Data(string prefab) => Prefab(prefab).GetComponent<ItemDrop>().m_itemData;
        private static ItemDrop Drop(string prefab, int stack, Vector3 at) => ItemDrop.DropItem(Data(prefab), stack, at, Quaternion.identity);

        private static ZDO Zdo(Component c) => c.GetComponent<ZNetView>().GetZDO();

        private static void Press(params KeyCode[] keys)
        {
            GameHost.Frames(1); // 先看向目标，再按键
            TestHost.Press(keys);
        }

        // 箱子拾取的总闸（范围收到 10 米）；关上时也关掉世界开关
        private static void ChestPickup(bool on)
        {
            SolviZoPlugin.ContainerPickup.Value = on;
            SolviZoPlugin.OutputCollectRange.Value = on ? 10f : 100f;
            // Only the off path removes the world key; turning pickup on never sets it, and the
            // tests set it with the refill key or SetGlobalKey.
            if (!on) ZoneSystem.instance.RemoveGlobalKey("llcb_containerpickup");
        }

        private static void Destroy(params Component[] objects)
        {
            // Skips null and already-destroyed components, so a finally block can pass drops that
            // were picked up or cleared.
            foreach (Component c in objects)
                if (c) Object.Destroy(c.gameObject);
            // Object.Destroy completes at the end of the frame, and this one frame lets later ==
            // null checks see the objects as gone.
            GameHost.Frames(1);
        }

        /// <summary>
        /// With the rows setting at 2, a 2-high chest opens as 4 by 4: height 2 plus 2 extra rows.
        /// </summary>
        [Fact]
        public void AWakingChestGetsTheExtraRowsAndLoadedChestsFollowTheSetting()
        {
            Container chest = Chest(new Vector3(50, 0, 0));
            Inventory inventory = chest.GetInventory();
            Container plain = null;
            try
            {
                Assert.Equal((4, 4), (inventory.GetWidth(), inventory.GetHeight()));
                inventory.AddItem(Prefab("Stone"), 70);
                GameHost.Frames(1);

                SolviZoPlugin.ContainerExtraRows.Value = 5;
                // Setting 5 on a chest that is already awake gives 2 + 5 = 7 rows at once.
                Assert.Equal((4, 7), (inventory.GetWidth(), inventory.GetHeight()));
                SolviZoPlugin.ContainerExtraRows.Value = 0;
                // Going back to 0 leaves the base 2 rows, and all 70 stones are still in the
                // chest.
                Assert.Equal((2, 70), (inventory.GetHeight(), inventory.CountItems("$item_stone")));

                // A chest that wakes while the setting is 0 gets only its own 2 rows.
                plain = Chest(new Vector3(52, 0, 0));
                Assert.Equal(2, plain.GetInventory().GetHeight());
            }
            finally
            {
                // Restores 2, the value that the first assert's 4 rows rely on in later tests.
                SolviZoPlugin.ContainerExtraRows.Value = 2;
                Destroy(chest, plain);
            }
        }

        [Fact]
        public void TheRefillKeyOverAChestSwitchesPickupAndChestsTakeTheDropsTheyHold()
        {
            ChestPickup(true);
            // The chest already holds wood and no stone, so only the wood drop is expected to go
            // into it.
            Container chest = Chest(new Vector3(1, 0, 0));
            chest.GetInventory().AddItem(Prefab("Wood"), 1);
            ItemDrop wood = Drop("Wood", 7, new Vector3(1, 0, 1));
            // Gives the wood drop a child with a mesh and a renderer; the test then expects
            // exactly one PickupFlyer 30 frames in and none after 60 more.
            var mesh = new GameObject("visual");
            mesh.transform.SetParent(wood.transform, false);
            mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            mesh.AddComponent<MeshRenderer>();
            ItemDrop stone = Drop("Stone", 3, new Vector3(1, 0, 1));
            try
            {
                // Starts as off because ChestPickup(true) does not set the world key and earlier
                // tests remove it.
                Assert.Contains("箱子自动拾取：<color=orange>关闭", chest.GetHoverText());
                Press(KeyCode.H);
                Assert.True(ZoneSystem.instance.GetGlobalKey("llcb_containerpickup"));
                Assert.Equal("箱子自动拾取：开启（全服）", LastMessage);
                Assert.Contains("箱子自动拾取：<color=orange>开启", chest.GetHoverText());

                GameHost.Frames(30);
                Assert.True(wood == null);
                // 1 wood already in the chest plus the 7 dropped gives 8.
                Assert.Equal(8, chest.GetInventory().CountItems("$item_wood"));
                Assert.True(stone != null);
                Assert.Single(Object.FindObjectsOfType<PickupFlyer>());
                GameHost.Frames(60);
                Assert.Empty(Object.FindObjectsOfType<PickupFlyer>());

                // A second press over the chest clears the world key again.
                Press(KeyCode.H);
                Assert.False(ZoneSystem.instance.GetGlobalKey("llcb_containerpickup"));
            }
            finally
            {
                // Also removes the world key if an assert failed while pickup was on.
                ChestPickup(false);
                Destroy(chest, wood, stone);
            }
        }

        /// <summary>
        /// Case 12 m lies outside the 10 m range that ChestPickup sets. Case 2 m is in range, but
        /// the chest has no free slot.
        /// </summary>
        [Theory]
        [InlineData(12f, false)]
        [InlineData(2f, true)]
        public void ADropBeyondRangeOrWithoutRoomStaysOnTheGround(float distance, bool fullChest)
        {
            ChestPickup(true);
            // Sets the world key directly, so no key press is involved.
            ZoneSystem.instance.SetGlobalKey("llcb_containerpickup");
            Container chest = Chest(new Vector3(400, 0, 0), height: 1);
            // A full chest gets 4 + 8 clubs: one row of four plus the two extra rows of four, one
            // club to a slot. The other case puts in a single club, so there is room for more.
            chest.GetInventory().AddItem(Prefab("Club"), fullChest ? 4 + 8 : 1);
            ItemDrop club = Drop("Club", 1, new Vector3(400 + distance, 0, 0));
            GameHost.Frames(30);
            ChestPickup(false);
            // Reads the result before cleanup and asserts only after Destroy; there is no
            // try/finally here, so a failing assert cannot skip the cleanup.
            bool stays = club != null;
            Destroy(chest, club);
            Assert.True(stays);
        }

        [Fact]
        public void AnotherPlayersChestStaysOpenAndADragOutsideAsksTheOwnerToDropIt()
        {
            // A second Player whose ZDO is owned by 2, so a routed call sent to everyone also runs
            // as peer 2.
            var other = new GameObject("OtherPlayer");
            other.AddComponent<ZNetView>();
            Player owner = other.AddComponent<Player>();
            Zdo(owner).SetOwner(2L);
            Container chest = Chest(new Vector3(1, 0, 0));
            chest.GetInventory().AddItem(Prefab("Wood"), 5);
            // Hands the chest to peer 2, so the local player is not its owner.
            Zdo(chest).SetOwner(2L);
            InventoryGui gui = InventoryGui.instance;
            ItemDrop dropped = null;
            try
            {
                SolviZoPlugin.MultiChestEnabled.Value = false;
                gui.Show(chest);
                GameHost.Frames(1);
                // With MultiChest off, the container panel stays hidden for a chest owned by
                // someone else.
                Assert.False(gui.m_container.gameObject.activeSelf);

                SolviZoPlugin.MultiChestEnabled.Value = true;
                // After turning the setting on, one frame is enough for the panel to show the
                // chest's own inventory.
                GameHost.Frames(1);
                Assert.True(gui.m_container.gameObject.activeSelf);
                // Reads the private grid through the Access reflection helpers; these must match
                // the field names in the game.
                var grid = (InventoryGrid)Access.InventoryGuiMContainerGrid.GetValue(gui);
                Assert.Same(chest.GetInventory(), Access.InventoryGridMInventory.GetValue(grid));

                Vector2i pos = chest.GetInventory().GetItem("$item_wood").m_gridPos;
                // Finds the UI slot at the wood's grid position and calls its left-down handler,
                // as a click would.
                var slot = ((List<InventoryElement>)Access.InventoryGridMElements.GetValue(grid)).Single(e => e.Position.Equals(pos)).GetComponent<UIInputHandler>();
                slot.m_onLeftDown(slot);
                // Dropping outside the panel is expected to empty the chest's wood onto the ground
                // near the chest.
                gui.OnDropOutside();

                Assert.Equal(0, chest.GetInventory().CountItems("$item_wood"));
                dropped = Object.FindObjectsOfType<ItemDrop>().Single(d => d.m_itemData.m_shared.m_name == "$item_wood" && Vector3.Distance(d.transform.position, chest.transform.position) < 3f);
                Assert.Equal(5, dropped.m_itemData.m_stack);
                // The drop's ZDO owner is 2, which means it was created as the chest's owner and
                // not as the local player.
                Assert.Equal(2L, Zdo(dropped).GetOwner());
            }
            finally
            {
                SolviZoPlugin.MultiChestEnabled.Value = true;
                gui.Hide();
                Destroy(owner, chest, dropped);
            }
        }

        [Fact]
        public void PickupsAreRefusedWhileASlotIsHeld()
        {
            ItemDrop drop = Drop("Stone", 2, new Vector3(0, 0, 1));
            // Reaches the private _blocked set of the player's InventoryBlock by name and marks
            // slot (0,0) as held.
            var held = (HashSet<Vector2i>)AccessTools.Field(typeof(InventoryBlock), "_blocked").GetValue(InventoryBlock.Get(Me.GetInventory()));
            held.Add(new Vector2i(0, 0));
            try
            {
                // While any slot is held, Pickup returns false and the drop stays in the world.
                Assert.False(Me.Pickup(drop.gameObject));
                Assert.True(drop != null);
                held.Clear();
                Assert.True(Me.Pickup(drop.gameObject));
                Assert.Equal(2, Me.GetInventory().CountItems("$item_stone"));
            }
            finally
            {
                held.Clear();
                // Takes back the 2 stones picked up above, so later counts start from zero.
                Me.GetInventory().RemoveItem("$item_stone", 2);
                Destroy(drop);
            }
        }

        /// <summary>
        /// The case "" is an old drop far from everything, and it is the only one that is cleared.
        /// Each other case keeps the drop for one reason: it is too young, near a ward, near the
        /// player, in tar, a Piece, or cleanup is off.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("young", true)]
        [InlineData("base", true)]
        [InlineData("player", true)]
        [InlineData("tar", true)]
        [InlineData("piece", true)]
        [InlineData("off", true)]
        public void TheTimedCheckClearsOnlyOldDropsOutsideBasesAwayFromPlayers(string keep, bool stays)
        {
            // Only the "off" case disables cleanup.
            SolviZoPlugin.ItemCleanupEnabled.Value = keep != "off";
            // The "player" case puts the drop at 10 m and every other case at 100 m, farther away.
            ItemDrop drop = Drop("Stone", 1, keep == "player" ? new Vector3(10, 0, 0) : new Vector3(100, 0, 0));
            // Backdates the drop by 11 * 60 = 660 seconds; the "young" case keeps the spawn time
            // the drop was given.
            if (keep != "young") Zdo(drop).Set("spawntime", Time.time - 11 * 60);
            PrivateArea ward = keep == "base" ? new GameObject("guard_stone").AddComponent<PrivateArea>() : null;
            // A ward 4 m from the drop, at 104 against 100.
            if (ward) ward.transform.position = new Vector3(104, 0, 0);
            drop.m_inTar = keep == "tar";
            if (keep == "piece") drop.gameObject.AddComponent<Piece>();
            try
            {
                // 60 frames give the timed check a chance to run.
                GameHost.Frames(60);
                Assert.Equal(stays, drop != null);
            }
            finally
            {
                SolviZoPlugin.ItemCleanupEnabled.Value = false;
                Destroy(drop, ward);
            }
        }

        /// <summary>
        /// The far drop is at 5 m and is cleared when cleanup is on. The near drop is at 2 m,
        /// inside 3 m, and stays. The drop owned by peer 2 also stays.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheCleanupKeyClearsTheOwnersDropsBeyondThreeMetres(bool enabled)
        {
            SolviZoPlugin.ItemCleanupEnabled.Value = enabled;
            ItemDrop far = Drop("Stone", 1, new Vector3(5, 0, 0));
            ItemDrop near = Drop("Stone", 1, new Vector3(2, 0, 0));
            ItemDrop others = Drop("Stone", 1, new Vector3(5, 0, 1));
            Zdo(others).SetOwner(2L);
            // The live static list of drops, so its Count after the key press shows what was
            // removed.
            var drops = (List<ItemDrop>)Access.ItemDropSInstances.GetValue(null);
            int before = drops.Count;
            try
            {
                Press(KeyCode.LeftAlt, KeyCode.Delete);
                // Evaluated after the key press, so before - drops.Count is the number of drops
                // that the message must report.
                Assert.Equal(enabled ? $"已清理 {before - drops.Count} 件掉落物" : "清理掉落物未启用（配置段 34）", LastMessage);
                Assert.Equal(!enabled, far != null);
                Assert.True(near != null && others != null);
            }
            finally
            {
                SolviZoPlugin.ItemCleanupEnabled.Value = false;
                Destroy(far, near, others);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LootNowLeavesNothingOnTheCorpse(bool lootNow)
        {
            SolviZoPlugin.LootNowEnabled.Value = lootNow;
            Ragdoll corpse = new GameObject("Troll_ragdoll").AddComponent<Ragdoll>();
            corpse.transform.position = new Vector3(200, 0, 0);
            // A ttl of half a second lets the corpse expire within the 30 frames below.
            corpse.m_ttl = 0.5f;
            var loot = new List<GameObject> { Prefab("CopperOre") };
            corpse.Setup(Vector3.zero, loot);
            // Switched back right after Setup, so only Setup sees the test value.
            SolviZoPlugin.LootNowEnabled.Value = true;
            // With LootNow on, the loot list still holds its one entry after Setup; with it off,
            // the list is empty.
            Assert.Equal(lootNow ? 1 : 0, loot.Count);
            GameHost.Frames(30);
            Assert.True(corpse == null);
            ItemDrop[] dropped = Object.FindObjectsOfType<ItemDrop>().Where(d => Vector3.Distance(d.transform.position, new Vector3(200, 0, 0)) < 2f).ToArray();
            Destroy(dropped);
            // With LootNow on, nothing is left on the ground within 2 m of the corpse; with it
            // off, the one ore is left there.
            Assert.Equal(lootNow ? 0 : 1, dropped.Length);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DropsFloatOnlyWhileTheSettingIsOn(bool on)
        {
            SolviZoPlugin.ItemFloatEnabled.Value = on;
            // Instantiates the wood prefab directly, so the test checks what a newly spawned drop
            // gets.
            GameObject drop = Object.Instantiate(ObjectDB.instance.GetItemPrefab("Wood"), new Vector3(0, 0, 300), Quaternion.identity);
            bool floats = drop.GetComponent<Floating>() != null;
            // Reset before the assert, so a failure does not leave floating off for later tests.
            SolviZoPlugin.ItemFloatEnabled.Value = true;
            Destroy(drop.transform);
            Assert.Equal(on, floats);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnUnsupportedPieceStandsOnlyWithNoGravityBuilding(bool on)
        {
            // A wall placed 5 m up with nothing under it; after UpdateSupport it stays only when
            // the setting is on.
            SolviZoPlugin.NoGravityBuildEnabled.Value = on;
            var go = new GameObject("wood_wall");
            go.transform.position = new Vector3(300, 5, 0);
            go.AddComponent<ZNetView>();
            WearNTear piece = go.AddComponent<WearNTear>();
            piece.UpdateSupport();
            // Reset before asserting; the wall is then destroyed either way.
            SolviZoPlugin.NoGravityBuildEnabled.Value = false;
            Assert.Equal(on, piece != null);
            if (on) Assert.Equal(99999f, Zdo(piece).GetFloat(ZDOVars.s_support));
            Destroy(piece);
        }

        /// <summary>
        /// With a grow time of 100, 24.8 s elapsed leaves 75.2 s, shown as 1m 15s in one colour. At
        /// 150 s, past the grow time, it shows a ripe text in another colour. With the timer off,
        /// nothing is added to the hover.
        /// </summary>
        [Theory]
        [InlineData(true, 24.8f, "\n（剩余 <color=#C03F00>1m 15s</color>）")]
        [InlineData(true, 150f, "\n（剩余 <color=#00FF00>即将成熟</color>）")]
        [InlineData(false, 24.8f, "")]
        public void ThePlantHoverShowsTheTimeLeftColouredByProgress(bool on, float elapsed, string line)
        {
            SolviZoPlugin.PlantTimerEnabled.Value = on;
            var go = new GameObject("sapling_carrot");
            go.AddComponent<ZNetView>();
            Plant plant = go.AddComponent<Plant>();
            plant.m_growTime = 100f;
            // Time.time - elapsed is a float, so the float overload stores plantTime.
            Zdo(plant).Set("plantTime", Time.time - elapsed);
            string hover = plant.GetHoverText();
            SolviZoPlugin.PlantTimerEnabled.Value = true;
            Destroy(plant);
            Assert.Equal("sapling_carrot" + line, hover);
        }

        [Fact]
        public void WithNoDropOnDeathDyingKeepsTheInventoryAndMakesNoTombstone()
        {
            SolviZoPlugin.NoDropOnDeathEnabled.Value = true;
            Me.GetInventory().AddItem(Prefab("Wood"), 5);
            // Counts the Containers before dying, so a new tombstone would show up as one more.
            int containers = Object.FindObjectsOfType<Container>().Length;
            try
            {
                Me.CreateTombStone();
                Assert.Equal(5, Me.GetInventory().CountItems("$item_wood"));
                Assert.Equal(containers, Object.FindObjectsOfType<Container>().Length);
            }
            finally
            {
                SolviZoPlugin.NoDropOnDeathEnabled.Value = false;
                Me.GetInventory().RemoveItem("$item_wood", 5);
            }
        }

        [Fact]
        public void MinimumPenaltyKeepsTheSlotRowsAndWornGearAndMarksWhatGoesToTheTombstone()
        {
            SolviZoPlugin.MinDeathPenaltyEnabled.Value = true;
            Inventory inventory = Me.GetInventory();
            // A bare helmet that has only a name and an item type, placed in the first equipment
            // slot.
            var helmet = new ItemDrop.ItemData { m_shared = { m_name = "$item_helmet_leather", m_itemType = ItemDrop.ItemData.ItemType.Helmet } };
            Vector2i helmetPos = SlotLayout.EquipmentPos(inventory, 0), quickPos = SlotLayout.QuickPos(inventory, 0);
            inventory.AddItem(helmet, helmetPos);
            Me.EquipItem(helmet);
            var quick = Data("CookedMeat").Clone();
            inventory.AddItem(quick, quickPos);
            var club = Data("Club").Clone();
            inventory.AddItem(club, new Vector2i(0, 0));
            Me.EquipItem(club);
            Container[] before = Object.FindObjectsOfType<Container>();
            Container tomb = null;
            try
            {
                Me.CreateTombStone();
                // The tombstone is the only Container that did not exist before the death.
                tomb = Object.FindObjectsOfType<Container>().Except(before).Single();
                Assert.Same(helmet, inventory.GetItemAt(helmetPos.x, helmetPos.y));
                Assert.True(helmet.m_equipped);
                Assert.Same(quick, inventory.GetItemAt(quickPos.x, quickPos.y));
                // Only the helmet and the quick-slot meat are left; the club in the normal grid
                // went to the tombstone.
                Assert.Equal(2, inventory.GetAllItems().Count);
                Assert.Same(club, tomb.GetInventory().GetItem("$item_club"));
                // The club that was equipped carries VELNEVEX_ReEquip set to "1".
                Assert.Equal("1", club.m_customData["VELNEVEX_ReEquip"]);
            }
            finally
            {
                SolviZoPlugin.MinDeathPenaltyEnabled.Value = false;
                Me.UnequipItem(helmet);
                Me.UnequipItem(club);
                // Empties the player's item list directly, so the next test starts with an empty
                // inventory.
                inventory.GetAllItems().Clear();
                Destroy(tomb);
            }
        }
    }
}
