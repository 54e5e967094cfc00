// 替身（stand-in）：游戏的 ZRoutedRpc（路由 RPC）。不是真品，只有本插件调用到的成员。
// 单进程：本进程既是服务器也是每个对端，调用即在本进程执行已注册的处理函数。
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    private readonly Dictionary<string, Delegate> m_functions = new();

    public ZRoutedRpc()
    {
        instance = this;
    }

    public void Register(string name, Action<long> f) => m_functions[name] = f;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;

    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name] = f;

    // 目标 0 = 每一端：本端和每个玩家所在的端（玩家 ZDO 的所有者）；处理函数在各端执行时本进程就是那一端。
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (!m_functions.TryGetValue(methodName, out Delegate f))
            return;
        long sender = ZNet.GetUID();
        HashSet<long> peers = new() { targetPeerID != 0L ? targetPeerID : sender };
        if (targetPeerID == 0L)
        {
            foreach (Player player in UnityEngine.Object.FindObjectsOfType<Player>())
            {
                ZNetView nview = player.GetComponent<ZNetView>();
                if (nview != null && nview.IsValid())
                    peers.Add(nview.GetZDO().GetOwner());
            }
        }
        foreach (long peer in peers)
            ZNet.RunAs(peer, () => Call(f, sender, parameters));
    }

    /// <summary>
    /// Here targetPeerID is ignored and the call runs as the view's owner, while the game routes it
    /// to the given peer.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        ZNetView view = ZNetView.Find(targetZDO);
        if (view != null)
            view.InvokeRPC(methodName, parameters);
    }

    internal static void Call(Delegate f, long sender, object[] parameters)
    {
        object[] args = new object[parameters.Length + 1];
        args[0] = sender;
        Array.Copy(parameters, 0, args, 1, parameters.Length);
        // 包裹按网络传输那样交给对端：一份从头读起的副本。
        for (int i = 1; i < args.Length; i++)
            if (args[i] is ZPackage package)
                args[i] = new ZPackage(package.GetArray());
        f.DynamicInvoke(args);
    }
}
