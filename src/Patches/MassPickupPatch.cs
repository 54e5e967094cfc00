/*
 * When the mass-pickup hotkey is held on a short interact, the same press also picks every other
 * Pickable within MassInteractRange that yields the same item prefab. On a beehive it instead
 * extracts every other Beehive in range that the player may access. Vanilla then handles the one
 * actually targeted.
 */
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches;

/// <summary>
/// 采集同类：按住热键短按交互时，一并采集范围内同名的采集物，或提取范围内有权限的蜂巢。
/// 范围使用 <c>Player.Interact</c> 的交互层掩码。
/// </summary>
[HarmonyPatch(typeof(Player), "Interact")]
internal static class MassPickupPatch
{
    private static void Prefix(Player __instance, GameObject go, bool hold, bool alt)
    {
        // Hold presses and interacts during attacks or dodges are left alone.
        if (!MassActions.PickupHotkeyHeld || hold || __instance.InAttack() || __instance.InDodge()) return;
        Interactable interactable = go.GetComponentInParent<Interactable>();
        if (interactable == null) return;

        int mask = (int)Access.PlayerInteractMask.GetValue(__instance);
        Collider[] colliders = Physics.OverlapSphere(go.transform.position,
            SolviZoPlugin.MassInteractRange.Value, mask);

        if (interactable is Pickable pickable)
        {
            foreach (var collider in colliders)
            {
                Pickable other = collider ? collider.GetComponentInParent<Pickable>() : null;
                // Pickables are matched by item prefab name, so different pickables yielding the
                // same item also count.
                if (other != null && other != pickable &&
                    other.m_itemPrefab.name == pickable.m_itemPrefab.name)
                    other.Interact(__instance, false, alt);
            }
        }
        else if (interactable is Beehive hive)
        {
            foreach (var collider in colliders)
            {
                Beehive otherHive = collider ? collider.GetComponentInParent<Beehive>() : null;
                // Each other hive needs its own PrivateArea.CheckAccess pass at its position.
                if (otherHive != null && otherHive != hive && PrivateArea.CheckAccess(otherHive.transform.position))
                    Access.BeehiveExtract.Invoke(otherHive, null);
            }
        }
    }
}
