// 替身（stand-in）：游戏的 CinematicsManager（开场视频的播放）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class CinematicsManager : MonoBehaviour
{
    public static CinematicsManager instance;

    // 播过的开场视频次数。
    private int m_introPlays;

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    // 播放开场视频：游戏启动进主菜单前（FejdStartup.Start）、进入新生成的世界时（Game.Start）调用。
    public void PlayIntro()
    {
        m_introPlays++;
    }

    public int GetIntroPlays() => m_introPlays;
}
