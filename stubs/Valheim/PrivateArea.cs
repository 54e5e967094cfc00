// 替身（stand-in）：游戏的 PrivateArea（守护石：开启时半径内只有建造者可动）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> s_allAreas = new List<PrivateArea>();

    public float m_radius = 10f;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        s_allAreas.Remove(this);
    }

    // 点落在某块开启的守护石（ZDO enabled）范围内、而本地玩家不是它的建造者（ZDO creator）时无权。
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long playerID = Game.instance != null && Game.instance.GetPlayerProfile() != null
            ? Game.instance.GetPlayerProfile().GetPlayerID() : 0L;
        foreach (PrivateArea area in s_allAreas)
        {
            if (area == null || area.m_nview == null || !area.m_nview.IsValid())
                continue;
            ZDO zdo = area.m_nview.GetZDO();
            // Only the ward's creator gets through here. The game also admits players on the
            // ward's permitted list and flashes the ward when flash is set; both are ignored here.
            if (!zdo.GetBool("enabled") || zdo.GetLong("creator") == playerID)
                continue;
            if (Vector3.Distance(area.transform.position, point) < area.m_radius + radius)
                return false;
        }
        return true;
    }
}
