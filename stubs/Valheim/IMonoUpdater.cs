// 替身（stand-in）：游戏的 IMonoUpdater 接口。不是真品，只有本插件调用到的成员。

public interface IMonoUpdater
{
}
