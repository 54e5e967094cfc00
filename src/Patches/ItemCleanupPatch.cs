/*
 * While item cleanup is on, TimedDestruction is replaced. Items that ItemCleanup.ShouldClean
 * accepts are destroyed through their network view, and the vanilla timer never runs.
 */
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches;

[HarmonyPatch(typeof(ItemDrop), "TimedDestruction")]
internal static class ItemCleanupPatch
{
    private static bool Prefix(ItemDrop __instance)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.ItemCleanupEnabled.Value) return true;

        if (ItemCleanup.ShouldClean(__instance, false))
            ((ZNetView)Access.ItemDropMNview.GetValue(__instance)).Destroy();

        // skip the original timer
        return false;
    }
}
