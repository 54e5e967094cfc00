/*
 * Tests the food and consumable changes against the live game host: food duration and value
 * bonuses in the direct and linked modes, status-effect durations, no-decay, tooltips and debug
 * logging. Further tests cover harpoon hits on tamed creatures, clearing the cheat flag, and
 * skipping the intro. The constructor snapshots every config entry and the player's current status
 * effects. Dispose writes the config back, refreshes the world rates, and removes foods, added
 * effects, items, comfort, skill changes and created objects. Linked sets a fixed cooking level
 * and comfort, so bonus arithmetic can be checked by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using UnityEngine;
using Xunit;

namespace SolviZo.Tests
{
    public class FoodTests : IDisposable
    {
        /// <summary>
        /// Field refs reach private members of the game classes by name, without going through
        /// public API.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, SEMan> SEManRef = AccessTools.FieldRefAccess<Character, SEMan>("m_seman");
        private static readonly AccessTools.FieldRef<Character, float> HealthRef = AccessTools.FieldRefAccess<Character, float>("m_health");
        private static readonly AccessTools.FieldRef<Player, int> ComfortRef = AccessTools.FieldRefAccess<Player, int>("m_comfortLevel");
        private static Player P => GameHost.Player;

        private readonly List<(ConfigEntryBase entry, object value)> _settings;
        private readonly List<StatusEffect> _effectsBefore;
        private readonly List<GameObject> _created = new();
        private Skills _addedSkills;
        private float _cookingRaised;

        public FoodTests()
        {
            TestHost.Ensure();
            // Boxed value of every entry in the plugin's config file, so any entry a test changes
            // can be set back.
            _settings = SolviZoPlugin.CfgFile.Select(p => (p.Value, p.Value.BoxedValue)).ToList();
            // Effects present before the test; Dispose removes only the ones added after.
            _effectsBefore = SEManRef(P).GetStatusEffects().ToList();
        }

        // 设置改回，吃下的食物、加上的效果、背包、技能与舒适度、建的物体都清掉
        public void Dispose()
        {
            foreach (var (entry, value) in _settings)
                if (!Equals(entry.BoxedValue, value)) entry.BoxedValue = value;
            // Re-applied after the config restore, so world rates match the restored settings
            // again.
            Game.UpdateWorldRates();
            P.GetFoods().Clear();
            // Called after clearing foods so the player's food-derived values are recomputed from
            // an empty stomach.
            P.UpdateFood(0f, true);
            SEManRef(P).GetStatusEffects().RemoveAll(e => !_effectsBefore.Contains(e));
            foreach (ItemDrop.ItemData item in P.GetInventory().GetAllItems().ToList()) P.GetInventory().RemoveItem(item);
            ComfortRef(P) = 0;
            // A Skills component the test added is destroyed outright; otherwise only the cooking
            // raise is undone.
            if (_addedSkills != null) UnityEngine.Object.Destroy(_addedSkills);
            else if (_cookingRaised != 0f) P.RaiseSkill(Skills.SkillType.Cooking, -_cookingRaised);
            foreach (GameObject go in _created) UnityEngine.Object.Destroy(go);
        }

        private GameObject Track(GameObject go)
        {
            _created.Add(go);
            return go;
        }

        /// <summary>
        /// A consumable with the given health, stamina and eitr values, burn time in seconds and
        /// optional consume effect; stack size 10 lets tests hold two.
        /// </summary>
        private static ItemDrop.ItemData Food(float hp, float stamina, float eitr, float burnTime, StatusEffect consume = null) => new()
        {
            m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = "$item_test_food", m_itemType = ItemDrop.ItemData.ItemType.Consumable, m_maxStackSize = 10,
                m_food = hp, m_foodStamina = stamina, m_foodEitr = eitr, m_foodBurnTime = burnTime, m_consumeStatusEffect = consume,
            },
        };

        private static StatusEffect Effect(string name, string category, float ttl)
        {
            var se = ScriptableObject.CreateInstance<StatusEffect>();
            (se.name, se.m_category, se.m_ttl) = (name, category, ttl);
            return se;
        }

        // 放进背包，像玩家在背包里点它那样用掉一个
        private static void Use(ItemDrop.ItemData item, int stack = 1)
        {
            item.m_stack = stack;
            // The add must succeed, or UseItem would have nothing to consume.
            Assert.True(P.GetInventory().AddItem(item));
            P.UseItem(null, item, true);
        }

        // 跑帧直到食物的计时走过一秒（计时器带着前面各帧的余数）
        private static void UntilFoodTick()
        {
            float time = P.GetFoods().Single().m_time;
            // Waits until the food's timer first changes, at most 200 frames, so later frame
            // counts start right after a tick.
            for (int i = 0; i < 200 && P.GetFoods().Single().m_time == time; i++) GameHost.Frames(1);
        }

        // 联动来源：烹饪 40 级、舒适度 10
        private void Linked()
        {
            if (P.GetComponent<Skills>() == null) _addedSkills = P.gameObject.AddComponent<Skills>();
            // Raises cooking by however much is missing to reach 40, from any starting level; the
            // skill factor then reads 0.4 for the bonus formulas.
            _cookingRaised = 40f - P.GetSkillFactor(Skills.SkillType.Cooking) * 100f;
            P.RaiseSkill(Skills.SkillType.Cooking, _cookingRaised);
            // Comfort 10 is the other linked source.
            ComfortRef(P) = 10;
        }

        [Theory]
        [InlineData(true, DurationModeEnum.直接配置, 8f)]
        [InlineData(true, DurationModeEnum.联动控制, 7f)]
        [InlineData(false, DurationModeEnum.直接配置, 7f)]
        public void WorldRatesMakeFoodLastLongerOnlyInDirectMode(bool enabled, DurationModeEnum mode, float timeLeft)
        {
            SolviZoPlugin.DurationEnabled.Value = enabled;
            SolviZoPlugin.DurationMode.Value = mode;
            SolviZoPlugin.FoodDurationMultiplier.Value = 2f;
            Game.UpdateWorldRates();
            Use(Food(30f, 20f, 0f, 10f));
            UntilFoodTick();
            // After the first tick, 2.2 more seconds bring two normal ticks, leaving 7. Only
            // direct mode with duration enabled ends at 8, which matches the timer running at half
            // speed under multiplier 2.
            GameHost.Frames(110);  // 再过 2.2 秒
            Assert.Equal(timeLeft, P.GetFoods().Single().m_time);
        }

        [Fact]
        public void DrinkingAWhitelistedMeadStretchesItsEffect()
        {
            SolviZoPlugin.DurationEnabled.Value = true;
            SolviZoPlugin.MeadDurationMultiplier.Value = 3f;
            // Whitespace and an empty entry are left in, and the case differs from the effect's
            // name: the match must trim and ignore case to reach 300 × 3 = 900.
            SolviZoPlugin.MeadDurationWhitelist.Value = " se_test_FROSTMEAD ,";
            Use(Food(0f, 0f, 0f, 0f, Effect("SE_Test_FrostMead", "", 300f)));
            Assert.Equal(900f, SEManRef(P).GetStatusEffects().Single(e => e.name == "SE_Test_FrostMead").m_ttl);
        }

        [Theory]
        [InlineData("GP_Test", "", DurationModeEnum.直接配置, 0, 300f, 600f)]
        [InlineData("GP_Listed", "", DurationModeEnum.直接配置, 0, 300f, 600f)]    // GP_ 不看白名单
        [InlineData("GP_Test", "", DurationModeEnum.联动控制, 2, 300f, 450f)]      // 1 + 2 × 0.25
        [InlineData("GP_Test", "", DurationModeEnum.联动控制, 0, 300f, 300f)]
        [InlineData("SE_Other", "TESTCAT", DurationModeEnum.联动控制, 0, 300f, 900f)] // 按分类，两种模式都算
        [InlineData("SE_Other", "", DurationModeEnum.直接配置, 0, 300f, 300f)]
        [InlineData("GP_Test", "", DurationModeEnum.直接配置, 0, 0f, 0f)]          // 没有时长的不动
        public void AddedEffectsGetTheFactorOfTheirKind(string name, string category, DurationModeEnum mode, int bosses, float ttl, float expected)
        {
            SolviZoPlugin.DurationEnabled.Value = true;
            SolviZoPlugin.DurationMode.Value = mode;
            SolviZoPlugin.GuardianPowerDurationMultiplier.Value = 2f;
            SolviZoPlugin.BossProgressDurationBonus.Value = 0.25f;
            SolviZoPlugin.MeadDurationMultiplier.Value = 3f;
            SolviZoPlugin.MeadDurationWhitelist.Value = " gp_listed ,, TestCat ";
            // Builds as many global keys as the row's boss count, starting at a fixed enum value;
            // finally always removes them so the world keys return to their earlier state.
            string[] keys = Enumerable.Range(42, bosses).Select(k => ((GlobalKeys)k).ToString()).ToArray();
            try
            {
                foreach (string key in keys) ZoneSystem.instance.SetGlobalKey(key);
                // The returned effect's ttl is the adjusted one. Guardian powers get ×2 in direct
                // mode, even when whitelisted; in linked mode they get 1 + bosses × 0.25. A
                // whitelisted category gets ×3 in both modes, and a zero ttl is left alone.
                Assert.Equal(expected, SEManRef(P).AddStatusEffect(Effect(name, category, ttl)).m_ttl);
            }
            finally
            {
                foreach (string key in keys) ZoneSystem.instance.RemoveGlobalKey(key);
            }
        }

        [Theory]
        [InlineData(DurationModeEnum.联动控制, 140f)]  // 100 × (1 + 0.5 × 0.4 + 0.02 × 10)
        [InlineData(DurationModeEnum.直接配置, 100f)]
        public void EatingInLinkedModeLengthensTheFoodByCookingAndComfort(DurationModeEnum mode, float time)
        {
            SolviZoPlugin.DurationEnabled.Value = true;
            SolviZoPlugin.DurationMode.Value = mode;
            SolviZoPlugin.CookingDurationBonus.Value = 0.5f;
            SolviZoPlugin.ComfortDurationBonus.Value = 0.02f;
            Linked();
            var stew = Food(30f, 20f, 0f, 100f);
            // A stack of 2, so the second UseItem still has an item to try.
            Use(stew, 2);
            P.UseItem(null, stew, true);  // 同一种还在肚子里：没吃成，时长不再加
            // Linked mode: 100 × (1 + 0.5 × 0.4 + 0.02 × 10) = 140. Because the second eat fails,
            // the time is not extended again, and one item remains.
            Assert.Equal(time, P.GetFoods().Single().m_time, 3);
            Assert.Equal(1, stew.m_stack);
        }

        [Theory]
        [InlineData(DurationModeEnum.直接配置, true, 1.5f, 85f, 80f, 15f)]
        [InlineData(DurationModeEnum.联动控制, true, 1.5f, 81f, 78f, 14f)]  // ×1.4
        [InlineData(DurationModeEnum.直接配置, false, 1.5f, 65f, 70f, 10f)]
        [InlineData(DurationModeEnum.直接配置, true, 1f, 65f, 70f, 10f)]
        public void FoodValuesScaleOnlyTheFoodsPart(DurationModeEnum mode, bool bonus, float multiplier, float hp, float stamina, float eitr)
        {
            SolviZoPlugin.DurationEnabled.Value = true;
            SolviZoPlugin.DurationMode.Value = mode;
            SolviZoPlugin.FoodValueBonusEnabled.Value = bonus;
            SolviZoPlugin.FoodValueMultiplier.Value = multiplier;
            SolviZoPlugin.CookingValueBonus.Value = 0.5f;
            SolviZoPlugin.ComfortValueBonus.Value = 0.02f;
            Linked();
            Use(Food(40f, 20f, 10f, 100f));
            // The totals include values from outside the food: the unboosted row gives 65/70/10
            // from a 40/20/10 food, so 25 and 50 come from elsewhere. With ×1.5 only the food part
            // scales: 60 + 25 = 85, 30 + 50 = 80, 15. Linked ×1.4 gives 56 + 25 = 81, 28 + 50 =
            // 78, 14.
            P.GetTotalFoodValue(out float h, out float s, out float e);
            Assert.Equal(hp, h, 3);
            Assert.Equal(stamina, s, 3);
            Assert.Equal(eitr, e, 3);
        }

        [Theory]
        [InlineData(true, 30f)]
        [InlineData(false, 20f)]
        public void WithNoDecayFoodsGiveFullValuesUntilTheirTimeEnds(bool noDecay, float healthAfterOneSecond)
        {
            SolviZoPlugin.DurationEnabled.Value = true;
            SolviZoPlugin.FoodNoDecay.Value = noDecay;
            Use(Food(30f, 15f, 0f, 3f));
            int shown = MessageHud.instance.m_shownMessages.Count;
            UntilFoodTick();
            // After one second, a decaying 30-health food reads 20; with no-decay it still gives
            // the full 30.
            Assert.Equal(healthAfterOneSecond, P.GetFoods().Single().m_health, 3);
            GameHost.Frames(110);
            Assert.Empty(P.GetFoods());
            // Only messages shown after the food was eaten are searched, so an earlier "food done"
            // message cannot satisfy the check.
            Assert.Contains("$msg_food_done", MessageHud.instance.m_shownMessages.Skip(shown));
        }

        [Theory]
        [InlineData(DurationModeEnum.直接配置, "40</color> <color=#80c0ffff>(+20)</color>", "10</color> <color=#80c0ffff>(+5)</color>",
            "30m 0s</color> <color=#80c0ffff>(+15m 0s)</color>")]
        [InlineData(DurationModeEnum.联动控制, "40</color> <color=#80ff80ff>(+8)</color> <color=#ffa066ff>(+4)</color>",
            "10</color> <color=#80ff80ff>(+2)</color> <color=#ffa066ff>(+1)</color>", "30m 0s</color> <color=#80ff80ff>(+6m 0s)</color> <color=#ffa066ff>(+7m 30s)</color>")]
        public void FoodTooltipShowsTheBonusMarksOfTheMode(DurationModeEnum mode, string health, string eitr, string duration)
        {
            SolviZoPlugin.DurationEnabled.Value = true;
            SolviZoPlugin.DurationMode.Value = mode;
            SolviZoPlugin.FoodDurationMultiplier.Value = 1.5f;
            SolviZoPlugin.CookingDurationBonus.Value = 0.5f;
            SolviZoPlugin.ComfortDurationBonus.Value = 0.025f;
            SolviZoPlugin.FoodValueBonusEnabled.Value = true;
            SolviZoPlugin.FoodValueMultiplier.Value = 1.5f;
            SolviZoPlugin.CookingValueBonus.Value = 0.5f;
            SolviZoPlugin.ComfortValueBonus.Value = 0.01f;
            Linked();
            // Direct mode marks the food's value × 0.5 and the duration × 0.5: +20, +5, and +15m
            // of 30m. Linked mode marks cooking (0.5 × 0.4) and comfort separately: +8 and +4 on
            // health (comfort 0.01 × 10), +2 and +1 on eitr, and on duration +6m from cooking and
            // +7m30s from comfort (0.025 × 10 = 0.25 of 1800 s).
            string tip = Food(40f, 0f, 10f, 1800f).GetTooltip();
            Assert.Contains("$item_food_health: <color=orange>" + health + "\n", tip);
            Assert.Contains("$item_food_stamina: <color=orange>0</color>\n", tip);  // 没有的不加
            Assert.Contains("$item_food_eitr: <color=orange>" + eitr + "\n", tip);
            Assert.EndsWith("$item_food_duration: <color=orange>" + duration, tip);
        }

        [Theory]
        [InlineData(false, false, 1.5f)]
        [InlineData(true, true, 1.5f)]   // 追加调用
        [InlineData(true, false, 1f)]    // 倍率 1 没有加成
        public void FoodTooltipGetsNoMarksWithoutABonus(bool enabled, bool appending, float multiplier)
        {
            SolviZoPlugin.DurationEnabled.Value = enabled;
            SolviZoPlugin.FoodDurationMultiplier.Value = multiplier;
            SolviZoPlugin.FoodValueMultiplier.Value = multiplier;
            SolviZoPlugin.FoodValueBonusEnabled.Value = true;
            // No bonus marks appear when durations are disabled, when the call is an appending
            // one, or when the multipliers are 1.
            Assert.DoesNotContain("(+", ItemDrop.ItemData.GetTooltip(Food(40f, 20f, 0f, 1800f), 1, false, 0f, -1, appending));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void ConsumingLogsEachEffectNameOnceWhileDebugLogsIsOn(bool debug, int lines)
        {
            SolviZoPlugin.DebugLogs.Value = debug;
            // A fresh name each run, so log lines from earlier runs can never match.
            string name = "SE_Test_" + Guid.NewGuid().ToString("N");
            var mead = Food(0f, 0f, 0f, 0f, Effect(name, "TestCat", 60f));
            int before = GameHost.LogLines.Count;
            Use(mead, 2);
            // The mead is used twice, but its name may appear in the log only once.
            P.UseItem(null, mead, true);
            // The shared log list is read under a lock on itself.
            lock (GameHost.LogLines)
                Assert.Equal(lines, GameHost.LogLines.Skip(before).Count(l => l.Contains($"消耗品效果名：{name}（分类：TestCat）")));
        }

        private Character Creature(string name, bool tamed, float x = 1000f)
        {
            GameObject go = Track(new GameObject(name));
            go.transform.position = new Vector3(x, 0f, 0f);
            // ZNetView is added before Tameable and Character, so they start with a ZDO that the
            // tamed flag can be written to.
            go.AddComponent<ZNetView>();
            go.AddComponent<Tameable>();
            go.AddComponent<Collider>();
            go.GetComponent<ZNetView>().GetZDO().Set("tamed", tamed);
            return go.AddComponent<Character>();
        }

        [Theory]
        [InlineData(true, true, true, true, false, true)]    // 玩家的鱼叉打驯服生物：不伤、照样牵引
        [InlineData(true, true, true, false, false, false)]  // 关闭：玩家射弹不打驯服生物（原版）
        [InlineData(true, false, true, true, false, false)]  // 别的射弹：原版
        [InlineData(false, true, true, true, true, true)]    // 怪物的鱼叉：原版
        [InlineData(true, true, false, true, true, true)]    // 野生的：原版
        [InlineData(true, true, true, true, false, false, false)]  // 整个 mod 关闭：原版
        public void PlayersHarpoonPullsTamedCreaturesWithoutDamage(bool byPlayer, bool harpoon, bool tamed, bool enabled, bool damaged, bool pulled, bool modEnabled = true)
        {
            SolviZoPlugin.ModEnabled.Value = modEnabled;
            SolviZoPlugin.HarpoonTameEnabled.Value = enabled;
            var pull = ScriptableObject.CreateInstance<SE_Harpooned>();
            pull.name = "SE_Harpooned";
            // SE_Harpooned is registered in ObjectDB, so the hit's status-effect hash resolves to
            // it; finally removes it again.
            ObjectDB.instance.m_StatusEffects.Add(pull);
            try
            {
                Character target = Creature("TestLox", tamed);
                Character owner = byPlayer ? P : Creature("TestMonster", false, 0f);
                GameObject shot = Track(new GameObject("TestHarpoon"));
                // The shot starts three units short of the target at x = 1000 and moves along +x,
                // so six frames carry it into the target.
                shot.transform.position = new Vector3(997f, 0f, 0f);
                var hit = new HitData { m_damage = new HitData.DamageTypes { m_pierce = 10f }, m_statusEffectHash = harpoon ? pull.NameHash() : 0 };
                shot.AddComponent<Projectile>().Setup(owner, new Vector3(50f, 0f, 0f), 0f, hit, null, null);
                GameHost.Frames(6);
                // The target starts at 25 health; a damaging hit of 10 pierce leaves 15. A
                // player's harpoon on a tamed creature must leave it at 25 and still apply the
                // pull, while every other combination behaves as in the base game.
                Assert.Equal(damaged ? 15f : 25f, HealthRef(target));
                Assert.Equal(pulled, SEManRef(target).GetStatusEffects().Any(e => e is SE_Harpooned));
            }
            finally
            {
                ObjectDB.instance.m_StatusEffects.Remove(pull);
            }
        }

        [Fact]
        public void PlayersOtherWeaponsStillDamageTamedCreatures()
        {
            Character target = Creature("TestLox", true);
            // A slash from the player still takes the tamed target from 25 to 15, so only harpoon
            // hits are exempt.
            target.Damage(new HitData { m_damage = new HitData.DamageTypes { m_slash = 10f }, m_attacker = P.GetZDOID() });
            Assert.Equal(15f, HealthRef(target));
        }

        [Theory]
        [InlineData(true, true, false)]
        [InlineData(false, true, true)]
        [InlineData(true, false, true)]
        public void CheatFlagIsClearedEveryFrameWhileBypassAndTheModAreOn(bool bypass, bool modEnabled, bool usedCheats)
        {
            SolviZoPlugin.ModEnabled.Value = modEnabled;
            SolviZoPlugin.BypassCheatChecks.Value = bypass;
            PlayerProfile profile = Game.instance.GetPlayerProfile();
            try
            {
                // The cheat flag is set right before one frame; only with bypass and the mod both
                // on is it cleared again. Finally always resets it.
                profile.m_usedCheats = true;
                GameHost.Frames(1);
                Assert.Equal(usedCheats, profile.m_usedCheats);
            }
            finally
            {
                profile.m_usedCheats = false;
            }
        }

        [Theory]
        [InlineData(true, true, 0)]
        [InlineData(false, true, 1)]
        [InlineData(true, false, 1)]
        public void IntroPlaysAtStartUpAndInANewWorldUnlessSkippedWithTheModOn(bool skip, bool modEnabled, int playsEach)
        {
            SolviZoPlugin.ModEnabled.Value = modEnabled;
            SolviZoPlugin.SkipIntroCinematic.Value = skip;
            var cinematics = Track(new GameObject("CinematicsManager")).AddComponent<CinematicsManager>();
            GameObject menu = Track(new GameObject("TestStartup"));
            // Kept inactive until the private menu list field is set, so FejdStartup starts with
            // it in place.
            menu.SetActive(false);
            AccessTools.Field(typeof(FejdStartup), "m_menuList").SetValue(menu.AddComponent<FejdStartup>(), Track(new GameObject("TestMenuList")));
            menu.SetActive(true);
            GameHost.Frames(1);
            // The intro count is checked at startup and again after a new world starts; skipping
            // with the mod on leaves both at 0.
            Assert.Equal(playsEach, cinematics.GetIntroPlays());

            Game hostGame = Game.instance;
            GameObject world = new GameObject("TestGameMain");
            world.SetActive(false);
            // The new Game is marked as a new world before activation; activating it replaces
            // Game.instance, which finally restores.
            world.AddComponent<Game>().m_newWorld = true;
            try
            {
                world.SetActive(true);
                GameHost.Frames(1);
                Assert.Equal(2 * playsEach, cinematics.GetIntroPlays());
            }
            finally
            {
                UnityEngine.Object.Destroy(world);
                Game.instance = hostGame;
            }
        }
    }
}
