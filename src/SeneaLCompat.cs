/*
 * Checks BepInEx's chainloader for the plugin whose GUID is SenealGuid. When that plugin is
 * present and the auto-yield setting is on, the patch classes listed in YieldedPatchClasses are
 * not applied, and Suppress returns true so runtime code stops writing to the shared inventory UI.
 * Detect must run before ApplyPatches, because ApplyPatches reads the Detected flag and
 * AutoYieldEnabled entry that Detect sets. LateCheck can later set Detected to true; after that
 * only Suppress and ShouldYieldPatch callers change behaviour, and patches already applied stay.
 * Each yielded feature name is logged once, kept in _yielded, and listed in the final summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace SolviZo
{
    // SeneaL UI（seneaL.valheim.ui）同样接管背包界面与网格输入。两个 mod 同时改写时，
    // 物品位置可能错乱、操作可能重复执行。
    // 为避免数据损坏，检测到 SeneaL UI 时，本 mod 自动"让出"与它冲突的板块：不挂载相应的
    // 补丁，视同关闭对应功能，以 SeneaL 为主。未涉及界面的功能照常工作。
    // 自动让出由配置「SeneaL兼容」控制；关掉它则两边同时启用，风险自负。
    // 运行中才发现 SeneaL UI 时只能立即停用冲突板块的数据改写，已经挂上的 Harmony 补丁
    // 无法安全摘除，需要重启游戏。
    internal static class SeneaLCompat
    {
        private const string SenealGuid = "seneaL.valheim.ui";
        private const string SenealName = "SeneaL UI";

        private static ManualLogSource _log;
        /// <summary>
        /// Feature names already yielded, in first-seen order; Suppress adds each distinct string
        /// once, and YieldedList joins them for log lines.
        /// </summary>
        private static readonly List<string> _yielded = new List<string>();
        /// <summary>
        /// Stays null until Detect runs, and every check treats null as off, so nothing is yielded
        /// before Detect.
        /// </summary>
        internal static ConfigEntry<bool> AutoYieldEnabled;
        /// <summary>
        /// Makes LateCheck probe the chainloader at most once per session, even if it is called
        /// repeatedly.
        /// </summary>
        private static bool _lateChecked;

        internal static bool Detected { get; private set; }

        internal static string YieldedList => string.Join("、", _yielded);
        internal static int YieldedCount => _yielded.Count;

        // 功能名（让出日志里出现的那套名字）
        internal static class Features
        {
            internal const string Backpack = "背包扩容";
            internal const string EquipRow = "装备行";
            internal const string QuickSlot = "快捷槽";
            internal const string ItemLock = "物品锁定";
            internal const string MassAction = "批量操作";
            internal const string QuickStoreUi = "快速存取界面按钮";
            internal const string Trash = "垃圾桶";
            internal const string BuildHudOld = "工具锤旧版界面";
            internal const string MultiChest = "多人箱子";
            internal const string MultiChestPreview = "多人箱子的网格预览";
        }

        /// <summary>
        /// Returns true only when the plugin was detected and auto-yield is on. Strings are
        /// compared exactly, so Features constants and the longer descriptions from
        /// YieldedPatchClasses count as separate entries. The first call for a name records and
        /// logs it, and later calls return true silently. For example, calling
        /// Suppress(Features.Trash) twice logs once and returns true both times.
        /// </summary>
        internal static bool Suppress(string feature)
        {
            if (!Detected || AutoYieldEnabled == null || !AutoYieldEnabled.Value) return false;
            if (!_yielded.Contains(feature))
            {
                _yielded.Add(feature);
                _log?.LogInfo($"[SeneaL 兼容] 让出「{feature}」：由 SeneaL UI 接管该界面/输入，本 mod 不再介入。");
            }

            return true;
        }

        internal static void Detect(ManualLogSource log, ConfigEntry<bool> autoYield)
        {
            _log = log;
            AutoYieldEnabled = autoYield;

            // Any exception while reading the plugin table is treated as not installed, so the mod
            // falls back to patching everything.
            try
            {
                Detected = Chainloader.PluginInfos != null && Chainloader.PluginInfos.ContainsKey(SenealGuid);
            }
            catch (Exception e)
            {
                Detected = false;
                _log?.LogWarning($"[SeneaL 兼容] 检测 SeneaL UI 失败，按未安装处理：{e.Message}");
            }

            if (!Detected) return;

            // With auto-yield off, Detected stays true, but Suppress, ShouldYieldPatch and
            // ApplyPatches all read the setting as false, so nothing yields; only this warning
            // differs.
            if (AutoYieldEnabled != null && !AutoYieldEnabled.Value)
            {
                _log?.LogWarning("[SeneaL 兼容] 检测到 SeneaL UI，但「自动让出」已被关闭。两边同时接管背包界面与网格输入**可能产生错误数据**（物品位置错乱、重复执行），请自行确认风险。");
                return;
            }

            _log?.LogInfo(
                "[SeneaL 兼容] 检测到 SeneaL UI（" + SenealGuid + "）。" +
                "为避免两个 mod 同时改写背包界面与网格输入，" +
                "本 mod 将让出冲突板块，以 SeneaL 为主。" +
                "未涉及界面的功能（便捷拉取、加工设备、战斗、探索等）照常工作。");
        }

        // 需要让出的补丁类及其功能名（随上游改动维护）
        private static readonly Dictionary<string, string> YieldedPatchClasses = new Dictionary<string, string>
        {
            { "SolviZo.Patches.InventoryScrollPatch", "背包扩容（改写背包行数）" },
            { "SolviZo.Patches.ScrollRectWheelPatch", "背包扩容 的滚轮滚动" },
            { "SolviZo.Patches.InventoryGuiSlotPanelPatch", "装备行 / 快捷槽 的网格重排" },
            { "SolviZo.Patches.HudAwakeQuickSlotBarPatch", "快捷槽 的 HUD 显示条" },
            { "SolviZo.Patches.ItemLockClickPatch", "物品锁定（Alt+左键）" },
            { "SolviZo.Patches.ItemKeepAmountClickPatch", "物品锁定 / 保留数量的右键处理" },
            { "SolviZo.Patches.ItemLockMarkPatch", "物品锁定 的格子标记" },
            { "SolviZo.Patches.InventoryGridDropItemSlotPatch", "装备行 / 快捷槽 的槽位拖放（依赖原版网格格子）" },
            { "SolviZo.Patches.QuickStoreButtonPatch", "快速存取界面按钮（重排原版容器面板）" },
            { "SolviZo.Patches.TrashButtonPatch", "垃圾桶按钮（依赖原版面板节点）" },
            { "SolviZo.Patches.MassPickupPatch", "批量操作 批量采集（LeftShift，与 SeneaL 区域拾取同键）" },
            { "SolviZo.BuildHudPieceListPatch", "工具锤旧版界面（接管构件网格）" },
            { "SolviZo.BuildHudSelectedGridPatch", "工具锤旧版界面（接管构件选中判定）" },
            { "SolviZo.Patches.MultiChestUpdateContainerPatch", "多人箱子（Transpiler 改写容器刷新）" },
            { "SolviZo.Patches.MultiChestGridPreviewPatch", "多人箱子的网格预览（直写原版格子字段）" },
        };

        /// <summary>
        /// Keys are matched against Type.FullName, so a patch class that is renamed or moved to
        /// another namespace no longer matches and gets applied normally.
        /// </summary>
        internal static bool ShouldYieldPatch(string patchClassName)
        {
            return Detected && AutoYieldEnabled != null && AutoYieldEnabled.Value && YieldedPatchClasses.ContainsKey(patchClassName);
        }

        /// <summary>
        /// Passes the descriptive name from the table to Suppress, which logs it only while
        /// yielding is active; class names not in the table are ignored.
        /// </summary>
        internal static void LogYieldedPatch(string patchClassName)
        {
            if (YieldedPatchClasses.TryGetValue(patchClassName, out string featureName))
                Suppress(featureName);
        }

        /// <summary>
        /// Lists every yieldable description, whether or not the other plugin was detected.
        /// </summary>
        internal static IEnumerable<string> YieldedPatches => YieldedPatchClasses.Values;

        // 启动后再检测一次：SeneaL UI 若在本 mod 之后加载，启动时的检测会错过它
        internal static void LateCheck()
        {
            // Sets Detected even when auto-yield is off, but warns only when it is on. From then
            // on Suppress returns true, so runtime data writes stop, while the patches applied
            // earlier by PatchAll remain in place.
            if (_lateChecked) return;
            _lateChecked = true;
            if (Detected) return;

            try
            {
                if (Chainloader.PluginInfos == null || !Chainloader.PluginInfos.ContainsKey(SenealGuid)) return;
            }
            catch (Exception)
            {
                return;
            }

            Detected = true;
            if (AutoYieldEnabled == null || !AutoYieldEnabled.Value) return;

            _log?.LogWarning("[SeneaL 兼容] 发现 SeneaL UI 在本 mod **之后**加载，启动时的检测错过了它。冲突板块的数据改写已被立即停用，但已挂上的 Harmony 补丁无法安全摘除。**请重启一次游戏**，重启后本 mod 会在挂补丁之前就检测到它，走正常的让出流程。");
        }

        // 明确排除与 SeneaL 冲突的补丁类，其余照常挂载
        // PatchAll(Assembly) 不支持排除，这里逐类处理
        internal static void ApplyPatches(Harmony harmony, Assembly assembly)
        {
            // When not yielding, one PatchAll call handles the whole assembly. Otherwise each type
            // gets its own class processor, so a type that throws is logged and the remaining
            // types are still patched.
            if (!Detected || AutoYieldEnabled == null || !AutoYieldEnabled.Value)
            {
                harmony.PatchAll(assembly);
                return;
            }

            int applied = 0;
            int skipped = 0;
            // Every type in the assembly is visited, including ones with no Harmony attributes.
            // The applied counter counts each type whose processing did not throw, not the patches
            // actually installed.
            foreach (Type type in AccessTools.GetTypesFromAssembly(assembly))
            {
                if (ShouldYieldPatch(type.FullName))
                {
                    LogYieldedPatch(type.FullName);
                    skipped++;
                    continue;
                }

                try
                {
                    harmony.CreateClassProcessor(type).Patch();
                    applied++;
                }
                catch (Exception e)
                {
                    _log?.LogError($"[SeneaL 兼容] 处理类型 {type.FullName} 时出错：{e}");
                }
            }

            _log?.LogInfo($"[SeneaL 兼容] 补丁挂载完成：处理 {applied} 个类型，跳过 {skipped} 个让出类型（共让出板块：{YieldedList}）。");
        }
    }
}
