// 替身（stand-in）：游戏的 UIInputHandler（把指针事件转成回调）。不是真品，只有本插件调用到的成员。
using System;
using UnityEngine;

public class UIInputHandler : MonoBehaviour
{
    public Action<UIInputHandler> m_onLeftDown;
    public Action<UIInputHandler> m_onRightDown;
    public Action<UIInputHandler> m_onPointerEnter;
    public Action<UIInputHandler> m_onPointerExit;
}
