// 替身（stand-in）：游戏的 ZoneSystem（世界分区系统，这里只有全局键）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    // 全局键不分大小写。
    private readonly HashSet<string> m_globalKeys = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public bool GetGlobalKey(string name)
    {
        return m_globalKeys.Contains(name);
    }

    // 枚举键按枚举名查，例如 GlobalKeys.NoWorkbench 查 "NoWorkbench"。
    public bool GetGlobalKey(GlobalKeys key)
    {
        return GetGlobalKey(key.ToString());
    }

    public void SetGlobalKey(string name)
    {
        m_globalKeys.Add(name);
    }

    public void RemoveGlobalKey(string name)
    {
        m_globalKeys.Remove(name);
    }
}
