// 替身（stand-in）：游戏的 TextViewer（看文字的弹窗，如符文石）。不是真品，只有本插件调用到的成员。
using UnityEngine;

// 弹窗打开与否就是它的 GameObject 是否激活。
public class TextViewer : MonoBehaviour
{
    public static TextViewer instance;

    public void Awake()
    {
        instance = this;
    }

    public bool IsVisible() => gameObject.activeInHierarchy;
}
