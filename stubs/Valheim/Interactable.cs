// 替身（stand-in）：游戏的 Interactable 接口（可交互物的标记）。不是真品，只有本插件调用到的成员。
public interface Interactable
{
}
