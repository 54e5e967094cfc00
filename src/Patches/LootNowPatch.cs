/*
 * Clears a ragdoll's m_dropItems before Setup when LootNow is enabled, so the ragdoll itself drops
 * no items.
 */
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches;

[HarmonyPatch(typeof(Ragdoll), nameof(Ragdoll.Setup))]
internal static class LootNowPatch
{
    private static void Prefix(Ragdoll __instance)
    {
        if (SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.LootNowEnabled.Value)
            __instance.m_dropItems = false;
    }
}
