// 替身（stand-in）：游戏的 EnvMan（环境与昼夜）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public long m_dayLengthSec = 1200L;

    // 世界时间（秒）：替身从 Time.time 起算，加上一个开始偏移。
    private double m_startTime;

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

    /// <summary>
    /// Nothing sets m_startTime, so world time here is just Time.time; the game reads ZNet's
    /// networked time.
    /// </summary>
    private double WorldTime() => m_startTime + Time.time;

    public float GetDayFraction() => (float)(WorldTime() % m_dayLengthSec / m_dayLengthSec);

    public int GetDay() => (int)(WorldTime() / m_dayLengthSec);
}
