/*
 * Redirects mouse-wheel scrolling. ScrollRects belonging to the config wizard forward the wheel
 * delta to ConfigWizard, and the inventory's ScrollRect forwards it to InventoryScroll; both skip
 * vanilla scrolling. All other ScrollRects behave as before.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SolviZo.Patches;

/// <summary>
/// 物品列表滚轮：物品列表的滚轮交给自定义滚动处理。
/// 配置向导的清单共用本元件，滚轮直接转发给向导。
/// </summary>
[HarmonyPatch(typeof(ScrollRect), nameof(ScrollRect.OnScroll))]
internal static class ScrollRectWheelPatch
{
    private static bool Prefix(ScrollRect __instance, PointerEventData data)
    {
        if (ConfigWizard.IsWizardScroll(__instance))
        {
            ConfigWizard.ScrollByWheel(__instance, data.scrollDelta.y);
            return false;
        }
        if (__instance != InventoryScroll.Scroll) return true;
        InventoryScroll.ScrollByWheel(data.scrollDelta.y);
        return false;
    }
}
