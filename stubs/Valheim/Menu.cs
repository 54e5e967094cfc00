// 替身（stand-in）：游戏的 Menu（游戏内暂停菜单）。不是真品，只有本插件调用到的成员。
using UnityEngine;

// 菜单打开与否就是它的 GameObject 是否激活。
public class Menu : MonoBehaviour
{
    private static Menu s_instance;

    public void Awake()
    {
        s_instance = this;
    }

    public static bool IsVisible() => s_instance != null && s_instance.gameObject.activeInHierarchy;
}
