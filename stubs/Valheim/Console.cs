// 替身（stand-in）：游戏的 Console（F5 控制台）。不是真品，只有本插件调用到的成员。
using UnityEngine;

// 控制台打开与否就是它的 GameObject 是否激活。
public class Console : MonoBehaviour
{
    private static Console s_instance;

    public void Awake()
    {
        s_instance = this;
    }

    public static bool IsVisible() => s_instance != null && s_instance.gameObject.activeInHierarchy;
}
