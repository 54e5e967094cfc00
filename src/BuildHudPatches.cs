/*
 * Routes Harmony hooks on the HUD, the build menu and placement into BuildHud. BuildHud.Update
 * runs after every Hud.UpdateBuild, and also after the build menu opens while
 * BuildHud.OldGridActive is set. While OldGridActive is set, the game's UpdatePieceList and
 * GetSelectedGrid are replaced by the BuildHud versions. Player.UpdatePlacement is skipped
 * whenever BuildHud.SkipPlacement is true.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo;

[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateBuild)), UsedImplicitly]
internal static class BuildHudUpdateBuildPatch
{
	private static void Postfix(Hud __instance) => BuildHud.Update(__instance);
}

[HarmonyPatch(typeof(BuildUi), nameof(BuildUi.OpenBuildMenu)), UsedImplicitly]
internal static class BuildHudOpenMenuPatch
{
	private static void Postfix()
	{
		if (BuildHud.OldGridActive)
			BuildHud.Update(Hud.instance);
	}
}

[HarmonyPatch(typeof(Hud), nameof(Hud.UpdatePieceList)), UsedImplicitly]
internal static class BuildHudPieceListPatch
{
	/// <summary>
	/// Returning false skips the game's own piece list build, so only BuildHud fills the list;
	/// returning true leaves the game's behaviour untouched.
	/// </summary>
	private static bool Prefix(Hud __instance, Player player, Vector2Int selectedNr, Piece.PieceCategory category, bool updateAllBuildStatuses)
	{
		if (!BuildHud.OldGridActive)
			return true;
		BuildHud.RebuildPieceList(__instance, player, selectedNr, category, updateAllBuildStatuses);
		return false;
	}
}

[HarmonyPatch(typeof(Hud), nameof(Hud.GetSelectedGrid)), UsedImplicitly]
internal static class BuildHudSelectedGridPatch
{
	private static bool Prefix(Hud __instance, UIInputHandler ih, ref Vector2Int __result)
	{
		if (!BuildHud.OldGridActive)
			return true;
		// The original is skipped, so __result must be set here, or the caller would get a zero
		// vector.
		__result = BuildHud.SelectedGrid(__instance, ih);
		return false;
	}
}

[HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement), typeof(bool), typeof(float)), UsedImplicitly]
internal static class BuildHudPlacementPatch
{
	private static bool Prefix()
	{
		return !BuildHud.SkipPlacement;
	}
}
