// 替身（stand-in）：游戏的 IDoodadController 接口（骑乘/操控物）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public interface IDoodadController
{
    Component GetControlledComponent();
}
