/*
 * Maps an inventory back to the network view of whatever holds it, so callers can check ownership
 * before they act.
 */
namespace SolviZo.MultiChest;

// 背包所属的网络对象：打开的箱子、附近登记的箱子或在场的角色
internal sealed class InventoryOwner
{
    internal readonly ZNetView ZNetView;

    private InventoryOwner(ZNetView nview)
    {
        ZNetView = nview;
    }

    /// <summary>
    /// False when no view was found as well as when the view is no longer valid.
    /// </summary>
    internal bool IsValid()
        => ZNetView != null && ZNetView.IsValid();

    /// <summary>
    /// Searches in a fixed order: the currently open container, then registered nearby containers,
    /// then live characters. The first match wins. Null means a null inventory or no match.
    /// </summary>
    internal static InventoryOwner GetOwner(Inventory inventory)
    {
        if (inventory == null)
            return null;
        Container current = QuickStore.CurrentContainer();
        if (current != null && current.GetInventory() == inventory)
            return new InventoryOwner(Access.ContainerNview.GetValue(current) as ZNetView);
        foreach (Container container in Boxes.RegisteredContainers())
            if (container != null && container.GetInventory() == inventory)
                return new InventoryOwner(Access.ContainerNview.GetValue(container) as ZNetView);
        foreach (HumanoidExtend extend in HumanoidExtend.Live)
            if (extend != null && extend.Humanoid != null && extend.Humanoid.GetInventory() == inventory)
                return new InventoryOwner(extend.GetComponent<ZNetView>());
        return null;
    }
}
