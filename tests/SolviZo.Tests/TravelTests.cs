/*
 * Drives the plugin's travel features through the live game host and checks what they visibly do:
 * the home rune's chant, cancel and cooldown, the Demister upgrades and wisp boost, the vendor
 * compass's offering cycle and hints, companions going through portals, the ship's surtling boost,
 * and ship markers on the minimap. Each test changes config entries through Set, which queues a
 * restore action in _undo, and registers throwaway GameObjects in _made. Dispose ends the player's
 * emote and doodad control, empties the bag, destroys those objects, replays the restore actions
 * and moves the player back. Messages are read through Said, which skips every message shown
 * before the test began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using SolviZo.Example;
using UnityEngine;
using Xunit;
using static SolviZo.Tests.TestHost;

namespace SolviZo.Tests
{
    // 出行：归家符文、冥火之光强化、商人罗盘、随行传送、船只加速、船只地图标记
    public class TravelTests : IDisposable
    {
        /// <summary>
        /// Fixed point that the compass tests place the player around; the pin test expects the
        /// vendor pin at exactly this position.
        /// </summary>
        private static readonly Vector3 Vendor = new Vector3(2000f, 0f, 2000f); // 宿主世界里的 Vendor_BlackForest
        /// <summary>
        /// Restore actions that Dispose replays in insertion order, after the objects in _made have
        /// been destroyed.
        /// </summary>
        private readonly List<Action> _undo = new();
        private readonly List<GameObject> _made = new();
        /// <summary>
        /// Number of HUD messages already shown when the test starts; Said skips this many, so
        /// assertions only see this test's output.
        /// </summary>
        private readonly int _said;
        /// <summary>
        /// Position at construction, put back by Dispose.
        /// </summary>
        private readonly Vector3 _at;
        private static Player P => GameHost.Player;
        private static Inventory Bag => P.GetInventory();
        private static PlayerProfile Profile => Game.instance.GetPlayerProfile();

        public TravelTests()
        {
            // Runs first so that the host is set up before MessageHud.instance and the player are
            // read on the next lines.
            TestHost.Ensure();
            _said = MessageHud.instance.m_shownMessages.Count;
            _at = P.transform.position;
        }

        public void Dispose()
        {
            Control(Vector3.forward); // 走一步：停下表情动作
            P.StopDoodadControl();
            // ToList takes a snapshot first, because RemoveItem changes the inventory that is
            // being walked.
            foreach (var item in Bag.GetAllItems().ToList())
            {
                P.UnequipItem(item);
                Bag.RemoveItem(item);
            }
            foreach (var go in _made) UnityEngine.Object.Destroy(go);
            _undo.ForEach(a => a());
            // Drops the owned-ship list that the ship marker tests write into the player's custom
            // data, so the next test starts with no remembered ships.
            P.m_customData.Remove("VELNEVEX_OwnShips");
            // Also resets the facing to yaw 0.
            Place(_at, 0f);
            GameHost.Frames(1);
        }

        /// <summary>
        /// Captures the entry's current value in a closure before assigning the new one, so Dispose
        /// can write it back even when an assertion fails.
        /// </summary>
        private void Set<T>(ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            _undo.Add(() => entry.Value = old);
            entry.Value = value;
        }

        /// <summary>
        /// Recomputed on every read, so Last always gives the newest message and TakeLast the
        /// newest few.
        /// </summary>
        private List<string> Said => MessageHud.instance.m_shownMessages.Skip(_said).ToList();

        private static ItemDrop.ItemData Add(string prefab, int amount)
        {
            Bag.AddItem(ObjectDB.instance.GetItemPrefab(prefab), amount);
            // Returns the last bag item with that drop prefab, which is the one just added when
            // the bag held none of that prefab before.
            return Bag.GetAllItems().Last(i => i.m_dropPrefab.name == prefab);
        }

        // 从背包装备（换装要 0.5 秒）
        private static void Equip(ItemDrop.ItemData item)
        {
            P.UseItem(Bag, item, true);
            GameHost.Frames(30);
        }

        /// <summary>
        /// Attack feeds both attack arguments and block feeds both block arguments of SetControls,
        /// and every other input is false; a zero move vector therefore stands the player still.
        /// </summary>
        private static void Control(Vector3 move, bool attack = false, bool block = false) =>
            P.SetControls(move, attack, attack, false, false, block, block, false, false, false, false, false);

        /// <summary>
        /// Sets the position and a rotation about the vertical axis only; the compass hints
        /// describe the vendor relative to this facing.
        /// </summary>
        private static void Place(Vector3 pos, float yaw)
        {
            P.transform.position = pos;
            P.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        // ---- 归家符文 ----

        [Fact]
        public void HomeRuneChantsThenTeleportsToTheBedElseTheSpawnPointAndStartsTheCooldown()
        {
            // Single fails the test if the recipe is missing or registered more than once.
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_VELNEVEX_HomeRune");
            Assert.Equal("归家符文", recipe.m_item.m_itemData.m_shared.m_name);
            Assert.Equal(("GreydwarfEye", 10, "$piece_workbench", 1), (recipe.m_resources[0].m_resItem.gameObject.name, recipe.m_resources[0].m_amount, recipe.m_craftingStation.m_name, recipe.m_minStationLevel));
            // A 0.2 s chant and a 1 s cooldown keep the frame waits below short.
            Set(SolviZoPlugin.HomeRuneChantSeconds, 0.2f);
            Set(SolviZoPlugin.HomeRuneCooldownSeconds, 1f);
            // Queued before the spawn point is set, so the custom point is cleared even if a later
            // assertion fails.
            _undo.Add(Profile.ClearCustomSpawnPoint);
            Profile.SetHomePoint(new Vector3(5f, 0f, 5f));
            // With both a home point and a custom spawn point set, the first teleport is expected
            // to land on the custom spawn point.
            Profile.SetCustomSpawnPoint(new Vector3(100f, 0f, 50f));
            ItemDrop.ItemData rune = Add("VELNEVEX_HomeRune", 2);

            // Using the rune starts a chant as an emote instead of teleporting at once.
            P.UseItem(Bag, rune, true);
            Assert.True(P.InEmote());
            GameHost.Frames(1);
            P.GetActionProgress(out string action, out float progress, out _);
            Assert.Equal("吟唱归家符文", action);
            // One frame into the 0.2 s chant, progress should still be a small fraction.
            Assert.InRange(progress, 0.01f, 0.5f);
            // Twelve more frames finish the chant: the player lands on the custom spawn point, one
            // of the two runes is used up and the emote ends.
            GameHost.Frames(12);
            Assert.Equal(new Vector3(100f, 0f, 50f), P.transform.position);
            Assert.Equal(1, Bag.CountItems("归家符文"));
            Assert.False(P.InEmote());

            // A second use inside the 1 s cooldown is refused and reports the seconds still to
            // wait.
            P.UseItem(Bag, rune, true);
            Assert.Equal("归家符文冷却中，还需 1 秒。", Said.Last());
            // After waiting, the cooldown is set to 0 so the third use goes through; with the
            // custom point cleared, the teleport falls back to the home point at (5, 0, 5).
            GameHost.Frames(55);
            Set(SolviZoPlugin.HomeRuneCooldownSeconds, 0f);
            Profile.ClearCustomSpawnPoint();
            P.UseItem(Bag, rune, true);
            GameHost.Frames(13);
            Assert.Equal(new Vector3(5f, 0f, 5f), P.transform.position);
            Assert.Equal(0, Bag.CountItems("归家符文"));
        }

        /// <summary>
        /// Moving and taking damage are both expected to end the chant the same way: no teleport,
        /// rune kept, emote over and the interruption message shown.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MovingOrTakingDamageDuringTheChantCancelsItAndSpendsNoRune(bool move)
        {
            Set(SolviZoPlugin.HomeRuneChantSeconds, 0.2f);
            // m_health is private on Character, so it is read and restored by reflection to undo
            // the test hit.
            var health = AccessTools.Field(typeof(Character), "m_health");
            object hp = health.GetValue(P);
            _undo.Add(() => health.SetValue(P, hp));
            Vector3 before = P.transform.position;
            P.UseItem(Bag, Add("VELNEVEX_HomeRune", 1), true);
            // The interruption comes right after the chant starts: either a step forward or a hit
            // with 1 point of plain damage.
            if (move) Control(Vector3.forward);
            else P.Damage(new HitData { m_damage = new HitData.DamageTypes { m_damage = 1f } });
            // Fifteen frames are more than the 13 that completed a chant above, so an unchanged
            // position shows the teleport was cancelled and not just late.
            GameHost.Frames(15);
            Assert.Equal(before, P.transform.position);
            Assert.Equal(1, Bag.CountItems("归家符文"));
            Assert.False(P.InEmote());
            Assert.Equal("吟唱被打断，归家符文没有消耗。", Said.Last());
        }

        /// <summary>
        /// With ore allowed the chant starts normally; with it forbidden, the copper ore makes the
        /// rune refuse before any emote begins.
        /// </summary>
        [Theory]
        [InlineData(true, "开始吟唱归家符文…")]
        [InlineData(false, "背包里有无法传送的物品，归家符文无法生效。")]
        public void OreInTheInventoryBlocksTheRuneOnlyWhileCarryOreIsOff(bool carryOre, string message)
        {
            Set(SolviZoPlugin.HomeRuneCarryOre, carryOre);
            Add("CopperOre", 1);
            P.UseItem(Bag, Add("VELNEVEX_HomeRune", 1), true);
            Assert.Equal(message, Said.Last());
            Assert.Equal(carryOre, P.InEmote());
        }

        // ---- 冥火之光 ----

        [Fact]
        public void DemisterUpgradesWidenTheRadiusAndTheBoostKeySpendsWispForATimedBoost()
        {
            // Max quality 4 gives the Demister three upgrade levels above the base item.
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_Demister");
            Assert.Equal(4, recipe.m_item.m_itemData.m_shared.m_maxQuality);
            Piece.Requirement upgrade = recipe.m_resources.Single(r => r.m_upgraderResource);
            Assert.Equal(("Wisp", 0, 2), (upgrade.m_resItem.gameObject.name, upgrade.GetAmount(1), upgrade.GetAmount(2))); // 初次制作不收，每升 1 级收 2 个
            // A 5 s boost keeps the wait for expiry short.
            Set(DemisterBoost.BoostSeconds, 5f);
            ItemDrop.ItemData demister = Add("Demister", 1);
            // The quality is set directly instead of by crafting upgrades.
            demister.m_quality = 3;
            // Six wisps pay for one boost at five each and leave one, which is too few for the
            // second attempt at the end.
            Add("Wisp", 6);
            Equip(demister);
            // Single expects exactly one Demister component, the one created by equipping the
            // item.
            ParticleSystemForceField field = UnityEngine.Object.FindObjectsOfType<Demister>().Single().m_forceField;
            Assert.Equal(10f, field.endRange); // 5 × (1 + 2 × 0.5)

            // G triggers the boost here; the boosted range is 10 × 1.5 = 15.
            Press(KeyCode.G);
            Assert.Equal(15f, field.endRange);
            Assert.Equal(1, Bag.CountItems("$item_wisp"));
            // The status effect list is private on SEMan and is reached through the Access
            // reflection helpers; this same list object is checked again after expiry.
            var effects = (List<StatusEffect>)Access.SEManGetStatusEffects.Invoke(Access.CharacterMSeman.GetValue(P), null);
            StatusEffect icon = effects.Single(e => e.name == "VELNEVEX_DemisterBoost");
            Assert.Equal((5f, "去雾范围 ×1.5"), (icon.m_ttl, icon.m_tooltip));
            Assert.Contains("冥火之光已强化：去雾范围 ×1.5，持续 5 秒。", Said);

            // 255 frames outlast the 5 s boost, after which the radius is back at 10 and the boost
            // effect has left the list.
            GameHost.Frames(255);
            Assert.Equal(10f, field.endRange);
            Assert.DoesNotContain(icon, effects);
            Assert.Equal("冥火之光的强化结束了。", Said.Last());
            // A second press with one wisp left is refused and spends nothing.
            Press(KeyCode.G);
            Assert.Equal("强化需要 5 个$item_wisp，背包里不够。", Said.Last());
            Assert.Equal(1, Bag.CountItems("$item_wisp"));
        }

        /// <summary>
        /// The factor is 1 + (quality − 1) × 0.5, so level 1 shows ×1 and level 4 shows ×2.5; the
        /// trailing '&lt;' in the expected text makes sure the number ends at the closing color
        /// tag.
        /// </summary>
        [Theory]
        [InlineData(1, "×1<")]
        [InlineData(4, "×2.5<")]
        public void TheDemisterTooltipShowsTheRadiusFactorOfItsLevel(int quality, string factor)
        {
            ItemDrop.ItemData demister = Add("Demister", 1);
            demister.m_quality = quality;
            Assert.Contains("去雾半径 <color=orange>" + factor, demister.GetTooltip());
        }

        /// <summary>
        /// Without the Demister equipped, the key only posts a message and all six wisps stay in
        /// the bag.
        /// </summary>
        [Fact]
        public void TheBoostNeedsTheBallWornAndSpendsNothingWithout()
        {
            Add("Wisp", 6);
            Press(KeyCode.G);
            Assert.Equal("戴上冥火之光才能强化去雾。", Said.Last());
            Assert.Equal(6, Bag.CountItems("$item_wisp"));
        }

        // ---- 商人罗盘 ----

        private static ItemDrop.ItemData HoldCompass()
        {
            // Every compass test starts with the compass equipped from the bag.
            ItemDrop.ItemData compass = Add("VELNEVEX_VendorCompass", 1);
            Equip(compass);
            return compass;
        }

        [Fact]
        public void CompassInHandCyclesOfferingsOnBlockAndAnAttackSpendsOneAndPointsTheWay()
        {
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.name == "Recipe_VELNEVEX_VendorCompass");
            Assert.Equal(("商人罗盘", "Amber", 5, "$piece_workbench"), (recipe.m_item.m_itemData.m_shared.m_name, recipe.m_resources[0].m_resItem.gameObject.name, recipe.m_resources[0].m_amount, recipe.m_craftingStation.m_name));
            ItemDrop.ItemData compass = HoldCompass();
            var vis = P.GetComponent<VisEquipment>();
            // The compass sits in the left hand while the right hand's item hash is 0;
            // VisEquipment keeps these hashes in private fields, read by reflection.
            Assert.Equal((0, "VELNEVEX_VendorCompass".GetStableHashCode()), ((int)AccessTools.Field(typeof(VisEquipment), "m_rightItem").GetValue(vis), (int)AccessTools.Field(typeof(VisEquipment), "m_leftItem").GetValue(vis)));

            // Four block presses cycle the offering four times, and the compass takes over block
            // so the player never actually blocks.
            for (int i = 0; i < 4; i++)
            {
                Control(Vector3.zero, block: true);
                Assert.False(P.IsBlocking());
            }
            List<string> switched = Said;
            // The offering name starts at index 8 of each message and ends before the full-width
            // parenthesis; sorted, the first three must be the three distinct offerings, and the
            // fourth repeating the first shows the cycle has length three.
            Assert.Equal(new[] { "$item_amber", "$item_amberpearl", "$item_ruby" }, switched.Take(3).Select(m => m.Substring(8, m.IndexOf('（') - 8)).OrderBy(n => n));
            Assert.Equal(switched[0], switched[3]);
            Assert.Contains("左键献祭，右键切换", compass.GetTooltip());

            // Narrows the offering table to a single entry in the prefab:item:name form; the name
            // is the one used in the hint.
            Set(VendorFinder.OfferingTable, "Vendor_BlackForest:Amber:哈尔多");
            Add("Amber", 3);
            // The player stands 1234 m south of the vendor facing yaw 0, so the vendor lies
            // straight ahead; the hint shows this distance as 1230 m.
            Place(Vendor - new Vector3(0f, 0f, 1234f), 0f);
            // Attack starts an emote instead of a swing and spends one of the three amber.
            Control(Vector3.zero, attack: true);
            Assert.False(P.InAttack());
            Assert.True(P.InEmote());
            Assert.Equal(2, Bag.CountItems("$item_amber"));
            Assert.Equal(new[] { "献祭 $item_amber，罗盘开始转动…", "哈尔多在你的正前方，约 1230 米。" }, Said.TakeLast(2));
        }

        /// <summary>
        /// In this hint mode the distance is replaced by a range word: the first case puts the
        /// vendor 300 m to the right, the second 1000 m behind a player facing yaw 180, and the
        /// third about 2121 m to the back left.
        /// </summary>
        [Theory]
        [InlineData(VendorHintMode.只给方向, -300f, 0f, 0f, "哈尔多在你的右侧，不算太远。")]
        [InlineData(VendorHintMode.只给方向, 0f, -1000f, 180f, "哈尔多在你的正后方，比较远。")]
        [InlineData(VendorHintMode.只给方向, 1500f, 1500f, 0f, "哈尔多在你的左后方，非常远。")]
        public void TheAnswerIsADirectionAndRangeByHintMode(VendorHintMode mode, float dx, float dz, float yaw, string hint)
        {
            Set(VendorFinder.HintMode, mode);
            Set(VendorFinder.OfferingTable, "Vendor_BlackForest:Amber:哈尔多");
            HoldCompass();
            Add("Amber", 1);
            Place(Vendor + new Vector3(dx, 0f, dz), yaw);
            Control(Vector3.zero, attack: true);
            Assert.Equal(hint, Said.Last());
        }

        [Fact]
        public void PinModeLetsTheGamePinTheVendorAndOpenTheMap()
        {
            // In pin mode the answer is a map pin at the vendor's position, and the large map
            // opens.
            Set(VendorFinder.HintMode, VendorHintMode.直接标图钉);
            Set(VendorFinder.OfferingTable, "Vendor_BlackForest:Amber:哈尔多");
            HoldCompass();
            Add("Amber", 1);
            Control(Vector3.zero, attack: true);
            // m_pins is private on Minimap and is read by reflection; Single requires exactly one
            // pin named 商人.
            var pins = (List<Minimap.PinData>)AccessTools.Field(typeof(Minimap), "m_pins").GetValue(Minimap.instance);
            Minimap.PinData pin = pins.Single(p => p.m_name == "商人");
            // The cleanup removes the pin and puts the map back in small mode, since the open map
            // would otherwise stay open after the test.
            _undo.Add(() => { Minimap.instance.RemovePin(pin); Minimap.instance.SetMapMode(Minimap.MapMode.Small); });
            Assert.Equal((Vendor, Minimap.PinType.Icon0), (pin.m_pos, pin.m_type));
            Assert.True(Minimap.IsOpen());
        }

        [Fact]
        public void NoOfferingSpendsNothingAndAnUnansweredQueryTimesOut()
        {
            // Only AmberPearl is accepted as an offering, and an unanswered query gives up after 1
            // s.
            Set(VendorFinder.OfferingTable, "Hildir_camp:AmberPearl:希尔迪");
            Set(VendorFinder.QueryTimeoutSeconds, 1);
            HoldCompass();
            GameHost.Frames(100); // 提示每 2 秒最多一条
            Control(Vector3.zero, attack: true);
            // With no pearl in the bag the attack spends nothing and points to the block key.
            Assert.Equal("背包里没有祭品「$item_amberpearl」，按右键（格挡键）可以换一个。", Said.Last());

            Add("AmberPearl", 1);
            GameHost.Frames(30);
            Control(Vector3.zero, attack: true);
            // The pearl is spent as soon as the query starts, even though no answer will come.
            Assert.Equal(0, Bag.CountItems("$item_amberpearl"));
            // The timeout message must not be there 45 frames after the attack but must be there
            // after 55, so the 1 s timeout falls between the two.
            GameHost.Frames(45);
            Assert.DoesNotContain(Said, m => m.StartsWith("暂时没找到商人"));
            GameHost.Frames(10);
            Assert.Equal("暂时没找到商人，那一带可能还没生成过，换个地方再试试。", Said.Last());
        }

        /// <summary>
        /// Only entries with three non-empty, colon-separated fields are kept, and fields are
        /// trimmed. "A:B,,C:D:" has no complete entry, so the table is empty. In the second table
        /// ":Ruby:女巫" has an empty first field and "X:Y" has only two fields, which leaves the
        /// trimmed Vendor_BlackForest entry.
        /// </summary>
        [Theory]
        [InlineData("A:B,,C:D:", "罗盘的祭品对照表是空的，检查配置。")]
        [InlineData(":Ruby:女巫, Vendor_BlackForest : Amber : 哈尔多 ,X:Y", "已切换献祭物为：$item_amber（背包里没有）")]
        public void TheOfferingTableKeepsOnlyCompleteEntries(string table, string message)
        {
            Set(VendorFinder.OfferingTable, table);
            HoldCompass();
            // Two block presses give the same message twice: an empty table repeats its warning,
            // and a one-entry table cycles back to the same offering.
            Control(Vector3.zero, block: true);
            Control(Vector3.zero, block: true);
            Assert.Equal(new[] { message, message }, Said.TakeLast(2));
        }

        // ---- 随行传送 ----

        private Character Creature(Vector3 pos, bool tamed, GameObject follow = null)
        {
            // Builds a bare creature: the tamed flag in its ZDO, a Tameable, a MonsterAI with an
            // optional follow target, and the Character added last.
            var go = new GameObject("creature");
            _made.Add(go);
            go.transform.position = pos;
            go.AddComponent<ZNetView>().GetZDO().Set("tamed", tamed);
            go.AddComponent<Tameable>();
            go.AddComponent<MonsterAI>().SetFollowTarget(follow);
            return go.AddComponent<Character>();
        }

        private TeleportWorld Portal(Vector3 pos)
        {
            // Both test portals carry the same text; the test expects a teleport from one to
            // arrive at the other.
            var go = new GameObject("portal_wood");
            _made.Add(go);
            go.transform.position = pos;
            go.AddComponent<ZNetView>();
            var portal = go.AddComponent<TeleportWorld>();
            portal.SetText("home");
            return portal;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void APortalBringsTheMountAndTamedCompanionsWithinTheRadiusOnlyWhileOn(bool on)
        {
            Set(CompanionTeleport.Enabled, on);
            TeleportWorld from = Portal(new Vector3(500f, 0f, 500f));
            Portal(new Vector3(900f, 0f, 900f));
            // The player stands 1 m south of the source portal.
            Place(new Vector3(500f, 0f, 499f), 0f);
            Character mount = Creature(P.transform.position, true);
            // A Sadle child lets the player take doodad control of the mount, which makes it the
            // ridden mount.
            new GameObject("saddle", typeof(Sadle)).transform.SetParent(mount.transform, false);
            P.StartDoodadControl(mount.GetComponentInChildren<Sadle>());
            // Around the portal: a tamed creature 3 m away, an untamed one 5 m away that follows
            // the player, a wild one 2 m away and a tamed one 30 m away; only the first two plus
            // the mount are expected to come along.
            Character tamed = Creature(new Vector3(503f, 0f, 500f), true);
            Character follower = Creature(new Vector3(495f, 0f, 500f), false, P.gameObject);
            Character wild = Creature(new Vector3(502f, 0f, 500f), false);
            Character far = Creature(new Vector3(530f, 0f, 500f), true);
            // The hover text counts three companions: the mount, the tamed creature and the
            // follower.
            Assert.Equal(on, from.GetHoverText().EndsWith("\n3 个随行同伴会一起传送"));

            from.Teleport(P);
            // The arrival point is 1 m north of the destination portal at (900, 900).
            Vector3 arrival = new Vector3(900f, 0f, 901f);
            Assert.Equal(arrival, P.transform.position);
            Assert.Equal(on, mount.transform.position == arrival);
            // Companions other than the mount are set in a row at 1.5 m steps along +x from the
            // arrival point; sorting by x makes the check independent of their order.
            Assert.Equal(on, new[] { tamed, follower }.Select(c => c.transform.position).OrderBy(p => p.x)
                .SequenceEqual(new[] { arrival + Vector3.right * 1.5f, arrival + Vector3.right * 3f }));
            // The wild and the distant creature never move, whether the feature is on or off.
            Assert.Equal((new Vector3(502f, 0f, 500f), new Vector3(530f, 0f, 500f)), (wild.transform.position, far.transform.position));
            // This exact message pair is expected only while the feature is on.
            Assert.Equal(on, Said.SequenceEqual(new[] { "2 个随行同伴一起传送过去了", "1 个随行同伴一起传送过来了" }));
        }

        // ---- 船 ----

        private Ship Boat(Vector3 pos, float yaw, out Container hold)
        {
            // Builds a minimal Karve: a rotated body with a Rigidbody and a Ship, a ShipControlls
            // child to steer from, and a Container child whose inventory serves as the hold.
            var go = new GameObject("Karve");
            _made.Add(go);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            go.AddComponent<ZNetView>();
            go.AddComponent<Rigidbody>();
            var ship = go.AddComponent<Ship>();
            new GameObject("rudder", typeof(ShipControlls)).transform.SetParent(go.transform, false);
            var holdObject = new GameObject("hold");
            holdObject.transform.SetParent(go.transform, false);
            hold = holdObject.AddComponent<Container>();
            return ship;
        }

        private static void Steer(Ship ship) => P.StartDoodadControl(ship.GetComponentInChildren<ShipControlls>());

        private static ZDO Zdo(Ship ship) => ship.GetComponent<ZNetView>().GetZDO();

        [Fact]
        public void TheBoostKeyTogglesTheShipsBoostWhichBurnsOneCoreFromTheHoldForExtraThrust()
        {
            Ship ship = Boat(Vector3.zero, 0f, out Container hold);
            Rigidbody body = ship.GetComponent<Rigidbody>();
            Steer(ship);
            // Four Forward calls put the sail at full speed.
            for (int i = 0; i < 4; i++) ship.Forward();
            // LeftShift turns the boost on even with no core on board; the fuel cross shows and
            // the ship gets no thrust.
            Press(KeyCode.LeftShift);
            Assert.True(Zdo(ship).GetBool("surtlingEnabled"));
            Transform cross = Hud.instance.m_shipWindIndicatorRoot.Find("SolviZoBoatFuelCross");
            Assert.True(cross.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, body.linearVelocity);

            // Two cores go into the hold; a single frame burns one of them.
            hold.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("SurtlingCore"), 2);
            GameHost.Frames(1);
            Assert.Equal(1, hold.GetInventory().CountItems("$item_surtlingcore"));
            // Velocity z must equal 4 × 0.02 to five decimal places.
            Assert.Equal(4f * 0.02f, body.linearVelocity.z, 5); // 全速 ×4
            Assert.Equal(720f / 0.02f * 10f - 4f, Zdo(ship).GetFloat("surtlingTicksRemaining"), 0);
            // Once fuel is burning, the cross hides again.
            Assert.False(cross.gameObject.activeSelf);

            // A second press turns the boost off.
            Press(KeyCode.LeftShift);
            Assert.False(Zdo(ship).GetBool("surtlingEnabled"));
        }

        /// <summary>
        /// Speed multiplier by gear: one step back gives −1.5, none gives 0, one step forward 1.7
        /// and two steps 2; with infinite fuel the one core in the hold is never taken.
        /// </summary>
        [Theory]
        [InlineData(-1, -1.5f)]
        [InlineData(0, 0f)]
        [InlineData(1, 1.7f)]
        [InlineData(2, 2f)]
        public void InfiniteFuelTakesNoCoreAndTheThrustFollowsTheGear(int gears, float multiplier)
        {
            Set(SolviZoPlugin.BoatInfiniteFuel, true);
            Ship ship = Boat(Vector3.zero, 0f, out Container hold);
            hold.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("SurtlingCore"), 1);
            Steer(ship);
            Press(KeyCode.LeftShift);
            // A negative gear count calls Backward that many times.
            for (int i = 0; i < Math.Abs(gears); i++)
                if (gears > 0) ship.Forward(); else ship.Backward();
            GameHost.Frames(1);
            Assert.Equal(multiplier * 0.02f, ship.GetComponent<Rigidbody>().linearVelocity.z, 5);
            Assert.Equal(1, hold.GetInventory().CountItems("$item_surtlingcore"));
        }

        /// <summary>
        /// Finds the active siblings named VELNEVEX_ShipMarker under the same parent as the game's
        /// own marker, i.e. the plugin's extra markers for that map size.
        /// </summary>
        private static RectTransform[] Markers(RectTransform vanilla) => vanilla.parent.Cast<Transform>()
            .Where(t => t.name == "VELNEVEX_ShipMarker" && t.gameObject.activeSelf).Cast<RectTransform>().ToArray();

        [Fact]
        public void ShipsThePlayerSteeredStayMarkedWithTheirHeadingAfterLeavingAndAreRemembered()
        {
            Minimap map = Minimap.instance;
            Place(Vector3.zero, 0f);
            // A ship at (40, 30) facing yaw 90, with the player at the origin.
            Ship ship = Boat(new Vector3(40f, 0f, 30f), 90f, out _);
            Steer(ship);
            map.SetMapMode(Minimap.MapMode.Large);
            GameHost.Frames(1);
            // Saves the position and rotation of the game's own small and large markers while
            // steering; the plugin's markers must match these after the player leaves.
            var steering = new[] { map.m_smallShipMarker, map.m_largeShipMarker }.Select(m => (m.anchoredPosition, m.rotation)).ToArray();
            // While steering, no extra marker is shown; the game's own marker covers the ship.
            Assert.Empty(Markers(map.m_smallShipMarker));

            P.StopDoodadControl();
            GameHost.Frames(1);
            // After leaving, the game's large marker hides and exactly one plugin marker replaces
            // it at the same position and rotation.
            Assert.False(map.m_largeShipMarker.gameObject.activeSelf);
            RectTransform large = Markers(map.m_largeShipMarker).Single();
            Assert.Equal(steering[1], (large.anchoredPosition, large.rotation));
            // A yaw of 90 gives a marker rotation of 270 about z, i.e. the heading with its sign
            // turned.
            Assert.Equal(270f, large.rotation.eulerAngles.z, 3);
            map.SetMapMode(Minimap.MapMode.Small);
            GameHost.Frames(1);
            RectTransform small = Markers(map.m_smallShipMarker).Single();
            Assert.Equal(steering[0], (small.anchoredPosition, small.rotation));

            // 存档里记着的船（例如上次进游戏时开过的）同样标出
            Ship other = Boat(new Vector3(-60f, 0f, 10f), 0f, out _);
            // Steering stored the ship's ZDO uid in the player's custom data as a comma-separated
            // list.
            Assert.Equal(Zdo(ship).m_uid.ToString(), P.m_customData["VELNEVEX_OwnShips"]);
            // Appending a second uid by hand stands for a ship remembered from the save but not
            // steered in this session.
            P.m_customData["VELNEVEX_OwnShips"] += "," + Zdo(other).m_uid;
            GameHost.Frames(1);
            Assert.Equal(2, Markers(map.m_smallShipMarker).Length);
        }

        [Fact]
        public void OffTheShipIsMarkedOnlyWhileSteering()
        {
            // With ship markers off, the remembered uid is ignored and only the game's steering
            // marker appears.
            Set(SolviZoPlugin.ShipMapMarkerEnabled, false);
            Minimap map = Minimap.instance;
            Ship ship = Boat(new Vector3(40f, 0f, 30f), 90f, out _);
            P.m_customData["VELNEVEX_OwnShips"] = Zdo(ship).m_uid.ToString();
            Steer(ship);
            GameHost.Frames(1);
            Assert.True(map.m_smallShipMarker.gameObject.activeSelf);
            P.StopDoodadControl();
            GameHost.Frames(1);
            Assert.False(map.m_smallShipMarker.gameObject.activeSelf);
            // Nothing is left on the map once the player leaves the helm.
            Assert.Empty(Markers(map.m_smallShipMarker));
        }
    }
}
