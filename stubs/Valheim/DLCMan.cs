// 替身（stand-in）：游戏的 DLCMan（已安装 DLC 的查询）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class DLCMan : MonoBehaviour
{
    public static DLCMan instance;

    // 已安装的 DLC 名字；空名字表示不需要 DLC。
    private readonly HashSet<string> m_installed = new();

    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// In this stub nothing fills the set, so any named DLC reads as not installed; the game
    /// reports real installs.
    /// </summary>
    public bool IsDLCInstalled(string name) => string.IsNullOrEmpty(name) || m_installed.Contains(name);
}
