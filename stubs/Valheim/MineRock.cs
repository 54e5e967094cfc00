// 替身（stand-in）：游戏的 MineRock（整块岩石，多个命中区域：每区血量存在 ZDO 里）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class MineRock : MonoBehaviour
{
    public HitData.DamageModifiers m_damageModifiers = new HitData.DamageModifiers();
    public int m_minToolTier;
    public float m_health = 100f;

    private ZNetView m_nview;
    private Collider[] m_hitAreas = new Collider[0];

    // 每个子碰撞体是一个命中区域。
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hitAreas = GetComponentsInChildren<Collider>();
    }

    // 拥有者扣该区域血量（先套抗性）；血量到 0 时该区域的碰撞体关掉。
    public void RPC_Hit(long sender, HitData hit, int hitAreaIndex)
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()
            || hitAreaIndex < 0 || hitAreaIndex >= m_hitAreas.Length || !hit.CheckToolTier(m_minToolTier))
            return;
        string key = "Health" + hitAreaIndex;
        float health = m_nview.GetZDO().GetFloat(key, m_health);
        if (health <= 0f)
            return;
        hit.ApplyResistance(m_damageModifiers, out _);
        health -= hit.GetTotalDamage();
        m_nview.GetZDO().Set(key, health);
        // No drops or effects here; the game spawns resources when an area breaks.
        if (health <= 0f && m_hitAreas[hitAreaIndex] != null)
            m_hitAreas[hitAreaIndex].enabled = false;
    }
}
