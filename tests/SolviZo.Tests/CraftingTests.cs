/*
 * These tests drive the game's own crafting, hammer placement and requirement display with the
 * player at a workbench, and check which stacks the mod takes from the bag and which from chests
 * placed at set distances. Each test opens a Scene. The Scene clears the bag, gives the player a
 * fresh crafting station, and records every object it creates and every config value it changes.
 * On Dispose it undoes all of that, restoring config values in reverse order. Item amounts are
 * compared by each prefab's shared item name, so a stack counts the same wherever it lies. State
 * outside the Scene, such as the yaml data, global keys and the player's custom data, is put back
 * by the test's own finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using TMPro;
using UnityEngine;
using Xunit;
using static SolviZo.Tests.TestHost;

namespace SolviZo.Tests
{
    public class CraftingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Ensure runs before each one.
        /// </summary>
        public CraftingTests() => TestHost.Ensure();

        private static Player Player => GameHost.Player;
        private static Inventory Bag => Player.GetInventory();
        private static GameObject Prefab(string name) => ObjectDB.instance.GetItemPrefab(name);
        /// <summary>
        /// Counts by the item's shared m_name rather than the prefab name, because inventories
        /// match stacks by that name.
        /// </summary>
        private static int Count(Inventory inventory, string prefab) =>
            inventory.CountItems(Prefab(prefab).GetComponent<ItemDrop>().m_itemData.m_shared.m_name);

        /// <summary>
        /// Each tuple becomes one requirement and the other requirement fields keep their defaults;
        /// for example ("Wood", 10) gives m_resItem = the Wood ItemDrop and m_amount = 10.
        /// </summary>
        private static Piece.Requirement[] Needs(params (string item, int amount)[] needs) =>
            needs.Select(n => new Piece.Requirement { m_resItem = Prefab(n.item).GetComponent<ItemDrop>(), m_amount = n.amount }).ToArray();

        // 每个测试自己的场景：玩家站在工作台前；测试建的东西结束时拆掉，设置复原，背包清空
        private sealed class Scene : IDisposable
        {
            /// <summary>
            /// Everything the scene creates goes here so Dispose can destroy it.
            /// </summary>
            private readonly List<GameObject> _objects = new();
            /// <summary>
            /// Undo actions for config changes; Dispose runs them newest first.
            /// </summary>
            private readonly List<Action> _restore = new();
            public readonly CraftingStation Station;

            public Scene()
            {
                // Clearing first means items left over from an earlier test cannot satisfy this
                // test's recipes.
                Bag.GetAllItems().Clear();
                // The object carries the workbench prefab name; the yaml test depends on a rule
                // keyed piece_workbench applying to this station.
                Station = Add(new GameObject("piece_workbench")).AddComponent<CraftingStation>();
                Station.m_name = "$piece_workbench";
                // Recipes built by Recipe() name this station, so the player must be standing at
                // it for them to be craftable.
                Player.SetCraftingStation(Station);
            }

            public GameObject Add(GameObject go) { _objects.Add(go); return go; }

            /// <summary>
            /// The old value is captured before the assignment. If one entry is set twice, for
            /// example 20 and then 10, the reverse undo restores 20 first and then the original.
            /// </summary>
            public void Set<T>(ConfigEntry<T> entry, T value)
            {
                T old = entry.Value;
                _restore.Add(() => entry.Value = old);
                entry.Value = value;
            }

            // 本地玩家建的箱子（ZDO 记着建造者），在玩家正东 distance 米处
            public Container Chest(string prefab, float distance, params (string item, int amount)[] items)
            {
                // The "(Clone)" suffix matches how Unity names instantiated prefab copies.
                GameObject go = Add(new GameObject(prefab + "(Clone)"));
                // Offset along world X, not relative to the player's facing; the tests use 3 to 5
                // m for near chests and 150 m for far ones.
                go.transform.position = Player.transform.position + new Vector3(distance, 0f, 0f);
                go.AddComponent<ZNetView>().GetZDO().Set("creator", Game.instance.GetPlayerProfile().GetPlayerID());
                Container chest = go.AddComponent<Container>();
                foreach (var (item, amount) in items)
                    chest.GetInventory().AddItem(Prefab(item), amount);
                return chest;
            }

            // 建造虚影：玩家正北 3 米处
            public Piece Ghost(string prefab, params Type[] components)
            {
                // Components passed to the constructor exist before Piece is added; the
                // placed-chest test uses this to give the ghost a ZNetView and a Container.
                GameObject ghost = Add(new GameObject(prefab, components));
                ghost.transform.position = Player.transform.position + new Vector3(0f, 0f, 3f);
                return ghost.AddComponent<Piece>();
            }

            // 拿着锤子对着虚影左键放下它，返回放下的那件（测试结束时拆掉）
            public Piece Place(Piece ghost)
            {
                // A throwaway piece table holding only this ghost, registered for cleanup, becomes
                // the build list of a hammer item made in code.
                PieceTable table = Add(new GameObject("_HammerPieceTable")).AddComponent<PieceTable>();
                table.m_pieces.Add(ghost.gameObject);
                var hammer = new ItemDrop.ItemData { m_shared = new() { m_name = "$item_hammer", m_itemType = ItemDrop.ItemData.ItemType.Tool, m_buildPieces = table } };
                // m_placementGhost is private, so it is set through reflection to make the player
                // aim this ghost.
                var ghostField = AccessTools.Field(typeof(Player), "m_placementGhost");
                var placed = new List<Piece>();
                try
                {
                    Player.EquipItem(hammer);
                    ghostField.SetValue(Player, ghost.gameObject);
                    // One frame passes with the hammer equipped and the ghost set before the left
                    // click.
                    GameHost.Frames(1);
                    Press(KeyCode.Mouse0);
                }
                finally
                {
                    // The finally block clears the ghost and unequips the hammer even if the press
                    // throws, so no later test starts holding a hammer.
                    ghostField.SetValue(Player, null);
                    Player.UnequipItem(hammer);
                }
                // The lookup within 0.5 m also finds the ghost itself, which is removed. Whatever
                // remains was placed and is registered for cleanup. SingleOrDefault gives null
                // when nothing was placed.
                Piece.GetAllPiecesInRadius(ghost.transform.position, 0.5f, placed);
                placed.Remove(ghost);
                placed.ForEach(p => Add(p.gameObject));
                return placed.SingleOrDefault();
            }

            public Recipe Recipe(bool onlyOne, params (string item, int amount)[] needs)
            {
                // Every test recipe yields a Club at this scene's station; onlyOne maps to
                // m_requireOnlyOneIngredient.
                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                (recipe.m_item, recipe.m_craftingStation) = (Prefab("Club").GetComponent<ItemDrop>(), Station);
                (recipe.m_requireOnlyOneIngredient, recipe.m_resources) = (onlyOne, Needs(needs));
                return recipe;
            }

            // 制作面板里选中配方，点“制作”
            public static void Craft(Recipe recipe)
            {
                // After one frame the recipe is written into the private m_craftRecipe, as if
                // picked in the panel, and then DoCrafting runs.
                GameHost.Frames(1);
                AccessTools.Field(typeof(InventoryGui), "m_craftRecipe").SetValue(InventoryGui.instance, recipe);
                InventoryGui.instance.DoCrafting(Player);
            }

            public void Dispose()
            {
                // The station is cleared before objects are destroyed. The final frame lets
                // Unity's end-of-frame Destroy remove them before the next test.
                Player.SetCraftingStation(null);
                foreach (GameObject go in _objects) UnityEngine.Object.Destroy(go);
                for (int i = _restore.Count - 1; i >= 0; i--) _restore[i]();
                Bag.GetAllItems().Clear();
                GameHost.Frames(1);
            }
        }

        /// <summary>
        /// Bag 4 Wood and 2 Stone against a need of 10 Wood and 3 Stone: the bag is emptied, then
        /// the 5 m chest gives 6 Wood (20 → 14) and 1 Stone (20 → 19). The 150 m chest keeps its
        /// 20.
        /// </summary>
        [Fact]
        public void CraftingTakesTheInventoryFirstThenNearbyChestsButNotFarOnes()
        {
            using var scene = new Scene();
            Bag.AddItem(Prefab("Wood"), 4);
            Bag.AddItem(Prefab("Stone"), 2);
            Container near = scene.Chest("piece_chest_wood", 5f, ("Wood", 20), ("Stone", 20));
            Container far = scene.Chest("piece_chest_wood", 150f, ("Wood", 20), ("Stone", 20));

            Scene.Craft(scene.Recipe(false, ("Wood", 10), ("Stone", 3)));

            Assert.Equal(1, Count(Bag, "Club"));
            Assert.Equal(0, Count(Bag, "Wood"));
            Assert.Equal(0, Count(Bag, "Stone"));
            Assert.Equal(14, Count(near.GetInventory(), "Wood"));
            Assert.Equal(19, Count(near.GetInventory(), "Stone"));
            Assert.Equal(20, Count(far.GetInventory(), "Wood"));
        }

        // 箱子刚放下的同一帧就被拆掉（游戏先调 OnDestroyed，物体到帧末才没）：不再拿它当料源
        [Fact]
        public void AChestTornDownInTheFrameItWasBuiltIsNotUsed()
        {
            using var scene = new Scene();
            Container chest = scene.Chest("piece_chest_wood", 5f, ("Wood", 5));
            // OnDestroyed is called while the object still exists, which is the same-frame case
            // the comment above describes.
            chest.OnDestroyed();

            Scene.Craft(scene.Recipe(false, ("Wood", 5)));

            Assert.Equal((0, 5), (Count(Bag, "Club"), Count(chest.GetInventory(), "Wood")));
        }

        /// <summary>
        /// The chest sits exactly 20 m away, so a range of 20 includes it and a range of 10 does
        /// not.
        /// </summary>
        [Theory]
        [InlineData(20f, true)]
        [InlineData(10f, false)]
        public void OnlyChestsWithinPullRangeCount(float range, bool crafted)
        {
            using var scene = new Scene();
            scene.Set(SolviZoPlugin.PullRange, range);
            Container chest = scene.Chest("piece_chest_wood", 20f, ("Wood", 5));

            Scene.Craft(scene.Recipe(false, ("Wood", 5)));

            Assert.Equal(crafted ? 1 : 0, Count(Bag, "Club"));
            Assert.Equal(crafted ? 0 : 5, Count(chest.GetInventory(), "Wood"));
        }

        /// <summary>
        /// Each row turns off one of the two switches; either one alone keeps the chest out and the
        /// craft fails.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void ChestsDoNotCountWhileTheModOrPullingIsOff(bool modEnabled, bool pullingEnabled)
        {
            using var scene = new Scene();
            scene.Set(SolviZoPlugin.ModEnabled, modEnabled);
            scene.Set(SolviZoPlugin.PullingEnabled, pullingEnabled);
            Container chest = scene.Chest("piece_chest_wood", 3f, ("Wood", 5));

            Scene.Craft(scene.Recipe(false, ("Wood", 5)));

            Assert.Equal(0, Count(Bag, "Club"));
            Assert.Equal(5, Count(chest.GetInventory(), "Wood"));
        }

        // 保留一个：每口箱子都留 1 个；凑不够就什么都不做、什么都不扣
        [Theory]
        [InlineData(6, true, 1)]
        [InlineData(7, false, 4)]
        public void LeaveOneKeepsOneInEachChest(int needed, bool crafted, int leftInEach)
        {
            // With 4 Wood in each chest and one kept back, 3 + 3 = 6 can be taken. A need of 6
            // leaves 1 in each chest; a need of 7 takes nothing and both keep 4.
            using var scene = new Scene();
            scene.Set(SolviZoPlugin.LeaveOne, true);
            Container a = scene.Chest("piece_chest_wood", 3f, ("Wood", 4));
            Container b = scene.Chest("piece_chest_wood", 4f, ("Wood", 4));

            Scene.Craft(scene.Recipe(false, ("Wood", needed)));

            Assert.Equal(crafted ? 1 : 0, Count(Bag, "Club"));
            Assert.Equal(leftInEach, Count(a.GetInventory(), "Wood"));
            Assert.Equal(leftInEach, Count(b.GetInventory(), "Wood"));
        }

        // 只需一种材料的配方：背包里的先用，差额从箱子取；建造不需要工作台时也照样扣箱子
        [Theory]
        [InlineData(20, false, true, 13)]
        [InlineData(20, true, true, 13)]
        [InlineData(6, false, false, 6)]
        public void OneIngredientRecipeTakesTheShortfallFromChests(int inChest, bool noWorkbench, bool crafted, int leftInChest)
        {
            // The recipe needs 10 Wood or 20 Stone. The chest's 10 Stone can never satisfy it, so
            // Stone stays at 10. With Wood, 3 come from the bag and 7 from the chest (20 → 13).
            // With only 6 in the chest, 3 + 6 = 9 < 10, so the bag keeps 3 and the chest keeps 6.
            using var scene = new Scene();
            scene.Set(SolviZoPlugin.NoWorkbenchRequired, noWorkbench);
            Bag.AddItem(Prefab("Wood"), 3);
            Container chest = scene.Chest("piece_chest_wood", 3f, ("Wood", inChest), ("Stone", 10));

            Scene.Craft(scene.Recipe(true, ("Wood", 10), ("Stone", 20)));

            Assert.Equal(crafted ? 1 : 0, Count(Bag, "Club"));
            Assert.Equal(crafted ? 0 : 3, Count(Bag, "Wood"));
            Assert.Equal(leftInChest, Count(chest.GetInventory(), "Wood"));
            Assert.Equal(10, Count(chest.GetInventory(), "Stone"));
        }

        [Fact]
        public void PlacingAPieceWithTheHammerTakesItsCostFromNearbyChests()
        {
            using var scene = new Scene();
            // With no station, only the piece's resource cost matters. Bag 4 Wood plus 6 from the
            // chest (10 → 4) covers 10 Wood, and Stone drops 5 → 3.
            Player.SetCraftingStation(null);
            Bag.AddItem(Prefab("Wood"), 4);
            Container chest = scene.Chest("piece_chest_wood", 3f, ("Wood", 10), ("Stone", 5));
            Piece piece = scene.Ghost("wood_wall");
            piece.m_resources = Needs(("Wood", 10), ("Stone", 2));
            GameHost.Frames(1);
            // The requirement check is asserted before placing, so a failure shows whether
            // counting or deducting went wrong.
            Assert.True(Player.HaveRequirements(piece, Player.RequirementMode.CanBuild));

            Assert.NotNull(scene.Place(piece));
            Assert.Equal(0, Count(Bag, "Wood"));
            Assert.Equal(4, Count(chest.GetInventory(), "Wood"));
            Assert.Equal(3, Count(chest.GetInventory(), "Stone"));
        }

        // 玩家用锤子放下的箱子记着建造者，制作时也从它里面取材料
        [Fact]
        public void AChestThePlayerPlacesIsUsedForCrafting()
        {
            using var scene = new Scene();
            Piece ghost = scene.Ghost("piece_chest_wood", typeof(ZNetView), typeof(Container));

            Container chest = scene.Place(ghost).GetComponent<Container>();
            // The Wood goes into the placed copy after placement, so the craft can only use it if
            // the chest placed through the hammer is counted.
            chest.GetInventory().AddItem(Prefab("Wood"), 5);
            Scene.Craft(scene.Recipe(false, ("Wood", 5)));

            Assert.Equal(1, Count(Bag, "Club"));
            Assert.Equal(0, Count(chest.GetInventory(), "Wood"));
        }

        // 只差一点也算“差不多能建”；差得多就不行
        [Theory]
        [InlineData(Player.RequirementMode.CanBuild, 9, false)]
        [InlineData(Player.RequirementMode.CanAlmostBuild, 1, true)]
        public void PieceRequirementsCountNearbyChests(Player.RequirementMode mode, int inChest, bool expected)
        {
            // The bag is empty and 10 Wood are needed: 9 in the chest is not enough for CanBuild,
            // while 1 in the chest still passes CanAlmostBuild.
            using var scene = new Scene();
            scene.Chest("piece_chest_wood", 3f, ("Wood", inChest));
            var piece = scene.Add(new GameObject("wood_wall")).AddComponent<Piece>();
            piece.m_resources = Needs(("Wood", 10));
            GameHost.Frames(1);

            Assert.Equal(expected, Player.HaveRequirements(piece, mode));
        }

        // yaml：箱子（或当前工作台）的 exclude 里的物品不算也不取；分组展开成物品；includeOverride 优先
        [Theory]
        [InlineData("piece_chest_wood:\n  exclude: [Wood]\n", false)]
        [InlineData("groups:\n  CraftTestLumber: [Wood, Stone]\npiece_chest_wood:\n  exclude: [CraftTestLumber]\n", false)]
        [InlineData("groups:\n  CraftTestLumber: [Wood, Stone]\npiece_chest_wood:\n  exclude: [CraftTestLumber]\n  includeOverride: [Wood]\n", true)]
        [InlineData("piece_workbench:\n  exclude: [Wood]\n", false)]
        public void YamlRulesDecideWhatIsPulled(string yaml, bool crafted)
        {
            // The original yaml is read before the scene so the finally block can restore it.
            string original = SolviZoPlugin.ContainerData.Value;
            using var scene = new Scene();
            Container chest = scene.Chest("piece_chest_wood", 3f, ("Wood", 5));
            try
            {
                SolviZoPlugin.ContainerData.AssignLocalValue(yaml);
                Scene.Craft(scene.Recipe(false, ("Wood", 5)));

                Assert.Equal(crafted ? 1 : 0, Count(Bag, "Club"));
                Assert.Equal(crafted ? 0 : 5, Count(chest.GetInventory(), "Wood"));
            }
            finally
            {
                SolviZoPlugin.ContainerData.AssignLocalValue(original);
                // The group defined by the yaml stays in Groups after the yaml is replaced, so it
                // is removed by name.
                SolviZoPlugin.Groups.Remove("CraftTestLumber");
            }
        }

        [Fact]
        public void AltOTogglesPullingFromChests()
        {
            using var scene = new Scene();
            Container chest = scene.Chest("piece_chest_wood", 3f, ("Wood", 5));
            Recipe recipe = scene.Recipe(false, ("Wood", 5));
            List<string> messages = MessageHud.instance.m_shownMessages;
            try
            {
                // The first Alt+O turns pulling off, so this craft must fail with the Wood still
                // in the chest.
                Press(KeyCode.LeftAlt, KeyCode.O);
                Assert.Equal("已禁止从容器拉取材料", messages.Last());
                Scene.Craft(recipe);
                Assert.Equal(0, Count(Bag, "Club"));

                // The second Alt+O turns pulling back on, and the same recipe now takes all 5 Wood
                // from the chest.
                Press(KeyCode.LeftAlt, KeyCode.O);
                Assert.Equal("已允许从容器拉取材料", messages.Last());
                Scene.Craft(recipe);
                Assert.Equal(1, Count(Bag, "Club"));
                Assert.Equal(0, Count(chest.GetInventory(), "Wood"));
            }
            finally
            {
                // The toggle is left in the player's custom data under this key, so removing it
                // keeps the toggle from carrying into other tests.
                Player.m_customData.Remove("LLCB_PreventPulling");
            }
        }

        // 需求格显示“背包 + 箱子 / 需求”；够了就在两种颜色间闪，不够保持原色
        [Theory]
        [InlineData(5, "{0}/{1}", "9/6", true)]
        [InlineData(1, "有{0}需{1}", "有5需6", false)]
        public void RequirementAmountShowsInventoryPlusChests(int inChest, string format, string shown, bool flashes)
        {
            // Bag 4 plus chest 5 gives 9 against a need of 6, shown as "9/6", and enough means the
            // colour flashes. Bag 4 plus chest 1 gives 5 < 6, so the custom format shows 5 and 6
            // and the colour keeps its starting clear.
            using var scene = new Scene();
            scene.Set(SolviZoPlugin.ResourceCostString, format);
            scene.Set(SolviZoPlugin.FlashColor, Color.red);
            scene.Set(SolviZoPlugin.UnFlashColor, Color.green);
            Bag.AddItem(Prefab("Wood"), 4);
            scene.Chest("piece_chest_wood", 3f, ("Wood", inChest));
            GameObject element = scene.Add(new GameObject("RequirementElement"));
            // The text is a child named res_amount of the element, which is where this test
            // expects the requirement setup to write.
            var text = new GameObject("res_amount").AddComponent<TextMeshProUGUI>();
            text.transform.SetParent(element.transform);
            text.color = Color.clear;
            GameHost.Frames(1);

            // SetupRequirement is private, so it is called through reflection with the element,
            // the first requirement, the player and the remaining arguments.
            AccessTools.Method(typeof(InventoryGui), "SetupRequirement")
                .Invoke(InventoryGui.instance, new object[] { element.transform, Needs(("Wood", 6))[0], Player, true, 1, 1 });

            Assert.Equal(shown, text.text);
            // Expected colours use the same Sin(Time.time * 10) > 0 test as the display, read in
            // the same frame.
            Color expected = !flashes ? Color.clear : Mathf.Sin(Time.time * 10f) > 0 ? Color.red : Color.green;
            Assert.Equal(expected, text.color);
        }

        // 关掉“需要屋顶/火焰”时，缺屋顶缺火的工作台也能用；工作台自己的要求不变
        [Theory]
        [InlineData(false, false, true)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        public void StationWithoutRoofOrFireIsUsableWhileNotRequired(bool requireRoof, bool requireFire, bool usable)
        {
            using var scene = new Scene();
            scene.Set(SolviZoPlugin.StationRequireRoof, requireRoof);
            scene.Set(SolviZoPlugin.StationRequireFire, requireFire);
            // The station itself demands roof and fire. The config flags decide whether
            // CheckUsable enforces them, and the asserts after the check prove the station's own
            // fields were not changed.
            scene.Station.m_craftRequireRoof = true;
            scene.Station.m_craftRequireFire = true;

            Assert.Equal(usable, scene.Station.CheckUsable(Player, false));
            Assert.True(scene.Station.m_craftRequireRoof);
            Assert.True(scene.Station.m_craftRequireFire);
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(false, true, true)]
        public void NoWorkbenchKeyReadsTrueWhileTheOptionIsOn(bool option, bool keySet, bool expected)
        {
            // The option on makes the NoWorkbench key read true even when unset. With the option
            // off, the key reads true only when it was really set. The finally block removes it
            // either way.
            using var scene = new Scene();
            scene.Set(SolviZoPlugin.NoWorkbenchRequired, option);
            if (keySet) ZoneSystem.instance.SetGlobalKey("NoWorkbench");
            try
            {
                Assert.Equal(expected, ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench));
            }
            finally
            {
                ZoneSystem.instance.RemoveGlobalKey("NoWorkbench");
            }
        }
    }
}
