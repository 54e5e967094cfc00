// 替身（stand-in）：游戏的 Projectile（射弹：命中目标的判定）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private Character m_owner;
    private int m_statusEffectHash;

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
