/*
 * Routes fishing events and item queries into FishingBoost through Harmony patches. A fish rolls
 * its size when it is hooked, and sizes are synced after each fish's fixed update. Hook and bait
 * chances are multiplied only for the length of FindFloat and TestBate, and the prefab values are
 * restored afterward. The float's hook window is widened before each hook attempt. A catch records
 * whether it was the first before MarkCatch runs. Weight, value, tooltip text and fillet recipe
 * output for items all pass through FishingBoost's adjustments.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches
{
    [HarmonyPatch(typeof(Fish), nameof(Fish.OnHooked))]
    internal static class FishHookSizePatch
    {
        private static void Postfix(Fish __instance, FishingFloat ff)
        {
            // The size roll happens only when the hook comes from an actual fishing float.
            if (ff != null)
                FishingBoost.RollSize(__instance);
        }
    }

    [HarmonyPatch(typeof(Fish), nameof(Fish.CustomFixedUpdate))]
    internal static class FishSizeSyncPatch
    {
        private static void Postfix()
        {
            // This runs once per fish per fixed update, since every Fish instance calls
            // CustomFixedUpdate.
            FishingBoost.SyncSizes();
        }
    }

    [HarmonyPatch(typeof(Fish), nameof(Fish.FindFloat))]
    internal static class FishHookChancePatch
    {
        private static void Prefix(Fish __instance, out float __state)
        {
            // The original chance travels in __state to the postfix. For example, a base of 0.5
            // with multiplier 3 becomes Clamp01(1.5) = 1 during FindFloat and goes back to 0.5
            // afterward.
            __state = __instance.m_baseHookChance;
            if (FishingBoost.HookBoost)
                __instance.m_baseHookChance =
                    Mathf.Clamp01(__state * FishingBoost.HookChanceMultiplier.Value);
        }

        private static void Postfix(Fish __instance, float __state)
        {
            __instance.m_baseHookChance = __state;
        }
    }

    [HarmonyPatch(typeof(Fish), nameof(Fish.TestBate))]
    internal static class FishBaitChancePatch
    {
        /// <summary>
        /// This shared list holds the original bait chances between the prefix and the postfix of a
        /// single TestBate call.
        /// </summary>
        private static readonly List<float> Backup = new List<float>();

        private static void Prefix(Fish __instance)
        {
            // The list is cleared before the boost check, so when the boost is off the postfix
            // restores nothing.
            Backup.Clear();
            if (!FishingBoost.HookBoost)
                return;
            float multiplier = FishingBoost.HookChanceMultiplier.Value;
            for (int i = 0; i < __instance.m_baits.Count; i++)
            {
                Fish.BaitSetting bait = __instance.m_baits[i];
                Backup.Add(bait.m_chance);
                // Each bait chance is scaled and clamped to 0..1 in the same way as the base hook
                // chance.
                bait.m_chance = Mathf.Clamp01(bait.m_chance * multiplier);
            }
        }

        private static void Postfix(Fish __instance)
        {
            // Backup has either one entry per bait, in order, or none, so indices line up with
            // m_baits.
            for (int i = 0; i < Backup.Count; i++)
                __instance.m_baits[i].m_chance = Backup[i];
            Backup.Clear();
        }
    }

    [HarmonyPatch(typeof(FishingFloat), nameof(FishingFloat.TryToHook))]
    internal static class FishHookWindowPatch
    {
        private static void Prefix(FishingFloat __instance)
        {
            FishingBoost.WidenHookWindow(__instance);
        }
    }

    [HarmonyPatch(typeof(FishingFloat), nameof(FishingFloat.Catch))]
    internal static class FishCatchNotifyPatch
    {
        private static void Prefix(Fish fish, Character owner, out bool __state)
        {
            // The first-catch flag is read before MarkCatch records this catch, so it reflects the
            // state before the catch. __state passes it to the postfix.
            __state = FishingBoost.IsFirstCatch(fish);
            FishingBoost.MarkCatch(fish, owner);
        }

        private static void Postfix(Fish fish, bool __state, ref string __result)
        {
            FishingBoost.OnCaught(fish, __state, ref __result);
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeight))]
    internal static class FishWeightPatch
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            // Stacked weight is scaled here and per-item weight in the next patch, so both weight
            // getters go through ScaleWeight.
            FishingBoost.ScaleWeight(__instance, ref __result);
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetNonStackedWeight))]
    internal static class FishNonStackedWeightPatch
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            FishingBoost.ScaleWeight(__instance, ref __result);
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetValue))]
    internal static class FishValuePatch
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref int __result)
        {
            FishingBoost.ScaleValue(__instance, ref __result);
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new Type[]
    {
        typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool)
    })]
    internal static class FishTooltipPatch
    {
        private static void Postfix(ItemDrop.ItemData item, bool crafting, bool appending, ref string __result)
        {
            // Appending calls are skipped, and a null item or result is left alone.
            if (!appending && item != null && __result != null)
                FishingBoost.AppendCatchInfo(item, crafting, ref __result);
        }
    }

    [HarmonyPatch(typeof(Recipe), nameof(Recipe.GetAmount))]
    internal static class FishFilletPatch
    {
        private static void Postfix(Recipe __instance, ItemDrop.ItemData singleReqItem, ref int __result)
        {
            // Can change how many items a recipe yields from a single required item, for fillet
            // output.
            FishingBoost.BoostFilletOutput(__instance, singleReqItem, ref __result);
        }
    }
}
