// 替身（stand-in）：游戏的 MonsterAI（生物 AI，跟随目标）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class MonsterAI : MonoBehaviour
{
    private GameObject m_follow;

    public GameObject GetFollowTarget() => m_follow;

    public void SetFollowTarget(GameObject go)
    {
        m_follow = go;
    }
}
