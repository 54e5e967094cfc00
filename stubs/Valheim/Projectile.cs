// 替身（stand-in）：游戏的 Projectile（射弹：飞行、命中目标的判定与结算）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private float m_rayRadius = 0.5f;

    private Character m_owner;
    private int m_statusEffectHash;
    private HitData.DamageTypes m_damage;
    private Vector3 m_vel;

    // 发射时由攻击方调用：记下主人、速度、伤害与命中时附带的状态效果。
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        // The hitNoise, item and ammo arguments are ignored here, while the game keeps hitNoise on
        // the projectile.
        m_owner = owner;
        m_vel = velocity;
        if (hitData != null)
        {
            m_damage = hitData.m_damage;
            m_statusEffectHash = hitData.m_statusEffectHash;
        }
    }

    // 每个物理帧沿速度飞一段，碰到主人以外的碰撞体就算命中。
    private void FixedUpdate()
    {
        // Flight here is a straight line with no gravity and no lifetime, while the game's
        // projectiles fall under gravity and expire.
        transform.position += m_vel * Time.fixedDeltaTime;
        foreach (Collider collider in Physics.OverlapSphere(transform.position, m_rayRadius))
        {
            if (collider.transform.root == transform.root || (m_owner != null && collider.transform.root == m_owner.transform.root))
            {
                continue;
            }
            OnHit(collider, transform.position, false, -m_vel.normalized);
            return;
        }
    }

    // 命中：无效目标穿过去；有效目标按发射时的伤害与状态效果结算，射弹消失。
    private void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        IDestructible destr = collider.GetComponentInParent<IDestructible>();
        if (destr != null && !IsValidTarget(destr))
        {
            return;
        }
        destr?.Damage(new HitData
        {
            m_damage = m_damage,
            m_statusEffectHash = m_statusEffectHash,
            m_attacker = m_owner != null ? m_owner.GetZDOID() : ZDOID.None,
        });
        Destroy(gameObject);
    }

    // 射弹不打自己的主人、不打死者；玩家的射弹不打驯服生物。
    private bool IsValidTarget(IDestructible destr)
    {
        Character character = destr as Character;
        if (character == null)
        {
            return true;
        }
        if (character == m_owner || character.IsDead())
        {
            return false;
        }
        if (m_owner is Player && character.IsTamed())
        {
            return false;
        }
        return true;
    }
}
