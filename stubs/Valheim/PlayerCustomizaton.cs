// 替身（stand-in）：游戏的 PlayerCustomizaton（外观定制/理发界面，游戏里就是这个拼法）。不是真品，只有本插件调用到的成员。
using UnityEngine;

// 理发界面打开与否就是它的 GameObject 是否激活。
public class PlayerCustomizaton : MonoBehaviour
{
    private static PlayerCustomizaton s_barber;

    public void Awake()
    {
        s_barber = this;
    }

    public static bool IsBarberGuiVisible() => s_barber != null && s_barber.gameObject.activeInHierarchy;
}
