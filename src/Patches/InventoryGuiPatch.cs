/*
 * Three InventoryGui postfixes. Requirement rows in the crafting panel are rewritten to count the
 * player's inventory plus nearby containers within PullRange. Every UpdateInventory also ensures
 * the inventory scroller exists and refreshes the slot panel.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace SolviZo.Patches;

/// <summary>
/// 工作台需求计数：原版计数只看玩家自己的背包，这里改为「玩家背包 + 范围内箱子」，
/// 并用合并数量回写显示文本；合并数量满足需求时颜色闪烁。
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "SetupRequirement")]
internal static class InventoryGuiSetupRequirementPatch
{
    private static void Postfix(Transform elementRoot, Piece.Requirement req, Player player, int quality,
        int craftMultiplier)
    {
        if (PullUtil.ShouldPrevent() || req?.m_resItem == null || player == null) return;
        Transform amountTransform = elementRoot.Find("res_amount");
        TextMeshProUGUI text = amountTransform
            ? amountTransform.GetComponent<TextMeshProUGUI>()
            : null;
        if (text == null) return;
        // The required amount is the per-quality amount times the craft multiplier, e.g. 3 × 2 = 6.
        int required = req.GetAmount(quality) * craftMultiplier;
        // A zero requirement keeps vanilla's text.
        if (required <= 0) return;
        string itemName = req.m_resItem.m_itemData.m_shared.m_name;
        string prefabName = Utils.GetPrefabName(req.m_resItem.gameObject);
        int total = Boxes.CountTotal(player, itemName, prefabName, SolviZoPlugin.PullRange.Value);
        // Argument 0 is the combined total and argument 1 the requirement, so the configured
        // format decides how, for example, 12 of 6 is shown.
        text.text = string.Format(SolviZoPlugin.ResourceCostString.Value, total, required);
        // Sin(Time.time × 10) changes sign every π/10 ≈ 0.31 s, so a met requirement alternates
        // between the two colours; unmet ones keep vanilla's colour.
        if (total >= required)
            text.color = Mathf.Sin(Time.time * 10f) > 0
                ? SolviZoPlugin.FlashColor.Value
                : SolviZoPlugin.UnFlashColor.Value;
    }
}

[HarmonyPatch(typeof(InventoryGui), "UpdateInventory")]
internal static class InventoryScrollPatch
{
    private static void Postfix(InventoryGui __instance)
    {
        if (__instance == null) return;
        InventoryScroll.Ensure(__instance);
    }
}

[HarmonyPatch(typeof(InventoryGui), "UpdateInventory")]
internal static class InventoryGuiSlotPanelPatch
{
    // 玩家格网重建后重排装备行与快捷槽；布局关着时清掉克隆的背景
    private static void Postfix(InventoryGui __instance) => SlotPanel.Refresh(__instance);
}
