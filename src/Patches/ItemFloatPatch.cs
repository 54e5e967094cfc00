/*
 * Before an ItemDrop wakes, it gets a Floating component if it has a Rigidbody and a ZNetView and
 * has no Floating yet, so dropped items float without duplicate components.
 */
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches;

[HarmonyPatch(typeof(ItemDrop), "Awake")]
internal static class ItemFloatPatch
{
    private static void Prefix(ItemDrop __instance)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.ItemFloatEnabled.Value) return;

        if (__instance.GetComponent<Rigidbody>() != null &&
            __instance.GetComponent<ZNetView>() != null &&
            __instance.GetComponent<Floating>() == null)
            __instance.gameObject.AddComponent<Floating>();
    }
}
