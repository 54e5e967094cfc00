/*
 * The prefix returns false, skipping PlayIntro, only when both the mod and the skip option are on.
 * Otherwise the intro plays.
 */
using HarmonyLib;
using JetBrains.Annotations;

namespace SolviZo.Patches;

// 跳过开场CG：启动进主菜单前、进入新生成的世界时，CinematicsManager 不播开场视频
[HarmonyPatch(typeof(CinematicsManager), nameof(CinematicsManager.PlayIntro)), UsedImplicitly]
internal static class SkipIntroPatch
{
	private static bool Prefix() => !SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.SkipIntroCinematic.Value;
}
