/*
 * After ObjectDB.Awake, builds YamlUtils' predefined groups from that database, then applies
 * StackWeightUtils.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake)), UsedImplicitly]
internal static class ObjectDBAwakePatch
{
	private static void Postfix(ObjectDB __instance)
	{
		YamlUtils.CreatePredefinedGroups(__instance);
		StackWeightUtils.Apply();
	}
}
