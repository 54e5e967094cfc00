// 替身（stand-in）：游戏的 ZSyncAnimation（动画同步组件）。不是真品，只有本插件调用到的成员。
using UnityEngine;

/// <summary>
/// Empty here, unlike the game's animation sync.
/// </summary>
public class ZSyncAnimation : MonoBehaviour
{
}
