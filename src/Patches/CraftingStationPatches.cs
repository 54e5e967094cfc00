/*
 * Loosens crafting station checks. CheckUsable runs with the roof and fire requirements ANDed with
 * the settings, and the postfix restores the originals through Harmony's __state. GetGlobalKey
 * reports NoWorkbench as set when NoWorkbenchRequired is on.
 */
using HarmonyLib;
using JetBrains.Annotations;

namespace SolviZo.Patches;

// 工作台可用性检查期间按配置临时取消屋顶/火源要求，检查后恢复原值
[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.CheckUsable)), UsedImplicitly]
internal static class CraftingStationCheckUsablePatch
{
	private static void Prefix(CraftingStation __instance, out (bool roof, bool fire) __state)
	{
		// Saved before the mod check so the postfix restores the same values whether or not
		// anything changed.
		__state = (__instance.m_craftRequireRoof, __instance.m_craftRequireFire);
		if (!SolviZoPlugin.ModEnabled.Value)
			return;
		// AND can only clear a requirement; a station that needs no roof still needs none whatever
		// the setting.
		__instance.m_craftRequireRoof &= SolviZoPlugin.StationRequireRoof.Value;
		__instance.m_craftRequireFire &= SolviZoPlugin.StationRequireFire.Value;
	}

	private static void Postfix(CraftingStation __instance, (bool roof, bool fire) __state)
	{
		__instance.m_craftRequireRoof = __state.roof;
		__instance.m_craftRequireFire = __state.fire;
	}
}

// 开启后，对“无需工作台”全局键的查询一律返回 true
[HarmonyPatch(typeof(ZoneSystem), nameof(ZoneSystem.GetGlobalKey), typeof(GlobalKeys)), UsedImplicitly]
internal static class NoWorkbenchRequiredPatch
{
	private const GlobalKeys NoWorkbenchKey = GlobalKeys.NoWorkbench;

	private static bool Prefix(GlobalKeys key, ref bool __result)
	{
		// Any other key, or the setting turned off, runs the original lookup.
		if (key != NoWorkbenchKey || !SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.NoWorkbenchRequired.Value)
			return true;
		__result = true;
		return false;
	}
}
