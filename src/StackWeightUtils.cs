/*
 * Rescales each item prefab's max stack size and weight in the object database from stored
 * original values. Because of this, calling Apply again after a settings change recomputes from
 * the originals instead of compounding. With the mod or a feature switched off its multiplier is
 * 1, which restores the originals. Fish can follow a separate stack rule.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SolviZo;

public static class StackWeightUtils
{
    private static readonly Dictionary<ItemDrop.ItemData.SharedData, (int stack, float weight)> Originals = new();

    public static void Apply()
    {
        ObjectDB db = ObjectDB.instance;
        if (db == null || db.m_items == null) return;
        bool enabled = SolviZoPlugin.ModEnabled.Value;
        float stackMultiplier = enabled && SolviZoPlugin.StackEnabled.Value ? SolviZoPlugin.ItemStackMultiplier.Value : 1f;
        float weightMultiplier = enabled && SolviZoPlugin.WeightEnabled.Value ? SolviZoPlugin.ItemWeightMultiplier.Value : 1f;

        foreach (GameObject item in db.m_items)
        {
            ItemDrop drop = item.GetComponentInChildren<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            // 记住原版值：设置可随时变回原样。
            if (!Originals.TryGetValue(shared, out (int stack, float weight) original))
            {
                original = (shared.m_maxStackSize, shared.m_weight);
                Originals[shared] = original;
            }
            // 鱼类单独规则：堆叠固定为 1 或保持原版，不乘堆叠倍率；重量照常乘倍率。
            if (FishingBoost.FishItemRules && item.GetComponentInChildren<Fish>() != null)
            {
                shared.m_maxStackSize = FishingBoost.FishStackOne.Value ? 1 : original.stack;
                shared.m_weight = original.weight * weightMultiplier;
                SolviZoPlugin.Log.LogDebug($"鱼类单独规则：{item.name} 堆叠 {shared.m_maxStackSize}，重量 {shared.m_weight:0.0}");
                continue;
            }
            // Stacks of 1 stay at 1; larger ones are scaled, rounded and kept at least 1. For
            // example 50 × 2.5 gives 125, while 50 × 0.01 gives 0.5, which rounds to 0 and is
            // raised to 1.
            shared.m_maxStackSize = original.stack > 1 ? Mathf.Max(1, Mathf.RoundToInt(original.stack * stackMultiplier)) : original.stack;
            shared.m_weight = original.weight * weightMultiplier;
        }
    }

    /// <summary>
    /// Falls back to the current weight for items Apply has not recorded yet.
    /// </summary>
    internal static float OriginalWeight(ItemDrop.ItemData.SharedData shared) =>
        Originals.TryGetValue(shared, out (int stack, float weight) original) ? original.weight : shared.m_weight;
}
