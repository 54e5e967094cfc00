// 替身（stand-in）：游戏的 ZNet。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private static readonly long s_uid = 1L;

    private bool m_passwordDialog;

    public void Awake()
    {
        instance = this;
    }

    public static long GetUID() => s_uid;

    public bool InPasswordDialog() => m_passwordDialog;
}
