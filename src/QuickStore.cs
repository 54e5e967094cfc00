/*
 * Moves stackable items between the player's inventory and containers, and reorders an inventory's
 * grid. DoQuickStack and DoRestock first collect candidate player items, skipping locked ones and
 * the rows Spared protects. They then walk the containers from Targets in order, sharing one work
 * list and one per-name quota across all of them, so an item finished by one container is not
 * retried by the next. DoSort picks the open container or, when the inventory screen is visible,
 * the player's own inventory; a container is sorted only by the side that owns its network view,
 * and other sides send SortRpc instead. MarkChanged announces edits made directly to stacks or
 * grid positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolviZo;

// 快速存取：把背包物品存入附近容器中已有的同名物品处(入库)、从附近容器补满背包堆叠(回补)，
// 以及整理容器 / 背包。

internal static class QuickStore
{
    /// <summary>
    /// Name of the network call a non-owner sends to ask the container's owner to sort; both sides
    /// must use the same string.
    /// </summary>
    internal const string SortRpc = "LLCB_RequestSort";

    /// <summary>
    /// True only when the mod is on and at least one of the three features is enabled.
    /// </summary>
    internal static bool Enabled => SolviZoPlugin.ModEnabled.Value &&
                                    (SolviZoPlugin.QuickStackEnabled.Value || SolviZoPlugin.RestockEnabled.Value || SolviZoPlugin.SortEnabled.Value);

    internal static bool ButtonVisible => Enabled && !SeneaLCompat.Suppress(SeneaLCompat.Features.QuickStoreUi);

    internal static Container CurrentContainer()
    {
        InventoryGui gui = InventoryGui.instance;
        // The open container is read from a private InventoryGui field; the result is null when
        // the UI is absent or no container is open.
        return gui != null ? Access.InventoryGuiMCurrentContainer.GetValue(gui) as Container : null;
    }

    static void MarkChanged(Inventory inventory)
    {
        // Invoked reflectively with two false flags after stacks or grid positions were edited
        // directly.
        Access.InventoryChanged.Invoke(inventory, new object[] { false, false });
    }

    // 清掉当前拖动的物品
    static void ClearDrag()
    {
        InventoryGui gui = InventoryGui.instance;

        if (gui != null)
        {
            // A null item, null inventory and amount 0 reset the drag state, releasing any held
            // item before the stacks change.
            Access.InventoryGuiSetupDragItem.Invoke(gui, new object[] { null, null, 0 });
        }
    }

    // 操作目标：界面打开的容器；否则为范围内的注册容器
    // (他人正在使用的容器不参与，开启多人同时打开容器时除外)
    static List<Container> Targets(float range)
    {
        List<Container> targets = new();
        Container current = CurrentContainer();

        if (current != null)
        {
            // An open container wins outright and is used regardless of range or the multi-chest
            // setting.
            targets.Add(current);
            return targets;
        }

        Player player = Player.m_localPlayer;

        // A zero or negative range turns off the nearby search; the empty list makes the caller
        // show its "no container" message.
        if (player == null || range <= 0f)
        {
            return targets;
        }

        Vector3 origin = player.transform.position;
        // Squared distances avoid a square root per container: a range of 10 compares against 100.
        float rangeSqr = range * range;
        bool multiChest = SolviZoPlugin.MultiChestEnabled.Value;

        foreach (Container container in Boxes.RegisteredContainers())
        {
            if (container == null ||
                (container.transform.position - origin).sqrMagnitude > rangeSqr ||
                (!multiChest && container.IsInUse() && !container.IsOwner()))
            {
                continue;
            }

            targets.Add(container);
        }

        return targets;
    }

    // 不参与存取的物品：上锁；玩家容器中位于快捷栏/装备栏的这一行
    static bool Spared(Inventory inventory, ItemDrop.ItemData item, bool playerInventory)
    {
        if (ItemLock.IsLocked(item))
        {
            return true;
        }

        // For the player's inventory, row 0 and every row from NormalRows down are protected; a
        // container's items are spared only when locked.
        return playerInventory && (item.m_gridPos.y == 0 || item.m_gridPos.y >= SlotLayout.NormalRows(inventory));
    }

    // 快速入库：背包中可堆叠的物品，存入附近容器中已有同名物品的容器
    internal static void DoQuickStack(Player player)
    {
        ClearDrag();

        Inventory inventory = player.GetInventory();
        List<Container> containers = Targets(SolviZoPlugin.StoreRange.Value);

        if (containers.Count == 0)
        {
            player.Message(MessageHud.MessageType.Center, "附近没有可入库的容器");
            return;
        }

        List<ItemDrop.ItemData> items = new();
        Dictionary<string, int> allowed = new();   // 名称 -> 本次可存余量(<0 不限量，无 KeepAmount 时出现)

        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            // Items that cannot stack past 1 are never quick-stacked.
            if (item.m_shared.m_maxStackSize <= 1 || Spared(inventory, item, true))
            {
                continue;
            }

            items.Add(item);

            if (!allowed.ContainsKey(item.m_shared.m_name))
            {
                // The quota is computed once per name from the whole inventory, so every stack of
                // that name shares it.
                allowed[item.m_shared.m_name] = AllowedToStore(inventory, item);
            }
        }

        int groups = 0;

        if (items.Count > 0)
        {
            // Containers are tried in Targets order; stacks stored whole leave the shared list, so
            // later containers only see what is left.
            foreach (Container container in containers)
            {
                groups += StackInto(items, inventory, container.GetInventory(), allowed);
            }

            // Marked whenever candidates existed, whether or not anything was stored.
            MarkChanged(inventory);
        }

        player.Message(MessageHud.MessageType.Center, groups > 0 ? $"已入库 {groups} 组物品" : "没有可入库的物品");
    }

    // 设有 KeepAmount 时只存超出的部分(总量 − KeepAmount，至少为 0)，
    // 保证背包内至少保留 KeepAmount 个；未设置则不限量(-1)
    static int AllowedToStore(Inventory inventory, ItemDrop.ItemData item)
    {
        int keep = KeepAmount.Of(item);

        if (keep <= 0)
        {
            return -1;
        }

        // Example: KeepAmount 20 with 75 carried allows 55; with 15 carried the quota is 0 and
        // nothing of that name is stored.
        return Mathf.Max(0, inventory.CountItems(item.m_shared.m_name, -1, false) - keep);
    }

    // 把玩家物品存入容器中已有同名物品的位置；返回放入的组数
    static int StackInto(List<ItemDrop.ItemData> items, Inventory playerInventory, Inventory container, Dictionary<string, int> allowed)
    {
        // A container without an inventory contributes nothing.
        if (container == null)
        {
            return 0;
        }

        // 容器中已有的物品名称
        List<string> names = new();

        // Only names already present in this container are eligible, so quick stacking never
        // brings a new kind of item into a container.
        foreach (ItemDrop.ItemData item in container.GetAllItems())
        {
            if (!names.Contains(item.m_shared.m_name))
            {
                names.Add(item.m_shared.m_name);
            }
        }

        int stored = 0;

        foreach (string name in names)
        {
            // Walking backward keeps indices valid when RemoveAt drops a fully stored item.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                ItemDrop.ItemData item = items[i];

                if (item.m_shared.m_name != name)
                {
                    continue;
                }

                // A non-negative entry is a quota; -1 means unlimited and goes to StoreWhole
                // instead.
                if (allowed.TryGetValue(name, out int limit) && limit >= 0)
                {
                    if (limit <= 0)
                    {
                        continue;   // 已无可存余量
                    }

                    // 有上限时只存入余量以内的部分
                    if (StoreExcess(item, container, ref limit) > 0)
                    {
                        stored++;
                    }

                    // The reduced quota is written back so later stacks and later containers share
                    // what remains.
                    allowed[name] = limit;

                    // The player only loses the item once its whole stack has moved; a partly
                    // stored item stays in the list with its remainder.
                    if (item.m_stack <= 0)
                    {
                        playerInventory.RemoveItem(item);
                        items.RemoveAt(i);
                    }
                }
                else if (StoreWhole(item, container))
                {
                    playerInventory.RemoveItem(item);
                    items.RemoveAt(i);
                    stored++;
                }
            }
        }

        return stored;
    }

    // 整组入库
    static bool StoreWhole(ItemDrop.ItemData item, Inventory container)
    {
        if (!SolviZoPlugin.StoreTopDown.Value)
        {
            // 直接交给原版的 AddItem
            return container.AddItem(item);
        }

        // 逐次选目标格放置：优先未满的同名同品质堆，否则首个空位
        while (item.m_stack > 0)
        {
            // Each pass picks a fresh target, because a partial stack can fill up and send the
            // rest of the item to another cell.
            Vector2i cell = FreeSpaceCell(container, item);

            if (cell.x < 0)
            {
                return false;
            }

            int prev = item.m_stack;

            // A call counts as failed only if the stack did not shrink; a false result after a
            // partial move keeps looping with the remainder.
            if (!SolviZo.MultiChest.MultiChestHelper.AddItemAt(container, item, prev, cell.x, cell.y) &&
                item.m_stack == prev)
            {
                return false;
            }
        }

        return true;
    }

    // 在余量 limit 以内逐次放入容器，并扣减 limit；返回本次实际放入的数量
    static int StoreExcess(ItemDrop.ItemData item, Inventory container, ref int limit)
    {
        int stored = 0;

        // Stops when the quota is spent, the item is empty, the container has no free cell, or a
        // call moves nothing.
        while (limit > 0 && item.m_stack > 0)
        {
            Vector2i cell = FreeSpaceCell(container, item);

            if (cell.x < 0)
            {
                break;
            }

            int prev = item.m_stack;
            // Never offers more than the quota: a quota of 55 with a stack of 75 offers 55 and
            // leaves 20 with the player.
            int amount = Mathf.Min(limit, prev);

            if (!SolviZo.MultiChest.MultiChestHelper.AddItemAt(container, item, amount, cell.x, cell.y) &&
                item.m_stack == prev)
            {
                break;
            }

            // The amount moved is measured from how far the stack dropped, so a call that moved
            // less than requested is charged only for what actually left.
            int delta = prev - item.m_stack;

            if (delta <= 0)
            {
                break;
            }

            limit -= delta;
            stored += delta;
        }

        return stored;
    }

    // 单堆放入时的落点：先取首个可堆叠的同名同品质堆，否则首个空位；都无则返回 (-1,-1)
    static Vector2i FreeSpaceCell(Inventory container, ItemDrop.ItemData item)
    {
        // Existing partial stacks come first, matching name and quality, in the container's item
        // order; full stacks are passed over.
        foreach (ItemDrop.ItemData other in container.GetAllItems())
        {
            if (other.m_shared.m_name == item.m_shared.m_name && other.m_quality == item.m_quality && other.m_stack < other.m_shared.m_maxStackSize)
            {
                return other.m_gridPos;
            }
        }

        // Empty cells are searched row by row from the top-left, so new stacks fill the top of the
        // container first.
        for (int y = 0; y < container.GetHeight(); y++)
        {
            for (int x = 0; x < container.GetWidth(); x++)
            {
                if (container.GetItemAt(x, y) == null)
                {
                    return new Vector2i(x, y);
                }
            }
        }

        // x = -1 is the marker both callers check for "no room".
        return new Vector2i(-1, -1);
    }

    // 快速回补：从附近容器取同名同品质物品，补满背包中未满的堆叠(可限定只补消耗品/弹药)
    internal static void DoRestock(Player player)
    {
        ClearDrag();

        Inventory inventory = player.GetInventory();
        List<Container> containers = Targets(SolviZoPlugin.StoreRange.Value);

        if (containers.Count == 0)
        {
            player.Message(MessageHud.MessageType.Center, "附近没有可回补的容器");
            return;
        }

        bool onlyAmmo = SolviZoPlugin.RestockOnlyAmmoAndConsumables.Value;
        List<RestockItem> items = new();
        Dictionary<string, int> budgets = new();   // 名称 -> 本次可补余量

        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            if (!CanRestock(inventory, item, onlyAmmo))
            {
                continue;
            }

            // Without KeepAmount the whole gap to a full stack is requested: a stack of 30 out of
            // 100 asks for 70.
            int deficit = item.m_shared.m_maxStackSize - item.m_stack;
            int gain = deficit;

            int keep = KeepAmount.Of(item);

            // With KeepAmount the gain is capped so the total carried only reaches that amount;
            // Budget shares that cap across stacks of the same name.
            if (keep > 0)
            {
                gain = Budget(budgets, inventory, item, keep, deficit);

                if (gain <= 0)
                {
                    continue;
                }
            }

            // Max is the size this stack should reach; Current tracks how much has been pulled
            // toward it so far.
            items.Add(new RestockItem { Item = item, Current = item.m_stack, Max = item.m_stack + gain });
        }

        int total = items.Count;
        int restocked = 0;

        if (total > 0)
        {
            foreach (Container container in containers)
            {
                // Entries completed by one container leave the list, so later containers only
                // serve what is still short.
                restocked += RestockFrom(items, inventory, container.GetInventory());
            }

            MarkChanged(inventory);
        }

        // The numbers are entries filled completely against all candidates; a partly filled entry
        // is not counted as restocked.
        player.Message(MessageHud.MessageType.Center, total == 0 ? "没有需要回补的物品" : $"已回补 {restocked} / {total} 件物品");
    }

    // 可回补：可堆叠且未满、不带自定义数据、且不在锁定/快捷栏/装备栏等保留位置
    static bool CanRestock(Inventory inventory, ItemDrop.ItemData item, bool onlyAmmo)
    {
        if (item.m_shared.m_maxStackSize <= 1 || item.m_stack >= item.m_shared.m_maxStackSize)
        {
            return false;
        }

        // Items carrying custom data are left out, just as such sources are skipped in
        // RestockFrom.
        if (item.m_customData != null && item.m_customData.Count > 0)
        {
            return false;
        }

        if (onlyAmmo)
        {
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;

            if (type != ItemDrop.ItemData.ItemType.Consumable && type != ItemDrop.ItemData.ItemType.Ammo)
            {
                return false;
            }
        }

        return !Spared(inventory, item, true);
    }

    // 同名物品补到 KeepAmount 的本次余量(同名多个堆叠共用)
    static int Budget(Dictionary<string, int> budgets, Inventory inventory, ItemDrop.ItemData item, int keep, int deficit)
    {
        // The first stack of a name sets the remainder to KeepAmount minus everything carried:
        // KeepAmount 50 with stacks of 10 and 20 leaves 20, which the first stack takes in full,
        // so the second gets 0.
        if (!budgets.TryGetValue(item.m_shared.m_name, out int left))
        {
            left = keep - inventory.CountItems(item.m_shared.m_name, -1, false);
        }

        int gain = Mathf.Clamp(left, 0, deficit);
        // Each stack takes at most its own deficit, and what it leaves of the remainder goes to
        // the later stacks of that name. A negative remainder stays negative, so they get 0.
        budgets[item.m_shared.m_name] = left - gain;

        return gain;
    }

    class RestockItem
    {
        internal ItemDrop.ItemData Item;
        internal int               Current;
        internal int               Max;
    }

    // 从容器中匹配同名同品质的物品，补到背包所需数量；补满的物品就此移除
    static int RestockFrom(List<RestockItem> items, Inventory playerInventory, Inventory container)
    {
        if (container == null)
        {
            return 0;
        }

        int restocked = 0;

        // Walking backward lets RemoveAt drop a finished entry without skipping the next one.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            RestockItem restockItem = items[i];
            // The container's items are fetched again for each entry, so the list reflects moves
            // already made for earlier entries.
            List<ItemDrop.ItemData> sources = container.GetAllItems();

            for (int j = sources.Count - 1; j >= 0; j--)
            {
                ItemDrop.ItemData source = sources[j];

                if (source.m_shared.m_name != restockItem.Item.m_shared.m_name || source.m_quality != restockItem.Item.m_quality)
                {
                    continue;
                }

                if (source.m_customData != null && source.m_customData.Count > 0)
                {
                    continue;
                }

                // Takes the smaller of what the entry still needs and what the source holds:
                // needing 70 from a stack of 50 takes 50, then 20 from the next matching source.
                int amount = Mathf.Min(restockItem.Max - restockItem.Current, source.m_stack);

                if (amount <= 0)
                {
                    continue;
                }

                restockItem.Current += amount;
                // The amount goes to the existing stack's cell, so it merges into that stack
                // instead of taking a new slot.
                playerInventory.MoveItemToThis(container, source, amount, restockItem.Item.m_gridPos.x, restockItem.Item.m_gridPos.y);

                // Current counts the requested amount; once it reaches Max the entry is finished
                // and the scan of this container stops.
                if (restockItem.Current >= restockItem.Max)
                {
                    items.RemoveAt(i);
                    restocked++;
                    break;
                }
            }
        }

        return restocked;
    }

    // 整理：当前打开的容器，否则背包(仅在打开背包时)
    internal static void DoSort(Player player)
    {
        Container current = CurrentContainer();

        if (current != null)
        {
            SortContainer(current);
        }
        else if (InventoryGui.IsVisible())
        {
            // With no container open, the player's own items are sorted only while the inventory
            // screen is visible.
            SortInventory(player.GetInventory(), true);
        }
    }

    // 持有网络对象所有权时直接整理，否则请求所有者整理
    internal static void SortContainer(Container container)
    {
        if (container == null)
        {
            return;
        }

        // The network view is read through a private field; without one nothing is sorted.
        ZNetView netView = Access.ContainerNview.GetValue(container) as ZNetView;

        if (netView == null)
        {
            return;
        }

        if (netView.IsOwner())
        {
            SortInventory(container.GetInventory(), false);
        }
        else
        {
            // A non-owner never edits the inventory itself; it sends SortRpc so the owner can
            // sort.
            netView.InvokeRPC(SortRpc);
        }
    }

    // 所有者端处理整理请求
    internal static void RequestSort(Container container)
    {
        if (container == null)
        {
            return;
        }

        ZNetView netView = Access.ContainerNview.GetValue(container) as ZNetView;

        // Ownership is checked again where the request is handled, so only the owning side
        // rewrites the grid.
        if (netView != null && netView.IsOwner())
        {
            SortInventory(container.GetInventory(), false);
        }
    }

    // 收集可整理的物品 → 锁定物品的格子避让 → 同名物品合并堆叠 → 排序重排 → 通知变化
    internal static void SortInventory(Inventory inventory, bool playerInventory)
    {
        if (inventory == null)
        {
            return;
        }

        List<ItemDrop.ItemData> items = new();
        HashSet<Vector2i> reserved = new();

        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            // Spared items keep their cells, and locked ones also reserve them so nothing is
            // placed on top; the player's protected rows are already outside BuildSlots.
            if (Spared(inventory, item, playerInventory))
            {
                if (ItemLock.IsLocked(item))
                {
                    reserved.Add(item.m_gridPos);
                }

                continue;
            }

            items.Add(item);
        }

        List<Vector2i> slots = BuildSlots(inventory, playerInventory);
        slots.RemoveAll(slot => reserved.Contains(slot));

        // Merging before sorting shrinks the list, so the cells freed by merged stacks are reused
        // by the new layout.
        MergeStacks(items, inventory);
        items.Sort(SortCompare);

        // Items take slots in sorted order; any item beyond the number of available slots keeps
        // its current position.
        for (int i = 0; i < items.Count && i < slots.Count; i++)
        {
            items[i].m_gridPos = slots[i];
        }

        MarkChanged(inventory);
    }

    // 可排序的格子顺序
    static List<Vector2i> BuildSlots(Inventory inventory, bool playerInventory)
    {
        int width = inventory.GetWidth();
        List<Vector2i> slots = new();

        if (playerInventory)
        {
            // 背包跳过第 0 行(快捷栏)和普通行以下的行，按配置从上到下或从下到上
            int topRow = SlotLayout.NormalRows(inventory) - 1;

            if (SolviZoPlugin.SortTopDown.Value)
            {
                for (int y = 1; y <= topRow; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        slots.Add(new Vector2i(x, y));
                    }
                }
            }
            else
            {
                // Bottom-up order fills the last normal row first, still left to right within each
                // row.
                for (int y = topRow; y >= 1; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        slots.Add(new Vector2i(x, y));
                    }
                }
            }
        }
        else
        {
            // Containers use every cell, row by row from the top.
            for (int y = 0; y < inventory.GetHeight(); y++)
            {
                for (int x = 0; x < width; x++)
                {
                    slots.Add(new Vector2i(x, y));
                }
            }
        }

        return slots;
    }

    static void MergeStacks(List<ItemDrop.ItemData> items, Inventory inventory)
    {
        // Partial stacks are grouped by name plus quality; full stacks and items with custom data
        // are left as they are.
        Dictionary<string, List<ItemDrop.ItemData>> groups = new();

        foreach (ItemDrop.ItemData item in items)
        {
            if (item.m_stack >= item.m_shared.m_maxStackSize || (item.m_customData != null && item.m_customData.Count > 0))
            {
                continue;
            }

            string key = item.m_shared.m_name + "#" + item.m_quality;

            if (!groups.TryGetValue(key, out var group))
            {
                group = new List<ItemDrop.ItemData>();
                groups[key] = group;
            }

            group.Add(item);
        }

        foreach (var group in groups.Values)
        {
            if (group.Count <= 1)
            {
                continue;
            }

            // Stacks are refilled in group order from the pooled total: 30, 40 and 50 with a limit
            // of 100 become 100, 20 and 0, and the empty one is removed from both the inventory
            // and the list.
            int total = 0;

            foreach (ItemDrop.ItemData item in group)
            {
                total += item.m_stack;
            }

            int maxStack = group[0].m_shared.m_maxStackSize;

            foreach (ItemDrop.ItemData item in group)
            {
                if (total <= 0)
                {
                    item.m_stack = 0;
                    inventory.RemoveItem(item);
                    items.Remove(item);
                }
                else
                {
                    item.m_stack = Mathf.Min(maxStack, total);
                    total -= item.m_stack;
                }
            }
        }
    }

    // 排序标准 → (同标准内)名称 → 品质 → 数量
    static int SortCompare(ItemDrop.ItemData a, ItemDrop.ItemData b)
    {
        int result = SortKey(a).CompareTo(SortKey(b));

        if (result == 0)
        {
            result = string.CompareOrdinal(a.m_shared.m_name, b.m_shared.m_name);
        }

        if (result == 0)
        {
            // Negating the comparison puts higher quality, then larger stacks, first among items
            // of the same name.
            result = -a.m_quality.CompareTo(b.m_quality);
        }

        if (result == 0)
        {
            result = -a.m_stack.CompareTo(b.m_stack);
        }

        return result;
    }

    static IComparable SortKey(ItemDrop.ItemData item)
    {
        // Each criterion returns a single type for every item, so CompareTo only compares like
        // with like.
        switch (SolviZoPlugin.SortCriteria.Value)
        {
            case SortCriteriaEnum.Name:
            {
                return item.m_shared.m_name;
            }

            case SortCriteriaEnum.Value:
            {
                return item.m_shared.m_value;
            }

            case SortCriteriaEnum.Weight:
            {
                return item.m_shared.m_weight;
            }

            default:
            {
                // 类型序数经映射表转换为分类序
                int type = (int)item.m_shared.m_itemType;
                // Type ordinals outside the table fall back to the raw ordinal.
                return type >= 0 && type < TypeToCategory.Length ? TypeToCategory[type] : type;
            }
        }
    }

    // 按物品类型序数索引的分类序
    static readonly int[] TypeToCategory = { 0, 2, 4, 7, 7, 8, 10, 10, 0, 6, 0, 10, 10, 1, 7, 7, 0, 10, 9, 7, 7, 3, 7, 5 };
}
