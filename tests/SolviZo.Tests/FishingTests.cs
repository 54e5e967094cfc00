/*
 * Runs the fishing and chat-link features inside a live game host and checks what a player sees.
 * Helpers spawn a float and a fish in open water, wait for a bite and hook it. Catches go into the
 * player's inventory, and inventory slots are clicked with modifier keys held. Every config
 * change, pickable-stat change and spawned object is recorded, and Dispose undoes them all, so
 * each test starts from the host's own state. Rejoin swaps in a fresh routed RPC, net scene and
 * chat box, then puts the originals back, to mimic leaving and joining a world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using SolviZo.Example;
using TMPro;
using UnityEngine;
using Xunit;
using static SolviZo.Tests.TestHost;

namespace SolviZo.Tests
{
    public class FishingTests : IDisposable
    {
        /// <summary>
        /// Pickable-stat key and item name of the caught fish; the stat decides whether a catch
        /// counts as a first catch.
        /// </summary>
        private const string FishName = "$animal_fish1";
        /// <summary>
        /// Prefix the chat box gives the local player's own lines; assertions append the message
        /// and a closing color tag to it.
        /// </summary>
        private const string Me = "<color=orange>Player</color>: <color=#FFFFFFFF>";
        /// <summary>
        /// Undo actions, run in list order by Dispose. Set inserts at the front, so config changes
        /// are undone newest first and the constructor's stat restore runs last.
        /// </summary>
        private readonly List<Action> _restore = new List<Action>();
        private readonly List<GameObject> _spawned = new List<GameObject>();

        public FishingTests()
        {
            TestHost.Ensure();
            // Snapshots whether the fish stat existed and its count, so the stat is either put
            // back or removed again after a test edits it.
            bool had = Stats.TryGetValue(FishName, out float count);
            _restore.Add(() => { if (had) Stats[FishName] = count; else Stats.Remove(FishName); });
        }

        public void Dispose()
        {
            // Spawned floats and fish are destroyed first; then the inventory, GUI, chat focus and
            // mouse are reset before the recorded undo actions run.
            _spawned.ForEach(UnityEngine.Object.Destroy);
            Inventory inventory = Player.GetInventory();
            // Copies the item list before removing, because RemoveItem changes the collection
            // being walked.
            inventory.GetAllItems().ToList().ForEach(i => inventory.RemoveItem(i));
            InventoryGui.instance.Hide();
            Unfocus();
            Input.mousePosition = Vector3.zero;
            _restore.ForEach(r => r());
        }

        private static Player Player => GameHost.Player;
        private static Dictionary<string, float> Stats => Game.instance.GetPlayerProfile().m_playerStats[0].m_pickableStats;
        private static ZDO Zdo(Fish fish) => fish.GetComponent<ZNetView>().GetZDO();
        private static string LastLine(Chat chat) => chat.m_output.text.Split('\n').Last();
        private static ItemDrop.ItemData PrefabItem(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData;
        /// <summary>
        /// Reads the currently shown UI tooltip through a static member of UITooltip; it is null
        /// while no tooltip is up.
        /// </summary>
        private static GameObject ShownTooltip => Access.UITooltipMTooltip.GetValue(null) as GameObject;
        private static string TooltipText(string part) => ShownTooltip.transform.Find("Bkg/" + part).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Remembers the entry's current value before overwriting it. Because the undo is inserted
        /// at index 0, setting the same entry twice still ends with the value it had before the
        /// test.
        /// </summary>
        private void Set<T>(ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            _restore.Insert(0, () => entry.Value = old);
            entry.Value = value;
        }

        // 水里（离玩家远）挂着鱼饵的鱼漂与一条鱼
        private (FishingFloat, Fish) Spawn()
        {
            // A point far from the player; Spawn's own comment places it in water.
            var water = new Vector3(300f, 0f, 300f);
            var ff = new GameObject("FishingFloat").AddComponent<FishingFloat>();
            ff.transform.position = water;
            // A float with bait is what lets the fish nibble it.
            ff.m_bait = PrefabItem("FishingBait");
            GameObject fish = UnityEngine.Object.Instantiate(ObjectDB.instance.GetItemPrefab("Fish1"), water, Quaternion.identity);
            _spawned.AddRange(new[] { ff.gameObject, fish });
            return (ff, fish.GetComponent<Fish>());
        }

        private static void WaitForBite(FishingFloat ff, Fish fish)
        {
            // Advances one frame at a time until the fish is the float's nibbler, giving up after
            // 100 frames; callers then assert on the result.
            for (int i = 0; i < 100 && ff.GetNibbler() != fish; i++) GameHost.Frames(1);
        }

        // 等鱼咬钩，立刻拉杆；收杆前可定下尺寸与品质
        private Fish HookFish(float? size = null, int quality = 1)
        {
            var (ff, fish) = Spawn();
            WaitForBite(ff, fish);
            // Hooking happens right after the bite, so the catch falls inside even the vanilla
            // window.
            ff.TryToHook();
            Assert.Same(fish, ff.GetCatch());
            // The float is destroyed once it has the catch; later tests only need the fish.
            UnityEngine.Object.Destroy(ff.gameObject);
            // Writing the size after hooking overrides whatever size the hook rolled, so a test
            // can pin it, for example to 1.5.
            if (size != null) Zdo(fish).Set(FishingBoost.SizeDataKey, size.Value);
            fish.GetComponent<ItemDrop>().m_itemData.m_quality = quality;
            return fish;
        }

        private static ItemDrop.ItemData AddCatch(string size, string fisher)
        {
            // Clones the prefab's item data so custom data can be added without touching the
            // shared prefab.
            ItemDrop.ItemData fish = PrefabItem("Fish1").Clone();
            fish.m_customData[FishingBoost.FisherDataKey] = fisher;
            // A null size leaves only the fisher key, which is how a catch without a size is
            // modeled.
            if (size != null) fish.m_customData[FishingBoost.SizeDataKey] = size;
            Player.GetInventory().AddItem(fish);
            return fish;
        }

        // 打开背包，按住这些键左键点物品的格子
        private static UIInputHandler ClickSlot(ItemDrop.ItemData item, params KeyCode[] keys)
        {
            InventoryGui.instance.Show(null);
            // One frame after Show so the grid has built its InventoryElement children before they
            // are searched.
            GameHost.Frames(1);
            // Single throws unless exactly one grid element matches the item's grid position.
            UIInputHandler handler = InventoryGui.instance.m_playerGrid.GetComponentsInChildren<InventoryElement>()
                .Single(e => e.Position.x == item.m_gridPos.x && e.Position.y == item.m_gridPos.y).GetComponent<UIInputHandler>();
            // The keys are held only around the left-down callback and released right after, so no
            // modifier stays pressed for later tests.
            foreach (KeyCode key in keys) Input.SetKey(key, true);
            handler.m_onLeftDown(handler);
            foreach (KeyCode key in keys) Input.SetKey(key, false);
            return handler;
        }

        private static void Unfocus()
        {
            // Escape is pressed only while chat has focus.
            if (Chat.instance.HasFocus()) Press(KeyCode.Escape);
        }

        // 回车打开聊天，指针放到最后一个可见字符上（最后一行以链接结尾）
        private static void FocusAndPointAtLastLink(Chat chat)
        {
            Press(KeyCode.Return);
            var corners = new Vector3[4];
            chat.m_output.rectTransform.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. The pointer
            // goes to the right edge at the output's vertical middle, which the test setups fill
            // so the last link sits there.
            Input.mousePosition = new Vector3(corners[2].x, (corners[0].y + corners[2].y) / 2f, 0f);
            GameHost.Frames(1);
        }

        // 离开再进一个世界：游戏新建 ZRoutedRpc、ZNetScene 与聊天框（这时插件已加载）；结束时换回原来的
        private sealed class Rejoin : IDisposable
        {
            /// <summary>
            /// Captured in the field initializer, so it holds the originals before the constructor
            /// replaces them.
            /// </summary>
            private readonly (ZRoutedRpc, ZNetScene, Chat) _old = (ZRoutedRpc.instance, ZNetScene.instance, Chat.instance);
            private readonly GameObject _scene = new GameObject("_ZNetScene"), _chat = new GameObject("Chat");
            internal readonly Chat Chat;

            internal Rejoin()
            {
                _old.Item3.gameObject.SetActive(false); // 离开世界：旧的聊天窗不再显示
                new ZRoutedRpc();
                // The scene object is kept inactive while ZNetScene is added, so its prefab list
                // is filled from the old scene before the component becomes active.
                _scene.SetActive(false);
                _scene.AddComponent<ZNetScene>().m_prefabs.AddRange(_old.Item2.m_prefabs);
                _scene.SetActive(true);
                // Placed under the same parent as the old chat box, so the new chat shares its UI
                // canvas.
                _chat.transform.SetParent(_old.Item3.transform.parent, false);
                Chat = _chat.AddComponent<Chat>();
            }

            public void Dispose()
            {
                // Unfocusing comes first, while the new chat is still the live instance that may
                // hold focus.
                Unfocus();
                UnityEngine.Object.Destroy(_chat);
                UnityEngine.Object.Destroy(_scene);
                (ZRoutedRpc.instance, ZNetScene.instance, Chat.instance) = _old;
                _old.Item3.gameObject.SetActive(true);
            }
        }

        // ---------- 1. 大鱼 ----------

        [Fact]
        public void AHookedFishRollsASizeOntoItsZdoAndGrowsToIt()
        {
            // The rolled size is read back from the ZDO, with 0 when it is missing; it must lie
            // between 1 and the configured maximum and match the fish's x scale to 4 decimals.
            Fish fish = HookFish();
            float size = Zdo(fish).GetFloat(FishingBoost.SizeDataKey, 0f);
            Assert.InRange(size, 1f, FishingBoost.MaxSizeMultiplier.Value);
            Assert.Equal(size, fish.transform.localScale.x, 4);
        }

        /// <summary>
        /// Each row switches off exactly one of the mod, the fishing boost or the big-fish option;
        /// any one of them leaves the fish unrolled at scale 1.
        /// </summary>
        [Theory]
        [InlineData(true, true, false)]
        [InlineData(true, false, true)]
        [InlineData(false, true, true)]
        public void WithBigFishFishingOrTheModOffAHookedFishKeepsItsSize(bool modEnabled, bool fishing, bool bigFish)
        {
            Set(SolviZoPlugin.ModEnabled, modEnabled);
            Set(FishingBoost.Enabled, fishing);
            Set(FishingBoost.BigFishEnabled, bigFish);
            Fish fish = HookFish();
            Assert.Equal(0f, Zdo(fish).GetFloat(FishingBoost.SizeDataKey, 0f));
            Assert.Equal(1f, fish.transform.localScale.x);
        }

        [Theory]
        [InlineData(true, 1.7f)]
        [InlineData(false, 1f)]
        public void AnotherClientsFishIsNotRolledHereButFollowsItsZdoWhileFishingIsOn(bool fishing, float scale)
        {
            Set(FishingBoost.Enabled, fishing);
            var (ff, copy) = Spawn();
            // Owner is set to a UID other than the local one, so this client treats the fish as
            // remote and must not roll a size for it.
            Zdo(copy).SetOwner(ZNet.GetUID() + 1);
            copy.OnHooked(ff);
            Assert.Equal(0f, Zdo(copy).GetFloat(FishingBoost.SizeDataKey, 0f));

            // A size written to the ZDO stands for what the owning client rolled. After 30 frames
            // the local copy's scale follows it to 1.7 only while fishing is enabled, and stays 1
            // otherwise.
            Zdo(copy).Set(FishingBoost.SizeDataKey, 1.7f);
            GameHost.Frames(30);
            Assert.Equal(scale, copy.transform.localScale.x, 4);
        }

        // ---------- 2. 渔获数据 ----------

        [Fact]
        public void TheCaughtItemCarriesSizeAndFisherWithCubedWeightValueAndTooltip()
        {
            FishingFloat.Catch(HookFish(1.5f), Player);

            ItemDrop.ItemData item = Player.GetInventory().GetAllItems().Single();
            Assert.Equal("1.5", item.m_customData[FishingBoost.SizeDataKey]);
            Assert.Equal("Player", item.m_customData[FishingBoost.FisherDataKey]);
            // Size 1.5 scales weight by its cube, 1.5³ = 3.375. The stacked and non-stacked
            // weights must both show it.
            float weight = item.m_shared.m_weight * 3.375f;
            Assert.Equal(weight, item.GetWeight(), 4);
            Assert.Equal(weight, item.GetNonStackedWeight(), 4);
            // Value is derived here as base weight × 10 × 3.375, rounded to the nearest integer.
            int value = Mathf.RoundToInt(item.m_shared.m_weight * 10f * 3.375f);
            Assert.Equal(value, item.GetValue());
            Assert.Contains($"\n钓鱼者: <color=green>Player</color>\n尺寸: <color=green>150%</color>\n实际重量: <color=green>{weight:0.0} kg</color>\n价值: <color=green>{value}</color>",
                item.GetTooltip());
        }

        [Theory]
        [InlineData("1.5", 17, 3.375f)]   // 有原版售价：5 × 1.5³ = 16.875
        [InlineData(null, 5, 1f)]         // 不是渔获：原价原重
        public void ValueAndWeightOfACatchScaleWithSizeCubed(string size, int value, float weightFactor)
        {
            // A bare item with value 5 and weight 2. With size 1.5 the value is 5 × 3.375 =
            // 16.875, which rounds to 17, and the weight is 6.75; without catch data both stay
            // unchanged.
            var item = new ItemDrop.ItemData { m_shared = new ItemDrop.ItemData.SharedData { m_value = 5, m_weight = 2f } };
            if (size != null) (item.m_customData[FishingBoost.FisherDataKey], item.m_customData[FishingBoost.SizeDataKey]) = ("Player", size);
            Assert.Equal(value, item.GetValue());
            Assert.Equal(2f * weightFactor, item.GetWeight(), 4);
        }

        // ---------- 3. 大鱼多出鱼肉 ----------

        [Fact]
        public void FilletingABigFishGivesTheAmountTimesSizeCubed()
        {
            FishingFloat.Catch(HookFish(1.5f), Player);
            // The selected recipe is a private field, so it is set by reflection and cleared in
            // finally, so the GUI does not keep a selection after the test.
            var selected = HarmonyLib.AccessTools.Field(typeof(InventoryGui), "m_craftRecipe");
            selected.SetValue(InventoryGui.instance, ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_FishRaw"));
            try { InventoryGui.instance.DoCrafting(Player); }
            finally { selected.SetValue(InventoryGui.instance, null); }

            // Base amount 2 × 3.375 = 6.75 rounds to 7 fillets, and the fish itself is consumed.
            Assert.Equal(7, Player.GetInventory().CountItems("$item_fish_raw"));   // 2 × 3.375 = 6.75
            Assert.Equal(0, Player.GetInventory().CountItems(FishName));
        }

        [Theory]
        [InlineData(1, "1.2", true, 2)]    // 1.728 四舍五入
        [InlineData(1, "1.1", true, 1)]    // 1.331 → 1，不少于原版
        [InlineData(2, null, true, 2)]     // 只有钓鱼者、没有尺寸
        [InlineData(2, "1.5", false, 2)]   // 关掉多出鱼肉
        public void FilletAmountIsRoundedAndNeverBelowTheGames(int amount, string size, bool bonus, int expected)
        {
            Set(FishingBoost.FishFilletBonus, bonus);
            Recipe fillet = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_FishRaw");
            int old = fillet.m_amount;
            // The shared recipe's amount is restored after the test, because the test changes a
            // game-wide object.
            _restore.Add(() => fillet.m_amount = old);
            fillet.m_amount = amount;
            AddCatch(size, "Player");
            // GetAmount for quality 1 is where the bonus shows. With amount 1 and size 1.2 it is
            // 1.728, which rounds to 2; size 1.1 gives 1.331, which rounds to 1 and never goes
            // below the base.
            Assert.Equal(expected, fillet.GetAmount(1, out _, out _));
        }

        // ---------- 4. 咬钩强化 ----------

        [Fact]
        public void BoostedChancesBiteAtOnceAndAHookLateInTheWidenedWindowHolds()
        {
            Set(FishingBoost.HookChanceMultiplier, 2f);
            Set(FishingBoost.HookWindowMultiplier, 2f);
            var (ff, fish) = Spawn();
            // With a 0.5 bait chance and a ×2 multiplier, every roll succeeds, so two frames are
            // enough for a bite.
            fish.m_baits[0].m_chance = 0.5f;

            GameHost.Frames(2);   // 找鱼漂（0.5 × 2）、试鱼饵（0.5 × 2）
            Assert.Same(fish, ff.GetNibbler());
            // The base hook chance and the bait chance must read unchanged afterwards: the
            // multiplier may not stay written into the fish.
            Assert.Equal(0.5f, fish.m_baseHookChance);
            Assert.Equal(0.5f, fish.m_baits[0].m_chance);

            // The row comments equate 35 frames with 0.7 s, so one frame is 0.02 s here; the same
            // scale gives 15 frames as 0.3 s and 55 frames as 1.1 s in the theory below.
            GameHost.Frames(35);  // 咬钩后 0.7 秒：原版 0.5 秒的窗口已过，放大后的 1 秒还没过
            ff.TryToHook();
            Assert.Same(fish, ff.GetCatch());
        }

        [Theory]
        [InlineData(true, 15, true)]    // 原版 0.5 秒的窗口内
        [InlineData(true, 55, false)]   // 放大后的 1 秒也过了
        [InlineData(false, 35, false)]  // 关掉咬钩强化：0.7 秒已晚
        public void AHookHoldsOnlyWithinTheWindow(bool hookBoost, int frames, bool hooked)
        {
            Set(FishingBoost.HookEnabled, hookBoost);
            var (ff, fish) = Spawn();
            WaitForBite(ff, fish);
            GameHost.Frames(frames);
            ff.TryToHook();
            // The check compares the catch with the fish instead of asserting null, so a miss that
            // leaves another catch, or none, counts alike.
            Assert.Equal(hooked, ff.GetCatch() == fish);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheBaitChanceIsMultipliedOnlyForTheCall(bool hookBoost)
        {
            Set(FishingBoost.HookEnabled, hookBoost);
            Set(FishingBoost.HookChanceMultiplier, 2f);
            Fish fish = Spawn().Item2;
            fish.m_baits[0].m_chance = 0.5f;

            // Forty bait tests: with the boost the chance becomes 0.5 × 2 = 1, so all 40 bite.
            // Without it the chance stays 0.5, and getting all 40 or none has a probability of 2 ×
            // 0.5⁴⁰.
            int bites = Enumerable.Range(0, 40).Count(_ => fish.TestBate(PrefabItem("FishingBait")));

            // The bait entry must hold 0.5 again after the calls, showing the multiplier is
            // applied only during each call.
            Assert.Equal(0.5f, fish.m_baits[0].m_chance);
            if (hookBoost) Assert.Equal(40, bites);
            else Assert.InRange(bites, 1, 39);
        }

        // ---------- 5. 渔获播报 ----------

        [Fact]
        public void ACatchIsAnnouncedWithPrefixStarsSizeAndWeightAndSentToChatWithAFishLink()
        {
            // Removing the stat makes this the first catch, so the message gets the first-catch
            // prefix.
            Stats.Remove(FishName);
            Fish fish = HookFish(1.5f, 2);
            // Weight is base weight × 1.5³, formatted to one decimal as in the message.
            float weight = fish.GetComponent<ItemDrop>().m_itemData.m_shared.m_weight * 3.375f;

            string message = FishingFloat.Catch(fish, Player);
            GameHost.Frames(1);

            // Quality 2 gives two stars, and size 1.5 shows as 150%; ideographic spaces separate
            // the parts.
            Assert.Equal($"首次钓获！$msg_fishing_catched {FishName}\u3000★★\u3000尺寸 150%（{weight:0.0} kg）", message);
            // The link id joins the prefab name, quality, two further values, the size and the
            // fisher with URL-encoded pipes (%7C); the link is appended after the message in the
            // player's own chat line.
            Assert.Equal($"{Me}{message} <link=\"VELNEVEX_Fish:Fish1%7C2%7C1%7C1.5%7CPlayer\"><color=#ffbf00>[{FishName}]</color></link></color>", LastLine(Chat.instance));
            Assert.True(Chat.instance.m_chatWindow.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(0f, true)]
        [InlineData(1f, false)]
        public void OnlyAFishNotYetCountedInTheStatsIsAFirstCatch(float count, bool first)
        {
            // A count of 0 still counts as not yet caught; either way the catch adds exactly one
            // to the stat.
            Stats[FishName] = count;
            string message = FishingFloat.Catch(HookFish(1f), Player);
            Assert.Equal(first, message.StartsWith("首次钓获！"));
            Assert.Equal(count + 1f, Stats[FishName]);
        }

        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, false, true)]
        [InlineData(true, true, false)]
        public void TheSwitchesDecideWhatTheAnnouncementCarries(bool notify, bool toChat, bool link)
        {
            Set(FishingBoost.NotifyEnabled, notify);
            Set(FishingBoost.ChatNotifyEnabled, toChat);
            Set(FishingBoost.ChatItemLink, link);
            // Count 1 keeps the first-catch prefix out, so only the switches shape the message.
            Stats[FishName] = 1f;
            string before = Chat.instance.m_output.text;

            string message = FishingFloat.Catch(HookFish(1.5f), Player);

            // The size text appears only with notifications on; a chat line is written only when
            // both notify and chat are on, and it carries no link when links are off.
            Assert.Equal(notify, message.Contains("尺寸 150%"));
            if (notify && toChat) Assert.Equal($"{Me}{message}</color>", LastLine(Chat.instance));
            else Assert.Equal(before, Chat.instance.m_output.text);
        }

        // 钓鱼强化或整个 mod 关闭：与原版一致，不记尺寸与钓鱼者，播报不加料、不进聊天框
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void WithFishingOrTheModOffACatchIsNeitherMarkedNorAnnounced(bool modEnabled, bool fishing)
        {
            Set(SolviZoPlugin.ModEnabled, modEnabled);
            Set(FishingBoost.Enabled, fishing);
            Stats.Remove(FishName);
            string before = Chat.instance.m_output.text;

            string message = FishingFloat.Catch(HookFish(1.5f, 2), Player);

            // With the feature or the mod off, the message is the game's plain catch text, the
            // item has no custom data, and chat stays unchanged.
            Assert.Equal($"$msg_fishing_catched {FishName}", message);
            Assert.Empty(Player.GetInventory().GetAllItems().Single().m_customData);
            Assert.Equal(before, Chat.instance.m_output.text);
        }

        [Fact]
        public void AfterLeavingAndJoiningAWorldLinksAndAnnouncementsStillArrive()
        {
            // The first catch goes to the original chat box; after Rejoin, the second must reach
            // the new one, showing the plugin's hooks followed the replaced singletons.
            Stats[FishName] = 1f;
            FishingFloat.Catch(HookFish(1f), Player);
            Assert.StartsWith(Me + "$msg_fishing_catched", LastLine(Chat.instance));

            using var world = new Rejoin();
            // 别的玩家喊过来的一句（名字里的 < 被转义）
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, ChatItemLink.RpcName, (int)Talker.Type.Shout, "你好", "<b>Bob");
            // The sender name's opening angle bracket is wrapped in noparse, so a name cannot
            // inject rich-text tags; shouts are colored yellow.
            Assert.Equal($"<color=orange><noparse><</noparse>b>Bob</color>: <color=#{ColorUtility.ToHtmlStringRGBA(Color.yellow)}>你好</color>", LastLine(world.Chat));
            FishingFloat.Catch(HookFish(1f), Player);
            Assert.StartsWith(Me + "$msg_fishing_catched", LastLine(world.Chat));
        }

        // ---------- 6. 聊天物品链接 ----------

        [Fact]
        public void ShiftCtrlClickOnAnItemSendsItsLinkToChatInsteadOfPickingItUp()
        {
            // Five wood in one slot, which is why the item link carries a stack of 5.
            Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 5);

            ClickSlot(Player.GetInventory().GetAllItems().Single(), KeyCode.LeftShift, KeyCode.LeftControl);

            Assert.Equal($"{Me}<link=\"VELNEVEX_Item:Wood%7C1%7C5%7C1%7C\"><color=#4d9fff>[$item_wood]</color></link></color>", LastLine(Chat.instance));
            // The drag item staying null shows the click did not pick the stack up.
            Assert.Null(Access.InventoryGuiMDragItem.GetValue(InventoryGui.instance));
        }

        [Theory]
        [InlineData(true, false, true, true, true, true)]     // Shift + Alt：喊话
        [InlineData(true, false, true, true, false, false)]   // 喊话关掉：照常拿起
        [InlineData(false, true, false, true, true, false)]   // 没按 Shift
        [InlineData(true, true, false, false, true, false)]   // 物品链接关掉
        public void OnlyShiftWithCtrlOrAllowedAltSharesTheItem(bool shift, bool ctrl, bool alt, bool linkOn, bool shoutOn, bool shout)
        {
            Set(ChatItemLink.Enabled, linkOn);
            Set(ChatItemLink.ShoutEnabled, shoutOn);
            Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 5);
            ItemDrop.ItemData wood = Player.GetInventory().GetAllItems().Single();
            string before = Chat.instance.m_output.text;
            // Pairs each flag with its key, so only the flagged keys are held during the click.
            var keys = new[] { (shift, KeyCode.LeftShift), (ctrl, KeyCode.LeftControl), (alt, KeyCode.LeftAlt) };

            ClickSlot(wood, keys.Where(k => k.Item1).Select(k => k.Item2).ToArray());

            if (shout) Assert.StartsWith($"<color=orange>Player</color>: <color=#{ColorUtility.ToHtmlStringRGBA(Color.yellow)}><link=\"VELNEVEX_Item:Wood", LastLine(Chat.instance));
            else Assert.Equal(before, Chat.instance.m_output.text);
            // When no shout is sent, the click falls through to the normal pickup, and the wood
            // becomes the dragged item.
            Assert.Equal(shout ? null : wood, Access.InventoryGuiMDragItem.GetValue(InventoryGui.instance));
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void TheTooltipOfAnInventoryItemHintsTheShareKeysOnlyWithTheModOn(bool modEnabled, bool hint)
        {
            Set(SolviZoPlugin.ModEnabled, modEnabled);
            Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 5);

            // The share hint is recognized by its text; it appears only while the mod is enabled.
            Assert.Equal(hint, Player.GetInventory().GetAllItems().Single().GetTooltip().Contains("分享到"));
        }

        // ---------- 7. 链接悬停 ----------

        [Fact]
        public void WithChatFocusedTheCursorIsFreeAndHoveringALinkShowsItsItemTooltip()
        {
            using var world = new Rejoin();
            // The catch belongs to Bob, so the hover tooltip must show another player's fisher,
            // read from the link and not from the local player.
            UIInputHandler slot = ClickSlot(AddCatch("1.5", "Bob"), KeyCode.LeftShift, KeyCode.LeftControl);
            // The slot's tooltip carries the share-key hint, which the hover tooltip of the same
            // item must leave out.
            Assert.Contains("<color=#ffffff70>[左Shift + 左Ctrl]</color> 分享到", slot.GetComponent<UITooltip>().m_text);
            InventoryGui.instance.Hide();

            FocusAndPointAtLastLink(world.Chat);

            // With chat focused, the cursor is unlocked, so the pointer can hover links.
            Assert.Equal(CursorLockMode.None, ZCursor.LockState);
            Assert.Equal(FishName, TooltipText("Topic"));
            Assert.Contains("钓鱼者: <color=green>Bob</color>\n尺寸: <color=green>150%</color>", TooltipText("Text"));
            Assert.DoesNotContain("左Shift", TooltipText("Text"));

            // Escape leaves chat, which hides the tooltip and locks the cursor again.
            Press(KeyCode.Escape);
            Assert.Null(ShownTooltip);
            Assert.Equal(CursorLockMode.Locked, ZCursor.LockState);
        }

        [Theory]
        [InlineData("VELNEVEX_Item:Wood", null)]                        // 字段不够
        [InlineData("VELNEVEX_Item:Nope%7C1%7C1", null)]                // 没有这个预制体
        [InlineData("VELNEVEX_Fish:Fish1%7C1%7C1%7C1.5", null)]         // 鱼链接少一个字段
        [InlineData("Other:Fish1%7C1%7C1%7C1.5%7CBob", null)]           // 不认识的前缀
        [InlineData("VELNEVEX_Fish:Fish1%7Cx%7C0%7C1.5%7CBob", "钓鱼者: <color=green>Bob</color>")]  // 读不出的数字当 0
        public void OnlyALinkThatParsesShowsATooltip(string linkId, string expected)
        {
            using var world = new Rejoin();
            // The message is delivered as if from another player, so the link comes in through the
            // same RPC path as real chat.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, ChatItemLink.RpcName, (int)Talker.Type.Normal, $"<link=\"{linkId}\">[鱼]</link>", "Bob");
            FocusAndPointAtLastLink(world.Chat);
            // Links with too few fields, unknown prefabs or unknown prefixes show no tooltip; an
            // unreadable number field is read as 0 and still yields a tooltip.
            if (expected == null) Assert.Null(ShownTooltip);
            else Assert.Contains(expected, TooltipText("Text"));
        }
    }
}
