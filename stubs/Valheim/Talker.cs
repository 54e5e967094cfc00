// 替身（stand-in）：游戏的 Talker（说话/喊话组件）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Talker : MonoBehaviour
{
    /// <summary>
    /// The game's enum runs Whisper, Normal, Shout, Ping, so these two names carry different
    /// numbers here.
    /// </summary>
    public enum Type
    {
        Normal,
        Shout,
    }
}
