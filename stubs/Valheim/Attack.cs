// 替身（stand-in）：游戏的 Attack（武器的一次攻击设置）。不是真品，只有本插件调用到的成员。
public class Attack
{
    public float m_attackStamina = 20f;
}
