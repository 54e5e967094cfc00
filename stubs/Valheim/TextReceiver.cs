// 替身（stand-in）：游戏的 TextReceiver 接口（TextInput 的回调对象）。不是真品，只有本插件调用到的成员。
public interface TextReceiver
{
    string GetText();

    void SetText(string text);
}
