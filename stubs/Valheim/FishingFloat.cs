// 替身（stand-in）：游戏的 FishingFloat（鱼漂：记着正在咬钩的鱼与咬钩时刻）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class FishingFloat : MonoBehaviour
{
    // 咬钩后按键的窗口（秒）。
    private const float HookWindow = 0.5f;

    private Fish m_nibbler;
    private float m_nibbleTime;
    private Fish m_catch;

    // 咬钩后窗口内拉杆：正在咬钩的鱼上钩。
    public void TryToHook()
    {
        if (m_nibbler == null || m_catch != null || Time.time - m_nibbleTime > HookWindow)
            return;
        m_catch = m_nibbler;
        m_nibbler = null;
        m_catch.OnHooked(this);
    }

    // 收杆：返回给钓鱼者看的提示。
    public string Catch(Fish fish, Character owner)
    {
        if (fish == null)
            return "";
        if (fish == m_catch)
            m_catch = null;
        return "$msg_fishing_catched " + fish.GetHoverName();
    }

    public Fish GetCatch()
    {
        return m_catch;
    }
}
