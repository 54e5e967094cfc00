/*
 * Returns crafting materials when a craftable item is discarded with recycling requested.
 * OnDiscard filters the request and looks up the item's recipe. For each recoverable requirement,
 * it scales the materials invested in one item by the recipe's batch size, the configured ratio
 * and the discarded amount, and turns the result into a whole number with Count. Give then adds
 * that many to the player's inventory, dropping whatever does not fit. Extra augment materials
 * from the compatibility hook follow the same path, and one summary message lists everything
 * gained.
 */
using System.Collections.Generic;
using System.Linq;
using SolviZo.MultiChest;
using UnityEngine;

namespace SolviZo;

// 物品回收：丢弃物品时按其制作配方(及附加材料)按比例返还材料。

internal static class Recycle
{
    internal static void OnDiscard(Player player, ItemDrop.ItemData item, Inventory inventory, int amount, bool recycle)
    {
        if (!recycle || !SolviZoPlugin.RecycleEnabled.Value || player == null || item?.m_shared == null || amount <= 0)
        {
            return;
        }

        ItemDrop.ItemData.ItemType itemType = item.m_shared.m_itemType;

        // Materials and consumables return nothing.
        if (itemType == ItemDrop.ItemData.ItemType.Material || itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            return;
        }

        InventoryOwner owner = InventoryOwner.GetOwner(inventory);

        // An inventory whose network owner is valid but not local is skipped, so only the owning
        // side hands out materials.
        if (owner != null && owner.IsValid() && !owner.ZNetView.IsOwner())
        {
            return;
        }

        Recipe recipe = ObjectDB.instance != null ? ObjectDB.instance.GetRecipe(item) : null;

        if (recipe == null || recipe.m_resources == null || recipe.m_resources.Length == 0)
        {
            return;
        }

        // recipe.m_amount is the number of items one craft yields; values below 1 are treated as
        // 1, so perItem never divides by zero.
        int batchSize = Mathf.Max(1, recipe.m_amount);
        float perItem = 1f / batchSize;
        // Rounding up is allowed only when at least one full batch is discarded: discarding 1 item
        // from a batch of 20 cannot round a fraction up to 1.
        bool roundUp = SolviZoPlugin.RecycleRoundUp.Value && amount >= batchSize;
        float ratio = SolviZoPlugin.RecycleRatio.Value / 100f;
        List<string> gained = null;

        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || !requirement.m_recover)
            {
                continue;
            }

            // Example: a requirement of 8 at quality 1, batch 20, ratio 100% and 5 discarded gives
            // 8 × 0.05 × 1 × 5 = 2.
            int count = Count(Invested(requirement, item.m_quality) * perItem * ratio * amount, roundUp);

            if (count > 0)
            {
                Give(player, requirement.m_resItem.gameObject, count);
                gained ??= new List<string>();
                gained.Add($"{Localization.instance.Localize(requirement.m_resItem.m_itemData.m_shared.m_name)} x{count}");
            }
        }

        // 附加材料(EpicLoot 兼容)
        List<KeyValuePair<GameObject, int>> enchant = Patches.EpicLootRecycle.AugmentMaterials(item);

        // Augment materials are scaled by ratio and amount only, not by batch size or quality.
        if (enchant != null)
        {
            foreach (KeyValuePair<GameObject, int> pair in enchant)
            {
                int count = Count(pair.Value * ratio * amount, roundUp);

                if (count > 0)
                {
                    Give(player, pair.Key, count);
                    gained ??= new List<string>();
                    gained.Add($"{Localization.instance.Localize(pair.Key.GetComponent<ItemDrop>().m_itemData.m_shared.m_name)} x{count}");
                }
            }
        }

        if (gained != null)
        {
            player.Message(MessageHud.MessageType.TopLeft, "回收获得：" + string.Join("、", gained));
            SolviZoPlugin.Log.LogDebug($"物品回收：{amount} 个 {item.m_shared.m_name} -> {string.Join("、", gained)}");
        }
    }

    // 一个物品总计投入的材料(含该物品自身品质对应的升级材料)
    static int Invested(Piece.Requirement requirement, int quality)
    {
        int amount = requirement.m_amount;

        // Level 1 is the base m_amount, and each higher level adds GetAmount for that level, so
        // quality 3 totals base + level 2 + level 3.
        for (int step = 2; step <= quality; step++)
        {
            amount += requirement.GetAmount(step);
        }

        return amount;
    }

    // 向下取整；不足 1 时按开关取 1 或 0
    static int Count(float raw, bool roundUp)
    {
        int count = Mathf.FloorToInt(raw);

        // 0.4 becomes 1 when rounding up and 0 otherwise; 2.7 becomes 2 either way.
        return count == 0 && raw > 0f && roundUp ? 1 : count;
    }

    // 直接加入背包(容纳不下则掉落到玩家面前)
    static void Give(Player player, GameObject prefab, int amount)
    {
        Inventory inventory = player.GetInventory();
        ItemDrop.ItemData data = prefab.GetComponent<ItemDrop>().m_itemData;
        int stackSize = Mathf.Max(1, data.m_shared.m_maxStackSize);
        // Items that are dropped appear half a unit in front of the player and 1.5 units up.
        Vector3 origin = player.transform.position + player.transform.forward * 0.5f + Vector3.up * 1.5f;

        while (amount > 0)
        {
            // The amount is split into full stacks, each added or dropped on its own: 130 with a
            // stack limit of 50 gives 50, 50 and 30.
            int chunk = Mathf.Min(amount, stackSize);

            if (inventory.CanAddItem(data, chunk))
            {
                inventory.AddItem(prefab, chunk);
            }
            else
            {
                // A clone is dropped so the prefab's own item data is not changed.
                ItemDrop.ItemData drop = data.Clone();
                drop.m_dropPrefab = prefab;
                drop.m_stack = chunk;
                ItemDrop.DropItem(drop, chunk, origin, player.transform.rotation);
            }

            amount -= chunk;
        }
    }
}
