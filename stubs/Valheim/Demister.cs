// 替身（stand-in）：游戏的 Demister（去雾光球上的力场组件）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Demister : MonoBehaviour
{
    public ParticleSystemForceField m_forceField;
}
