/*
 * Computes and applies the player's inventory height. Normal rows come from the saved row count
 * plus the configured extra rows, with caps, and SlotLayout.TailRows rows follow below them. Apply
 * first grows the grid, runs a one-time shift of items from the older slot layout, moves items
 * lying outside the grid into free normal cells, and then sets the height while keeping any row
 * that still holds an item. It also passes the visible row count to the inventory GUI and stores
 * the normal row count in CachedNormalRows. The migration flag is kept in the player's unique key
 * values under MigratedKey.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolviZo
{
    // 🧺 玩家背包多几排格子：普通行数 = 存档里的原版行数 + 配置的额外行数，
    // 其下再接槽位行（SlotLayout.TailRows）。
    internal static class PlayerInventoryRows
    {
        private const string RowsKey = "invrows";

        private const int BaseRows = 4; // 存档里没有行数记录时的默认行数
        /// <summary>
        /// BaseRows plus MaxExtraRows is 4 + 28 = 32, which is exactly MaxRows.
        /// </summary>
        internal const int MaxExtraRows = 28;
        private const int MaxRows = 32; // 不含槽位行

        private const string MigratedKey = "llcb_slotrows";
        /// <summary>
        /// Cached per player object, so the migration check is done again when the local player
        /// changes.
        /// </summary>
        private static bool _migrationChecked;
        private static Player _migrationCheckedFor;

        private static int VanillaRows(Player player)
        {
            var args = new object[] { RowsKey, null };
            // The lookup's out value comes back through args[1]. A missing key or a non-numeric
            // value falls back to BaseRows.
            if ((bool)Access.PlayerTryGetUniqueKeyValue.Invoke(player, args) && int.TryParse(args[1] as string, out int rows))
            {
                return rows;
            }

            return BaseRows;
        }

        /// <summary>
        /// Example: saved 4 rows with 10 extra configured gives 14, which the scroll limit may
        /// lower further, and the result is always clamped to 0..32. When compatibility suppression
        /// is on, only the saved count is used.
        /// </summary>
        internal static int NormalRows(Player player)
        {
            int rows = VanillaRows(player);
            if (SeneaLCompat.Suppress(SeneaLCompat.Features.Backpack))
            {
                return Mathf.Clamp(rows, 0, MaxRows);
            }

            if (SolviZoPlugin.ModEnabled.Value)
            {
                rows += Mathf.Clamp(SolviZoPlugin.InventoryExtraRows.Value, 0, MaxExtraRows);
            }

            // 没有滚轮背包时最多 9 行
            if (!InventoryScroll.Active)
            {
                rows = Mathf.Min(rows, InventoryScroll.MaxVisibleRows);
            }

            return Mathf.Clamp(rows, 0, MaxRows);
        }

        // 普通行数加上槽位行数
        internal static int TargetRows(Player player)
        {
            return NormalRows(player) + SlotLayout.TailRows;
        }

        // 把背包高度设为目标行数；若仍有物品放在更低的行里，则保留到那一行为止，
        // 免得把物品切掉
        internal static void Apply(Player player)
        {
            // Under compatibility suppression, Apply leaves the inventory exactly as it is.
            if (SeneaLCompat.Suppress(SeneaLCompat.Features.Backpack))
            {
                return;
            }

            if (player == null)
            {
                return;
            }

            var inventory = player.GetInventory();
            if (inventory == null)
            {
                return;
            }

            int target = NormalRows(player) + SlotLayout.TailRows;

            // Growing first gives MigrateSlotRows room below the old slot rows; its shift gives up
            // when a row would fall past the current height.
            if (inventory.GetHeight() < target)
            {
                Access.InventoryMHeight.SetValue(inventory, target);
            }

            MigrateSlotRows(player, inventory);

            // 落在目标行数之外或列外的物品挪进普通行里的空格
            RelocateStranded(inventory, target);

            // 没挪走的物品所在的行也要保留
            target = Mathf.Max(target, HighestOccupiedRow(inventory) + 1);

            // CachedNormalRows leaves out the slot rows and can exceed NormalRows when items that
            // could not be moved keep lower rows alive.
            CachedNormalRows = Mathf.Max(0, target - SlotLayout.TailRows);

            // For example, a target of 12 with an item still at row 14 becomes 15, so the height
            // only shrinks down to the last row that holds an item.
            if (inventory.GetHeight() != target)
            {
                Access.InventoryMHeight.SetValue(inventory, target);
            }

            // 让背包界面按新的行数重排，可见行数最多 9 行
            var inventoryGui = InventoryGui.instance;
            if (inventoryGui != null)
            {
                int visibleRows = Mathf.Min(CachedNormalRows, InventoryScroll.MaxVisibleRows);
                Access.InventoryGuiSetInventorySize.Invoke(inventoryGui, new object[] { visibleRows });
            }

            // _loggedRows starts at int.MinValue, so the first Apply always logs, and later calls
            // log only when the row count changes.
            if (_loggedRows != target)
            {
                _loggedRows = target;
                SolviZoPlugin.Log.LogDebug(
                    string.Format("玩家背包行数已设为 {0} 行（8×{0}）：普通 {1} 行 + 槽位 {2} 行（装备行 {3} + 快捷槽 {4}）。",
                        target, CachedNormalRows, SlotLayout.TailRows, SlotLayout.EquipRows, SlotLayout.QuickRows));
            }
        }

        private static int HighestOccupiedRow(Inventory inventory)
        {
            // Returns -1 for an empty inventory, which leaves the target at 486 unchanged.
            int max = -1;
            foreach (var item in inventory.GetAllItems())
            {
                if (item.m_gridPos.y > max)
                {
                    max = item.m_gridPos.y;
                }
            }

            return max;
        }

        // 旧版槽位区只有 1 行装备行：把仍停在旧槽位行里的物品整体下移一行。
        // 到底或下方格子被别的物品占着时放弃，下次再试；成功后在存档里记一笔
        private static void MigrateSlotRows(Player player, Inventory inventory)
        {
            // Once marked done for this player object, later Apply calls skip the whole scan.
            if (_migrationCheckedFor == player && _migrationChecked)
            {
                return;
            }

            if (!SlotLayout.Active)
            {
                return;
            }

            if (HasMigrated(player))
            {
                _migrationCheckedFor = player;
                _migrationChecked = true;
                return;
            }

            _migrationCheckedFor = player;
            // Stays false when the shift is blocked, so a later Apply tries again.
            _migrationChecked = false;

            int width = inventory.GetWidth();
            if (width <= 0)
            {
                return;
            }

            // The old layout had one equip row plus the quick rows right below the normal rows.
            // With 8 normal rows and 1 quick row, items at y 8 and 9 are candidates, and an item
            // at y 9 moves to y 10.
            int oldSlotRows = 1 + SlotLayout.QuickRows;
            int normalRows = NormalRows(player);

            var slotItems = new List<ItemDrop.ItemData>();
            foreach (var item in inventory.GetAllItems())
            {
                if (item.m_gridPos.x >= 0 && item.m_gridPos.x < width)
                {
                    int slotRow = item.m_gridPos.y - normalRows;
                    if (slotRow >= 0 && slotRow < oldSlotRows)
                    {
                        slotItems.Add(item);
                    }
                }
            }

            if (slotItems.Count == 0)
            {
                MarkMigrated(player);
                _migrationChecked = true;
                return;
            }

            // All candidates move together, so a cell taken by another candidate does not count as
            // blocked.
            var moving = new HashSet<ItemDrop.ItemData>(slotItems);
            int height = inventory.GetHeight();
            bool blocked = false;
            foreach (var item in slotItems)
            {
                int newY = item.m_gridPos.y + 1;
                if (newY >= height)
                {
                    blocked = true;
                    break;
                }

                var below = inventory.GetItemAt(item.m_gridPos.x, newY);
                if (below != null && !moving.Contains(below))
                {
                    blocked = true;
                    break;
                }
            }

            // Nothing has moved yet at this point, so the shift either happens for every candidate
            // or for none.
            if (blocked)
            {
                return;
            }

            foreach (var item in slotItems)
            {
                item.m_gridPos = new Vector2i(item.m_gridPos.x, item.m_gridPos.y + 1);
            }

            _migrationChecked = true;
            MarkMigrated(player);
            SolviZoPlugin.Log.LogDebug(
                string.Format("背包槽位行迁移：{0} 件槽位物品已下移一行（装备行扩为 2 行、新增戒指槽）。", slotItems.Count));
        }

        private static bool HasMigrated(Player player)
        {
            try
            {
                var args = new object[] { MigratedKey, null };
                // Any failure while reading the flag counts as not migrated.
                return (bool)Access.PlayerTryGetUniqueKeyValue.Invoke(player, args) && args[1] as string == "1";
            }
            catch
            {
                return false;
            }
        }

        private static void MarkMigrated(Player player)
        {
            try
            {
                if (Access.PlayerAddUniqueKeyValue == null)
                {
                    SolviZoPlugin.Log.LogWarning(
                        "槽位行迁移：找不到 Player.AddUniqueKeyValue，迁移标记无法写进存档；本次会话仍正常，但下次进游戏可能再迁移一次。");
                    return;
                }

                // Errors are logged rather than thrown; the caller has already set
                // _migrationChecked, so the shift is not repeated in this session.
                Access.PlayerAddUniqueKeyValue.Invoke(player, new object[] { MigratedKey, "1" });
            }
            catch (Exception ex)
            {
                SolviZoPlugin.Log.LogWarning(
                    "槽位行迁移：写入迁移标记失败（" + ex.Message + "），下次进游戏可能再迁移一次。");
            }
        }

        /// <summary>
        /// Items below the target rows or outside the grid's columns go to the first free normal
        /// cell. When no cell is free they stay where they are, and Apply then keeps their rows.
        /// </summary>
        private static void RelocateStranded(Inventory inventory, int target)
        {
            int width = inventory.GetWidth();
            int normalRows = Mathf.Max(0, target - SlotLayout.TailRows);

            var stranded = new List<ItemDrop.ItemData>();
            foreach (var item in inventory.GetAllItems())
            {
                if (item.m_gridPos.y >= target || item.m_gridPos.x < 0 || item.m_gridPos.x >= width)
                {
                    stranded.Add(item);
                }
            }

            if (stranded.Count == 0)
            {
                return;
            }

            foreach (var item in stranded)
            {
                Vector2i cell = FirstFreeCell(inventory, normalRows);
                if (cell.x >= 0)
                {
                    item.m_gridPos = cell;
                }
            }
        }

        /// <summary>
        /// Scans row by row from the top-left and returns (-1, -1) when every normal cell is taken.
        /// </summary>
        private static Vector2i FirstFreeCell(Inventory inventory, int normalRows)
        {
            int width = inventory.GetWidth();
            for (int y = 0; y < normalRows; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (inventory.GetItemAt(x, y) == null)
                    {
                        return new Vector2i(x, y);
                    }
                }
            }

            return new Vector2i(-1, -1);
        }

        internal static void ApplyToLocal()
        {
            Apply(Player.m_localPlayer);
        }

        private static int _loggedRows = int.MinValue;
        internal static int CachedNormalRows { get; private set; } = BaseRows;
    }
}
