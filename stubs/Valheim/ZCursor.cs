// 替身（stand-in）：游戏的 ZCursor（鼠标指针的锁定与显示）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public static class ZCursor
{
    private static bool s_visible;

    public static CursorLockMode LockState { get; set; }

    public static void Show()
    {
        s_visible = true;
    }
}
