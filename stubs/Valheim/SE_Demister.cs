// 替身（stand-in）：游戏的 SE_Demister（冥火之光的状态效果，带着一个去雾光球）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class SE_Demister : StatusEffect
{
    public GameObject m_ballPrefab;

    private GameObject m_ballInstance;

    // 效果生效时在角色身边放出光球。
    public override void Setup(Character character)
    {
        base.Setup(character);
        if (m_ballPrefab != null && m_ballInstance == null)
        {
            // The ball is placed once here and never follows the character, while the game moves
            // it along on each update.
            m_ballInstance = Object.Instantiate(m_ballPrefab, character.transform.position, Quaternion.identity);
        }
    }

    public override void Stop()
    {
        if (m_ballInstance != null)
        {
            Object.Destroy(m_ballInstance);
            m_ballInstance = null;
        }
    }
}
