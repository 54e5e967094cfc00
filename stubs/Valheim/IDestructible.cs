// 替身（stand-in）：游戏的 IDestructible 接口（可受伤物：受一次命中）。不是真品，只有本插件调用到的成员。
public interface IDestructible
{
    void Damage(HitData hit);
}
