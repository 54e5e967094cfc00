// 替身（stand-in）：游戏的 ShipControlls（船舵：玩家握住它就在驾船）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class ShipControlls : MonoBehaviour, IDoodadController
{
    public Component GetControlledComponent() => GetComponentInParent<Ship>();
}
