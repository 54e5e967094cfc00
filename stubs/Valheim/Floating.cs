// 替身（stand-in）：游戏的 Floating（让物体浮在水面的组件，这里只是标记）。不是真品，只有本插件调用到的成员。
using UnityEngine;

/// <summary>
/// Empty here, while the game's Floating pushes its rigidbody up in water.
/// </summary>
public class Floating : MonoBehaviour
{
}
