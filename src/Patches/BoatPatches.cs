/*
 * Hooks ship physics and the minimap. BoatBoost.Apply runs on each ship after its
 * CustomFixedUpdate, and ShipMapMarker.Update runs with the same minimap and player after
 * UpdatePlayerMarker.
 */
using HarmonyLib;
using JetBrains.Annotations;

namespace SolviZo.Patches;

[HarmonyPatch(typeof(Ship), nameof(Ship.CustomFixedUpdate)), UsedImplicitly]
internal static class BoatPatches
{
	private static void Postfix(Ship __instance)
	{
		BoatBoost.Apply(__instance);
	}
}

[HarmonyPatch(typeof(Minimap), "UpdatePlayerMarker"), UsedImplicitly]
internal static class ShipMapMarkerPatch
{
	// 原版摆好玩家与掌舵船的标记之后，补上其余自己的船。
	private static void Postfix(Minimap __instance, Player player) => ShipMapMarker.Update(__instance, player);
}
