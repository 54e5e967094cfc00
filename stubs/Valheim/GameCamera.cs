// 替身（stand-in）：游戏的 GameCamera（游戏相机与鼠标捕获）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private bool m_freeFly;

    public void Awake()
    {
        instance = this;
    }

    public void Update()
    {
        UpdateMouseCapture();
    }

    /// <summary>
    /// Always false here; the game sets m_freeFly via debug free-fly.
    /// </summary>
    public static bool InFreeFly() => instance != null && instance.m_freeFly;

    // 界面打开时放开指针，否则锁定。
    public void UpdateMouseCapture()
    {
        bool free = InventoryGui.IsVisible() || Menu.IsVisible() || Minimap.IsOpen();
        ZCursor.LockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        if (free)
        {
            ZCursor.Show();
        }
    }
}
