// 替身（stand-in）：游戏的 VisEquipment（角色身上显示的装备外观）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    private int m_rightItem;
    private int m_leftItem;
    private int m_leftItemVariant;
    private int m_leftItemQuality;

    public void SetRightItem(int hash, int quality)
    {
        m_rightItem = hash;
    }

    public void SetLeftItem(int hash, int variant, int quality)
    {
        m_leftItem = hash;
        m_leftItemVariant = variant;
        m_leftItemQuality = quality;
    }
}
