// 替身（stand-in）：游戏的 Sadle（坐骑背上的鞍：玩家坐上去就在骑乘）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class Sadle : MonoBehaviour, IDoodadController
{
    public Component GetControlledComponent() => GetComponentInParent<Character>();
}
