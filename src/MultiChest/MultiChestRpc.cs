/*
 * Carries a drop request for one chest cell from any peer to the peer that owns the chest.
 * RegisterRPCs must run once the routed RPC instance exists. InvokeRPC sends the chest id and a
 * packed RequestDrop, and every peer's handler looks the chest up but acts only if it owns it.
 */
using UnityEngine;

namespace SolviZo.MultiChest;

// 多人箱子的网络请求：非持有者发出，箱子的持有者执行
internal static class MultiChestRpc
{
    /// <summary>
    /// Registration and invocation must both use this name.
    /// </summary>
    internal const string RequestItemDrop = "LLCB_RequestItemDrop";

    internal static void RegisterRPCs()
    {
        // If the routed RPC instance does not exist yet, nothing is registered and the handler
        // never fires on this peer.
        if (ZRoutedRpc.instance == null)
            return;
        ZRoutedRpc.instance.Register<ZDOID, ZPackage>(RequestItemDrop, RPC_RequestItemDrop);
    }

    /// <summary>
    /// Sent to every peer together with the chest's ZDOID; only the peer that owns the chest acts on
    /// it.
    /// </summary>
    internal static void InvokeRPC(ZNetView nview, string method, RequestDrop request)
    {
        // Without a valid view there is no chest id to send, so the request is dropped quietly.
        if (nview == null || !nview.IsValid() || ZRoutedRpc.instance == null)
            return;
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, method, new object[] { nview.GetZDO().m_uid, request.Pack() });
    }

    // 持有者端：从请求的格子取出数量，丢在请求者面前
    private static void RPC_RequestItemDrop(long sender, ZDOID chestId, ZPackage package)
    {
        GameObject chest = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(chestId) : null;
        Container container = chest != null ? chest.GetComponent<Container>() : null;
        // Peers that lack the chest or do not own it stop here, so exactly one peer performs the
        // drop.
        if (container == null || Access.ContainerNview.GetValue(container) is not ZNetView nview || !nview.IsOwner())
            return;
        RequestDrop request = new RequestDrop(package);
        Inventory inventory = container.GetInventory();
        ItemDrop.ItemData item = inventory.GetItemAt(request.Pos.x, request.Pos.y);
        if (item == null)
            return;
        // A request for more than the cell holds drops the whole stack.
        int amount = request.Amount > 0 ? Mathf.Min(request.Amount, item.m_stack) : item.m_stack;
        GameObject requester = ZNetScene.instance.FindInstance(request.Requester);
        // If the requester is not found on this peer, the item lands in front of the chest.
        Transform at = requester != null ? requester.transform : container.transform;
        ItemDrop.ItemData drop = item.Clone();
        drop.m_stack = amount;
        // The drop spawns half a unit ahead of the chosen transform and 1.5 units up.
        ItemDrop.DropItem(drop, amount, at.position + at.forward * 0.5f + Vector3.up * 1.5f, at.rotation);
        // A clone is dropped first and the original stack is reduced afterwards. The container is
        // then saved through the cached reflection handle so the change is kept.
        inventory.RemoveItem(item, amount);
        Access.ContainerSave.Invoke(container, null);
    }
}
