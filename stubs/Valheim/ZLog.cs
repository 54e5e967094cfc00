// 替身（stand-in）：游戏的 ZLog（游戏自己的日志）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public static class ZLog
{
    public static void LogWarning(object o) => Debug.LogWarning(o);
}
