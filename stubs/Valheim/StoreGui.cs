// 替身（stand-in）：游戏的 StoreGui（商人交易界面）。不是真品，只有本插件调用到的成员。
using UnityEngine;

// 交易界面打开与否就是它的 GameObject 是否激活。
public class StoreGui : MonoBehaviour
{
    private static StoreGui s_instance;

    public void Awake()
    {
        s_instance = this;
    }

    public static bool IsVisible() => s_instance != null && s_instance.gameObject.activeInHierarchy;
}
