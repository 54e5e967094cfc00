// 替身（stand-in）：游戏的 Game（游戏会话对象：玩家档案、世界倍率、登出）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;

    // 食物消耗速率：Player.UpdateFood 按 dt * m_foodRate 推进。
    public static float m_foodRate = 1f;

    private PlayerProfile m_playerProfile = new PlayerProfile();

    public void Awake()
    {
        instance = this;
    }

    public void Start()
    {
        UpdateWorldRates();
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

    public void Logout()
    {
        Player.m_localPlayer = null;
    }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    public int ScaleDrops(ItemDrop.ItemData item, int amount) => amount;

    // 替身：不去找世界里的地点，只是空实现。
    public void DiscoverClosestLocation(string name, Vector3 point, string pinName, int pinType, bool showMap = true)
    {
    }
}
