// 替身（stand-in）：游戏的 ZNetView（网络物体，带 ZDO 与 RPC 表）。不是真品，只有本插件调用到的成员。
// 单进程：RPC 直接在本进程调用已注册的处理函数。
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    private static readonly Dictionary<ZDOID, ZNetView> s_views = new();

    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new();

    public virtual void Awake()
    {
        m_zdo = new ZDO(ZNet.GetUID());
        s_views[m_zdo.m_uid] = this;
    }

    public virtual void OnDestroy()
    {
        if (m_zdo != null) s_views.Remove(m_zdo.m_uid);
    }

    internal static ZNetView Find(ZDOID id) => s_views.TryGetValue(id, out ZNetView view) && view ? view : null;

    public bool IsValid() => this && m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public bool HasOwner() => m_zdo != null && m_zdo.HasOwner();

    public void ClaimOwnership() => m_zdo?.SetOwner(ZNet.GetUID());

    /// <summary>
    /// This only destroys the local GameObject; the game's version passes the object to ZNetScene,
    /// which also removes its ZDO.
    /// </summary>
    public void Destroy() => UnityEngine.Object.Destroy(gameObject);

    public void Register(string name, Action<long> f) => m_functions[name] = f;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;

    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name] = f;

    public void Unregister(string name) => m_functions.Remove(name);

    // 不指定目标时发给物体的所有者。
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo != null ? m_zdo.GetOwner() : 0L, method, parameters);

    // 处理函数在目标端执行（0 = 每一端，即本端）：执行期间本进程就是那一端。
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (!m_functions.TryGetValue(method, out Delegate f))
            return;
        long sender = ZNet.GetUID();
        ZNet.RunAs(target != 0L ? target : sender, () => ZRoutedRpc.Call(f, sender, parameters));
    }
}
