// 替身（stand-in）：游戏的 StatusEffect（状态效果：名字、图标、持续时间）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public string m_tooltip = "";
    public float m_ttl;
    public float m_time;

    protected Character m_character;

    public int NameHash() => name.GetStableHashCode();

    // SEMan 加上效果时调用。
    public virtual void Setup(Character character)
    {
        m_character = character;
    }

    // SEMan 每帧推进计时。
    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public bool IsDone() => m_ttl > 0f && m_time >= m_ttl;

    public void ResetTime()
    {
        m_time = 0f;
    }

    // SEMan 移除效果时调用。
    public virtual void Stop()
    {
    }
}
