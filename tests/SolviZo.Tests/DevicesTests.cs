/*
 * These tests feed crafting devices from nearby chests through the use key and several hotkeys,
 * and check auto refill, ingredient choice, cooked-food routing, output collection and capacity
 * scaling. The class is its own fixture. The constructor takes a snapshot of the ItemDrops that
 * already exist, so cleanup and Dropped only see items this test dropped. Devices are built
 * inactive with their fields set and then woken. Switches are placed at chosen distances ahead so
 * the nearest one decides what the crosshair targets. Rig builds a device by name and returns a
 * reader for how much it holds. Config changes are recorded in _restore and undone newest first in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using static SolviZo.Tests.TestHost;

namespace SolviZo.Tests
{
    // 设备在玩家正前方 1-3 米（准星落在最近的开关/设备上），箱子在玩家右手边 5 米外；建的东西、掉落物与设置在结束时复原
    public class DevicesTests : IDisposable
    {
        private static Player Player => GameHost.Player;
        private static Inventory Bag => Player.GetInventory();
        private static List<string> Messages => MessageHud.instance.m_shownMessages;
        private readonly List<GameObject> _objects = new();
        private readonly List<Action> _restore = new();
        /// <summary>
        /// ItemDrops that existed before the test; everything not in this snapshot was dropped
        /// during the test.
        /// </summary>
        private readonly ItemDrop[] _drops;

        public DevicesTests()
        {
            TestHost.Ensure();
            _drops = Object.FindObjectsOfType<ItemDrop>();
            Bag.GetAllItems().Clear();
        }

        public void Dispose()
        {
            // Destroys the test's objects plus every ItemDrop not in the snapshot, so items left
            // on the ground do not reach the next test.
            foreach (Object o in _objects.Concat(Object.FindObjectsOfType<ItemDrop>().Except(_drops).Select(d => d.gameObject))) Object.Destroy(o);
            for (int i = _restore.Count - 1; i >= 0; i--) _restore[i]();
            Bag.GetAllItems().Clear();
            GameHost.Frames(1);
        }

        private void Set<T>(ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            _restore.Add(() => entry.Value = old);
            entry.Value = value;
        }

        private static ItemDrop Drop(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();
        private static string Name(string prefab) => Drop(prefab).m_itemData.m_shared.m_name;
        private static int Count(Container chest, string prefab) => chest.GetInventory().CountItems(Name(prefab));
        /// <summary>
        /// Adds up stack sizes of the test's own drops with the item's shared name; one drop with a
        /// stack of 2 gives 2.
        /// </summary>
        private int Dropped(string prefab) => Object.FindObjectsOfType<ItemDrop>().Except(_drops).Where(d => d.m_itemData.m_shared.m_name == Name(prefab)).Sum(d => d.m_itemData.m_stack);
        /// <summary>
        /// Relative to the player's facing: right is local X and ahead is local Z, both rotated by
        /// the player's rotation.
        /// </summary>
        private static Vector3 At(float right, float ahead) => Player.transform.position + Player.transform.rotation * new Vector3(right, 0f, ahead);
        private static ZDO Zdo(Component c) => c.GetComponent<ZNetView>().GetZDO();
        private static float Fuel(Component c) => Zdo(c).GetFloat(ZDOVars.s_fuel);
        /// <summary>
        /// The private queue-size and free-slot methods are called through reflection handles and
        /// cast to int. FreeSlot reads -1 once both slots are filled.
        /// </summary>
        private static int Queue(Smelter s) => (int)Access.SmelterGetQueueSize.Invoke(s, null);
        private static int FreeSlot(CookingStation c) => (int)Access.CookingStationGetFreeSlot.Invoke(c, null);
        private static void UpdateCooking(CookingStation c) => AccessTools.Method(typeof(CookingStation), "UpdateCooking").Invoke(c, null);

        // 本地玩家建的箱子（ZDO 记着建造者），在玩家右手边 right 米；跑过一帧才算在附近
        private Container Chest(float right, params (string item, int amount)[] items)
        {
            GameObject go = new GameObject("piece_chest_wood");
            _objects.Add(go);
            go.transform.position = At(right, 0f);
            go.AddComponent<ZNetView>().GetZDO().Set("creator", Game.instance.GetPlayerProfile().GetPlayerID());
            Container chest = go.AddComponent<Container>();
            // Each tuple is added as one AddItem call with that item's prefab and amount.
            foreach (var (item, amount) in items) chest.GetInventory().AddItem(Drop(item).gameObject, amount);
            return chest;
        }

        // 设备：字段配好后才醒来（Awake），像从预制体放出来那样
        private T Device<T>(string name, float ahead, Action<T> setup) where T : Component
        {
            GameObject go = new GameObject(name);
            _objects.Add(go);
            go.SetActive(false);
            go.transform.position = At(0f, ahead);
            go.AddComponent<ZNetView>();
            go.AddComponent<Collider>();
            T device = go.AddComponent<T>();
            // setup runs while the object is inactive, so the fields it assigns are already in
            // place when activation wakes the device.
            setup(device);
            go.SetActive(true);
            return device;
        }

        // 按住 E 两秒（一把装满），再松开
        private static void HoldUse()
        {
            Input.SetKey(KeyCode.E, true);
            // E is held across 110 frames, and one more frame runs after release so the key-up is
            // handled.
            GameHost.Frames(110);
            Input.SetKey(KeyCode.E, false);
            GameHost.Frames(1);
        }

        /// <summary>
        /// The switch is a child of the device, placed at its own distance ahead. Among several
        /// switches the nearest one is what the player aims at.
        /// </summary>
        private static Switch Switch(Component device, float ahead)
        {
            GameObject go = new GameObject("switch");
            go.transform.SetParent(device.transform, false);
            go.transform.position = At(0f, ahead);
            go.AddComponent<Collider>();
            return go.AddComponent<Switch>();
        }

        // 熔炉：铜矿石、锡矿石两种原料，烧煤；投矿口在 oreAt 米，加燃料口在 fuelAt 米
        private Smelter Smelter(float oreAt = 1f, float fuelAt = 2f) => Device<Smelter>("smelter", 2.5f, s =>
        {
            (s.m_addOreSwitch, s.m_addWoodSwitch, s.m_fuelItem) = (Switch(s, oreAt), Switch(s, fuelAt), Drop("Coal"));
            s.m_conversion.Add(new Smelter.ItemConversion { m_from = Drop("CopperOre"), m_to = Drop("Copper") });
            s.m_conversion.Add(new Smelter.ItemConversion { m_from = Drop("TinOre"), m_to = Drop("Tin") });
        });

        // 烤架：两个槽，生肉烤成熟肉，烧木头；加燃料口在 1 米（没有它时准星落在烤架上）
        private CookingStation Station(float cookTime = 10f, bool fuelSwitch = true) => Device<CookingStation>("piece_cookingstation", 2f, c =>
        {
            (c.m_addFuelSwitch, c.m_fuelItem) = (fuelSwitch ? Switch(c, 1f) : null, Drop("Wood"));
            c.m_conversion.Add(new CookingStation.ItemConversion { m_from = Drop("RawMeat"), m_to = Drop("CookedMeat"), m_cookTime = cookTime });
            // The station transform is given twice as the slot list, so the station has two slots.
            Access.CookingStationSlots.SetValue(c, new[] { c.transform, c.transform });
        });

        private Fireplace Fire() => Device<Fireplace>("fire_pit", 1f, f => f.m_fuelItem = Drop("Wood"));

        // 各种设备，返回读它装了多少的办法
        private Func<float> Rig(string device)
        {
            // Each case builds its device and returns a reader over it. "smelterFuel" swaps the
            // switch distances so the fuel switch (1 m) is nearer than the ore switch (2 m).
            switch (device)
            {
                case "ore": { Smelter s = Smelter(); return () => Queue(s); }
                case "smelterFuel": { Smelter s = Smelter(2f, 1f); return () => Fuel(s); }
                case "cookingFuel": { CookingStation c = Station(); return () => Fuel(c); }
                case "fireplace": { Fireplace f = Fire(); return () => Fuel(f); }
                case "shield": { var g = Device<ShieldGenerator>("piece_shieldgenerator", 2f, g => { g.m_addFuelSwitch = Switch(g, 1f); g.m_fuelItems.Add(Drop("Coal")); }); return () => Fuel(g); }
            }
            // Any other name falls through to a fermenter taking Honey. Its roof flag is forced
            // true by reflection, and it reads 0 while its status is "Empty" and 1 otherwise.
            Fermenter m = Device<Fermenter>("fermenter", 1f, f => f.m_conversion.Add(new Fermenter.ItemConversion { m_from = Drop("Honey") }));
            Access.FermenterHasRoof.SetValue(m, true);
            return () => Access.FermenterGetStatus.Invoke(m, null).ToString() == "Empty" ? 0f : 1f;
        }

        // ---- 投喂 ----

        [Theory]
        [InlineData("ore", "CopperOre", "$msg_added $item_copperore")]
        [InlineData("smelterFuel", "Coal", "$msg_added $item_coal")]
        [InlineData("cookingFuel", "Wood", "$msg_added $item_wood")]
        [InlineData("shield", "Coal", "$msg_added $item_coal")]
        [InlineData("fireplace", "Wood", "$msg_fireadding $item_wood")]
        [InlineData("fermenter", "Honey", null)]
        public void PressingUseWithNothingInHandAddsOneUnitFromANearbyChest(string device, string item, string message)
        {
            // The chest is 6 m to the right. One press must move exactly one unit: the device
            // reads 1 and the chest drops 5 → 4.
            Container chest = Chest(6f, (item, 5));
            Func<float> level = Rig(device);
            GameHost.Frames(1);

            Press(KeyCode.E);

            Assert.Equal((1f, 4), (level(), Count(chest, item)));
            if (message != null) Assert.Equal(message, Messages.Last());
        }

        [Fact]
        public void HoldingUseForTwoSecondsFillsTheSmelterInventoryFirst()
        {
            // Bag 3 plus chest 30 make 33 ore. Holding fills the queue to m_maxOre from the bag
            // first, so the bag ends at 0 and the chest keeps 33 - m_maxOre, for example 23 when
            // the maximum is 10.
            Smelter smelter = Smelter();
            Container chest = Chest(6f, ("CopperOre", 30));
            Bag.AddItem(Drop("CopperOre").gameObject, 3);
            GameHost.Frames(1);

            HoldUse();

            Assert.Equal((smelter.m_maxOre, 0, 33 - smelter.m_maxOre), (Queue(smelter), Bag.CountItems(Name("CopperOre")), Count(chest, "CopperOre")));
        }

        // 箱子在设备拉取范围外、插件关着、拉取关着：只用随身的，没有就照原版说没有
        [Theory]
        [InlineData(5f, true, true)]
        [InlineData(100f, false, true)]
        [InlineData(100f, true, false)]
        public void ChestsFeedNothingOutOfRangeOrWhilePullingIsOff(float range, bool modEnabled, bool pulling)
        {
            // The first row's range of 5 m falls short of the chest at 6 m. The other rows keep a
            // wide range but switch the mod or pulling off.
            Set(SolviZoPlugin.DevicePullRange, range);
            Set(SolviZoPlugin.ModEnabled, modEnabled);
            Set(SolviZoPlugin.PullingEnabled, pulling);
            Smelter smelter = Smelter();
            Container chest = Chest(6f, ("CopperOre", 5));
            GameHost.Frames(1);

            Press(KeyCode.E);

            Assert.Equal((0, 5), (Queue(smelter), Count(chest, "CopperOre")));
            Assert.Equal("$msg_noprocessableitems", Messages.Last());
        }

        // ---- 自动补充 ----

        // H 打开自动补充，拥有者下一次 UpdateSmelter 从箱子补满。水位 50%（上限 10）：队列 ≤ 5 才补；不是拥有者不补；总开关关着 H 无效
        [Theory]
        [InlineData(true, 5, true, 10)]
        [InlineData(true, 6, true, 6)]
        [InlineData(true, 0, false, 0)]
        [InlineData(false, 0, true, 0)]
        public void AutoRefillKeyMakesTheOwnersNextUpdateFillBelowTheThreshold(bool enabled, int queued, bool owner, int expected)
        {
            // The capacity tweak is off, so the queue holds 10 and 50% means refill only at 5 or
            // below. With 5 queued the ore fills to 10, with 6 queued nothing is added, and a
            // non-owner adds nothing. Fuel reaches 10 only when enabled and owned.
            Set(SolviZoPlugin.AutoRefillEnabled, enabled);
            Set(SolviZoPlugin.AutoRefillThreshold, 50);
            Set(SolviZoPlugin.SmelterTweakEnabled, false);
            Smelter smelter = Smelter();
            Chest(6f, ("CopperOre", 20), ("Coal", 20));
            // Ore is queued through the device's own RPC, the same path a manual add uses.
            for (int i = 0; i < queued; i++) smelter.GetComponent<ZNetView>().InvokeRPC("RPC_AddOre", "CopperOre", false);
            // Ownership moves to another id, so the local peer is not the owner when UpdateSmelter
            // runs.
            if (!owner) Zdo(smelter).SetOwner(424242L);
            GameHost.Frames(1);
            int shown = Messages.Count;

            Press(KeyCode.H);
            smelter.UpdateSmelter();

            // With the feature off, pressing H must show no message at all.
            Assert.Equal(enabled ? shown + 1 : shown, Messages.Count);
            if (enabled) Assert.Equal("自动补充：开启", Messages.Last());
            Assert.Equal((expected, enabled && owner ? 10f : 0f), (Queue(smelter), Fuel(smelter)));
        }

        [Theory]
        [InlineData(5f, 10f, 15)]
        [InlineData(5.5f, 5.5f, 20)]
        public void AutoRefilledFireplaceTopsUpBelowTheThreshold(float fuel, float expectedFuel, int woodLeft)
        {
            // Fuel 5 is at the threshold, so it fills to 10 using 5 Wood (20 → 15). Fuel 5.5 is
            // above it, so nothing is taken.
            Set(SolviZoPlugin.AutoRefillEnabled, true);
            Set(SolviZoPlugin.AutoRefillThreshold, 50);
            Fireplace fire = Fire();
            Zdo(fire).Set(ZDOVars.s_fuel, fuel);
            Container chest = Chest(6f, ("Wood", 20));
            GameHost.Frames(1);

            Press(KeyCode.H);
            Assert.Equal("自动补充：开启", Messages.Last());
            fire.UpdateFireplace();

            Assert.Equal((expectedFuel, woodLeft), (Fuel(fire), Count(chest, "Wood")));
        }

        // ---- 选原料：自动 → 铜 → 锡 → 自动；选了锡，补料只拉锡，箱子里没有锡时退回任意矿石 ----

        [Theory]
        [InlineData(3, 3, 10)]
        [InlineData(0, 10, 0)]
        public void IngredientKeyCyclesTheSmelterInputAndTheRefillPullsTheChoice(int tin, int expectedQueue, int copperLeft)
        {
            // N cycles Auto → Copper → Tin. With tin chosen and 3 TinOre, the queue gets 3 and the
            // copper stays at 10. With no TinOre, the refill falls back to any ore and takes all
            // 10 copper.
            Set(SolviZoPlugin.AutoRefillEnabled, true);
            Set(SolviZoPlugin.SmelterTweakEnabled, false);
            Smelter smelter = Smelter();
            Container chest = Chest(6f, ("CopperOre", 10), ("TinOre", tin));
            GameHost.Frames(1);

            Press(KeyCode.N);
            Assert.Equal("熔炼原料：$item_copperore", Messages.Last());
            Press(KeyCode.N);
            Assert.Equal("熔炼原料：$item_tinore", Messages.Last());
            // The hover text marks the current choice in orange.
            Assert.Contains("熔炼原料：<color=orange>$item_tinore</color>", smelter.m_addOreSwitch.GetHoverText());
            Press(KeyCode.H);
            smelter.UpdateSmelter();

            Assert.Equal((expectedQueue, copperLeft, 0), (Queue(smelter), Count(chest, "CopperOre"), Count(chest, "TinOre")));
            Press(KeyCode.N);
            Assert.Equal("熔炼原料：自动", Messages.Last());
        }

        // ---- 烹饪台 ----

        [Fact]
        public void AutoFillKeyOverACookingStationPutsOneItemPerTickFromAChest()
        {
            // Each UpdateCooking tick puts on one item: after the first tick the chest has 4 and
            // slot 1 is free; after the second the chest has 3 and no slot is free (-1).
            CookingStation station = Station();
            Container chest = Chest(6f, ("RawMeat", 5));
            GameHost.Frames(1);

            Press(KeyCode.H);
            Assert.Equal("自动加食材：开启", Messages.Last());
            UpdateCooking(station);
            Assert.Equal((4, 1), (Count(chest, "RawMeat"), FreeSlot(station)));
            UpdateCooking(station);

            Assert.Equal((3, -1), (Count(chest, "RawMeat"), FreeSlot(station)));
        }

        // 对着烤架按 E：身上没有生肉、自动加食材开着时，从附近箱子取 1 块放上去
        [Fact]
        public void PressingUseOnACookingStationWithAutoFillOnPutsOnAnItemFromAChest()
        {
            CookingStation station = Station(fuelSwitch: false);
            Container chest = Chest(6f, ("RawMeat", 5));
            GameHost.Frames(1);
            // H turns auto-fill on before E is pressed.
            Press(KeyCode.H);

            Press(KeyCode.E);

            Assert.Equal((4, 1), (Count(chest, "RawMeat"), FreeSlot(station)));
        }

        // 按住 E 一把装满：烤架的槽位在本端一直空着（加料的 RPC 没有一端收下）时，每次按键只放一块，不把背包和箱子掏空
        [Fact]
        public void HoldingUseOverAStationWhoseSlotsStayEmptyPutsOnOneItemAPress()
        {
            CookingStation station = Station(fuelSwitch: false);
            // Owner 0 is meant to keep the add RPC from being taken by either end, so the slots
            // stay empty however long E is held. The bag goes 3 → 1, the chest keeps 5, and slot 0
            // is still free.
            Zdo(station).SetOwner(0L);
            Container chest = Chest(6f, ("RawMeat", 5));
            Bag.AddItem(Drop("RawMeat").gameObject, 3);
            GameHost.Frames(1);

            HoldUse();

            Assert.Equal((0, 1, 5), (FreeSlot(station), Bag.CountItems(Name("RawMeat")), Count(chest, "RawMeat")));
        }

        // 箱子在 150 米外（超出自动进箱子范围）时退回弹到地面
        [Theory]
        [InlineData(CookedFoodTargetEnum.弹到地面, 6f, 0, 0, 1)]
        [InlineData(CookedFoodTargetEnum.放进背包, 6f, 1, 0, 0)]
        [InlineData(CookedFoodTargetEnum.送进附近箱子, 6f, 0, 1, 0)]
        [InlineData(CookedFoodTargetEnum.送进附近箱子, 150f, 0, 0, 1)]
        public void CookedFoodLeavesTheStationForItsTarget(CookedFoodTargetEnum target, float chestAt, int inBag, int inChest, int onGround)
        {
            Set(SolviZoPlugin.CookedFoodAutoTake, true);
            Set(SolviZoPlugin.CookedFoodTarget, target);
            // A cook time of 0.01 s means the meat is done after a few frames. The second
            // UpdateCooking then sends it to its target, and the slot is free again.
            CookingStation station = Station(0.01f);
            Container chest = Chest(chestAt);
            GameHost.Frames(1);
            station.GetComponent<ZNetView>().InvokeRPC("RPC_AddItem", "RawMeat", false);
            UpdateCooking(station);
            GameHost.Frames(3);

            UpdateCooking(station);

            Assert.Equal((inBag, inChest, onGround, 0), (Bag.CountItems(Name("CookedMeat")), Count(chest, "CookedMeat"), Dropped("CookedMeat"), FreeSlot(station)));
        }

        // 两个键都是 N 时，对着烹饪台按 N 切的是食材，去向不变
        [Theory]
        [InlineData(KeyCode.K, "熟食去向：放进背包", CookedFoodTargetEnum.放进背包)]
        [InlineData(KeyCode.N, "烧烤食材：$item_boar_meat", CookedFoodTargetEnum.弹到地面)]
        public void CookedFoodKeyCyclesTheTargetUnlessTheIngredientKeyIsTheSame(KeyCode key, string message, CookedFoodTargetEnum target)
        {
            Set(SolviZoPlugin.CookedFoodTargetKey, new KeyboardShortcut(key));
            Set(SolviZoPlugin.CookedFoodTarget, CookedFoodTargetEnum.弹到地面);
            // Pressing the key also writes CookedFood's private static _override, which Set does
            // not track, so it is cleared on Dispose.
            _restore.Add(() => AccessTools.Field(typeof(CookedFood), "_override").SetValue(null, null));
            Station();
            GameHost.Frames(1);

            Press(key);

            Assert.Equal((message, target), (Messages.Last(), CookedFood.Target));
        }

        // ---- 产物进箱子：收得下整堆的箱子收下并记在熔炉上；范围内没有、只剩 1 个的空：照原版掉在地上 ----

        [Theory]
        [InlineData(6f, false, true)]
        [InlineData(150f, false, false)]
        [InlineData(6f, true, false)]
        public void SmeltedOutputGoesIntoANearbyChestThatTakesTheWholeStack(float chestAt, bool nearlyFull, bool collected)
        {
            Set(SolviZoPlugin.AutoCollectOutput, true);
            Smelter smelter = Smelter();
            smelter.m_secPerProduct = 0.01f;
            // When nearlyFull, the chest holds one less than a full Copper stack and every other
            // slot is filled with single Stone until AddItem fails. The two copper smelted then do
            // not fit as a whole stack and fall to the ground.
            int copper = nearlyFull ? Drop("Copper").m_itemData.m_shared.m_maxStackSize - 1 : 0;
            Container chest = Chest(chestAt, ("Copper", copper));
            while (nearlyFull && chest.GetInventory().AddItem(Drop("Stone").gameObject, 1)) { }
            ZNetView nview = smelter.GetComponent<ZNetView>();
            // Two ores, each with one fuel, yield two copper. The first UpdateSmelter starts them,
            // and the one after five frames finishes them.
            foreach (string ore in new[] { "CopperOre", "CopperOre" }) { nview.InvokeRPC("RPC_AddOre", ore, false); nview.InvokeRPC("RPC_AddFuel"); }
            smelter.UpdateSmelter();
            GameHost.Frames(5);

            smelter.UpdateSmelter();

            Assert.Equal((copper + (collected ? 2 : 0), collected ? 0 : 2), (Count(chest, "Copper"), Dropped("Copper")));
            // A collecting chest's position is written to the smelter's ZDO under
            // LLCB_OutputChest; without one it reads the zero default.
            Assert.Equal(collected ? chest.transform.position : Vector3.zero, Zdo(smelter).GetVec3("LLCB_OutputChest", Vector3.zero));
        }

        [Theory]
        [InlineData(true, false, "产物收进你的右侧，约 6 米外的箱子")]
        [InlineData(false, false, "这台设备还没有产出记录（还没收过产物）")]
        [InlineData(true, true, "记录的那口箱子已经不在了")]
        public void OutputChestKeyPointsAtTheRecordedChestAndMakesItGlow(bool collected, bool chestGone, string message)
        {
            Set(SolviZoPlugin.AutoCollectOutput, true);
            Smelter smelter = Smelter();
            Container chest = Chest(6f);
            GameHost.Frames(1);
            if (collected) smelter.Spawn("CopperOre", 1);
            if (chestGone) Object.Destroy(chest.gameObject);
            GameHost.Frames(1);

            Press(KeyCode.I);

            Assert.Equal(message, Messages.Last());
            if (!chestGone) Assert.Equal(collected, chest.GetComponentInChildren<OutputChestGlow>() != null);
        }

        // ---- 容量与速率、蜂箱 ----

        [Theory]
        [InlineData(true, 2f, 2f, 20, 5f, 8)]
        [InlineData(true, 1.5f, 1f, 15, 10f, 6)]
        [InlineData(false, 2f, 2f, 10, 10f, 4)]
        public void AwakeScalesSmelterCapacityAndSpeedAndBeehiveHoney(bool enabled, float capacity, float speed, int max, float secPerProduct, int honey)
        {
            Set(SolviZoPlugin.SmelterTweakEnabled, enabled);
            Set(SolviZoPlugin.SmelterCapacityMultiplier, capacity);
            Set(SolviZoPlugin.SmelterSpeedMultiplier, speed);

            // The expected values are base 10 for ore and fuel, 10 s per product and 4 honey.
            // Capacity 2 gives 20, speed 2 gives 5 s and honey 4 × 2 = 8. Capacity 1.5 gives 15
            // and 6 honey at the base speed. With the tweak off the defaults stay.
            Smelter smelter = Device<Smelter>("smelter", 2f, _ => { });
            Beehive hive = Device<Beehive>("beehive", 3f, _ => { });

            Assert.Equal((max, max, secPerProduct, honey), (smelter.m_maxOre, smelter.m_maxFuel, smelter.m_secPerProduct, hive.m_maxHoney));
        }

        // 玩家在范围内：蜂蜜进收得下的箱子、蜂箱清零；没有箱子就照原版取出到地上；玩家不在范围内不动
        [Theory]
        [InlineData(6f, 100f, 3, 0, 0)]
        [InlineData(150f, 100f, 0, 3, 0)]
        [InlineData(6f, 1f, 0, 0, 3)]
        public void BeehiveNearThePlayerEmptiesIntoAChest(float chestAt, float range, int inChest, int onGround, int level)
        {
            // The hive is 3 m ahead holding level 3. A range of 100 sends the 3 honey into the 6 m
            // chest and resets the hive to 0. With the chest at 150 m the honey drops to the
            // ground. A range of 1 leaves the player out of range, and the hive keeps 3.
            Set(SolviZoPlugin.BeehiveAutoPop, true);
            Set(SolviZoPlugin.OutputCollectRange, range);
            Beehive hive = Device<Beehive>("beehive", 3f, h => h.m_honeyItem = Drop("Honey"));
            Zdo(hive).Set(ZDOVars.s_level, 3);
            Container chest = Chest(chestAt);
            GameHost.Frames(1);

            hive.UpdateBees();

            Assert.Equal((inChest, onGround, level), (Count(chest, "Honey"), Dropped("Honey"), Zdo(hive).GetInt(ZDOVars.s_level)));
        }
    }
}
