/*
 * Checks the plugin's world tweaks against live game objects: picking and emptying hives in an
 * area while a key is held, grid planting, area repair, chain mining across rock hit areas, stack
 * and weight scaling when an ObjectDB wakes, and skill gain and death loss multipliers. The
 * constructor snapshots every config entry's boxed value, the skill levels, item groups, ObjectDB
 * instance, stamina, position and the item drops and plants already in the world. Dispose writes
 * those back and destroys every drop or plant missing from the snapshot together with everything
 * in _created, so tests assign config values directly without queuing an undo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace SolviZo.Tests
{
    // 构造时记下测试会动到的全局状态，Dispose 时放回
    public class WorldTests : IDisposable
    {
        private static Player Player => GameHost.Player;
        /// <summary>
        /// m_stamina is private on Player, so it is read and written through this field.
        /// </summary>
        private static readonly System.Reflection.FieldInfo Stamina = AccessTools.Field(typeof(Player), "m_stamina");

        private readonly List<Object> _created = new List<Object>();
        /// <summary>
        /// Drops and plants that existed before the test; Dispose destroys only the ones that are
        /// not in these arrays.
        /// </summary>
        private readonly ItemDrop[] _drops;
        private readonly Plant[] _plants;
        private readonly Vector3 _position;
        private readonly float _stamina;
        private readonly ObjectDB _db;
        /// <summary>
        /// Copied one set at a time, so changes the test makes to the plugin's sets do not reach
        /// the snapshot.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _groups;
        private readonly Dictionary<Skills.SkillType, float> _levels;
        /// <summary>
        /// Each config entry paired with its boxed value at construction; restoring through
        /// BoxedValue works for any entry type.
        /// </summary>
        private readonly (ConfigEntryBase entry, object value)[] _settings;

        public WorldTests()
        {
            TestHost.Ensure();
            _drops = Object.FindObjectsOfType<ItemDrop>();
            _plants = Object.FindObjectsOfType<Plant>();
            _position = Player.transform.position;
            _stamina = (float)Stamina.GetValue(Player);
            _db = ObjectDB.instance;
            _groups = SolviZoPlugin.Groups.ToDictionary(p => p.Key, p => new HashSet<string>(p.Value));
            _levels = new Dictionary<Skills.SkillType, float>(SkillLevels);
            // Covers every entry in the plugin's config file, which is why the tests below can set
            // .Value with no undo.
            _settings = SolviZoPlugin.CfgFile.Select(p => (p.Value, p.Value.BoxedValue)).ToArray();
        }

        public void Dispose()
        {
            foreach (var (entry, value) in _settings) entry.BoxedValue = value;
            // Puts back the ObjectDB singleton, which waking a new ObjectDB in a test can replace.
            ObjectDB.instance = _db;
            SolviZoPlugin.Groups = _groups;
            // The dictionary is cleared and refilled, not replaced, because it belongs to the
            // Skills component and SkillLevels reads that same object through reflection.
            SkillLevels.Clear();
            foreach (var pair in _levels) SkillLevels[pair.Key] = pair.Value;
            if (Player.GetRightItem() != null) Player.UnequipItem(Player.GetRightItem());
            // Drops the placement ghost that Equip set.
            Access.PlayerPlacementGhost.SetValue(Player, null);
            Stamina.SetValue(Player, _stamina);
            Player.transform.position = _position;
            Player.GetInventory().RemoveItem("$item_carrotseeds", int.MaxValue);
            // Except compares object references against the snapshot, so only drops spawned during
            // the test are destroyed.
            foreach (ItemDrop drop in Object.FindObjectsOfType<ItemDrop>().Except(_drops)) Object.Destroy(drop.gameObject);
            foreach (Plant plant in Object.FindObjectsOfType<Plant>().Except(_plants)) Object.Destroy(plant.gameObject);
            foreach (Object o in _created) Object.Destroy(o);
        }

        /// <summary>
        /// Live reference to the private m_levels dictionary of the player's Skills component;
        /// writing to it changes the player's skills.
        /// </summary>
        private static Dictionary<Skills.SkillType, float> SkillLevels => (Dictionary<Skills.SkillType, float>)AccessTools.Field(typeof(Skills), "m_levels").GetValue(Player.GetComponent<Skills>());

        private T Spawn<T>(string name, float x, float z) where T : Component
        {
            // Each spawned object carries a ZNetView for its ZDO state and a Collider, and sits at
            // height 0 at (x, z).
            var go = new GameObject(name, typeof(ZNetView), typeof(Collider));
            go.transform.position = new Vector3(x, 0f, z);
            _created.Add(go);
            return go.AddComponent<T>();
        }

        private GameObject Prefab(string name, ItemDrop.ItemData.ItemType type, int stack, float weight)
        {
            // The item name is "$item_" plus the lowercased prefab name, e.g. Raspberry gives
            // $item_raspberry; the prefab is destroyed in Dispose.
            GameObject prefab = GameHost.Item(name, "$item_" + name.ToLower(), type, stack, weight);
            _created.Add(prefab);
            return prefab;
        }

        // 玩家站在原点，（按住左 Shift 时）把 key 按下一帧
        private static void Press(KeyCode key, bool shift)
        {
            Player.transform.position = Vector3.zero;
            Input.SetKey(KeyCode.LeftShift, shift);
            Input.SetKey(key, true);
            // One frame with the key down, then both keys are released and a second frame runs so
            // the release is seen.
            GameHost.Frames(1);
            Input.SetKey(key, false);
            Input.SetKey(KeyCode.LeftShift, false);
            GameHost.Frames(1);
        }

        // 手上拿着建造工具（锄头/榔头），放置虚影是 ghost；体力 50
        private ItemDrop.ItemData Equip(GameObject ghost, float stamina, float durability)
        {
            var table = new GameObject("tools").AddComponent<PieceTable>();
            _created.Add(table.gameObject);
            // A tool that uses durability, with an empty piece table; its attack stamina is the
            // cost per use that the tests assert.
            var tool = new ItemDrop.ItemData { m_durability = durability };
            tool.m_shared = new ItemDrop.ItemData.SharedData { m_name = "$item_tool", m_itemType = ItemDrop.ItemData.ItemType.Tool, m_useDurability = true, m_buildPieces = table };
            tool.m_shared.m_attack.m_attackStamina = stamina;
            Player.EquipItem(tool);
            // Setting the private ghost directly makes placement target that object without
            // selecting a piece.
            Access.PlayerPlacementGhost.SetValue(Player, ghost);
            Stamina.SetValue(Player, 50f);
            return tool;
        }

        /// <summary>
        /// Flags are in the order of the pickables below: without Shift only the clicked one is
        /// picked, with Shift also the raspberry 3 m from it.
        /// </summary>
        [Theory]
        [InlineData(true, new[] { true, true, false, false })]
        [InlineData(false, new[] { true, false, false, false })]
        public void InteractingWithAPickablePicksTheSamePrefabInRangeWhileTheKeyIsHeld(bool shift, bool[] expected)
        {
            GameObject raspberry = Prefab("Raspberry", ItemDrop.ItemData.ItemType.Consumable, 50, 0.1f);
            GameObject blueberries = Prefab("Blueberries", ItemDrop.ItemData.ItemType.Consumable, 50, 0.1f);
            // 点中的（最近）、范围内同种、范围内别种、同种但离点中的 7 米（范围 5）
            Pickable[] pickables = new[] { (raspberry, 1f), (raspberry, 4f), (blueberries, 2f), (raspberry, 8f) }.Select(s =>
            {
                Pickable p = Spawn<Pickable>("Pickable_" + s.Item1.name, 0f, s.Item2);
                p.m_itemPrefab = s.Item1;
                return p;
            }).ToArray();

            // The player stands at the origin, so E interacts with the nearest pickable, the one
            // at z = 1.
            Press(KeyCode.E, shift);

            Assert.Equal(expected, pickables.Select(p => p.GetComponent<ZNetView>().GetZDO().GetBool("picked")).ToArray());
        }

        [Fact]
        public void InteractingWithABeehiveEmptiesTheHivesInRangeThePlayerMayUse()
        {
            ItemDrop honey = Prefab("Honey", ItemDrop.ItemData.ItemType.Consumable, 50, 0.2f).GetComponent<ItemDrop>();
            Beehive[] hives = new[] { 1f, 3f, 4f, 9f }.Select(z =>
            {
                Beehive hive = Spawn<Beehive>("Beehive", 0f, z);
                hive.m_honeyItem = honey;
                // Each hive starts with honey level 3.
                hive.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_level, 3);
                return hive;
            }).ToArray();
            // 第三个蜂箱在别人开着的守护石范围里
            PrivateArea ward = Spawn<PrivateArea>("guard_stone", 0f, 4f);
            // A radius of 0.5 covers only the hive at z = 4.
            ward.m_radius = 0.5f;
            ward.GetComponent<ZNetView>().GetZDO().Set("enabled", true);
            // The creator is not the player, so that hive is off-limits to the player.
            ward.GetComponent<ZNetView>().GetZDO().Set("creator", -7L);

            Press(KeyCode.E, true);

            // The hives at z = 1 and 3 are emptied, giving 3 + 3 = 6 honey in new drops; the
            // warded one keeps its level and the one 8 m from the clicked hive is not reached.
            Assert.Equal(new[] { 0, 0, 3, 3 }, hives.Select(h => h.GetComponent<ZNetView>().GetZDO().GetInt(ZDOVars.s_level)).ToArray());
            Assert.Equal(6, Object.FindObjectsOfType<ItemDrop>().Except(_drops).Sum(d => d.m_itemData.m_stack));
        }

        // 锄头的作物（种一株要 1 颗种子），虚影在 (0, 3)；背包里 30 颗种子
        private GameObject Sapling()
        {
            GameObject seeds = Prefab("CarrotSeeds", ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
            Plant ghost = Spawn<Plant>("sapling_carrot", 0f, 3f);
            // The requirement of one seed makes every planted copy cost a seed.
            ghost.gameObject.AddComponent<Piece>().m_resources = new[] { new Piece.Requirement { m_resItem = seeds.GetComponent<ItemDrop>() } };
            Player.GetInventory().AddItem(seeds, 30);
            return ghost.gameObject;
        }

        /// <summary>
        /// Every plant except the ghost, i.e. the ones placed by the test.
        /// </summary>
        private static List<Plant> Planted(GameObject ghost) => Object.FindObjectsOfType<Plant>().Where(p => p.gameObject != ghost).ToList();

        [Fact]
        public void PlacingAPlantWithTheKeyHeldPlantsTheGridAroundTheGhost()
        {
            GameObject ghost = Sapling();
            ItemDrop.ItemData cultivator = Equip(ghost, 1f, 100f);

            // Shift plus left click plants a 5 × 5 grid around the ghost at (0, 3): x from −2 to 2
            // and z from 1 to 5.
            Press(KeyCode.Mouse0, true);

            var cells = Planted(ghost).Select(p => (Mathf.RoundToInt(p.transform.position.x), Mathf.RoundToInt(p.transform.position.z))).OrderBy(c => c);
            Assert.Equal(from x in Enumerable.Range(-2, 5) from z in Enumerable.Range(1, 5) select (x, z), cells);
            // 25 plants cost 25 of the 30 seeds, leaving 5; stamina is 50 − 25 × 1 = 25 and
            // durability 100 − 25 = 75.
            Assert.Equal((5, 25f, 75f), (Player.GetInventory().CountItems("$item_carrotseeds"), (float)Stamina.GetValue(Player), cultivator.m_durability));
        }

        /// <summary>
        /// Without Shift, or with a 1 × 1 grid, one plant costs 1 stamina and 1 durability;
        /// ignoring stamina charges stamina for the first plant only (49) while durability still
        /// drops by 25, and ignoring durability does the reverse.
        /// </summary>
        [Theory]
        [InlineData(false, 5, 5, false, false, 1, 49f, 99f)]
        [InlineData(true, 1, 1, false, false, 1, 49f, 99f)]
        [InlineData(true, 5, 5, true, false, 25, 49f, 75f)]
        [InlineData(true, 5, 5, false, true, 25, 25f, 99f)]
        public void WithoutTheKeyOrInAOneCellGridOnePlantAndExtraPlantsCostAsSet(bool shift, int width, int length, bool ignoreStamina, bool ignoreDurability, int plants, float staminaLeft, float durabilityLeft)
        {
            // Assigned directly; Dispose restores these from the snapshot.
            SolviZoPlugin.PlantGridWidth.Value = width;
            SolviZoPlugin.PlantGridLength.Value = length;
            SolviZoPlugin.PlantIgnoreStamina.Value = ignoreStamina;
            SolviZoPlugin.PlantIgnoreDurability.Value = ignoreDurability;
            GameObject ghost = Sapling();
            ItemDrop.ItemData cultivator = Equip(ghost, 1f, 100f);

            Press(KeyCode.Mouse0, shift);

            Assert.Equal((plants, staminaLeft, durabilityLeft), (Planted(ghost).Count, (float)Stamina.GetValue(Player), cultivator.m_durability));
        }

        // 建筑件，ZDO 血量默认 50（满血 100）
        private WearNTear Wall(float x, float z, float health = 50f)
        {
            WearNTear wall = Spawn<WearNTear>("wood_wall", x, z);
            wall.gameObject.AddComponent<Piece>();
            // ZDO health 50 reads back as a health percentage of 0.5.
            wall.GetComponent<ZNetView>().GetZDO().Set("health", health);
            return wall;
        }

        // 榔头选中修理件（体力 5 一下）
        private ItemDrop.ItemData Hammer(float durability)
        {
            var ghost = new GameObject("Repair");
            ghost.transform.position = new Vector3(0f, -100f, 0f);
            // Marks the ghost as the repair piece, so a hammer click repairs instead of building.
            ghost.AddComponent<Piece>().m_repairPiece = true;
            _created.Add(ghost);
            return Equip(ghost, 5f, durability);
        }

        [Fact]
        public void RepairingOnePieceRepairsTheDamagedPiecesWithinTheRadius()
        {
            // 准星所指（最近）、半径内两块、半径内满血的一块、离所指 9 米的一块（半径 7.5）
            WearNTear[] walls = { Wall(0f, 1f), Wall(2f, 1f), Wall(-3f, 1f), Wall(1f, 1f, 100f), Wall(0f, 10f) };
            ItemDrop.ItemData hammer = Hammer(100f);

            Press(KeyCode.Mouse0, false);

            Assert.Equal(new[] { 1f, 1f, 1f, 1f, 0.5f }, walls.Select(w => w.GetHealthPercentage()).ToArray());
            // Three damaged walls repaired at 5 stamina each leave 50 − 15 = 35 stamina and 100 −
            // 3 = 97 durability; the full wall costs nothing.
            Assert.Equal((35f, 97f), ((float)Stamina.GetValue(Player), hammer.m_durability));
        }

        [Theory]
        [InlineData(0f, 50f, 100f, 1)]
        [InlineData(7.5f, 12f, 100f, 2)]
        [InlineData(7.5f, 50f, 2f, 2)]
        public void AreaRepairStopsWhenStaminaOrDurabilityRunOutAndRadiusZeroRepairsOne(float radius, float stamina, float durability, int expected)
        {
            SolviZoPlugin.AreaRepairRadius.Value = radius;
            WearNTear[] walls = { Wall(0f, 1f), Wall(2f, 1f), Wall(-2f, 1f), Wall(0f, 3f) };
            Hammer(durability);
            Stamina.SetValue(Player, stamina);

            Press(KeyCode.Mouse0, false);

            Assert.Equal(expected, walls.Count(w => w.GetHealthPercentage() >= 1f));
        }

        // 镐（或别的）的一击：40 点挖矿伤害
        private static HitData Hit(Skills.SkillType skill = Skills.SkillType.Pickaxes, int tier = 2) =>
            new HitData { m_skill = skill, m_toolTier = tier, m_damage = new HitData.DamageTypes { m_pickaxe = 40f } };

        // 三个命中区域（子碰撞体）、每块 100 血的岩石
        private T Rock<T>() where T : Component
        {
            var go = new GameObject("rock", typeof(ZNetView));
            // The three child colliders become the rock's hit areas.
            for (int i = 0; i < 3; i++) new GameObject("area" + i, typeof(Collider)).transform.SetParent(go.transform, false);
            _created.Add(go);
            return go.AddComponent<T>();
        }

        // 各区域剩下的血：分块矿石记在区域上，自然岩石记在 ZDO 里
        private static IEnumerable<float> Health(MineRock5 rock) => ((IList)Access.MineRock5HitAreas.GetValue(rock)).Cast<object>()
            .Select(a => (float)AccessTools.Field(a.GetType(), "m_health").GetValue(a));
        /// <summary>
        /// A missing Health key reads as 100, the untouched value.
        /// </summary>
        private static IEnumerable<float> Health(MineRock rock) =>
            Enumerable.Range(0, 3).Select(i => rock.GetComponent<ZNetView>().GetZDO().GetFloat("Health" + i, 100f));

        [Theory]
        [InlineData(Skills.SkillType.Pickaxes, 2, 0, 50, new[] { 80f, 60f, 80f })]
        [InlineData(Skills.SkillType.Pickaxes, 2, 0, 100, new[] { 60f, 60f, 60f })]
        [InlineData(Skills.SkillType.Clubs, 2, 0, 50, new[] { 100f, 60f, 100f })]
        [InlineData(Skills.SkillType.Pickaxes, 1, 2, 50, new[] { 100f, 100f, 100f })]
        public void APickaxeHitOnOneAreaOfAVeinDamagesTheOthersAtThePercent(Skills.SkillType skill, int tier, int minToolTier, int percent, float[] expected)
        {
            SolviZoPlugin.ChainMineEnabled.Value = true;
            SolviZoPlugin.ChainMineDamagePercent.Value = percent;
            MineRock5 rock = Rock<MineRock5>();
            rock.m_minToolTier = minToolTier;

            // Hits area 1, the middle of the three.
            rock.RPC_Damage(0L, Hit(skill, tier), 1);

            Assert.Equal(expected, Health(rock));
        }

        [Theory]
        [InlineData(true, true, 80f)]
        [InlineData(true, false, 100f)]
        [InlineData(false, true, 100f)]
        public void APickaxeHitOnAPlainRockChainsOnlyWithChainMiningAndPlainRockOn(bool chainMine, bool plainRock, float other)
        {
            SolviZoPlugin.ChainMineEnabled.Value = chainMine;
            SolviZoPlugin.ChainMinePlainRock.Value = plainRock;
            MineRock rock = Rock<MineRock>();

            rock.RPC_Hit(0L, Hit(), 0);

            Assert.Equal(new[] { 60f, other, other }, Health(rock));
        }

        [Fact]
        public void WithTheModOffNeitherKindOfRockChains()
        {
            // With the mod off, both rocks take only the direct 40 on the area that was hit.
            SolviZoPlugin.ModEnabled.Value = false;
            SolviZoPlugin.ChainMineEnabled.Value = SolviZoPlugin.ChainMinePlainRock.Value = true;
            MineRock5 vein = Rock<MineRock5>();
            MineRock rock = Rock<MineRock>();

            vein.RPC_Damage(0L, Hit(), 1);
            rock.RPC_Hit(0L, Hit(), 0);

            Assert.Equal(new[] { 100f, 60f, 100f }, Health(vein));
            Assert.Equal(new[] { 60f, 100f, 100f }, Health(rock));
        }

        // 新 ObjectDB 醒来（载入世界时）：材料 20 个/0.5、装备 1 个/3。第一行是默认设置下醒来的结果；
        // 其余行：改设置从原值重算（不叠乘）、倍率夹在范围内、关掉回到原值
        [Theory]
        [InlineData(true, 10f, true, 0.1f, 200, 0.05f)]
        [InlineData(true, 3f, true, 0.5f, 60, 0.25f)]
        [InlineData(true, 500f, true, 2f, 2000, 0.5f)]
        [InlineData(false, 3f, false, 0.5f, 20, 0.5f)]
        public void ObjectDBAwakeAndSettingChangesScaleStacksOfStackablesAndAllWeights(bool stackOn, float stack, bool weightOn, float weight, int expectedStack, float expectedWeight)
        {
            GameObject resin = Prefab("Resin", ItemDrop.ItemData.ItemType.Material, 20, 0.5f);
            GameObject helmet = Prefab("HelmetLeather", ItemDrop.ItemData.ItemType.Helmet, 1, 3f);
            var dbObject = new GameObject("_ObjectDB");
            // Inactive while items are added, so Awake runs only at SetActive(true), with both
            // prefabs already listed.
            dbObject.SetActive(false);
            _created.Add(dbObject);
            dbObject.AddComponent<ObjectDB>().m_items.AddRange(new[] { resin, helmet });
            dbObject.SetActive(true);

            SolviZoPlugin.ItemStackMultiplier.Value = stack;
            SolviZoPlugin.ItemWeightMultiplier.Value = weight;
            SolviZoPlugin.StackEnabled.Value = stackOn;
            SolviZoPlugin.WeightEnabled.Value = weightOn;

            var (r, h) = (resin.GetComponent<ItemDrop>().m_itemData.m_shared, helmet.GetComponent<ItemDrop>().m_itemData.m_shared);
            // The helmet's stack size stays 1 because it does not stack.
            Assert.Equal((expectedStack, 1), (r.m_maxStackSize, h.m_maxStackSize));
            // The helmet weighs 6 times the resin (3 / 0.5), so both scale by the same factor;
            // rounding to four decimals absorbs float error.
            Assert.Equal((expectedWeight, MathF.Round(expectedWeight * 6f, 4)), (MathF.Round(r.m_weight, 4), MathF.Round(h.m_weight, 4)));
        }

        // 玩家的 Pickaxes 先练到 40，再按设置涨 10、死一次（原版死亡掉 25%）
        [Theory]
        [InlineData(true, 2f, 2f, 60f, 30f)]
        [InlineData(true, 0f, 0f, 40f, 40f)]
        [InlineData(false, 2f, 2f, 50f, 37.5f)]
        public void SkillGainsAndDeathLossAreMultipliedWhileEnabled(bool enabled, float gain, float loss, float afterGain, float afterDeath)
        {
            // Clears every skill so that Pickaxes starts from 0.
            SkillLevels.Clear();
            Player.RaiseSkill(Skills.SkillType.Pickaxes, 40f);
            SolviZoPlugin.SkillTweakEnabled.Value = enabled;
            SolviZoPlugin.SkillGainMultiplier.Value = gain;
            SolviZoPlugin.SkillDeathLossMultiplier.Value = loss;

            Player.RaiseSkill(Skills.SkillType.Pickaxes, 10f);
            // Levels are read as factor × 100: a raise of 10 with ×2 gives 60, with ×0 it stays
            // 40, and with the tweak off it gives 50.
            Assert.Equal(afterGain, Player.GetSkillFactor(Skills.SkillType.Pickaxes) * 100f, 3);
            Player.GetComponent<Skills>().OnDeath();
            // With ×2 the 25% death loss becomes 50%, so 60 falls to 30; ×0 keeps 40; with the
            // tweak off, 50 − 12.5 = 37.5.
            Assert.Equal(afterDeath, Player.GetSkillFactor(Skills.SkillType.Pickaxes) * 100f, 3);
        }
    }
}
