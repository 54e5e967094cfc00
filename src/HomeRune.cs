/*
 * Adds a craftable home rune by cloning an existing item prefab into ObjectDB and ZNetScene, and
 * turns using it into a timed chant for the local player. EnsureRegistered does the registration
 * and is called by UpdateLocal each frame. TryStartChant starts the chant, UpdateLocal counts it
 * down and calls Finish when time runs out, and Interrupt or any failed check in UpdateLocal
 * cancels it. All chant state is held in static fields, with _chanter naming the player who
 * started the chant. A rune is removed and the cooldown set only after a successful teleport.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

// 快速回家：克隆 GreydwarfEye 生成归家符文物品。
//   - 使用后原地跳舞吟唱，结束时传送回床或出生点并消耗 1 个。
//   - 吟唱被打断不消耗符文；传送成功后进入冷却。
//   - 配方材料、数量、制作站与等级取自配置。
namespace SolviZo
{
    internal static class HomeRune
    {
        private const string PrefabName = "VELNEVEX_HomeRune";
        private const string RecipeName = "Recipe_VELNEVEX_HomeRune";
        private const string CloneSource = "GreydwarfEye";
        private const string DanceEmote = "dance"; // 吟唱时的舞蹈动作
        private static readonly Color IconTint = new Color(0.45f, 0.85f, 1f);

        private static float _chantStartTime;
        private static float _chantEndTime; // >0 表示吟唱中
        private static float _cooldownEndTime; // 下次可用时间（Time.time）
        /// <summary>
        /// Last whole-second count shown to the player; -1 means nothing has been shown yet, so the
        /// first count always prints.
        /// </summary>
        private static int _shownSeconds = -1;
        private static Player.MinorActionData _progressData; // 仅用于显示进度条
        private static Player _chanter; // 正在吟唱的玩家
        private static GameObject _prefabRoot; // 克隆预制体的寄宿体
        /// <summary>
        /// Keys already logged by WarnOnce, so each missing prefab is reported once per session and
        /// not every frame.
        /// </summary>
        private static readonly HashSet<string> WarnedKeys = new HashSet<string>();

        internal static bool Enabled => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.QuickReturnHomeEnabled != null && SolviZoPlugin.QuickReturnHomeEnabled.Value;

        internal static bool Chanting => _chantEndTime > 0f;

        private static string ItemName => SolviZoPlugin.HomeRuneItemName.Value;

        // 每帧驱动吟唱进度
        internal static void UpdateLocal()
        {
            // Registration is retried every frame until it succeeds; once the prefab is in
            // ObjectDB this returns at its second check.
            EnsureRegistered();
            if (!Chanting)
            {
                return;
            }

            var player = Player.m_localPlayer;
            // The chant ends without a teleport if the feature is turned off, the local player
            // changes or dies; the dance is stopped only when the local player is the one who was
            // chanting.
            if (!Enabled || player == null || player != _chanter || player.IsDead())
            {
                if (player != null && player == _chanter)
                {
                    StopDance(player);
                }
                Cancel();
                return;
            }

            var remaining = _chantEndTime - Time.time;
            if (remaining > 0f)
            {
                // Rounded up so the countdown never shows 0 while time remains; for example 2.3
                // seconds left shows 3, and the message is sent only when that number changes, so
                // about once a second.
                var shown = Mathf.CeilToInt(remaining);
                if (shown != _shownSeconds)
                {
                    _shownSeconds = shown;
                    player.Message(MessageHud.MessageType.TopLeft, $"吟唱中… 还需 {shown} 秒");
                }
                return;
            }

            Finish(player);
        }

        internal static void EnsureRegistered()
        {
            if (!Enabled || ObjectDB.instance == null || ZNetScene.instance == null)
            {
                return;
            }

            // Once Register has added the prefab, this lookup finds it and all later calls stop
            // here.
            if (ObjectDB.instance.GetItemPrefab(PrefabName) != null)
            {
                return;
            }

            var cloneSource = ObjectDB.instance.GetItemPrefab(CloneSource);
            if (cloneSource == null)
            {
                WarnOnce(CloneSource, "快速回家：找不到要克隆的物品预制体「GreydwarfEye」，归家符文暂不可用。");
                return;
            }

            Register(cloneSource);
        }

        internal static bool TryStartChant(Humanoid humanoid, Inventory inventory, ItemDrop.ItemData item)
        {
            if (!Enabled || item == null || humanoid != Player.m_localPlayer)
            {
                return false;
            }

            // The rune is recognised by its shared display name, the configured HomeRuneItemName
            // that Register writes into the clone.
            if (item.m_shared.m_name != ItemName)
            {
                return false;
            }

            // From here on the method returns true even when it refuses, meaning the rune use was
            // handled here and must not go on as a normal item use.
            if (Chanting)
            {
                humanoid.Message(MessageHud.MessageType.Center, "已经在吟唱归家符文了。");
                return true;
            }

            var remaining = _cooldownEndTime - Time.time;
            if (remaining > 0f)
            {
                humanoid.Message(MessageHud.MessageType.Center, $"归家符文冷却中，还需 {Mathf.CeilToInt(remaining)} 秒。");
                return true;
            }

            // The teleportability check is skipped when HomeRuneCarryOre allows carrying items
            // that normally cannot be teleported.
            if (!SolviZoPlugin.HomeRuneCarryOre.Value && !humanoid.IsTeleportable())
            {
                humanoid.Message(MessageHud.MessageType.Center, "背包里有无法传送的物品，归家符文无法生效。");
                return true;
            }

            var player = Player.m_localPlayer;
            _chanter = player;
            _chantStartTime = Time.time;
            // A negative configured chant time is treated as zero, so the chant ends on the next
            // UpdateLocal; for example 5 seconds started at Time.time 100 ends at 105.
            _chantEndTime = _chantStartTime + Mathf.Max(0f, SolviZoPlugin.HomeRuneChantSeconds.Value);
            _shownSeconds = -1;
            player.StartEmote(DanceEmote);
            humanoid.Message(MessageHud.MessageType.Center, "开始吟唱归家符文…");
            return true;
        }

        /// <summary>
        /// Only the player who started the chant can interrupt it, and the rune is not consumed;
        /// the cooldown is not touched.
        /// </summary>
        internal static void Interrupt(Player player)
        {
            if (!Chanting || player != _chanter)
            {
                return;
            }

            Cancel();
            StopDance(player);
            player.Message(MessageHud.MessageType.Center, "吟唱被打断，归家符文没有消耗。");
        }

        // 复用原版动作进度条
        internal static bool TryGetChantProgress(out string name, out float progress, out Player.MinorActionData data)
        {
            name = null;
            progress = 0f;
            data = null;

            if (!Chanting)
            {
                return false;
            }

            // Progress is elapsed over configured duration: 2 seconds into a 5 second chant gives
            // 0.4, and a zero duration reports 1 instead of dividing by zero.
            var duration = Mathf.Max(0f, SolviZoPlugin.HomeRuneChantSeconds.Value);
            if (_progressData == null)
            {
                // One MinorActionData is created lazily and refilled on every call rather than
                // allocated each frame.
                _progressData = new Player.MinorActionData();
            }
            _progressData.m_type = Player.MinorActionData.ActionType.Reload;
            _progressData.m_progressText = "吟唱归家符文"; // 进度条标题
            _progressData.m_duration = duration; // 持续时间（秒）
            _progressData.m_time = Time.time - _chantStartTime; // 已经过多少秒
            name = _progressData.m_progressText;
            progress = duration > 0f ? Mathf.Clamp01(_progressData.m_time / duration) : 1f;
            data = _progressData;
            return true;
        }

        private static void StopDance(Player player)
        {
            // Player.StopEmote 不公开，经 Access 反射调用。
            Access.PlayerStopEmote.Invoke(player, null);
        }

        /// <summary>
        /// Clears the chant markers but leaves _cooldownEndTime and _chantStartTime as they are, so
        /// a cancelled chant starts no cooldown.
        /// </summary>
        private static void Cancel()
        {
            _chantEndTime = 0f;
            _shownSeconds = -1;
            _chanter = null;
        }

        private static void Finish(Player player)
        {
            // State is cleared before anything that can fail, so a missing rune or failed teleport
            // still ends the chant.
            Cancel();
            StopDance(player);

            var inventory = player.GetInventory();
            // The rune may have been dropped or used during the chant; without one in the
            // inventory nothing happens.
            if (!inventory.HaveItem(ItemName))
            {
                return;
            }

            var profile = Game.instance.GetPlayerProfile();
            // A custom spawn point from the profile is used when it exists, otherwise the
            // profile's home point.
            var spawn = profile.HaveCustomSpawnPoint()
                ? profile.GetCustomSpawnPoint()
                : profile.GetHomePoint();
            if (!player.TeleportTo(spawn, player.transform.rotation, true))
            {
                player.Message(MessageHud.MessageType.Center, "现在无法传送，归家符文没有消耗。");
                return;
            }

            // Consumption and cooldown happen only after TeleportTo returns true; for example a
            // 300 second cooldown set at Time.time 1000 lasts until 1300.
            inventory.RemoveItem(ItemName, 1);
            _cooldownEndTime = Time.time + Mathf.Max(0f, SolviZoPlugin.HomeRuneCooldownSeconds.Value);
        }

        private static void Register(GameObject source)
        {
            var db = ObjectDB.instance;
            var scene = ZNetScene.instance;

            // The clone is parented under the inactive holder, so even with SetActive(true) on
            // itself it stays inactive in the hierarchy and never shows in the world.
            var prefab = Object.Instantiate(source, PrefabRoot().transform);
            prefab.name = PrefabName;
            prefab.SetActive(true);

            var drop = prefab.GetComponent<ItemDrop>();
            var itemData = drop.m_itemData;
            itemData.m_shared.m_name = ItemName;
            itemData.m_shared.m_description = BuildDescription();
            // 图标按克隆源染色
            itemData.m_shared.m_icons = IconUtils.Tint(source.GetComponent<ItemDrop>().m_itemData.GetIcon(), IconTint);
            itemData.m_shared.m_maxStackSize = SolviZoPlugin.HomeRuneMaxStackSize.Value;
            // The drop prefab points to the clone itself, so dropped runes spawn as this item and
            // not as the clone source.
            itemData.m_dropPrefab = prefab;
            db.m_items.Add(prefab);
            // The registers are refreshed after adding to m_items so GetItemPrefab can find the
            // new prefab by name, which is what ends the retries in EnsureRegistered.
            Access.ObjectDBUpdateRegisters.Invoke(db, null);
            scene.m_prefabs.Add(prefab);
            ((Dictionary<int, GameObject>)Access.ZNetSceneMNamedPrefabs.GetValue(scene))[prefab.name.GetStableHashCode()] = prefab;
            StackWeightUtils.Apply();
            AddRecipe(db, drop);

            SolviZoPlugin.Log.LogInfo($"快速回家：已注册物品「{itemData.m_shared.m_name}」与配方。");
        }

        private static void AddRecipe(ObjectDB db, ItemDrop runeDrop)
        {
            // A recipe with the same name means it was already added to this ObjectDB.
            if (db.m_recipes.Find(r => r != null && r.name == RecipeName) != null)
            {
                return;
            }

            var materialName = SolviZoPlugin.HomeRuneRecipeItem.Value;
            var materialPrefab = ObjectDB.instance.GetItemPrefab(materialName);
            var material = materialPrefab != null ? materialPrefab.GetComponent<ItemDrop>() : null;
            if (material == null)
            {
                // The warning key is prefixed so a material and a station with the same name are
                // each reported once.
                WarnOnce("material:" + materialName, $"快速回家：找不到配方材料「{materialName}」，没有生成配方。");
                return;
            }

            CraftingStation station = null;
            var stationName = SolviZoPlugin.HomeRuneStation.Value.Trim();
            // An empty or blank station name leaves m_craftingStation null; a name that is given
            // but not found stops the recipe from being made.
            if (stationName.Length > 0)
            {
                var stationPrefab = ZNetScene.instance.GetPrefab(stationName);
                station = stationPrefab != null ? stationPrefab.GetComponent<CraftingStation>() : null;
                if (station == null)
                {
                    WarnOnce("station:" + stationName, $"快速回家：找不到制作站「{stationName}」，没有生成配方。");
                    return;
                }
            }

            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = RecipeName;
            recipe.m_item = runeDrop;
            // Each craft yields a single rune from the configured amount of one material.
            recipe.m_amount = 1;
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = SolviZoPlugin.HomeRuneStationLevel.Value;
            recipe.m_resources = new[]
            {
                new Piece.Requirement
                {
                    m_resItem = material,
                    m_amount = SolviZoPlugin.HomeRuneRecipeAmount.Value
                }
            };

            db.m_recipes.Add(recipe);
        }

        // 不可见寄宿体：非激活，克隆出的预制体挂在其下，不会在场景中出现。
        private static GameObject PrefabRoot()
        {
            if (_prefabRoot == null)
            {
                _prefabRoot = new GameObject("VELNEVEX_HomeRune_Prefabs");
                _prefabRoot.SetActive(false);
            }
            return _prefabRoot;
        }

        private static string BuildDescription()
        {
            // The "0.#" format drops a zero decimal, so 10 prints as "10" and 7.5 as "7.5".
            var chant = SolviZoPlugin.HomeRuneChantSeconds.Value.ToString("0.#");
            var cooldown = SolviZoPlugin.HomeRuneCooldownSeconds.Value.ToString("0.#");
            return $"使用后原地吟唱 {chant} 秒，吟唱结束传送回床或出生点，并消耗 1 个。\n随后进入 {cooldown} 秒冷却，冷却期间不能再使用。\n吟唱期间会原地跳舞，移动或受到伤害都会被打断，打断不消耗符文。\n"
                + (SolviZoPlugin.HomeRuneCarryOre.Value ? "可以携带矿石等原本无法传送的物品。" : "背包里有无法传送的物品时不能使用。");
        }

        private static void WarnOnce(string key, string message)
        {
            // HashSet.Add returns false for a key already present, so only the first call with a
            // key logs.
            if (WarnedKeys.Add(key))
            {
                SolviZoPlugin.Log.LogWarning(message);
            }
        }
    }
}
