// 替身（stand-in）：游戏的 Ragdoll（死后的布娃娃尸体）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    public bool m_dropItems = true;

    public void Setup(Vector3 velocity)
    {
    }
}
