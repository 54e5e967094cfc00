// 替身（stand-in）：游戏的 MineRock5（可分块挖的矿脉：每块血量在 m_hitAreas 里）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class MineRock5 : MonoBehaviour
{
    private class HitArea
    {
        public float m_health;
    }

    public HitData.DamageModifiers m_damageModifiers = new HitData.DamageModifiers();
    public int m_minToolTier;
    public float m_health = 100f;

    private ZNetView m_nview;
    /// <summary>
    /// Health lives only in memory here; the game saves each area's health to the ZDO and drops ore
    /// when one breaks.
    /// </summary>
    private List<HitArea> m_hitAreas = new List<HitArea>();

    // 每个子碰撞体是一块，各带 m_health 血量。
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hitAreas = new List<HitArea>();
        foreach (Collider collider in GetComponentsInChildren<Collider>())
            m_hitAreas.Add(new HitArea { m_health = m_health });
    }

    public void RPC_Damage(long sender, HitData hit, int hitAreaIndex)
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
            return;
        DamageArea(hitAreaIndex, hit);
    }

    // 扣一块的血量（先套抗性与工具等级）；返回这一下是否打碎了该块。
    private bool DamageArea(int hitAreaIndex, HitData hit)
    {
        if (hitAreaIndex < 0 || hitAreaIndex >= m_hitAreas.Count || !hit.CheckToolTier(m_minToolTier))
            return false;
        HitArea area = m_hitAreas[hitAreaIndex];
        if (area == null || area.m_health <= 0f)
            return false;
        hit.ApplyResistance(m_damageModifiers, out _);
        area.m_health -= hit.GetTotalDamage();
        return area.m_health <= 0f;
    }
}
