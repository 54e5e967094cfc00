/*
 * Extends fermenters, fireplaces and shield generators so they are filled from nearby containers.
 * Interaction prefixes try a container-fed path first and return true to let the game's own method
 * run whenever that path doesn't apply or finds nothing. Fireplaces are also topped up on each
 * owner-side update when fuel falls to a configured percentage, and their hover text shows the
 * auto-refill state.
 */
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches
{
    [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Interact))]
    static class FermenterInteractPatch
    {
        static bool Prefix(Fermenter __instance, Humanoid user, bool hold, ref bool __result, ZNetView ___m_nview)
        {
            if (hold || PullUtil.ShouldPrevent()) return true;
            // Cover is refreshed first so the roof and exposure fields read below reflect the
            // current state.
            Access.FermenterUpdateCover.Invoke(__instance, new object[] { 0.0f, true });
            // Proceeds only for an empty, roofed, unexposed fermenter when the player carries
            // nothing it can take, since otherwise the game's Interact handles it.
            if (Access.FermenterGetStatus.Invoke(__instance, null).ToString() != "Empty"
                || !(bool)Access.FermenterHasRoof.GetValue(__instance)
                || (bool)Access.FermenterExposed.GetValue(__instance)
                || Access.FermenterFindCookableItem.Invoke(__instance, new object[] { user.GetInventory() }) != null) return true;
            if (!PrivateArea.CheckAccess(__instance.transform.position, 0f, true, false)) return true;
            string fermenterPrefab = Utils.GetPrefabName(__instance.gameObject);
            foreach (Fermenter.ItemConversion conversion in __instance.m_conversion)
            {
                ItemDrop from = conversion?.m_from;
                if (from?.m_itemData?.m_shared == null) continue;
                string prefabName = from.name;
                string displayName = from.m_itemData.m_shared.m_name;
                if (PullUtil.PullFromContainers(__instance, fermenterPrefab, prefabName, displayName, 1) <= 0) continue;
                // The item is added by its prefab name's stable hash, and only the first
                // conversion whose input is found in containers is used.
                ___m_nview.InvokeRPC("RPC_AddItem", prefabName.GetStableHashCode(), false);
                __result = true;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.Interact))]
    static class FireplaceInteractPatch
    {
        static bool Prefix(Fireplace __instance, Humanoid user, bool hold, bool alt, ref bool __result, ZNetView ___m_nview)
        {
            if (hold || !SolviZoPlugin.ModEnabled.Value) return true;
            int currentFuel = Mathf.CeilToInt(___m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f));
            // A fire that can be turned off and already has fuel keeps the game's toggle on a
            // plain interaction; only the alternate interaction adds fuel then.
            if (__instance.m_canTurnOff && !alt && currentFuel > 0) return true;
            if (!DeviceFeed.AddFireplaceFuel(__instance, user, 1)) return true;
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.UpdateFireplace))]
    static class FireplaceAutoRefillPatch
    {
        /// <summary>
        /// Only the owner refills, and only fireplaces that accept refuelling, have finite fuel and
        /// a valid fuel item.
        /// </summary>
        static void Prefix(Fireplace __instance, ZNetView ___m_nview)
        {
            if (!___m_nview.IsOwner() || PullUtil.ShouldPrevent()) return;
            if (!__instance.m_canRefill || __instance.m_infiniteFuel || __instance.m_maxFuel <= 0
                || __instance.m_fuelItem?.m_itemData?.m_shared == null) return;
            string fireplacePrefab = Utils.GetPrefabName(__instance.gameObject);
            if (!SolviZoPlugin.AutoRefillEnabled.Value || !PullUtil.IsAutoRefillOn(__instance)) return;

            float threshold = SolviZoPlugin.AutoRefillThreshold.Value / 100f;
            float fuel = ___m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
            if (fuel > __instance.m_maxFuel * threshold) return;
            // Fills back to the maximum. Example: m_maxFuel 10 and threshold 0.25 give a limit of
            // 2.5, so fuel 2.0 qualifies and wanted is 10 − 2 = 8.
            int wanted = (int)__instance.m_maxFuel - Mathf.CeilToInt(fuel);
            if (wanted <= 0) return;
            ItemDrop fuelPrefab = __instance.m_fuelItem;
            int moved = PullUtil.PullFromContainers(__instance, fireplacePrefab,
                fuelPrefab.name, fuelPrefab.m_itemData.m_shared.m_name, wanted);
            // Unlike the smelter, the whole pulled amount is sent in a single RPC_AddFuelAmount
            // call.
            if (moved > 0)
                ___m_nview.InvokeRPC("RPC_AddFuelAmount", (float)moved);
        }
    }

    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.GetHoverText))]
    static class FireplaceGetHoverTextPatch
    {
        static void Postfix(Fireplace __instance, ZNetView ___m_nview, ref string __result)
        {
            // The auto-refill line and hold hint are shown only for fireplaces the refill patch
            // can act on.
            if (PullUtil.ShouldPrevent() || !___m_nview.IsValid() || !__instance.m_canRefill
                || __instance.m_infiniteFuel || __instance.m_fuelItem?.m_itemData == null) return;
            __result = __result + Localization.instance.Localize(PullUtil.AutoRefillHoverLine(__instance)
                + DeviceFeed.HoldHint);
        }
    }

    [HarmonyPatch(typeof(ShieldGenerator), nameof(ShieldGenerator.OnAddFuel))]
    static class ShieldGeneratorOnAddFuelPatch
    {
        static bool Prefix(ShieldGenerator __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            // With no item supplied, DeviceFeed.AddShieldFuel tries one unit from nearby storage;
            // otherwise the game's own OnAddFuel runs.
            if (item != null || !SolviZoPlugin.ModEnabled.Value) return true;
            if (!DeviceFeed.AddShieldFuel(__instance, user, 1)) return true;
            __result = true;
            return false;
        }
    }
}
