/*
 * Maps a block of tail rows at the bottom of the local player's inventory grid to nine equipment
 * slots and a quick-slot row, and keeps equipped items placed on those slots. Rows above the tail
 * form the normal backpack. Two equipment rows follow when the equipment row is active, then one
 * quick row when quick slots are active. The position helpers convert between slot indices and
 * cells. The slot rules decide which item may sit in which slot. The movers mostly rewrite
 * m_gridPos directly and push any occupant to the first free normal cell. Wishbone, demister and
 * ring slots have no vanilla equipment field, so their contents are tracked here, and the game is
 * asked to recompute status effects when they change.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo
{
    internal static class SlotLayout
    {
        /// <summary>
        /// Row width used when decoding a cell into an equipment or quick-slot index in
        /// TryEquipmentSlot and TryQuickSlot.
        /// </summary>
        internal const int Width = 8;

        /// <summary>
        /// Evaluated on every read. Because it calls Suppress, the first read after detection logs
        /// the yield, and a yield removes the two equipment rows from every tail-row calculation.
        /// </summary>
        internal static bool EquipActive => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.EquipmentRowEnabled.Value && !SeneaLCompat.Suppress(SeneaLCompat.Features.EquipRow);
        internal static bool QuickActive => QuickSlots.Active;

        /// <summary>
        /// Two rows of eight give 16 cells, of which only indices 0 to 8 are used by the nine
        /// slots.
        /// </summary>
        internal static int EquipRows => EquipActive ? 2 : 0; // 装备板块两行，对应装备栏九格
        internal static int QuickRows => QuickActive ? 1 : 0;
        /// <summary>
        /// For example, with both features active TailRows is 3. A 10-row inventory then has
        /// NormalRows 7, equipment rows at y 7 and 8, and the quick row at y 9.
        /// </summary>
        internal static int TailRows => EquipRows + QuickRows;
        internal static bool Active => TailRows > 0;

        /// <summary>
        /// Slots 0 to 4 and 7 mirror vanilla equipment fields, while 5, 6 and 8 exist only on this
        /// grid; EquipNames and EquipTypes are indexed by the same numbers.
        /// </summary>
        internal const int EquipSlotCount = 9;
        internal const int WishboneSlot = 5;
        internal const int DemisterSlot = 6;
        internal const int TrinketSlot = 7;
        internal const int RingSlot = 8;
        private const int UtilitySlot = 4;
        internal static readonly string[] EquipNames = { "头盔", "胸甲", "护腿", "护肩", "工具", "许愿骨", "祛雾灯", "饰品", "戒指" };

        /// <summary>
        /// Compares by reference with the local player's inventory, and returns false whenever
        /// there is no local player.
        /// </summary>
        internal static bool IsPlayerInventory(Inventory inventory)
        {
            var player = Player.m_localPlayer;
            return inventory != null && player != null && player.GetInventory() == inventory;
        }

        /// <summary>
        /// Clamped at zero, so an inventory shorter than the tail has no normal rows rather than a
        /// negative count.
        /// </summary>
        internal static int NormalRows(Inventory inventory)
        {
            return Mathf.Max(0, inventory.GetHeight() - TailRows);
        }

        /// <summary>
        /// Lays slots out on the inventory's own width, with Max(1, …) preventing division by zero.
        /// With width 8, slot 5 maps to (5, NormalRows) and slot 8 maps to (0, NormalRows + 1).
        /// </summary>
        internal static Vector2i EquipmentPos(Inventory inventory, int slot)
        {
            int width = Mathf.Max(1, inventory.GetWidth());
            return new Vector2i(slot % width, NormalRows(inventory) + slot / width);
        }

        internal static Vector2i QuickPos(Inventory inventory, int index)
        {
            return new Vector2i(index, NormalRows(inventory) + EquipRows);
        }

        /// <summary>
        /// Inverse of EquipmentPos on an eight-wide grid. For example, (1, NormalRows + 1) decodes
        /// to 9, which fails the EquipSlotCount check, so only the first cell of the second row is
        /// a slot.
        /// </summary>
        internal static bool TryEquipmentSlot(Inventory inventory, Vector2i pos, out int slot)
        {
            slot = -1;
            if (!EquipActive || pos.x < 0 || pos.x >= Width)
                return false;

            int row = pos.y - NormalRows(inventory);
            if (row < 0 || row >= EquipRows)
                return false;

            int candidate = row * Width + pos.x;
            if (candidate < 0 || candidate >= EquipSlotCount)
                return false;

            slot = candidate;
            return true;
        }

        /// <summary>
        /// Only the single row right after the equipment rows qualifies, and the index is simply
        /// the column, 0 to 7.
        /// </summary>
        internal static bool TryQuickSlot(Inventory inventory, Vector2i pos, out int index)
        {
            index = -1;
            if (!QuickActive || pos.x < 0 || pos.x >= Width || pos.y != NormalRows(inventory) + EquipRows)
                return false;

            index = pos.x;
            return true;
        }

        // 头盔、胸甲、护腿、护肩、工具、许愿骨、祛雾灯、饰品、戒指
        private static readonly ItemDrop.ItemData.ItemType[] EquipTypes =
        {
            ItemDrop.ItemData.ItemType.Helmet,
            ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs,
            ItemDrop.ItemData.ItemType.Shoulder,
            ItemDrop.ItemData.ItemType.Utility,
            (ItemDrop.ItemData.ItemType)(-1), // 许愿骨：专属槽，不按类型匹配
            (ItemDrop.ItemData.ItemType)(-1), // 祛雾灯：专属槽，不按类型匹配
            ItemDrop.ItemData.ItemType.Trinket, // 饰品：原版饰品槽
            (ItemDrop.ItemData.ItemType)(-1), // 戒指：专属槽，不按类型匹配
        };

        /// <summary>
        /// Checks dedicated names first, so a wishbone goes to slot 5 whatever its item type.
        /// Otherwise it returns the first index whose EquipTypes entry equals the item's type, so a
        /// Trinket-type item gets 7 and a Helmet gets 0.
        /// </summary>
        internal static int SlotOf(ItemDrop.ItemData item)
        {
            if (item == null)
                return -1;

            int dedicated = DedicatedSlotOf(item);
            if (dedicated >= 0)
                return dedicated;

            var type = item.m_shared.m_itemType;
            for (int i = 0; i < EquipTypes.Length; i++)
            {
                if (EquipTypes[i] == type)
                    return i;
            }

            return -1;
        }

        // 许愿骨专属槽（槽位 5）：按名称识别，不受类型限制
        private const string WishboneName = "$item_wishbone";
        // 祛雾灯专属槽（槽位 6）：按名称识别，不受类型限制
        internal const string DemisterName = "$item_demister";
        // 饰品：按原版饰品类型（Trinket）识别，不设专属槽
        // 戒指专属槽（槽位 8）：按配置的物品名识别
        private static readonly string[] DefaultRingNames = { "Andvaranaut", "GoldRubyRing", "SilverRing" };

        // 返回物品的专属槽（5 许愿骨、6 祛雾灯、8 戒指），否则 -1
        internal static int DedicatedSlotOf(ItemDrop.ItemData item)
        {
            if (item == null)
                return -1;

            // Wishbone and demister are matched exactly on the shared name. Ring names come from
            // the plugin's configured list, compared ignoring case, with empty entries skipped.
            string name = item.m_shared.m_name;
            if (name == WishboneName)
                return WishboneSlot;
            if (name == DemisterName)
                return DemisterSlot;

            foreach (string ring in SolviZoPlugin.RingSlotItemNames())
            {
                if (ring.Length > 0 && string.Equals(ring, name, StringComparison.OrdinalIgnoreCase))
                    return RingSlot;
            }

            return -1;
        }

        internal static bool IsDedicatedSlot(int slot)
        {
            return slot == WishboneSlot || slot == DemisterSlot || slot == RingSlot;
        }

        /// <summary>
        /// True for slots 0 to 4 and 7, the ones that must also go through the game's own
        /// EquipItem.
        /// </summary>
        internal static bool NeedsVanillaEquip(int slot)
        {
            return slot >= 0 && slot < EquipSlotCount && !IsDedicatedSlot(slot);
        }

        // 把专品（许愿骨/祛雾灯/戒指）移到其专属槽，占位物品挪到普通板块空位；成功返回 true
        internal static bool MoveToDedicatedSlot(Player player, ItemDrop.ItemData item, int slot)
        {
            // Succeeds only if the item belongs to exactly this dedicated slot and is in the
            // player's inventory. An occupant of the target cell is moved to the first free normal
            // cell. If there is none, nothing moves and the method returns false before effects
            // are synced.
            if (player == null || item == null || !IsDedicatedSlot(slot) || DedicatedSlotOf(item) != slot)
                return false;
            var inventory = player.GetInventory();
            if (inventory == null || !inventory.ContainsItem(item))
                return false;
            var pos = EquipmentPos(inventory, slot);
            var occupant = inventory.GetItemAt(pos.x, pos.y);
            if (occupant != null && occupant != item)
            {
                var free = FindFreeNormalCell(inventory);
                if (free.x < 0)
                    return false;
                occupant.m_gridPos = free;
            }

            item.m_gridPos = pos;
            SyncSpecialEffects(player);
            return true;
        }

        // 专品若通过原版槽位（工具/饰品）装着则先卸下并交还其专属槽
        internal static void ClearDedicatedFromVanillaSlots(Player player)
        {
            // Only the utility (4) and trinket (7) slots are checked for dedicated items worn
            // through a vanilla slot.
            ClearOne(player, UtilitySlot); // 工具
            ClearOne(player, TrinketSlot); // 饰品
        }

        private static void ClearOne(Player player, int vanillaSlot)
        {
            var item = GetEquipped(player, vanillaSlot);
            int dedicated = item != null ? DedicatedSlotOf(item) : -1;
            // The item is unequipped before the move, so if MoveToDedicatedSlot fails for lack of
            // space it stays unequipped at its current cell.
            if (dedicated < 0 || dedicated == vanillaSlot)
                return;
            player.UnequipItem(item, false);
            MoveToDedicatedSlot(player, item, dedicated);
        }

        // 物品能否放进装备板块的指定槽
        internal static bool ValidForSlot(int slot, ItemDrop.ItemData item)
        {
            // A dedicated slot accepts only its own item, and a dedicated item is refused by every
            // other slot even if its type would match. For example, a wishbone fits slot 5 and no
            // other slot.
            if (item == null || slot < 0 || slot >= EquipSlotCount)
                return false;
            if (IsDedicatedSlot(slot))
                return DedicatedSlotOf(item) == slot;
            // 专品只能放进自己的专属槽，不能拖入普通装备槽
            if (DedicatedSlotOf(item) >= 0)
                return false;
            return item.m_shared.m_itemType == EquipTypes[slot];
        }

        // 字段用反射读取：游戏更新可能改/删这些成员
        internal static ItemDrop.ItemData GetEquipped(Player player, int slot)
        {
            // After the guards, the default branch is reached only for slot 7. The values come
            // from reflected fields, so the cast fails if such a field holds another type.
            if (slot < 0 || slot >= EquipSlotCount || IsDedicatedSlot(slot)) // 专属槽无原版对应项
                return null;
            switch (slot)
            {
                case 0: return (ItemDrop.ItemData)Access.HumanoidHelmetItem.GetValue(player);
                case 1: return (ItemDrop.ItemData)Access.HumanoidChestItem.GetValue(player);
                case 2: return (ItemDrop.ItemData)Access.HumanoidLegItem.GetValue(player);
                case 3: return (ItemDrop.ItemData)Access.HumanoidShoulderItem.GetValue(player);
                case 4: return (ItemDrop.ItemData)Access.HumanoidUtilityItem.GetValue(player);
                default: return (ItemDrop.ItemData)Access.HumanoidTrinketItem.GetValue(player);
            }
        }

        /// <summary>
        /// Scratch buffers shared across calls to ProjectEquipped, sized to the slot count so at
        /// most nine moves are collected.
        /// </summary>
        private static readonly ItemDrop.ItemData[] _movingItems = new ItemDrop.ItemData[EquipSlotCount];
        private static readonly Vector2i[] _movingTargets = new Vector2i[EquipSlotCount];

        /// <summary>
        /// Scans normal rows top-down, or bottom-up when topFirst is false, left to right within a
        /// row, then the quick row. Equipment rows are never offered, and (-1, -1) means no empty
        /// cell.
        /// </summary>
        internal static Vector2i FindEmptySlot(Inventory inventory, bool topFirst)
        {
            // 开启自上而下拾取时，一律从最上行开始找空位。
            if (SolviZoPlugin.PickupTopDown.Value)
                topFirst = true;

            int width = inventory.GetWidth();
            int normalRows = NormalRows(inventory);
            for (int row = 0; row < normalRows; row++)
            {
                int y = topFirst ? row : normalRows - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    if (inventory.GetItemAt(x, y) == null)
                        return new Vector2i(x, y);
                }
            }

            if (QuickActive)
            {
                int y = normalRows + EquipRows;
                for (int x = 0; x < width; x++)
                {
                    if (inventory.GetItemAt(x, y) == null)
                        return new Vector2i(x, y);
                }
            }

            return new Vector2i(-1, -1);
        }

        /// <summary>
        /// Always scans top-down and left to right, ignoring PickupTopDown, and never returns an
        /// equipment or quick-row cell.
        /// </summary>
        private static Vector2i FindFreeNormalCell(Inventory inventory)
        {
            int width = inventory.GetWidth();
            int normalRows = NormalRows(inventory);
            for (int row = 0; row < normalRows; row++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (inventory.GetItemAt(x, row) == null)
                        return new Vector2i(x, row);
                }
            }

            return new Vector2i(-1, -1);
        }

        // 装备板块内装备被卸下后，转移至普通板块空位
        internal static void ReturnUnequipped(Player player)
        {
            // For each vanilla-backed slot, an item sitting on that slot's cell but not currently
            // equipped there is moved out; if the backpack is full it stays put.
            if (!EquipActive)
                return;

            var inventory = player.GetInventory();
            if (inventory == null)
                return;

            for (int slot = 0; slot < EquipSlotCount; slot++)
            {
                if (IsDedicatedSlot(slot))
                    continue;
                var item = ItemInSlot(inventory, slot);
                if (item == null || item == GetEquipped(player, slot))
                    continue;
                var free = FindFreeNormalCell(inventory);
                if (free.x >= 0)
                    item.m_gridPos = free;
            }
        }

        // 装备失败时物品仍停在装备板块，转移至普通板块空位
        internal static void ReturnToBackpack(Humanoid humanoid, ItemDrop.ItemData item)
        {
            // Acts only for the local player, and only when the item sits on a slot cell of the
            // equipment rows, including the dedicated slots.
            if (!EquipActive || item == null || humanoid == null || humanoid != Player.m_localPlayer)
                return;

            var inventory = humanoid.GetInventory();
            if (inventory == null || !inventory.ContainsItem(item) || !TryEquipmentSlot(inventory, item.m_gridPos, out _))
                return;

            var free = FindFreeNormalCell(inventory);
            if (free.x >= 0)
                item.m_gridPos = free;
        }

        // 把已装备的物品移动到装备板块中对应的槽位。
        internal static void ProjectEquipped(Player player)
        {
            // Works in three passes: collect equipped items that are out of place, clear occupants
            // from their targets, then assign every target. Assigning last keeps items that trade
            // cells with each other from being evicted as occupants. For example, a helmet at (3,
            // 0) moves to (0, NormalRows) after whatever sat there goes to the first free cell.
            if (!EquipActive)
                return;

            var inventory = player.GetInventory();
            if (inventory == null)
                return;

            // 先把通过原版槽位装着的专品卸下并交还其专属槽
            ClearDedicatedFromVanillaSlots(player);

            int moving = 0;
            for (int slot = 0; slot < EquipSlotCount; slot++)
            {
                var item = GetEquipped(player, slot);
                if (item == null)
                    continue;
                int dedicated = DedicatedSlotOf(item);
                var pos = EquipmentPos(inventory, dedicated >= 0 ? dedicated : slot);
                if (item.m_gridPos == pos)
                    continue;
                _movingItems[moving] = item;
                _movingTargets[moving] = pos;
                moving++;
            }

            if (moving == 0)
                return;

            // An occupant that is itself one of the collected items will leave its cell in the
            // final pass, so it is not evicted here.
            for (int i = 0; i < moving; i++)
            {
                var occupant = inventory.GetItemAt(_movingTargets[i].x, _movingTargets[i].y);
                if (occupant == null || occupant == _movingItems[i] || IsMoving(occupant, moving))
                    continue;
                var free = FindFreeNormalCell(inventory);
                if (free.x >= 0)
                    occupant.m_gridPos = free;
                else
                    // With no free normal cell the occupant stays, and so does the equipped item.
                    _movingTargets[i] = _movingItems[i].m_gridPos;
            }

            // Targets that were reset in the loop above equal the item's current position, so
            // those assignments change nothing.
            for (int i = 0; i < moving; i++)
                _movingItems[i].m_gridPos = _movingTargets[i];
        }

        private static bool IsMoving(ItemDrop.ItemData item, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (_movingItems[i] == item)
                    return true;
            }

            return false;
        }

        // 物品对应的装备/专属槽为空时返回该槽，否则 -1
        internal static int FreeEquipSlotFor(Inventory inventory, ItemDrop.ItemData item)
        {
            // Returns the item's slot only when the cell for that slot is empty. For example, a
            // helmet returns 0 only if (0, NormalRows) holds nothing.
            if (!EquipActive || !IsPlayerInventory(inventory))
                return -1;
            int slot = SlotOf(item);
            if (slot < 0)
                return -1;
            var pos = EquipmentPos(inventory, slot);
            return inventory.GetItemAt(pos.x, pos.y) == null ? slot : -1;
        }

        // 能否拖放装备到指定格
        internal static bool CanDrop(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
        {
            // Drops onto other inventories or onto non-equipment cells are always allowed; only
            // equipment cells apply ValidForSlot.
            if (!EquipActive)
                return true;
            var inventory = (Inventory)Access.InventoryGridMInventory.GetValue(grid);
            if (!IsPlayerInventory(inventory) || !TryEquipmentSlot(inventory, pos, out int slot))
                return true;
            return ValidForSlot(slot, item);
        }

        // 拖放成功后装入对应槽
        internal static void AfterDrop(InventoryGrid grid, Vector2i pos, bool dropped)
        {
            // Only vanilla-backed slots trigger EquipItem; a drop into a dedicated slot relies on
            // the grid position alone. IsPlayerInventory has already ensured that the local player
            // exists.
            if (!dropped || !EquipActive)
                return;
            var inventory = (Inventory)Access.InventoryGridMInventory.GetValue(grid);
            if (!IsPlayerInventory(inventory) || !TryEquipmentSlot(inventory, pos, out int slot))
                return;
            var item = inventory.GetItemAt(pos.x, pos.y);
            if (ValidForSlot(slot, item) && NeedsVanillaEquip(slot))
                Player.m_localPlayer.EquipItem(item, false);
        }

        // 物品在专属槽（许愿骨=5 / 祛雾灯=6 / 戒指=8）
        internal static bool InDedicatedSlot(Inventory inventory, ItemDrop.ItemData item)
        {
            // True when the item is in the inventory and its cell decodes to slot 5, 6 or 8.
            return item != null && inventory != null && inventory.ContainsItem(item)
                && TryEquipmentSlot(inventory, item.m_gridPos, out int slot) && IsDedicatedSlot(slot);
        }

        // 取装备板块指定槽的物品
        internal static ItemDrop.ItemData ItemInSlot(Inventory inventory, int slot)
        {
            if (inventory == null || slot < 0 || slot >= EquipSlotCount)
                return null;
            var pos = EquipmentPos(inventory, slot);
            return inventory.GetItemAt(pos.x, pos.y);
        }

        // 专属槽改物品时通知游戏重算状态效果
        private static ItemDrop.ItemData _wishboneInSlot;
        private static ItemDrop.ItemData _demisterInSlot;
        private static ItemDrop.ItemData _ringInSlot;
        /// <summary>
        /// Compares the three slot contents by reference with the last values seen. The cache reset
        /// and the reflected status-effect update run only when one of them changes. The cached
        /// fields start null, so a first call with all three slots empty does nothing.
        /// </summary>
        internal static void SyncSpecialEffects(Player player)
        {
            if (!EquipActive || player == null || player != Player.m_localPlayer)
                return;
            var inventory = player.GetInventory();
            if (inventory == null)
                return;
            var wishbone = ItemInSlot(inventory, WishboneSlot);
            var demister = ItemInSlot(inventory, DemisterSlot);
            var ring = ItemInSlot(inventory, RingSlot);
            if (wishbone == _wishboneInSlot && demister == _demisterInSlot && ring == _ringInSlot)
                return;
            _wishboneInSlot = wishbone;
            _demisterInSlot = demister;
            _ringInSlot = ring;
            Patches.EpicLootToolSlotProvider.ResetCache(); // 专属槽物品变了，清空缓存
            Access.HumanoidUpdateEquipmentStatusEffects.Invoke(player, null);
        }
    }
}
