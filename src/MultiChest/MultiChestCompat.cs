using System.Collections.Generic;

namespace SolviZo.MultiChest;

// 多人箱子与其他容器的兼容判断
internal static class MultiChestCompat
{
    /// <summary>
    /// True for containers that stay owner-only: the feature is off, the container has no valid net
    /// view to send requests to, or it sits on a character (a carried inventory).
    /// </summary>
    internal static bool IgnoreInventory(Container container)
    {
        if (!MultiChestHelper.Enabled || container == null)
            return true;
        if (Access.ContainerNview.GetValue(container) is not ZNetView nview || !nview.IsValid())
            return true;
        return container.GetComponentInParent<Humanoid>() != null;
    }

    // 玩家自己的背包（拖出这些背包的物品按原版丢弃）
    internal static List<Inventory> GetInventories(Inventory inventory)
        => inventory != null ? [inventory] : [];
}
