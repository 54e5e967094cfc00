// 替身（stand-in）：游戏的 ZDOVars。不是真品，只有本插件调用到的成员。
public static class ZDOVars
{
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_spawnAmount = "spawnAmount".GetStableHashCode();
    public static readonly int s_support = "support".GetStableHashCode();
}
