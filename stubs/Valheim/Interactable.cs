// 替身（stand-in）：游戏的 Interactable 接口（可交互物：玩家对它短按或长按交互）。不是真品，只有本插件调用到的成员。
public interface Interactable
{
    // 替身里没写 Interact 的可交互物交互时什么也不做。
    bool Interact(Humanoid user, bool hold, bool alt) => false;
}
