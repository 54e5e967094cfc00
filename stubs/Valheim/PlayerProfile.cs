// 替身（stand-in）：游戏的 PlayerProfile（玩家档案：ID、出生点、统计、作弊标记）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class PlayerProfile
{
    private static long s_nextId = 1;

    public bool m_usedCheats;
    public List<PlayerStats> m_playerStats = new() { new PlayerStats() };

    /// <summary>
    /// IDs here count up from 1 in each run; the game gives each profile a random ID.
    /// </summary>
    private readonly long m_playerID = s_nextId++;
    private bool m_haveCustomSpawnPoint;
    private Vector3 m_customSpawnPoint = Vector3.zero;
    private Vector3 m_homePoint = Vector3.zero;

    public class PlayerStats
    {
        public Dictionary<string, float> m_pickableStats = new();
    }

    public long GetPlayerID() => m_playerID;

    public bool HaveCustomSpawnPoint() => m_haveCustomSpawnPoint;

    public Vector3 GetCustomSpawnPoint() => m_customSpawnPoint;

    public Vector3 GetHomePoint() => m_homePoint;

    // 睡过的床成为自定义出生点；床没了就清掉，回到出生点（home point）。
    public void SetCustomSpawnPoint(Vector3 point)
    {
        m_haveCustomSpawnPoint = true;
        m_customSpawnPoint = point;
    }

    public void ClearCustomSpawnPoint()
    {
        m_haveCustomSpawnPoint = false;
    }

    public void SetHomePoint(Vector3 point)
    {
        m_homePoint = point;
    }
}
