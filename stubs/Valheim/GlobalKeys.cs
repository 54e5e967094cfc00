// 替身（stand-in）：游戏的 GlobalKeys 枚举。不是真品，只有本插件调用到的成员。
public enum GlobalKeys
{
    NoWorkbench = 27,
}
