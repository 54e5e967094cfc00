// 替身（stand-in）：游戏的 SE_Harpooned（鱼叉牵引的状态效果）。不是真品，只有本插件调用到的成员。
public class SE_Harpooned : StatusEffect
{
}
