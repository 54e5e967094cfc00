// 替身（stand-in）：游戏的 Minimap（小地图/大地图）。不是真品，只有本插件调用到的成员。
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public MapMode m_mode = MapMode.Small;
    public RectTransform m_pinRootSmall;
    public Image m_mapImageSmall;

    public enum MapMode
    {
        None,
        Small,
        Large,
    }

    public enum PinType
    {
        Icon0,
        Icon1,
        Hildir1,
    }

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

    // 大地图打开时算“打开”。
    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;
}
