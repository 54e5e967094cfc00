// 替身（stand-in）：游戏的 Game（游戏会话对象：玩家档案、世界倍率、登出）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;

    // 食物消耗速率：Player.UpdateFood 按 dt * m_foodRate 推进。
    public static float m_foodRate = 1f;

    private PlayerProfile m_playerProfile = new PlayerProfile();

    // 这次进入的是刚生成的世界：开局先播开场视频。
    public bool m_newWorld;

    public void Awake()
    {
        instance = this;
    }

    public void Start()
    {
        UpdateWorldRates();
        if (m_newWorld && CinematicsManager.instance != null)
        {
            CinematicsManager.instance.PlayIntro();
        }
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    // 按世界设置重算倍率；替身没有世界修饰，回到基准值。
    public static void UpdateWorldRates()
    {
        m_foodRate = 1f;
    }

    /// <summary>
    /// The game also saves and returns to the menu. This stub only clears the local player.
    /// </summary>
    public void Logout()
    {
        Player.m_localPlayer = null;
    }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    /// <summary>
    /// This returns the amount unchanged. The game applies the world's loot rate.
    /// </summary>
    public int ScaleDrops(ItemDrop.ItemData item, int amount) => amount;

    // 向“服务器”问离 point 最近的某种地点：单进程里直接查 ZoneSystem，找到就照回包处理；找不到不回包。
    public void DiscoverClosestLocation(string name, Vector3 point, string pinName, int pinType, bool showMap = true)
    {
        if (ZoneSystem.instance != null && ZoneSystem.instance.FindClosestLocation(name, point, out ZoneSystem.LocationInstance closest))
        {
            RPC_DiscoverLocationResponse(0L, pinName, pinType, closest.m_position, showMap);
        }
    }

    // 回包：在地图上插图钉（showMap 时打开大地图）。
    private void RPC_DiscoverLocationResponse(long sender, string pinName, int pinType, Vector3 pos, bool showMap)
    {
        if (Minimap.instance != null)
        {
            Minimap.instance.DiscoverLocation(pos, (Minimap.PinType)pinType, pinName, showMap);
        }
    }
}
