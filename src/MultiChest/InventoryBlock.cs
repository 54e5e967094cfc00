/*
 * A set of blocked cells is attached to each Inventory without changing that type. The weak table
 * lets a record go away together with its inventory, and Get creates the record on first use.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SolviZo.MultiChest;

// 每个背包一份的格子封锁记录：有格子被封锁时拒绝拾取
internal sealed class InventoryBlock
{
    private static readonly ConditionalWeakTable<Inventory, InventoryBlock> Blocks = new();
    private readonly HashSet<Vector2i> _blocked = new();

    internal static InventoryBlock Get(Inventory inventory)
        => Blocks.GetValue(inventory, _ => new InventoryBlock());

    internal bool IsAnySlotBlocked()
        => _blocked.Count > 0;
}
