// 替身（stand-in）：游戏的 ZNet。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private static long s_uid = 1L;

    private bool m_passwordDialog;

    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Fixed at 1 outside RunAs; the game's is per-session.
    /// </summary>
    public static long GetUID() => s_uid;

    // 单进程：RPC 在目标端执行期间，本进程的 UID 暂时是那一端的。
    internal static void RunAs(long uid, System.Action action)
    {
        long previous = s_uid;
        s_uid = uid;
        try { action(); }
        finally { s_uid = previous; }
    }

    public bool InPasswordDialog() => m_passwordDialog;
}
