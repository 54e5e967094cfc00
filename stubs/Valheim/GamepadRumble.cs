// 替身（stand-in）：游戏的 GamepadRumble（手柄震动）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class GamepadRumble : MonoBehaviour
{
    public static GamepadRumble instance;

    // 选中时播放的震动效果预制体（实例化一份就震动一次）。
    public GameObject m_globalSelectSfxVibration;

    public void Awake()
    {
        instance = this;
    }

    public GameObject GetGlobalSelectSfxVibration() => m_globalSelectSfxVibration;
}
