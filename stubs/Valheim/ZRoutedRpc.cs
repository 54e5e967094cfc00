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

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out Delegate f))
            Call(f, ZNet.GetUID(), parameters);
    }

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
        f.DynamicInvoke(args);
    }
}
