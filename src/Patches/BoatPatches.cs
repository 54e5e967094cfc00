using HarmonyLib;
using JetBrains.Annotations;

namespace SolviZo.Patches;

[HarmonyPatch(typeof(Ship), nameof(Ship.CustomFixedUpdate)), UsedImplicitly]
internal static class BoatPatches
{
	private static void Postfix(Ship __instance)
	{
		// Called after every ship fixed update, so the boost is applied on each physics step.
		BoatBoost.Apply(__instance);
	}
}
