/*
 * Hosts the plugin's startup, per-frame input and configuration plumbing. Awake binds every
 * setting through four helpers that register each entry with ServerSync as synced or local. It
 * wires SettingChanged handlers that re-apply stack, weight, container and backpack sizes, and
 * loads the yaml text into a synced value whose change handler reparses it. File watchers then
 * reload the .cfg and the yaml when they change on disk, throttled to one reload per second each.
 * Update polls the hotkeys every frame and routes them to the feature classes, and OnGUI draws the
 * clock. The settings live in static fields that other classes read as shared state.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SolviZo.Patches;
using ServerSync;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace SolviZo
{
    /// <summary>
    /// The BepInPlugin attribute registers the class with BepInEx under ModGUID, ModName and
    /// ModVersion. Unity then drives the instance through Awake, Update, OnGUI and OnDestroy, and
    /// the settings hang off static fields so feature classes can read them without holding this
    /// instance.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class SolviZoPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The same text becomes the ServerSync display name, the log source name and the folder
        /// that holds the yaml file, so changing it moves the yaml to a new folder.
        /// </summary>
        internal const string ModName = "sysavex：便捷工艺";
        internal const string ModVersion = "1.4.7";
        internal const string Author = "lanbefen";
        /// <summary>
        /// ModGUID is the key for everything that must stay stable across runs: the BepInEx plugin
        /// id, the Harmony id, the ConfigSync id and the base of both the .cfg and the .yml file
        /// names.
        /// </summary>
        internal const string ModGUID = $"{Author}_BianJieGongYi";
        internal const string PreventPullingKey = "VELNEVEX_PreventPulling";
        internal const string YamlFileName = $"{ModGUID}.yml";
        /// <summary>
        /// These are evaluated once when the type is first touched, from Paths.ConfigPath, and then
        /// reused by Awake, WriteDefaultYaml, SetupWatchers and ReloadYaml.
        /// </summary>
        internal static readonly string YamlFolder = System.IO.Path.Combine(Paths.ConfigPath, ModName);
        internal static readonly string YamlPath = System.IO.Path.Combine(YamlFolder, YamlFileName);

        /* 将配置文件名改为唯一ID，使用 ConfigPath 拼一次，后续统一复用，避免重复拼路径 */
        private static readonly string ConfigFileName = ModGUID + ".cfg";
        /// <summary>
        /// This is the .cfg that BepInEx keeps for this plugin, because BaseUnityPlugin.Config is
        /// stored as the GUID plus ".cfg" under the config path. ReloadConfig checks that it still
        /// exists before reloading.
        /// </summary>
        private static readonly string ConfigFileFullPath = System.IO.Path.Combine(Paths.ConfigPath, ConfigFileName);

        /// <summary>
        /// CfgFile and every ConfigEntry field stay null until Awake assigns them, so any code that
        /// reads them must not run before the plugin has woken.
        /// </summary>
        internal static ConfigFile CfgFile = null!;
        internal static ConfigEntry<bool> ModEnabled = null!;
        internal static ConfigEntry<bool> DebugLogs = null!;

        internal static ConfigEntry<bool> PullingEnabled = null!;
        internal static ConfigEntry<float> PullRange = null!;
        internal static ConfigEntry<float> DevicePullRange = null!;
        internal static ConfigEntry<bool> LeaveOne = null!;
        internal static ConfigEntry<bool> StationRequireRoof = null!;
        internal static ConfigEntry<bool> StationRequireFire = null!;
        internal static ConfigEntry<bool> NoWorkbenchRequired = null!;
        /// <summary>
        /// Holds a string.Format pattern with {0} as the available amount and {1} as the required
        /// amount. The default "{0}/{1}" renders 3 available of 5 needed as "3/5".
        /// </summary>
        internal static ConfigEntry<string> ResourceCostString = null!;
        internal static ConfigEntry<Color> FlashColor = null!;
        internal static ConfigEntry<Color> UnFlashColor = null!;
        internal static ConfigEntry<KeyboardShortcut> PreventPullingShortcut = null!;
        internal static ConfigEntry<KeyboardShortcut> IngredientCycleKey = null!;
        internal static ConfigEntry<KeyboardShortcut> AutoRefillKey = null!;

        internal static ConfigEntry<bool> StackEnabled = null!;
        internal static ConfigEntry<float> ItemStackMultiplier = null!;
        internal static ConfigEntry<bool> WeightEnabled = null!;
        internal static ConfigEntry<float> ItemWeightMultiplier = null!;

        internal static ConfigEntry<int> ContainerExtraRows = null!;

        /* 批量操作：按住快捷键交互一次性采集周围同名可采集物 */
        internal static ConfigEntry<KeyboardShortcut> MassActionHotkey = null!;
        internal static ConfigEntry<bool> MassPickupEnabled = null!;
        internal static ConfigEntry<float> MassInteractRange = null!;

        /* 批量种植：按住快捷键种作物时按网格一次种满同种作物 */
        internal static ConfigEntry<bool> MassPlantEnabled = null!;
        internal static ConfigEntry<int> PlantGridWidth = null!;
        internal static ConfigEntry<int> PlantGridLength = null!;
        internal static ConfigEntry<bool> PlantIgnoreStamina = null!;
        internal static ConfigEntry<bool> PlantIgnoreDurability = null!;

        /* 船只加速：驾驶船只时按下快捷键用燃核加速，货舱里备几个就能撑很久 */
        internal static ConfigEntry<bool> BoatBoostEnabled = null!;
        internal static ConfigEntry<KeyboardShortcut> BoatBoostShortcut = null!;
        internal static ConfigEntry<string> BoatFuelItem = null!;
        internal static ConfigEntry<float> BoatSecondsPerCore = null!;
        internal static ConfigEntry<float> BoatSpeedBack = null!;
        internal static ConfigEntry<float> BoatSpeedSlow = null!;
        internal static ConfigEntry<float> BoatSpeedHalf = null!;
        internal static ConfigEntry<float> BoatSpeedFull = null!;
        internal static ConfigEntry<bool> BoatInfiniteFuel = null!;

        /* 区域修理：手持工具锤修理时，半径内其他受损建造件一并修理 */
        internal static ConfigEntry<float> AreaRepairRadius = null!;

        /* 背包扩容：在原版行数之上叠加额外行数 */
        internal static ConfigEntry<int> InventoryExtraRows = null!;
        internal static ConfigEntry<bool> BigBackpackEnabled = null!;

        /* 箱子面板拖动：按住指定按键移动面板位置 */
        internal static ConfigEntry<bool> PanelDragEnabled = null!;
        internal static ConfigEntry<KeyboardShortcut> PanelDragKey = null!;

        /*
         * 快捷槽：玩家背包最后一行可作为快捷栏显示在背包右侧，并可设置按键使用格中物品。
         */
        internal static ConfigEntry<bool> QuickSlotsEnabled = null!;
        /// <summary>
        /// The array length comes from QuickSlots.SlotCount. Awake fills one entry per element of
        /// its eight default keys, each bound as "快捷槽 N 按键".
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut>[] QuickSlotKeys = null!;

        /*
         * 装备行：玩家背包末尾的行，一格一种装备（头/胸/腿/肩/工具），
         * 装备会投射为物品，并可直接使用物品栏中的物品。
         */
        internal static ConfigEntry<bool> EquipmentRowEnabled = null!;

        /* 拾取和制作得到的装备自动放进装备槽并穿上（槽位空着时）*/
        internal static ConfigEntry<bool> AutoEquipPickups = null!;

        /* 捡尸：死亡掉落时穿在身上的装备，会在捡回背包的那一刻自动穿回 */
        internal static ConfigEntry<bool> DeathReEquip = null!;

        /* 装备：取消穿戴进度条（点一下立刻生效） */
        internal static ConfigEntry<bool> NoEquipDelay = null!;

        /* 装备：单手武器（斧/镐/锤等）装上时，若左手空着且背包里有盾就一起装上 */
        internal static ConfigEntry<bool> AutoShield = null!;

        /* EpicLoot 附魔兼容：许愿骨/祛雾灯/戒指槽，从「只占位显示」变成「附魔真的生效」*/
        internal static ConfigEntry<bool> EpicLootToolEnchant = null!;

        /* 戒指槽：按物品名收（原版 Humanoid 没有戒指字段，只能这样接管）*/
        internal static ConfigEntry<string> RingSlotItems = null!;
        private const string DefaultRingItems = "Andvaranaut,GoldRubyRing,SilverRing";
        /// <summary>
        /// Null means the cached list must be rebuilt. The SettingChanged handler on RingSlotItems
        /// sets it back to null whenever the list text changes.
        /// </summary>
        private static string[]? _ringNames;

        /// <summary>戒指槽当前接受哪些物品名（结果会缓存，改名单时重算）</summary>
        internal static string[] RingSlotItemNames()
        {
            // Reading the field once into a local means the null check and the return see the same
            // array, even if the handler clears the field in between.
            string[]? cached = _ringNames;
            if (cached != null) return cached;
            // Before Awake has bound RingSlotItems, the field is null and the built-in default
            // list is parsed instead.
            string raw = RingSlotItems?.Value ?? DefaultRingItems;
            // Commas, semicolons and pipes all separate names. For example, "Andvaranaut,
            // ;SilverRing" splits into "Andvaranaut", " " and "SilverRing". After trimming, the
            // blank piece is dropped, leaving two names. An empty setting yields an empty array,
            // which leaves the ring slot with nothing it accepts.
            string[] split = raw.Split(new[] { ',', ';', '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            List<string> names = new(split.Length);
            foreach (string s in split)
            {
                string n = s.Trim();
                if (n.Length > 0) names.Add(n);
            }
            // Even an empty result is cached as a non-null array, so the split is not redone on
            // every call until the setting changes.
            _ringNames = names.ToArray();
            return _ringNames;
        }

        /* 开场CG：跳过游戏启动/进入游戏时播放的开场动画 */
        internal static ConfigEntry<bool> SkipIntroCinematic = null!;

        /* 屏蔽作弊识别：成就 / 作弊判定 / 作弊模式统计全部不再触发 */
        internal static ConfigEntry<bool> BypassCheatChecks = null!;

        /* 快速存取：入库 / 回补 / 整理 */
        internal static ConfigEntry<bool> MultiChestEnabled = null!;
        internal static ConfigEntry<bool> QuickStackEnabled = null!;
        internal static ConfigEntry<bool> RestockEnabled = null!;
        internal static ConfigEntry<bool> SortEnabled = null!;
        internal static ConfigEntry<float> StoreRange = null!;
        internal static ConfigEntry<bool> RestockOnlyAmmoAndConsumables = null!;
        /*
         * 自上往下放：默认关（与原版一样，从最后一行往上排）。
         * 快速存取 / 拾取进背包 / 整理 各自一开关。
         */
        internal static ConfigEntry<bool> StoreTopDown = null!;
        internal static ConfigEntry<bool> PickupTopDown = null!;
        internal static ConfigEntry<bool> SortTopDown = null!;
        internal static ConfigEntry<SortCriteriaEnum> SortCriteria = null!;
        internal static ConfigEntry<KeyboardShortcut> QuickStackKey = null!;
        internal static ConfigEntry<KeyboardShortcut> RestockKey = null!;
        internal static ConfigEntry<KeyboardShortcut> SortKey = null!;

        /* 死亡不掉落：死亡时物品留在背包 */
        internal static ConfigEntry<bool> NoDropOnDeathEnabled = null!;

        /* 最低死亡惩罚：死亡时只保留快捷槽与装备行，其余原版掉落 */
        internal static ConfigEntry<bool> MinDeathPenaltyEnabled = null!;

        /* 无重力建筑：悬空/脱离支撑的建造件不会因缺少支撑而倒塌（仍受天气侵蚀/可被攻击拆除）*/
        internal static ConfigEntry<bool> NoGravityBuildEnabled = null!;

        /* 快速回家：消耗品「归家符文」，吟唱结束后消耗并传送回床/出生点 */
        internal static ConfigEntry<bool> QuickReturnHomeEnabled = null!;

        /* 快速回家-拓展是否可以传送更多东西 */
        internal static ConfigEntry<bool> HomeRuneCarryOre = null!;

        /* 快速回家-吟唱多少秒 */
        internal static ConfigEntry<float> HomeRuneChantSeconds = null!;

        /* 快速回家-冷却多少秒 */
        internal static ConfigEntry<float> HomeRuneCooldownSeconds = null!;

        /* 快速回家-最大堆叠数量-基础值（受堆叠倍率影响）*/
        internal static ConfigEntry<int> HomeRuneMaxStackSize = null!;

        /* 快速回家-名称 */
        internal static ConfigEntry<string> HomeRuneItemName = null!;

        /* 快速回家-制作需要的材料 */
        internal static ConfigEntry<string> HomeRuneRecipeItem = null!;

        /* 快速回家-制作需要的材料的数量 */
        internal static ConfigEntry<int> HomeRuneRecipeAmount = null!;

        /* 快速回家-制作需要的材料的制造台 */
        internal static ConfigEntry<string> HomeRuneStation = null!;

        /* 快速回家-制作台的等级 */
        internal static ConfigEntry<int> HomeRuneStationLevel = null!;

        /* 垃圾桶 */
        internal static ConfigEntry<bool> TrashCanEnabled = null!;

        /* 掉落物浮水：水里掉落的物品像船一样浮在水面 */
        internal static ConfigEntry<bool> ItemFloatEnabled = null!;

        /* 植物成长时间：自己种下的作物/树苗悬停信息里多一行「剩余 XX」 */
        internal static ConfigEntry<bool> PlantTimerEnabled = null!;

        /* 建造（工具锤）界面 */
        internal static ConfigEntry<bool> BuildHudEnabled = null!;
        internal static ConfigEntry<BuildHudLayoutEnum> BuildHudLayout = null!;
        internal static ConfigEntry<int> BuildHudExtraHeight = null!;

        /* 物品锁定：锁住的物品不会被快速整理动到 */
        internal static ConfigEntry<bool> ItemLockEnabled = null!;
        internal static ConfigEntry<KeyboardShortcut> LockItemKey = null!;

        /* 保留数量：快速入库 / 快速回补围绕「每种物品在背包里剩余多少」来判断 */
        internal static ConfigEntry<bool> KeepAmountEnabled = null!;

        /* 装备修理：一键修理所有可修的装备 + 交互工作台自动修理 */
        internal static ConfigEntry<bool> RepairAllEnabled = null!;
        internal static ConfigEntry<bool> AutoRepairEnabled = null!;

        /* 时钟 */
        internal static ConfigEntry<bool> ClockEnabled = null!;
        internal static ConfigEntry<bool> ShowClock = null!;
        internal static ConfigEntry<bool> ShowClockDay = null!;
        internal static ConfigEntry<KeyboardShortcut> ClockToggleKey = null!;
        internal static ConfigEntry<float> ClockPositionX = null!;
        internal static ConfigEntry<float> ClockPositionY = null!;
        internal static ConfigEntry<int> ClockFontSize = null!;
        internal static ConfigEntry<Color> ClockColor = null!;

        /* 加工设备容量与速率：熔炉/蜂箱等容量与加工速度可调 */
        internal static ConfigEntry<bool> SmelterTweakEnabled = null!;
        internal static ConfigEntry<float> SmelterCapacityMultiplier = null!;
        internal static ConfigEntry<float> SmelterSpeedMultiplier = null!;

        /* 加工产出自动收集：产出的物品自动塞进附近的箱子 */
        internal static ConfigEntry<bool> AutoCollectOutput = null!;
        internal static ConfigEntry<float> OutputCollectRange = null!;

        /* 蜂箱：有蜂蜜时自动取出，蜂蜜直接放进附近箱子 */
        internal static ConfigEntry<bool> BeehiveAutoPop = null!;

        /* 箱子自动拾取：箱子范围内出现「箱子已有同种物品」的地面物品时自动收进箱子 */
        internal static ConfigEntry<bool> ContainerPickup = null!;
        internal static ConfigEntry<KeyboardShortcut> OutputChestKey = null!;

        /* 加工设备自动补充：原料队列与燃料小于阈值百分比时一次性补满；火堆燃料同理 */
        internal static ConfigEntry<bool> AutoRefillEnabled = null!;
        internal static ConfigEntry<int> AutoRefillThreshold = null!;

        /* 连锁挖矿：用镐子挖中矿脉时整片矿脉一起吃伤害 */
        internal static ConfigEntry<bool> ChainMineEnabled = null!;
        internal static ConfigEntry<bool> ChainMinePlainRock = null!;
        internal static ConfigEntry<int> ChainMineDamagePercent = null!;

        /* 技能经验与死亡损失：练技能倍率（0 = 不涨技能）+ 死亡掉技能倍率（0 = 不掉）*/
        internal static ConfigEntry<bool> SkillTweakEnabled = null!;
        internal static ConfigEntry<float> SkillGainMultiplier = null!;
        internal static ConfigEntry<float> SkillDeathLossMultiplier = null!;

        /* 物品回收：垃圾桶丢弃目标物品时按制作配方材料回收 */
        internal static ConfigEntry<bool> RecycleEnabled = null!;
        internal static ConfigEntry<int> RecycleRatio = null!;
        internal static ConfigEntry<bool> RecycleRoundUp = null!;

        /* 熟食自动取出：烹饪站烤好的成品自动取走，不必一个个手动取 */
        internal static ConfigEntry<bool> CookedFoodAutoTake = null!;
        internal static ConfigEntry<CookedFoodTargetEnum> CookedFoodTarget = null!;
        internal static ConfigEntry<KeyboardShortcut> CookedFoodTargetKey = null!;

        /* 清理掉落物：把原版「掉落物 60 分钟后自动消失」的等待时间改成指定分钟数，
         * 并支持按快捷键立刻清理 */
        internal static ConfigEntry<bool> ItemCleanupEnabled = null!;        /* 总开关 */
        internal static ConfigEntry<float> ItemCleanupMinutes = null!;       /* 掉落物在野外存活多久后允许清理（分钟），原版固定 60 */
        internal static ConfigEntry<KeyboardShortcut> ItemCleanupKey = null!;/* 立刻清理的快捷键 */

        /* 立刻掉落战利品：击杀敌人时当场掉出战利品，不再等尸体消失 */
        internal static ConfigEntry<bool> LootNowEnabled = null!;

        /* 船只：离船后船只位置仍常驻小地图（原版只在掌舵时显示） */
        internal static ConfigEntry<bool> ShipMapMarkerEnabled = null!;

        /* 食物与增益时长：复刻 foodrate 机制放大食物时间，守卫之力（boss 技能）时间成倍 */
        internal static ConfigEntry<bool> DurationEnabled = null!;
        internal static ConfigEntry<float> FoodDurationMultiplier = null!;
        internal static ConfigEntry<float> GuardianPowerDurationMultiplier = null!;
        internal static ConfigEntry<float> MeadDurationMultiplier = null!;
        internal static ConfigEntry<string> MeadDurationWhitelist = null!;
        internal static ConfigEntry<DurationModeEnum> DurationMode = null!;        /* 直接配置 / 联动控制 */
        internal static ConfigEntry<float> CookingDurationBonus = null!;           /* 联动-厨艺时长加成：满级 ×(1+n) */
        internal static ConfigEntry<float> ComfortDurationBonus = null!;           /* 联动-舒适度时长加成：每 1 点 ×(1+n) */
        internal static ConfigEntry<float> BossProgressDurationBonus = null!;      /* 联动-Boss 进度加成：每击败 1 个 ×(1+n) */
        internal static ConfigEntry<float> FoodValueMultiplier = null!;
        internal static ConfigEntry<float> CookingValueBonus = null!;              /* 联动-厨艺属性加成：满级 ×(1+n) */
        internal static ConfigEntry<float> ComfortValueBonus = null!;              /* 联动-舒适度属性加成：每 1 点 ×(1+n) */
        internal static ConfigEntry<bool> FoodValueBonusEnabled = null!;
        internal static ConfigEntry<bool> FoodNoDecay = null!;

        /* 深渊之枪牵引驯服生物：打中自己驯服的生物时无伤害、可牵引 */
        internal static ConfigEntry<bool> HarpoonTameEnabled = null!;

        /* 箱子拾取飞行动画：箱子捡走地上的物品时，掉落的物品会飞进箱子，而不是凭空消失。
         * 只有视觉，物品在起飞前就已经真正进了箱子 */
        internal static ConfigEntry<bool> PickupFlyEnabled = null!;
        internal static ConfigEntry<float> PickupFlyDuration = null!;

        /// <summary>
        /// There are separate locks and timestamps for the .cfg and the yaml, so a reload of one
        /// never blocks or throttles the other. DateTime.MinValue makes the first event of each
        /// kind always pass the one-second check.
        /// </summary>
        private readonly object _reloadLock = new object();
        private readonly object _yamlReloadLock = new object();
        private DateTime _lastConfigReload = DateTime.MinValue;
        private DateTime _lastYamlReload = DateTime.MinValue;

        // 与 ServerSync 集成
        internal static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource(ModName);
        /// <summary>
        /// This Harmony instance is passed to SeneaLCompat.ApplyPatches in Awake, and its id is
        /// ModGUID.
        /// </summary>
        internal static readonly Harmony Harmony = new(ModGUID);
        /// <summary>
        /// Setting MinimumRequiredVersion equal to CurrentVersion makes ServerSync refuse peers
        /// running a lower version of this mod than this build. Every entry bound by the helpers
        /// below is registered on this object.
        /// </summary>
        private static readonly ConfigSync ConfigSync = new(ModGUID)
        {
            DisplayName = ModName,
            CurrentVersion = ModVersion,
            MinimumRequiredVersion = ModVersion
        };

        internal static Dictionary<string, Dictionary<string, List<string>>> YamlData = new();
        internal static Dictionary<string, HashSet<string>> Groups = new();
        /// <summary>
        /// Carries the raw yaml text under the name "containerData". Locally it is filled from the
        /// file on disk. When connected, ServerSync can replace it with the server's text, and
        /// either way OnContainerDataChanged reparses whatever arrives.
        /// </summary>
        internal static readonly ServerSync.CustomSyncedValue<string> ContainerData = new ServerSync.CustomSyncedValue<string>(ConfigSync, "containerData", "");

        /// <summary>当前站点预制体名</summary>
        internal static string CurrentStationPrefab = string.Empty;

        private void Awake()
        {
            Log.LogInfo("欢迎使用懒濑的便捷工艺mod");
            /*
             * Awake 时若每个 Bind 后都写盘很容易与 BepInEx 争抢文件。
             * 先关掉 SaveOnConfigSet，最后整表写入，避免多次改动逐个落盘。
             */
            CfgFile = Config;
            // BepInEx normally writes the file after every Bind or assignment while
            // SaveOnConfigSet is on. The previous value is kept so it can be restored after the
            // single Config.Save at the end of Awake.
            bool saveOnConfigSetPrev = Config.SaveOnConfigSet;
            Config.SaveOnConfigSet = false;
            // This entry is bound directly rather than through BindSynced and handed to
            // AddLockingConfigEntry. When it is on, ServerSync only accepts changes to synced
            // entries from a server admin.
            ConfigEntry<bool> lockConfig = Config.Bind("1 - 通用", "锁定配置", defaultValue: true, "开启后配置被锁定，只有服务器管理员可以修改。[服务器同步]");
            ConfigSync.AddLockingConfigEntry(lockConfig);
            ModEnabled = BindSynced("1 - 通用", "启用mod", defaultValue: true, "关闭后本mod的全部功能停止运行。");
            DebugLogs = BindSynced("1 - 通用", "输出调试日志", defaultValue: false, "开启后输出调试日志；警告与错误始终输出。");

            // This is local rather than synced because it decides how this client yields to
            // another UI mod installed on the same machine. SeneaLCompat.Detect reads it later in
            // Awake.
            SeneaLCompat.AutoYieldEnabled = BindUnsynced("1 - 通用", "SeneaL兼容", defaultValue: true,
                "检测到 SeneaL UI 时，自动让出与它冲突的板块（背包扩容、装备行、快捷槽、物品锁定、垃圾桶、快速存取、批量操作、工具锤旧版界面），**以 SeneaL 为主**。这些板块原本靠改写原版背包数据与网格交互实现，而 SeneaL 也保留原版网格并在其上改行为，两边同时接管会产生错误数据（物品位置错乱、同一次点击执行两遍）。未涉及界面的功能（便捷拉取、加工设备、战斗、探索等）不受影响。关闭此项可强行让两边共存，但**后果自负**。默认开启。");

            PreventPullingShortcut = BindUnsynced("1 - 通用", "禁止拉取快捷键", new KeyboardShortcut(KeyCode.O, KeyCode.LeftAlt), "按下后临时禁止从附近容器拉取材料，再次按下恢复。");

            // Synced entries get " [服务器同步]" appended to their description by BindSynced, and local
            // ones get " [本地]" from BindUnsynced. The tag in each saved description therefore
            // shows which helper bound it.
            PullingEnabled = BindSynced("2 - 便捷拉取工艺", "启用便捷拉取", defaultValue: true, "制作/建造时从附近容器拉取材料，并为本模块的设备（熔炉、烹饪站、火堆等）自动补充燃料与原料。关闭后这些地方只用玩家背包里的材料。");
            LeaveOne = BindSynced("2 - 便捷拉取工艺", "保留一个物品", defaultValue: false, "开启后每次拉取都会在容器中保留 1 个物品。");
            StationRequireRoof = BindSynced("2 - 便捷拉取工艺", "合成站需要屋顶", defaultValue: false, "合成站（工作台/熔炉等）是否需要屋顶：关闭后露天也能正常使用。");
            StationRequireFire = BindSynced("2 - 便捷拉取工艺", "合成站需要火焰", defaultValue: false, "合成站（熔炉/烹饪站等）是否需要火焰：关闭后不必在旁边点火也能使用。");
            NoWorkbenchRequired = BindSynced("2 - 便捷拉取工艺", "建造修理不需要工作台", defaultValue: false,
                "工具锤 / 锄头建造、拆除、修理建筑时，不再要求站在对应的工作台（工作台、锻造台、石匠台、工匠台……）附近。走的是原版自己留的 NoWorkbench 那条判定，所以建造界面里「需要的工作台」那一格仍按原版显示「无」，但实际已经可以建造。默认关闭（与原版一致）。");
            // The range goes into a ConfigDescription, so BepInEx clamps values outside it. A pull
            // range of 250 typed into the file is read as 200, and 0.5 is read as 1.
            PullRange = BindSynced("2 - 便捷拉取工艺", "拉取范围", defaultValue: 100f, "制作/建造等操作从多远的距离内拉取容器中的物品（米）。加工设备（熔炉、烹饪站、火堆等）自动补充原料与燃料的范围另有下面的「加工设备拉取范围」，两者互不影响。", new AcceptableValueRange<float>(1f, 200f));
            DevicePullRange = BindSynced("2 - 便捷拉取工艺", "加工设备拉取范围", defaultValue: 100f, "加工设备（熔炉/高炉/炭窑/精炼厂、烹饪站、发酵桶、火堆/火炬、护盾发生器）自动补充原料与燃料时，从多远的距离内拉取容器中的物品（米）。与上面的「拉取范围」互不影响，可以把加工设备限制在近处取料、而制作台仍用大范围。", new AcceptableValueRange<float>(1f, 200f));
            IngredientCycleKey = BindUnsynced("2 - 便捷拉取工艺", "切换原料/食材快捷键", new KeyboardShortcut(KeyCode.N), "准星对准熔炉/高炉/炭窑或烹饪站（烤肉架、烤箱）时按下，在「自动 → 各可选项」之间循环切换自动拉取的那种：加工设备选熔炼原料，烹饪站选烧烤食材（避免自动拿你不想烤的肉）。选择按「台」记忆并写进设备存档：这台烧铜、那台烧锡互不影响，重进游戏也还记得。注意：烹饪站上「32 - 熟食自动取出」的切换键默认也是 N，两个键都在烹饪站上有效，撞在一起时以「切食材」为准；想两个都用就把其中一个改开（悬停提示里两行都写着各自的键）。另外：快捷槽默认键位里有 Alt+N，**按住 Alt 时这一项不会响应**，两者不会互相触发。");
            AutoRefillKey = BindUnsynced("2 - 便捷拉取工艺", "自动补充快捷键", new KeyboardShortcut(KeyCode.H), "准星对准熔炉/高炉/炭窑等加工设备，或火堆/火炬时按下，切换「自动补充」。开启后设备每次心跳自查一次，原料队列或燃料不满就从附近容器补满；关闭后恢复为只在你手动操作设备时拉取。开关按「台」记忆并写进设备存档，每台各自独立。永久火种的火堆（无限燃料）不需要也无法补充，按了没反应。注意：不要与「10 - 快捷槽」里默认的 Alt+H 混在一起看，这里是单独按 H（不带修饰键）。");
            ResourceCostString = BindSynced("2 - 便捷拉取工艺", "材料数量显示格式", "{0}/{1}", "材料数量显示格式：{0} 为可用数量，{1} 为需求数量。");
            FlashColor = BindSynced("2 - 便捷拉取工艺", "闪烁颜色", Color.yellow, "材料来自容器时闪烁的颜色。");
            UnFlashColor = BindSynced("2 - 便捷拉取工艺", "交替颜色", Color.white, "材料来自容器时闪烁的交替颜色。");

            StackEnabled = BindSynced("3 - 堆叠与重量", "启用堆叠倍率", defaultValue: true, "是否调整物品的堆叠上限。关闭后物品堆叠上限维持原版。");
            WeightEnabled = BindSynced("3 - 堆叠与重量", "启用重量倍率", defaultValue: true, "是否调整物品重量。关闭后物品重量维持原版。");
            ItemStackMultiplier = BindSynced("3 - 堆叠与重量", "物品堆叠倍率", defaultValue: 10f, "物品堆叠上限的倍率。只对原本可堆叠的物品生效，武器/护甲/工具不受影响（否则不同耐久的装备会被堆在一起）。", new AcceptableValueRange<float>(1f, 100f));
            ItemWeightMultiplier = BindSynced("3 - 堆叠与重量", "物品重量倍率", defaultValue: 0.1f, "物品重量的倍率（配置管理器里按百分比显示）。", new AcceptableValueRange<float>(0f, 1f));
            // Toggling the master switch or any of the four stack and weight settings re-runs
            // StackWeightUtils.Apply immediately. Item data therefore follows the new values
            // without a restart.
            ModEnabled.SettingChanged += (_, _) => StackWeightUtils.Apply();
            StackEnabled.SettingChanged += (_, _) => StackWeightUtils.Apply();
            ItemStackMultiplier.SettingChanged += (_, _) => StackWeightUtils.Apply();
            WeightEnabled.SettingChanged += (_, _) => StackWeightUtils.Apply();
            ItemWeightMultiplier.SettingChanged += (_, _) => StackWeightUtils.Apply();

            ContainerExtraRows = BindSynced("4 - 箱子容量", "额外箱子行数", defaultValue: 2, "在原版箱子的行数上增加的行数，宽度不变。0 表示维持原版。对木箱、铁箱、私人箱、手推车、船舱等全部容器生效。", new AcceptableValueRange<int>(0, 20));
            // ModEnabled gets several SettingChanged subscribers here and below (stack/weight,
            // container size, player rows). One toggle of the master switch re-applies all of
            // them.
            ModEnabled.SettingChanged += (_, _) => ContainerSizeUtils.ApplyToLoaded();
            ContainerExtraRows.SettingChanged += (_, _) => ContainerSizeUtils.ApplyToLoaded();
            // This runs after the container handlers are attached and before the yaml and watchers
            // are set up. It uses the bound ContainerExtraRows value.
            ContainerSizeUtils.InitBaseline();

            /* 批量操作：按住快捷键交互一次性采集、按住快捷键放作物批量种植 */
            MassPickupEnabled = BindSynced("5 - 批量操作", "启用批量采集", defaultValue: true, "按住快捷键交互时，一次性采集周围同名的可采集物（蜂巢则一并收取蜂蜜）。关闭后只有批量种植可用。");
            MassPlantEnabled = BindSynced("5 - 批量操作", "启用批量种植", defaultValue: true, "按住快捷键放置作物时，按网格一次种满同种作物。关闭后只有批量采集可用。");
            PlantIgnoreStamina = BindSynced("5 - 批量操作", "种植忽略体力", defaultValue: false, "批量种下的额外作物不消耗体力。");
            PlantIgnoreDurability = BindSynced("5 - 批量操作", "种植忽略耐久", defaultValue: false, "批量种下的额外作物不消耗工具耐久。");
            // The batch-action key is local so each player can pick their own. The range and grid
            // sizes beside it are synced so every client uses the server's limits.
            MassActionHotkey = BindUnsynced("5 - 批量操作", "批量操作快捷键", new KeyboardShortcut(KeyCode.LeftShift), "按住该键时：交互可一次性采集周围同名的可采集物（蜂巢则一并收取蜂蜜）；放置作物时按网格批量种植。");
            MassInteractRange = BindSynced("5 - 批量操作", "批量采集范围", defaultValue: 5f, "批量采集的半径（米）。", new AcceptableValueRange<float>(1f, 20f));
            // Both grid sizes are clamped to 1..15. A value of 1 in either direction means no
            // extra crops are placed, as the description states.
            PlantGridWidth = BindSynced("5 - 批量操作", "种植网格宽度", defaultValue: 5, "批量种植时左右方向的格数，建议取奇数（5 即左右各 2 格）。1 表示不批量种植。", new AcceptableValueRange<int>(1, 15));
            PlantGridLength = BindSynced("5 - 批量操作", "种植网格长度", defaultValue: 5, "批量种植时前后方向的格数，建议取奇数（5 即前后各 2 格）。1 表示不批量种植。", new AcceptableValueRange<int>(1, 15));

            /* 船只加速：驾驶船只时按下快捷键，用燃核推一把 */
            BoatBoostEnabled = BindSynced("6 - 船只加速", "启用船只加速", defaultValue: true,
                "驾驶船只时可用燃核加速：货舱里备有指定物品时，用尽后自动消耗 1 个换取一段时间的额外推力。关闭后按键与 HUD 图标都不再出现。");
            BoatInfiniteFuel = BindSynced("6 - 船只加速", "无限燃料（作弊）", defaultValue: false,
                "开启后不消耗货舱里的燃料物品，燃核加速一直有效。");
            BoatBoostShortcut = BindUnsynced("6 - 船只加速", "燃核加速按键", new KeyboardShortcut(KeyCode.LeftShift),
                "驾驶船只时按下该键，开关燃核加速。注意：默认键与「批量操作」相同（都是左 Shift），同按键会同时触发两者；左 Shift 也是原版奔跑键，但本 mod 不会干扰奔跑（原版照常跑）。想避免误触可改成别的键，如左 Alt。");
            BoatFuelItem = BindSynced("6 - 船只加速", "燃核物品", "SurtlingCore",
                "作为燃料的物品（填 ObjectDB 里的预制体名，默认 SurtlingCore 瑟特林核心）。放在船的货舱里即可。");
            BoatSecondsPerCore = BindSynced("6 - 船只加速", "单个核心时长基准", defaultValue: 720f,
                "每个燃料能维持多久的加速（实际持续时间约为该值 × 10 ÷ 当前速度倍率，越大越持久）。", new AcceptableValueRange<float>(1f, 3600f));
            BoatSpeedBack = BindSynced("6 - 船只加速", "倒船推力倍率", defaultValue: 1.5f,
                "倒船（Back）时的额外推力倍率，0 表示不加速。", new AcceptableValueRange<float>(0f, 10f));
            BoatSpeedSlow = BindSynced("6 - 船只加速", "慢速推力倍率", defaultValue: 1.7f,
                "慢速（Slow）时的额外推力倍率，0 表示不加速。", new AcceptableValueRange<float>(0f, 10f));
            BoatSpeedHalf = BindSynced("6 - 船只加速", "半速推力倍率", defaultValue: 2f,
                "半速（Half）时的额外推力倍率，0 表示不加速。", new AcceptableValueRange<float>(0f, 10f));
            BoatSpeedFull = BindSynced("6 - 船只加速", "全速推力倍率", defaultValue: 4f,
                "全速（Full）时的额外推力倍率，0 表示不加速。", new AcceptableValueRange<float>(0f, 10f));

            /* 区域修理：修理时敲到的受损建造件，半径内的一并修理 */
            AreaRepairRadius = BindSynced("7 - 区域修理", "区域修理范围", defaultValue: 7.5f,
                "手持修理件敲一下时，一并修理该半径内的其他受损建造件（米）。0 表示关闭区域修理，只修准星指向的那一件。",
                new AcceptableValueRange<float>(0f, 30f));

            /* 背包扩容 */
            InventoryExtraRows = BindSynced("8 - 背包扩容", "额外背包行数", defaultValue: 5, "在原版背包行数（默认 4 行，商贩处可购买升级）之上叠加的行数，宽度不变。0 表示只用原版行数。最多 28 行；超过 9 行的部分要打开下面的「启用超大背包」才会显示出来。", new AcceptableValueRange<int>(0, PlayerInventoryRows.MaxExtraRows));
            // InventoryExtraRows is clamped to PlayerInventoryRows.MaxExtraRows. Whether rows past
            // nine show is a separate switch, so turning it off keeps the stored number.
            BigBackpackEnabled = BindSynced("8 - 背包扩容", "启用超大背包", defaultValue: false, "行数超过 9 行时，面板不再跟着继续变高，多出来的行改成滚动查看：鼠标滚轮，或拖动背包右侧的滚动条。关闭（默认）时行数最多只到 9 行（与原版一致），上面填的额外行数超过 9 行的部分不会生效，但数值本身保留，重新打开本开关即可恢复。");
            // The master switch, extra rows, big-backpack switch, quick slots and equipment row
            // all re-run PlayerInventoryRows.ApplyToLocal. Each of them changes how many rows the
            // local player's inventory has.
            ModEnabled.SettingChanged += (_, _) => PlayerInventoryRows.ApplyToLocal();
            InventoryExtraRows.SettingChanged += (_, _) => PlayerInventoryRows.ApplyToLocal();
            BigBackpackEnabled.SettingChanged += (_, _) => PlayerInventoryRows.ApplyToLocal();

            PanelDragEnabled = BindUnsynced("8 - 背包扩容", "启用界面拖动", defaultValue: true, "是否允许按住拖动按键移动箱子面板。关闭后该按键不再生效。");
            PanelDragKey = BindUnsynced("8 - 背包扩容", "拖动箱子面板按键", new KeyboardShortcut(KeyCode.LeftAlt), "按住该键并移动鼠标即可拖动右侧的箱子/容器面板（背包扩容后玩家面板会变高，可以用它把箱子面板挪到不被挡住的位置）。只对箱子面板生效，不影响 HUD 快捷槽显示条。拖动结果只在本次游戏内有效，重进游戏回到默认位置。");

            /* 快捷槽：玩家背包最后一行可作为快捷栏显示在背包右侧，并允许设置按键使用格中物品 */
            QuickSlotsEnabled = BindSynced("10 - 快捷槽", "启用快捷槽", defaultValue: true, "把玩家背包的最后一行（8 格）划出来当快捷栏，显示在背包右侧（HUD 上也会同步显示一条），按下面对应的按键可以直接使用格里的物品。关闭后背包就是「原版行数 + 额外背包行数」，不多这一行。");
            QuickSlotsEnabled.SettingChanged += (_, _) => PlayerInventoryRows.ApplyToLocal();
            // These eight keys are the defaults, and every quick-slot key also defaults to LeftAlt
            // as a modifier, giving Alt+Z, Alt+B and so on. That keeps them apart from the bare N,
            // H, L and O keys bound elsewhere in this method.
            KeyCode[] quickDefaults = { KeyCode.Z, KeyCode.B, KeyCode.N, KeyCode.H, KeyCode.U, KeyCode.J, KeyCode.K, KeyCode.L };
            QuickSlotKeys = new ConfigEntry<KeyboardShortcut>[QuickSlots.SlotCount];
            // The loop runs once per default key and binds slot i as "快捷槽 i+1 按键". Slot index 0 is
            // stored under the name "快捷槽 1 按键".
            for (int i = 0; i < quickDefaults.Length; i++)
                QuickSlotKeys[i] = BindUnsynced("10 - 快捷槽", $"快捷槽 {i + 1} 按键", new KeyboardShortcut(quickDefaults[i], KeyCode.LeftAlt), $"按下后使用快捷槽第 {i + 1} 格里的物品，效果等同于点一下背包里快捷槽对应格子中的物品。" +
                    "默认带 Alt 修饰键，是为了避开原版与其它功能的裸键：**只配主键（不带修饰键）的快捷键，会在按住 Alt/Ctrl/Shift 时自动让路**，所以按 Alt+N 只会走快捷槽、不会同时触发裸 N 的功能，反之亦然。");

            /* 装备行：玩家背包末尾的行划成装备槽区 */
            EquipmentRowEnabled = BindSynced("11 - 装备行", "启用装备行", defaultValue: true, "把玩家背包末尾的行划成 9 个装备槽（头盔/胸甲/护腿/护肩/工具，许愿骨、祛雾灯的专属槽，饰品槽与戒指槽），占 2 行，显示在背包右侧的独立竖列上，格子外观与背包其它格子一致，装备会直接投射到这几个格子里显示。许愿骨/祛雾灯/戒指放进对应槽就能生效（不需要占用工具槽）。关闭后这两行不存在。");
            RingSlotItems = BindSynced("11 - 装备行", "戒指槽接受的物品", DefaultRingItems, "戒指槽按物品名收东西（原版 Humanoid 没有戒指字段，只能这样接管）。填物品的内部名，多个用逗号分隔。默认是 EpicLoot 的三枚戒指：Andvaranaut（安德瓦拉纳特）、GoldRubyRing（金红宝石戒指）、SilverRing（银戒指）。**清空这一项即可关掉戒指槽**（戒指不再被吸进槽里）。[服务端]");
            // Clearing the cache here is what makes RingSlotItemNames pick up the new list on its
            // next call. Without it, the first parsed list would be returned forever.
            RingSlotItems.SettingChanged += (_, _) => _ringNames = null;   /* 改名单时清空缓存，下次重算 */
            AutoEquipPickups = BindSynced("11 - 装备行", "自动装备拾取物", defaultValue: true, "拾取/购买/制作得到的装备，如果对应装备槽空着，直接放进槽位并穿上。关闭后装备只会回到普通行，需要手动拖进装备槽。");
            DeathReEquip = BindSynced("11 - 装备行", "捡尸自动穿回装备", defaultValue: true, "死亡掉落时穿在身上的装备（护甲/饰品/武器/盾，以及装备行专属槽里的许愿骨/祛雾灯）会记在物品上，捡回背包的那一刻自动穿回身上，不用一件件手动戴。只认死亡时身上带着的那几件，从箱子随手拿装备不会自动穿。");
            NoEquipDelay = BindSynced("11 - 装备行", "取消穿戴时间", defaultValue: false, "装备/卸下物品不再有那段举起来的小动作与进度条，点一下立刻生效。只去掉等待时间，装备的其它规则（攻击中不能换、耐久为 0 穿不上等）与原版一致；关闭后与原版完全一致。");
            AutoShield = BindSynced("11 - 装备行", "单手持武器时自动装盾", defaultValue: false, "换上单手武器时，如果左手空着、背包里有盾牌，就把盾也一起装上（斧、镐这类单手武器同样算）。左手已经拿着盾或火把时不去替换；背包里没有盾则不装。关闭后与原版完全一致。");
            // This one is local rather than synced, because whether EpicLoot is installed is
            // decided per client.
            EpicLootToolEnchant = BindUnsynced("11 - 装备行", "许愿骨/祛雾灯/戒指的附魔也生效（EpicLoot）", defaultValue: true, "装了 EpicLoot 时，放进许愿骨/祛雾灯/戒指专属槽的附魔物品，其附魔效果也会真正生效。只处理这几个「按名接管」的专属槽；头盔/胸甲/护腿/护肩/工具/饰品本来就走原版装备字段，无需本项。没装 EpicLoot 时本项无任何效果。[本地]");
            EquipmentRowEnabled.SettingChanged += (_, _) => PlayerInventoryRows.ApplyToLocal();

            /* 开场CG */
            SkipIntroCinematic = BindUnsynced("12 - 开场CG", "跳过开场CG", defaultValue: true, "跳过游戏启动进入主菜单前、以及新世界生成进入游戏时播放的那段开场动画（CinematicsManager 的 Intro 视频）。改动后重启游戏生效。");

            /* 屏蔽作弊识别（成就/作弊判定）：见配置文件里的说明 */
            BypassCheatChecks = BindUnsynced("13 - 成就与作弊识别", "屏蔽作弊识别", defaultValue: true, "关闭游戏的作弊识别：装了 mod 不再影响成就；角色用过控制台作弊、背包里有作弊物品、世界修正被判为作弊、游戏被标记为装了 mod，这四项都不再阻断成就的统计与解锁，成就界面也不再显示作弊提示，角色存档里的「用过作弊」记录（stats/texts 面板的 Cheater!）会被一并抹掉；捡到/买进作弊物品时的提示不再弹出，控制台作弊命令也不再要求先输入 confirmcheats。关闭后恢复原版判定。");

            // Each section number in these keys orders the groups in the .cfg and in configuration
            // managers. Sections are bound in order, with some numbers missing here because other
            // classes bind those sections through BindConfig.
            MultiChestEnabled = BindSynced("14 - 多人箱子", "启用多人同时用箱子", defaultValue: true, "多名玩家可以同时打开并使用同一个箱子。箱子的所有权保持在最先打开的玩家身上，其他玩家通过请求由持有者代为存取。关闭后恢复原版：同一时刻只能有一名玩家使用同一个箱子。");

            /* 快速存取：入库 / 回补 / 整理 */
            QuickStackEnabled = BindSynced("15 - 快速存取", "启用快速入库", defaultValue: true, "把背包里「当前箱子/附近容器中已经存在」的同名堆叠物品塞回容器（只塞容器里已有的种类，不会乱塞新东西）。关闭后快捷键与面板按钮都不生效。");
            RestockEnabled = BindSynced("15 - 快速存取", "启用快速回补", defaultValue: true, "把背包里没装满的物品，按容器里的存量补齐（同名同品质，从容器搬到背包；是否只限弹药与消耗品见下一项）。关闭后快捷键与面板按钮都不生效，「保留数量」也补不起来。");
            SortEnabled = BindSynced("15 - 快速存取", "启用整理", defaultValue: true, "按指定依据排序。开着箱子时整理箱子内容；没开箱子时整理玩家背包（只排中间的正常行，原版快捷栏与装备行/快捷槽都不动）。");
            RestockOnlyAmmoAndConsumables = BindSynced("15 - 快速存取", "只回补弹药与消耗品", defaultValue: false, "开启后回补只处理弹药与消耗品；关闭后（默认）所有可堆叠且没装满的物品都会尝试回补。设了「保留数量」的物品也是靠回补来补足数量的，想让材料类物品的保留数量生效就要保持关闭。");
            StoreTopDown = BindSynced("15 - 快速存取", "快速入库-从箱子顶部放起", defaultValue: false, "快速入库时，物品从箱子最上面一行往下放。关闭（默认）时与原版一致：从最下面一行往上放。只影响快速入库的普通堆积；「保留数量」那一部分本来就是从顶部往下放。");
            PickupTopDown = BindSynced("15 - 快速存取", "拾取-从背包顶部放起", defaultValue: false, "捡起、购买、制作得到的物品进入背包时，从最上面一行往下放。关闭（默认）时与原版一致：从最下面一行往上放。原版快捷栏（第 0 行）与末尾的装备行/快捷槽不受影响。");
            SortTopDown = BindSynced("15 - 快速存取", "整理-从背包顶部排起", defaultValue: false, "一键整理玩家背包时，物品从最上面一行往下排。关闭（默认）时与原版一致：从最下面一行往上排。箱子本来就是从上往下排的，这一项不改变箱子的排列方向。");
            StoreRange = BindSynced("15 - 快速存取", "附近容器作用范围", defaultValue: 10f, "没有打开箱子时，快捷键与迷你按钮作用于该距离内的容器（米）。开着箱子时只针对当前箱子、不受此值影响。0 表示不作用于附近容器。", new AcceptableValueRange<float>(0f, 50f));
            // SortCriteriaEnum is stored by member name in the .cfg, so renaming a member would
            // reset saved values to the default Type.
            SortCriteria = BindSynced("15 - 快速存取", "整理依据", defaultValue: SortCriteriaEnum.Type, "整理的排序依据：Type 按物品类型，Name 按内部名称，Value 按价值，Weight 按重量。");
            KeepAmountEnabled = BindSynced("15 - 快速存取", "启用保留数量", defaultValue: true, "给物品设一个保留数量后，快速存取会尽量让背包里该物品的总数维持在这个数：快速入库只把超出的部分存进箱子，快速回补从容器补到这个数。按住「锁定物品按键」+ 右键点击物品可设置（按物品名，同名物品共用一个数），输入 0 或清空即取消。");

            /* 快速存取快捷键 */
            QuickStackKey = BindUnsynced("15 - 快速存取", "快速入库快捷键", new KeyboardShortcut(KeyCode.P), "按下后执行快速入库。");
            RestockKey = BindUnsynced("15 - 快速存取", "快速回补快捷键", new KeyboardShortcut(KeyCode.L), "按下后执行快速回补。");
            SortKey = BindUnsynced("15 - 快速存取", "整理快捷键", new KeyboardShortcut(KeyCode.O), "打开箱子或背包时按下，整理对应容器/背包。");

            /* 死亡不掉落 */
            NoDropOnDeathEnabled = BindSynced("16 - 死亡不掉落", "启用死亡不掉落", defaultValue: false, "死亡时物品留在背包里，不生成墓碑（等同原版世界修正「死亡保留物品」）。关闭后恢复原版：死亡时脱下装备并掉落墓碑。");
            MinDeathPenaltyEnabled = BindSynced("16 - 死亡不掉落", "最低死亡惩罚", defaultValue: false, "死亡时只保留本 mod 扩展的末尾槽位区（9 格装备行 + 8 格快捷槽）里的物品，装备行里的装备死亡后仍然穿在身上，其余背包物品仍按原版掉进墓碑。与「启用死亡不掉落」互不影响，可单独开启。");

            /* 无重力建筑 */
            NoGravityBuildEnabled = BindSynced("17 - 无重力建筑", "启用无重力建筑", defaultValue: false, "悬空或脱离支撑的建造件不会因缺少支撑而倒塌。仍然会受原版的雨淋/灰烬等侵蚀，也能被攻击拆除。关闭后恢复原版支撑判定。");

            /* 快速回家：做一个消耗品，吟唱结束后传送回床/出生点 */
            QuickReturnHomeEnabled = BindSynced("18 - 快速回家", "启用快速回家", defaultValue: true, "提供消耗品「归家符文」：使用后原地吟唱，吟唱结束消耗 1 个并传送回床/出生点（没有床就回出生点），随后进入冷却。吟唱期间会原地跳舞，移动或受到伤害都会被打断，打断不消耗符文也不进冷却。关闭后符文不再生效，已做出来的符文使用时会当作普通材料。");
            HomeRuneCarryOre = BindSynced("18 - 快速回家", "可以带矿石回家", defaultValue: true, "开启后带着矿石、金属锭等原版无法传送的物品也能使用归家符文；关闭后背包里有这类物品就禁止使用（与原版传送门一致）。");
            HomeRuneChantSeconds = BindSynced("18 - 快速回家", "吟唱秒数", defaultValue: 5f, "使用归家符文后需要原地吟唱的时间（秒）。进度条借用 HUD 上装弹/装备那根动作条显示；填 0.5 以下时那根条不会显示。", new AcceptableValueRange<float>(0f, 30f));
            HomeRuneCooldownSeconds = BindSynced("18 - 快速回家", "冷却秒数", defaultValue: 300f, "成功传送回家后的冷却时间（秒）。仅成功传送才计时：吟唱被打断、传送失败都不消耗符文，也不进冷却。这是本地计时，重登会清空。", new AcceptableValueRange<float>(0f, 3600f));
            HomeRuneMaxStackSize = BindSynced("18 - 快速回家", "堆叠上限", defaultValue: 10, "归家符文在背包里的堆叠上限，填的是「受堆叠倍率影响之前」的基础值。开启「3 - 堆叠与重量」的堆叠倍率后，符文会和其它物品一样被一起放大（基础 10 乘倍率）。", new AcceptableValueRange<int>(1, 100));
            HomeRuneItemName = BindSynced("18 - 快速回家", "物品名称", "归家符文", "符文在游戏里显示的名字。多人游戏需要所有客户端一致（本项会随服务器同步），改名字不影响已经做出来的符文，因为它们都是同一个预制体。");
            HomeRuneRecipeItem = BindSynced("18 - 快速回家", "配方材料", "GreydwarfEye", "制作符文需要的材料（填 ObjectDB 里的预制体名，默认 GreydwarfEye 灰矮人之眼，同时也是符文外观的克隆来源就是把灰矮人之眼改色得到）。填错会没有配方，并在日志里给出警告。");
            HomeRuneRecipeAmount = BindSynced("18 - 快速回家", "配方材料数量", defaultValue: 10, "制作 1 个符文需要的材料数量。", new AcceptableValueRange<int>(1, 100));
            HomeRuneStation = BindSynced("18 - 快速回家", "制作站", "piece_workbench", "在哪个制作站制作（填 ZNetScene 里的预制体名，默认 piece_workbench 工作台）。留空表示徒手制作，不需要制作站。");
            HomeRuneStationLevel = BindSynced("18 - 快速回家", "制作站等级", defaultValue: 1, "制作站的等级要求。", new AcceptableValueRange<int>(1, 5));

            /* 垃圾桶 */
            TrashCanEnabled = BindSynced("19 - 垃圾桶", "启用垃圾桶", defaultValue: true, "背包面板上显示垃圾桶按钮：鼠标拿起物品（拖动状态）时点它即可丢弃，弹窗里可拖滑条调整丢弃数量；拿着物品时直接按 Delete 键则跳过弹窗按当前拿着的数量丢弃。关闭后按钮不显示。");

            /* 掉落物浮水 */
            ItemFloatEnabled = BindSynced("20 - 掉落物浮水", "启用掉落物浮水", defaultValue: true, "掉在水里的物品不再下沉，会像船一样浮在水面上。关闭后新生成的掉落物恢复原版下沉。");

            /* 植物成长时间 */
            PlantTimerEnabled = BindUnsynced("21 - 植物成长时间", "启用植物成长时间", defaultValue: true, "鼠标悬停在自己种下的作物、树苗上时，悬浮文字里多一行「剩余 XX」，颜色随生长进度由红变绿；长够时间后显示「即将成熟」。");

            /* 建造界面调整 */
            BuildHudEnabled = BindUnsynced("22 - 工具锤界面", "启用界面调整", defaultValue: true, "调整工具锤（建造）界面的显示方式。关闭后完全恢复游戏原生界面。");
            // The default is the enum member 新版界面. BuildHudExtraHeight only applies in that mode
            // and is clamped to 0..400 pixels.
            BuildHudLayout = BindUnsynced("22 - 工具锤界面", "界面模式", defaultValue: BuildHudLayoutEnum.新版界面, "旧版界面：用回游戏里保留的老版大网格界面（构件装不下时可以滚动查看）；新版界面：保留游戏新版界面，只把面板向下加高。");
            BuildHudExtraHeight = BindUnsynced("22 - 工具锤界面", "新版面板加高", defaultValue: 70, "仅「新版界面」模式生效：新版建造面板向下加高的像素数，0 表示不改。", new AcceptableValueRange<int>(0, 400));

            /* 物品锁定 */
            ItemLockEnabled = BindSynced("23 - 物品锁定", "启用物品锁定", defaultValue: true, "把物品锁住后，它不会被快速入库、快速回补或整理动到。锁定按物品名生效：同名物品一起锁定。锁定标记显示在玩家背包格子的右上角。");
            LockItemKey = BindUnsynced("23 - 物品锁定", "锁定物品按键", new KeyboardShortcut(KeyCode.LeftAlt), "按住该键左键点击玩家背包里的物品，即可锁定/解锁该物品（按物品名，同名物品一起锁定）。与「拖动箱子面板按键」同键不冲突：拖动需要按住后移动鼠标。");

            /* 装备修理 */
            RepairAllEnabled = BindSynced("24 - 装备修理", "启用一键修理", defaultValue: true, "把原版修理按钮从「修一件」改成「一键全修」：在有修理能力的工作台界面点修理按钮，一次修好背包里当前工作台能修的全部装备。关闭后恢复原版一次修一件。");
            AutoRepairEnabled = BindSynced("24 - 装备修理", "交互工作台自动修理", defaultValue: true, "与可修理的工作台（工作台、铁匠台、黑熔炉等 m_canRepair 为真的合成站）交互打开界面时，自动修好全部可修的装备。关闭后只在点修理按钮时才修。");

            /* 时钟 */
            ClockEnabled = BindUnsynced("25 - 时钟", "启用时钟", defaultValue: true, "在 HUD 上显示游戏内时间（一天按 24 小时换算：00:00 是午夜，06:00 前后日出，18:00 前后日落）。");
            ShowClock = BindUnsynced("25 - 时钟", "显示时钟", defaultValue: true, "时钟当前是否显示，可用「时钟按键」随时切换，切换结果会自动记住。");
            ShowClockDay = BindUnsynced("25 - 时钟", "显示天数", defaultValue: true, "在时间前面显示游戏内已经过去的天数（第 N 天，从第 1 天算起）。");
            ClockToggleKey = BindUnsynced("25 - 时钟", "时钟按键", new KeyboardShortcut(KeyCode.Home), "按一下切换时钟的显示/隐藏。");
            ClockPositionX = BindUnsynced("25 - 时钟", "时钟横向位置", defaultValue: 0.5f, "时钟文字中心点的横向位置，按屏幕宽度的比例：0 是最左、0.5 是居中、1 是最右（默认居中）。在游戏里用鼠标把时钟拖到想要的位置，松手会自动写回这里。", new AcceptableValueRange<float>(0f, 1f));
            ClockPositionY = BindUnsynced("25 - 时钟", "时钟纵向位置", defaultValue: 0.04f, "时钟文字中心点的纵向位置，按屏幕高度的比例：0 是最上、1 是最下（默认贴近顶部）。", new AcceptableValueRange<float>(0f, 1f));
            ClockFontSize = BindUnsynced("25 - 时钟", "时钟字号", defaultValue: 24, "时钟文字的字号（像素）。", new AcceptableValueRange<int>(8, 72));
            ClockColor = BindUnsynced("25 - 时钟", "时钟颜色", Color.white, "时钟文字的颜色。");

            /* 加工设备容量与速率 */
            SmelterTweakEnabled = BindSynced("26 - 加工设备容量与速率", "启用容量与速率调整", defaultValue: true, "调整熔炉、高炉、炭窑、精炼厂等所有材料加工设备的容量与加工速度，并放大蜂箱 / 鸟巢一次能攒下的蜂蜜、羽毛数量。关闭后全部维持原版。");
            SmelterCapacityMultiplier = BindSynced("26 - 加工设备容量与速率", "容量倍率", defaultValue: 2f, "设备能容纳的原料与燃料数量的倍率（例如 2 表示翻倍）；蜂箱 / 鸟巢的囤积上限（原版 4）同样按它放大。原版就「不限量」的设备不受影响。", new AcceptableValueRange<float>(1f, 50f));
            SmelterSpeedMultiplier = BindSynced("26 - 加工设备容量与速率", "速率倍率", defaultValue: 2f, "设备加工速度的倍率（例如 2 表示加工时间减半、单位时间产量翻倍）。燃料消耗速度会同步加快，每个产品消耗的燃料总量不变。蜂箱 / 鸟巢的产出周期（原版每 10 秒一份）不受影响。", new AcceptableValueRange<float>(1f, 50f));

            /* 加工产出自动收集 */
            AutoCollectOutput = BindSynced("27 - 加工产出自动收集", "产物自动收进附近箱子", defaultValue: false, "熔炉、高炉、炭窑、精炼厂等设备加工出的产物直接放进附近的箱子，不再掉在地上。附近没有箱子或箱子放不下时照旧掉在地上。作用范围为下面的「自动进箱子范围」。默认关闭，需要时再打开。");
            OutputCollectRange = BindSynced("27 - 加工产出自动收集", "自动进箱子范围", defaultValue: 100f, "加工产物、烹饪站熟食自动收进箱子时，从设备多远的距离内找箱子（米）。与「2 - 便捷拉取工艺」里的拉取范围、加工设备拉取范围互不影响。下面的「箱子自动拾取地面物品」也按这个范围找掉在地上的物品。", new AcceptableValueRange<float>(1f, 200f));
            BeehiveAutoPop = BindSynced("27 - 加工产出自动收集", "蜂箱与鸟巢自动取出", defaultValue: false, "玩家走到蜂箱 / 鸟巢附近（自动进箱子范围）时，把攒着的蜂蜜、羽毛立刻取出来，不必一个个手动点取。取出的东西先尝试放进附近的箱子（受容器白名单限制），附近没有收得下的箱子时照原版弹到地上。鸟巢（Birds' Nest，产出羽毛）用的是和蜂箱同一个组件，所以这一项一并管上。默认关闭，需要时再打开。");
            ContainerPickup = BindSynced("27 - 加工产出自动收集", "箱子自动拾取地面物品", defaultValue: false, "定期把「自动进箱子范围」内、掉在地上的物品捡进箱子。只有箱子里**已经有同种物品**时才捡（没装过石头的地窖不会被石头填满），整堆放不下就留在地上、箱子腾出空位后才会被捡走。这是总闸，打开之后还要在游戏里对准箱子按开关键（就是加工设备那个自动补充键，箱子悬浮文字里有提示）才能真正开始拾取；那个开关记在世界里、全服共用一份，所有箱子状态一致，谁按都是全世界一起开关，并随存档保留。拾取时掉在地上的物品会飞向箱子（纯视觉，物品其实在飞之前就已经进箱了）。默认关闭，需要时再打开。");
            OutputChestKey = BindUnsynced("27 - 加工产出自动收集", "指示产出箱快捷键", new KeyboardShortcut(KeyCode.I), "准星对准熔炉/高炉/炭窑这类加工设备时按下，把最近收走这台设备产物的箱子指给你看：那口箱子自身亮起青绿色光、一闪一闪呼吸（10 秒后自动消失），同时屏幕上报出它相对你的方位与距离。收集范围没有变，这里只是让你看得见产物去了哪口箱子；这台设备还没有收过产物、或那口箱子已经被拆掉时会提示一声。默认 I。");

            /* 加工设备自动补充 */
            AutoRefillEnabled = BindSynced("28 - 加工设备自动补充", "启用自动补充", defaultValue: false, "加工设备与火堆/火炬自动补充原料/燃料功能的总开关。关闭后所有设备都不自动补料，悬停提示里也不再显示自动补充项、开关键失效。具体哪台设备开启仍由设备上的快捷键逐台控制。默认关闭，需要时再打开。");
            // The threshold is a percentage from 10 to 100. With 50, a device whose queue holds 4
            // of a capacity of 10 is below 50% and is filled to 10, while one holding 6 is left
            // alone.
            AutoRefillThreshold = BindSynced("28 - 加工设备自动补充", "补料水位（占上限的百分比）", defaultValue: 50, "设备原料队列或燃料的剩余量掉到上限的这个百分比以下时，才一次性补满。调高补得更勤（100 = 一有缺口就补满，等同于旧行为），调低更省，但设得过低会让设备出现等料停顿。", new AcceptableValueRange<int>(10, 100));

            /* 连锁挖矿：挖中矿脉时整片矿脉一起吃伤害（只对镐子生效）*/
            ChainMineEnabled = BindSynced("29 - 连锁挖矿", "启用连锁挖矿", defaultValue: false,
                "用镐子挖中矿脉时，整片矿脉（同一个矿脉实体的所有块）都会受到这一击的伤害，不必一块一块敲。只对镐子生效，等级不够的矿脉不会被连锁。默认关闭，需要时再打开。");
            ChainMinePlainRock = BindSynced("29 - 连锁挖矿", "普通岩石也连锁", defaultValue: false,
                "普通岩石（MineRock，不是矿脉）也整片吃伤害。默认关闭：矿脉走的是另一套组件，若发现挖矿脉没有连锁效果，可以打开这一项试试。");
            ChainMineDamagePercent = BindSynced("29 - 连锁挖矿", "连锁伤害比例（百分比）", defaultValue: 50,
                "连锁到其它矿块时，这一击的伤害按这个百分比结算（命中的那一块不受影响，照旧由原版全额结算）。100 = 整片矿脉吃全额伤害；默认 50 让其余矿块吃半伤，矿脉碎得慢一些、不至于一镐带走一大片。", new AcceptableValueRange<int>(1, 100));

            /* 技能经验倍率 + 死亡技能损失倍率 */
            SkillTweakEnabled = BindSynced("30 - 技能经验与死亡损失",
                "启用调整", defaultValue: false, "技能经验获取倍率与死亡技能损失倍率的总开关。默认关闭。");
            SkillGainMultiplier = BindSynced("30 - 技能经验与死亡损失",
                "技能经验倍率", defaultValue: 1f,
                "所有技能经验的获取倍率（1 = 原版）。调大练技能更快，调 0 则完全不再涨技能。",
                new AcceptableValueRange<float>(0f, 10f));
            SkillDeathLossMultiplier = BindSynced("30 - 技能经验与死亡损失",
                "死亡技能损失倍率", defaultValue: 1f,
                "死亡时技能损失量的倍率（1 = 原版，原版每项技能掉 25%×世界死亡惩罚；0 = 死亡不掉技能）。世界设定的死亡惩罚档位仍然生效，这里是在它之上再乘一层。",
                new AcceptableValueRange<float>(0f, 5f));

            /* 物品回收：垃圾桶丢弃目标时按制作配方材料回收 */
            RecycleEnabled = BindSynced("31 - 物品回收",
                "启用物品回收", defaultValue: false,
                "通过垃圾桶丢弃物品时，按该物品制作配方的材料按比例返还（回到背包，放不下则掉在脚下）。依赖「19 - 垃圾桶 / 启用垃圾桶」也开着，因为入口就是背包面板上的那个垃圾桶按钮。默认关闭：关闭时垃圾桶就是纯销毁。只回收非材料类、非食物类物品（武器、护甲、工具、弹药等），材料与食物本身不参与回收；没有配方的物品没有材料可返还，照旧丢弃。");
            RecycleRatio = BindSynced("31 - 物品回收",
                "回收比例（百分比）", defaultValue: 50,
                "返还材料占原配方材料的百分比。50 = 返还一半；100 = 造什么拆什么，材料原样回来。材料数量按「配方一次产出几个」摊到每个物品上再乘比例。",
                new AcceptableValueRange<int>(1, 100));
            RecycleRoundUp = BindSynced("31 - 物品回收",
                "不足1的材料补为1", defaultValue: true,
                "按比例算出来不足 1 个的材料怎么处理：开启 = 至少给 1 个（拆一件也能拿回一点），关闭 = 一个都不给（严格按比例，只有算够整数才给）。注意：只有一次丢掉的数量够一整份配方产出时才补（例如配方一次产出 20 支箭，就得一次丢够 20 支）；否则把一批拆成多次逐个丢，每次的零头都会被补成 1，等于凭空刷材料。");

            /* 熟食自动取出 */
            CookedFoodAutoTake = BindSynced("32 - 熟食自动取出",
                "启用熟食自动取出", defaultValue: false,
                "烹饪站（灶台、篝火架等所有能烤东西的设备）上的食物烤熟后自动取走，不必一个个手动点取，也不会因为放在灶上不管而烤糊。成品去向见下一项。默认关闭，需要时再打开。");
            CookedFoodTarget = BindSynced("32 - 熟食自动取出",
                "成品去向", defaultValue: CookedFoodTargetEnum.弹到地面,
                "烤好的成品取走后放到哪里：弹到地面 = 与原版手动取出一样，朝玩家方向弹出来；放进背包 = 直接进玩家背包；送进附近箱子 = 放进拉取距离内、收得下它的容器（受容器白名单限制，别人正在用的箱子不算）。放进背包与送进附近箱子在放不下时都会退回弹到地面。");
            CookedFoodTargetKey = BindUnsynced("32 - 熟食自动取出", "切换熟食去向快捷键",
                new KeyboardShortcut(KeyCode.N),
                "准星对准烹饪站（灶台、篝火架等所有能烤东西的设备）时按下，在「弹到地面 / 放进背包 / 送进附近箱子」之间循环切换成品去向，切换结果会显示在设备的浮动文字末行。只在本次游戏内有效，重启后回到「成品去向」配置的值。默认与「2 - 便捷拉取工艺 / 切换熔炼原料快捷键」是同一个键（N）：准星同一时刻只有一个目标，两者各自只认自己的设备，不会互相干扰。");

            // This receives the plugin instance so it can bind its own section with the same
            // helpers. It sits between sections 32 and 34 so the file keeps its numbering order.
            CompanionTeleport.BindConfig(this);

            /* 清理掉落物 */
            ItemCleanupEnabled = BindSynced("34 - 清理掉落物", "启用清理掉落物", defaultValue: false,
                "把原版「掉落物满 1 小时自动销毁」的等待时间改成下面配置的分钟数，用来收拾野外长期堆积的掉落物（例如批量砍树、挖矿留下的碎料）。自动清理的判定完全沿用原版：基地范围内的、玩家 25 米内的、泡在焦油里的、以及被摆成建筑部件的掉落物都不会被清理（快捷键触发的立刻清理另有两处放宽，见下）。默认关闭，需要时再打开。");
            ItemCleanupMinutes = BindSynced("34 - 清理掉落物", "掉落物存活时间", defaultValue: 10f,
                "掉落物在野外放置多久之后允许被自动清理（分钟）。原版是 60 分钟，本项默认 10 分钟，想留久一点往上调（上限 1440 = 1 天）。只管每 10 秒那趟自动清理，不影响「立刻清理快捷键」——手动按下去就是立刻清，不看这个时间。",
                new AcceptableValueRange<float>(1f, 1440f));
            ItemCleanupKey = BindUnsynced("34 - 清理掉落物", "立刻清理快捷键", new KeyboardShortcut(KeyCode.Delete, KeyCode.LeftAlt),
                "按一次立刻对全世界的掉落物跑一遍清理判定，够条件的当场销毁，并提示这次清掉了几件，不用再等原版每 10 秒的检查。判定沿用原版，但为让手动触发有意义做了两处放宽：不看存活时间（按下就是现在清），你身边 3 米以外的掉落物即可清掉（原版自动清理保护 25 米）。基地范围内、泡在焦油里、已摆成建筑部件的掉落物依旧一律不动。默认 Alt+Delete（单独 Delete 是垃圾桶的丢弃键）。");

            /* 食物与增益时长 */
            DurationEnabled = BindSynced("35 - 食物与增益时长", "启用食物与增益时长", defaultValue: false,
                "整个板块的总开关。打开后按「加成模式」决定加成从哪来，并可用下面的「食物属性增强」。关闭时食物时长、boss 技能时长、蜜酒时长、食物属性全都与原版一致。默认关闭。");
            DurationMode = BindSynced("35 - 食物与增益时长", "加成模式", defaultValue: DurationModeEnum.直接配置,
                "加成的来源，时长与食物属性都按它二选一（不会叠加）。直接配置：直接用下面那几个倍率，由你手动定值。联动控制：改成跟游戏内进度走——食物（时长与属性）看「厨艺（烹饪技能）+ 舒适度」，boss 技能看「已击败的 Boss 数」；带「直接配置-」前缀那几项在该模式下不生效。（蜜酒两种模式一样，只看它自己的白名单与倍率——它没有对应的联动来源。）");
            FoodDurationMultiplier = BindSynced("35 - 食物与增益时长", "直接配置-食物时间倍率", defaultValue: 1f,
                "食物能吃多久的倍率。2 = 10 分钟的食物变成 20 分钟；1 = 原版。做法是复用原版自己的「食物消耗速率」（世界修饰符 foodrate 用的同一个值）：速率 ÷N 就是时长 ×N，HUD 上的剩余时间会自动跟着换算，存档里的食物计时也不用动。这是全局的，所有食物一起变。",
                new AcceptableValueRange<float>(1f, 10f));
            GuardianPowerDurationMultiplier = BindSynced("35 - 食物与增益时长", "直接配置-守卫之力时长倍率", defaultValue: 1f,
                "boss 技能（守卫之力：赤蹄、古树、骨团、风母、焰魔、女王等 8 种）持续时间的倍率。2 = 效果持续两倍时间；1 = 原版。只改持续时间，不动冷却。",
                new AcceptableValueRange<float>(1f, 10f));
            MeadDurationMultiplier = BindSynced("35 - 食物与增益时长", "直接配置-蜜酒时长倍率", defaultValue: 1f,
                "下面白名单里那些效果持续时间的倍率。1 = 原版（不改）。",
                new AcceptableValueRange<float>(1f, 10f));
            MeadDurationWhitelist = BindSynced("35 - 食物与增益时长", "直接配置-蜜酒时长白名单", defaultValue: "",
                "要延长持续时间的效果，逗号分隔，可以写效果名或分类名（忽略大小写与空格）。留空 = 不延长任何效果。只填正面效果，别把中毒、湿身、冰冻这类负面效果写进来，否则它们也会一起变长。不知道效果名时：打开「1 - 通用 / 输出调试日志」，喝一瓶蜜酒，日志里会打印它带来的效果名。");
            FoodValueMultiplier = BindSynced("35 - 食物与增益时长", "直接配置-食物属性倍率", defaultValue: 1.5f,
                "食物提供的血量 / 耐力 / Eitr 倍率。1.5 = 原版食物给 40 血则给 60 血；1 = 原版。只在「加成模式 = 直接配置」时生效（联动控制模式下属性改由厨艺与舒适度加成，见下面两项）。",
                new AcceptableValueRange<float>(1f, 5f));
            CookingDurationBonus = BindSynced("35 - 食物与增益时长", "联动控制-厨艺时长加成", defaultValue: 0f,
                "联动模式下，吃饭时长按烹饪技能等级加成：满级（100 级）额外 ×(1 + 本值)。0 = 关闭，建议 0.5（满级 +50%）。烹饪技能由原版烹饪站提升（放料 +0.4、取菜 +0.6），原版本来就拿它决定「做的饭更多」，这里只是延伸成「也更耐吃」。",
                new AcceptableValueRange<float>(0f, 2f));
            ComfortDurationBonus = BindSynced("35 - 食物与增益时长", "联动控制-舒适度时长加成", defaultValue: 0f,
                "联动模式下，吃饭时长按当前舒适度加成：每 1 点舒适度加本值的时长。0 = 关闭，建议 0.02（舒适度 20 的家 = +40%）。舒适度就是原版 Rested 用的那个数，只有在基地/火边才有值，所以这一项等于「在火边好好吃一顿」。",
                new AcceptableValueRange<float>(0f, 0.1f));
            BossProgressDurationBonus = BindSynced("35 - 食物与增益时长", "联动控制-Boss进度时长加成", defaultValue: 0f,
                "联动模式下，守卫之力时长按已击败的 Boss 数加成：每击败 1 个额外 ×(1 + 本值)。0 = 关闭，建议 0.1（5 个全打完 = +50%）。可数的是原版全局键里的 5 个老 Boss（赤蹄、古树、骨团、风母、焰魔；9.9 的新 Boss 不在这个枚举里）。",
                new AcceptableValueRange<float>(0f, 1f));
            CookingValueBonus = BindSynced("35 - 食物与增益时长", "联动控制-厨艺属性加成", defaultValue: 0f,
                "联动模式下，食物属性（血量 / 耐力 / Eitr）按烹饪技能等级加成：满级（100 级）额外 ×(1 + 本值)。0 = 关闭，建议 0.5（满级 +50%）。与上面的「厨艺时长加成」是两条独立的线：这条只管属性数值，那条只管能吃多久。",
                new AcceptableValueRange<float>(0f, 2f));
            ComfortValueBonus = BindSynced("35 - 食物与增益时长", "联动控制-舒适度属性加成", defaultValue: 0f,
                "联动模式下，食物属性（血量 / 耐力 / Eitr）按当前舒适度加成：每 1 点舒适度加本值。0 = 关闭，建议 0.02（舒适度 20 的家 = +40%）。与「舒适度时长加成」同样是两条独立的线。",
                new AcceptableValueRange<float>(0f, 0.1f));
            FoodValueBonusEnabled = BindSynced("35 - 食物与增益时长", "启用食物属性增强", defaultValue: false,
                "提高食物给的属性数值（血量 / 耐力 / Eitr 上限），按当前「加成模式」决定的那套参数放大。只放大「食物提供的那部分」，玩家自身的基础值不动。默认关闭。（不含食物回血：原版回血是按食物剩余份数每 10 秒结算的，不在这个倍率的范围内。）");
            FoodNoDecay = BindSynced("35 - 食物与增益时长", "食物效果不随时间衰减", defaultValue: false,
                "开启后，食物在有效期内始终提供满值属性，不再随剩余时间下降（食物到时间仍会正常消失，只是效果不再缩水）。关闭（默认）时与原版一致：越接近结束，提供的属性越低。需先开启上面的「启用食物与增益时长」。");

            // These three also bind their own sections through this instance. DemisterBoost does
            // the same after section 40.
            FishingBoost.BindConfig(this);
            ChatItemLink.BindConfig(this);
            VendorFinder.BindConfig(this);

            /* 立刻掉落战利品 */
            LootNowEnabled = BindSynced("39 - 立刻掉落战利品", "启用立刻掉落", defaultValue: true, "击杀敌人时当场把战利品掉出来，不再等尸体腐烂消失。原版会给一部分怪物把掉落挂到尸体上（尸体消失时才吐东西），打开这一项后改为当场掉落，尸体上也不会再掉一次。默认开启。");

            ShipMapMarkerEnabled = BindSynced("40 - 船只地图标记", "启用船只标记", defaultValue: true, "下船之后，小地图与地图上仍然显示自己的船（用原版那个船箭头，带船头朝向）。原版只在掌舵时才画船标。上过一次船之后就算作自己的船，跟着存档记住，重进游戏也认得出。默认开启。");
            DemisterBoost.BindConfig(this);

            /* 深渊之枪牵引自己驯服的生物 */
            HarpoonTameEnabled = BindSynced("42 - 深渊之枪牵引驯服生物", "对驯服生物生效", defaultValue: true, "深渊之枪（鱼叉）打中自己驯服的生物时能正常牵引，且完全无伤害、不激怒、不受惊。按特效识别：凡是带原版 SE_Harpooned 牵引效果的鱼叉（含同类 mod 鱼叉）都生效；别的武器打驯服生物照旧有伤害。默认开启。");

            /* 箱子拾取飞行动画 */
            PickupFlyEnabled = BindUnsynced("43 - 箱子拾取飞行动画", "启用飞行动画", defaultValue: true, "箱子捡走地上的物品时，掉落的物品会飞进箱子，而不是凭空消失。飞行只是一个本地生成的**纯视觉替身**：物品在起飞前就已经真正进箱了，所以飞行途中不会被手动捡走，也不影响物品的实际位置与归属。关掉后物品直接消失（回到没有动画的样子）。只影响本机看到的画面，多人各看各的。");
            PickupFlyDuration = BindUnsynced("43 - 箱子拾取飞行动画", "飞行时长", defaultValue: 0.9f, "飞行动画从掉落点到箱子所花的时间，单位秒。调大 = 飞得更慢、看得更清楚，调小 = 更干脆（默认 0.9 秒）。", new AcceptableValueRange<float>(0.1f, 5f));

            /*
             * 从磁盘读取本 mod 的 yaml 配置，没有则写出默认文件。
             */
            System.IO.Directory.CreateDirectory(YamlFolder);
            if (!System.IO.File.Exists(YamlPath))
            {
                WriteDefaultYaml();
            }
            // The handler is subscribed before the first AssignLocalValue, so the text read from
            // disk is parsed through the same path a server update would take.
            ContainerData.ValueChanged += OnContainerDataChanged;
            ContainerData.AssignLocalValue(System.IO.File.ReadAllText(YamlPath));

            /* SeneaL UI 兼容：探测到它就自动让出冲突板块 */
            SeneaLCompat.Detect(Log, SeneaLCompat.AutoYieldEnabled);

            /* SeneaL 兼容补丁 */
            SeneaLCompat.ApplyPatches(Harmony, Assembly.GetExecutingAssembly());

            /* EpicLoot 兼容：装了 EpicLoot 时让许愿骨/祛雾灯/戒指专属槽的附魔生效 */
            EpicLootCompatPatch.ApplyWhenLoaded();

            // Watchers start only after all entries are bound and the yaml is loaded. The one
            // Config.Save writes every new default in a single pass, and the previous save-on-set
            // setting is restored afterwards.
            SetupWatchers();
            Config.Save();
            if (saveOnConfigSetPrev) Config.SaveOnConfigSet = true;
        }

        /// <summary>玩家操作</summary>
        private void Update()
        {
            // These per-frame updates run before any player or input checks, so they keep ticking
            // even when there is no local player or the player is typing in a field.
            Clock.UpdateLocal();
            HomeRune.UpdateLocal();  /* 归家符文 */
            VendorFinder.UpdateLocal();
            DemisterBoost.UpdateLocal();
            BoatBoost.UpdateLocal();     /* 船只加速 */
            PanelDrag.UpdateLocal();   /* 箱子面板拖动 */
            GroundCollect.UpdateLocal();   /* 箱子自动拾取 */
            QuickSlots.EnsureBar();

            /* 持续压制作弊识别 */
            if (ModEnabled.Value && BypassCheatChecks.Value && Game.instance != null)
                Game.instance.GetPlayerProfile().m_usedCheats = false;

            // The hotkeys below only run for an existing local player. The PlayerTakeInput call
            // goes through reflection and returns a boxed bool, which is false while a text field
            // or menu takes input.
            Player player = Player.m_localPlayer;
            if (!player) return;

            /* 只响应本机自己的玩家，且不在 GUI 输入框中操作时才触发 */
            if (!(bool)Access.PlayerTakeInput.Invoke(player, null)) return;

            // By default both this key and CookedFoodTargetKey are N. When the two keys are equal
            // and the crosshair is on a cooking station, only the ingredient cycle runs. Over any
            // other target, both calls still run on the same press.
            if (KeyboardExtensions.IsKeyDown(IngredientCycleKey.Value))
                PullUtil.CycleIngredient(player);
            /* 两个键相同、且准星对准烹饪站时让位给切换食材 */
            if (KeyboardExtensions.IsKeyDown(CookedFoodTargetKey.Value) &&
                !(IngredientCycleKey.Value.Equals(CookedFoodTargetKey.Value)
                  && PullUtil.HoveringCookingStation(player)))
                CookedFood.CycleTarget(player);
            // The return after toggling auto-refill skips every check below for this frame. A
            // press that also matches the output-chest, cleanup or prevent-pulling keys in the
            // same frame is ignored.
            if (KeyboardExtensions.IsKeyDown(AutoRefillKey.Value))
            {
                PullUtil.ToggleAutoRefill(player);
                return;
            }
            if (KeyboardExtensions.IsKeyDown(OutputChestKey.Value))
                PullUtil.ShowOutputChest(player);

            // The cleanup key always answers with a top-left message. It reports the disabled
            // section when the switch is off, or the count returned by ItemCleanup.CleanAll, for
            // example "已清理 12 件掉落物".
            if (KeyboardExtensions.IsKeyDown(ItemCleanupKey.Value))
            {
                if (!ItemCleanupEnabled.Value)
                {
                    player.Message(MessageHud.MessageType.TopLeft, "清理掉落物未启用（配置段 34）");
                }
                else
                {
                    int n = ItemCleanup.CleanAll();
                    player.Message(MessageHud.MessageType.TopLeft, $"已清理 {n} 件掉落物");
                }
            }

            // TogglePulling returns the new state. True means pulling from containers is allowed
            // again, and the message text is picked from that value.
            if (KeyboardExtensions.IsKeyDown(PreventPullingShortcut.Value))
            {
                bool on = PullUtil.TogglePulling(player);
                player.Message(MessageHud.MessageType.TopLeft, on ? "已允许从容器拉取材料" : "已禁止从容器拉取材料");
            }
        }

        /// <summary>时钟绘制</summary>
        private void OnGUI()
        {
            // OnGUI can run several times per frame, once per GUI event, so Clock.Draw is called
            // for each of them.
            Clock.Draw();
        }

        private void OnDestroy()
        {
            // The null-conditional calls cover the case where Awake stopped before SetupWatchers
            // created the watchers.
            _configWatcher?.Dispose(); _yamlWatcher?.Dispose();
        }

        /// <summary>
        /// 用嵌入的示例文件写出默认的 `SolviZoPlugin.YamlPath`
        /// </summary>
        private static void WriteDefaultYaml()
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("lanbefen_BianJieGongYi.Example.yml")!;
            // When the embedded resource is not found, an error is logged and no file is written.
            if (stream == null)
            {
                Log.LogError($"未找到嵌入资源 lanbefen_BianJieGongYi.Example.yml，跳过默认配置生成。");
                return;
            }
            using StreamReader reader = new StreamReader(stream);
            // The whole example text is read into memory and written in one call, replacing any
            // file at YamlPath.
            System.IO.File.WriteAllText(YamlPath, reader.ReadToEnd());
        }

        /// <summary>
        /// 绑定一个随服务器同步的配置项
        /// </summary>
        /// <param name="section">配置类别</param>
        /// <param name="key">配置名称</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="description">配置描述</param>
        /// <returns>配置项</returns>
        internal ConfigEntry<T> BindSynced<T>(string section, string key, T defaultValue, string description)
        {
            // Returns the BepInEx entry after registering it with ConfigSync as synchronized.
            // Connected clients then take the server's value, subject to the locking entry bound
            // in Awake.
            ConfigEntry<T> result = Config.Bind(section, key, defaultValue, description + " [服务器同步]");
            ConfigSync.AddConfigEntry(result).SynchronizedConfig = true;
            return result;
        }

        /// <summary>
        /// 绑定一个随服务器同步、带取值范围的配置项
        /// </summary>
        /// <param name="section">配置类别</param>
        /// <param name="key">配置名称</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="description">配置描述</param>
        /// <param name="acceptableValues">配置值的限定条件</param>
        /// <returns>配置项</returns>
        internal ConfigEntry<T> BindSynced<T>(string section, string key, T defaultValue, string description, AcceptableValueBase acceptableValues)
        {
            // The overload with a range wraps the text in a ConfigDescription so BepInEx enforces
            // the AcceptableValueBase. It otherwise does the same as the overload above.
            var result = Config.Bind(section, key, defaultValue, new ConfigDescription(description + " [服务器同步]", acceptableValues));
            ConfigSync.AddConfigEntry(result).SynchronizedConfig = true;
            return result;
        }

        internal ConfigEntry<T> BindUnsynced<T>(string section, string key, T defaultValue, string description)
        {
            // Local entries are still added to ConfigSync, with SynchronizedConfig false, so the
            // server never overrides them.
            var result = Config.Bind(section, key, defaultValue, description + " [本地]");
            ConfigSync.AddConfigEntry(result).SynchronizedConfig = false;
            return result;
        }

        internal ConfigEntry<T> BindUnsynced<T>(string section, string key, T defaultValue, string description, AcceptableValueBase acceptableValues)
        {
            // Same as the range-taking synced overload, but the entry is marked local and tagged "
            // [本地]".
            var result = Config.Bind(section, key, defaultValue, new ConfigDescription(description + " [本地]", acceptableValues));
            ConfigSync.AddConfigEntry(result).SynchronizedConfig = false;
            return result;
        }

        /// <summary>
        /// Both watchers use BepInEx's ThreadingHelper.SynchronizingObject, so their events are
        /// raised on Unity's main thread. Changed, Created and Renamed all go to the same reload
        /// handler, which covers editors that save by writing a temporary file and renaming it.
        /// </summary>
        private void SetupWatchers()
        {
            /*
             * 监听配置文件与 yaml，外部修改后无需重启游戏即可生效。
             */
            _configWatcher = new FileSystemWatcher(Paths.ConfigPath, ConfigFileName)
            {
                IncludeSubdirectories = true,
                SynchronizingObject = ThreadingHelper.SynchronizingObject,
                EnableRaisingEvents = true
            };
            // One save often raises several of these events in a row. The one-second throttle in
            // ReloadConfig collapses them into a single reload.
            _configWatcher.Changed += ReloadConfig;
            _configWatcher.Created += ReloadConfig;
            _configWatcher.Renamed += ReloadConfig;

            // The yaml watcher looks only at the single file name in YamlFolder and does not
            // include subdirectories.
            _yamlWatcher = new FileSystemWatcher(YamlFolder, YamlFileName)
            {
                IncludeSubdirectories = false,
                SynchronizingObject = ThreadingHelper.SynchronizingObject,
                EnableRaisingEvents = true
            };
            _yamlWatcher.Changed += ReloadYaml;
            _yamlWatcher.Created += ReloadYaml;
            _yamlWatcher.Renamed += ReloadYaml;
        }

        /// <summary>
        /// Declared as nullable because they are only created in SetupWatchers and may still be
        /// null in OnDestroy.
        /// </summary>
        private FileSystemWatcher? _configWatcher, _yamlWatcher;

        private void ReloadConfig(object sender, FileSystemEventArgs e)
        {
            /* 1 秒内只触发一次，避免频繁触发 */
            DateTime now = DateTime.Now;
            // Events closer than one second to the last completed reload are dropped. With a
            // reload at 0.0s, events at 0.3s and 0.9s do nothing and one at 1.2s reloads again.
            if (now.Ticks - _lastConfigReload.Ticks < TimeSpan.TicksPerSecond) return;

            lock (_reloadLock)
            {
                // A missing file returns without updating the timestamp, so the next event is not
                // throttled and tries again at once.
                if (!System.IO.File.Exists(ConfigFileFullPath))
                {
                    Log.LogWarning($"配置文件不存在，跳过重载。");
                    return;
                }

                /* 锁保证同一时间只有一次重载 */
                bool saveOnConfigSetPrev = Config.SaveOnConfigSet;
                // Reload assigns every entry and raises SettingChanged. With SaveOnConfigSet on,
                // those assignments could write the file back and set off this watcher again.
                Config.SaveOnConfigSet = false;     /* 这里只读文件内容，不写回 */
                Config.Reload();
                Config.SaveOnConfigSet = saveOnConfigSetPrev;

                Log.LogInfo($"配置重载完成。");
            }
            // The timestamp is set after the lock is released and only on a completed reload. The
            // one-second window is measured from when that reload began.
            _lastConfigReload = now;
        }

        private void ReloadYaml(object sender, FileSystemEventArgs e)
        {
            DateTime now = DateTime.Now;
            // The yaml has its own timestamp and lock, so a .cfg reload a moment earlier does not
            // suppress a yaml reload.
            if (now.Ticks - _lastYamlReload.Ticks < TimeSpan.TicksPerSecond) return;

            lock (_yamlReloadLock)
            {
                if (!System.IO.File.Exists(YamlPath))
                {
                    Log.LogWarning($"yaml 配置文件不存在，跳过重载。");
                    return;
                }
                // Reloading only reassigns the synced value, and parsing happens in
                // OnContainerDataChanged when the value changes. The same text set again may not
                // raise the handler.
                ContainerData.AssignLocalValue(System.IO.File.ReadAllText(YamlPath));
                Log.LogInfo($"yaml 配置重载完成。");
            }
            _lastYamlReload = now;
        }

        /// <summary>
        /// 服务器同步（或本机监听 yaml）一收到内容就重解析一次。
        /// 解析失败时只在日志里写一行，其余功能照常可用。
        /// </summary>
        private static void OnContainerDataChanged()
        {
            try
            {
                // ParseGroups runs only if ReadYaml returned without throwing. A yaml error
                // therefore skips both steps and logs one line instead of stopping the plugin.
                YamlUtils.ReadYaml(ContainerData.Value);
                YamlUtils.ParseGroups();
            }
            catch (Exception ex)
            {
                // The message names the file and includes the exception text.
                Log.LogError($"解析 {YamlFileName} 失败，本次改动已忽略（其余功能照常可用）。请检查缩进与拼写：{ex.Message}");
            }
        }
    }
}
