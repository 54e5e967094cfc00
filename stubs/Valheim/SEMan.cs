// 替身（stand-in）：游戏的 SEMan（角色身上状态效果的管理器）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class SEMan
{
    private readonly Character m_character;
    private readonly ZNetView m_nview;
    private readonly List<StatusEffect> m_statusEffects = new();

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    // 同名效果已在身上时返回那一个（可选重置计时）；否则加一个副本并返回副本。
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = -1)
    {
        if (statusEffect == null)
        {
            return null;
        }
        int hash = statusEffect.NameHash();
        foreach (StatusEffect existing in m_statusEffects)
        {
            if (existing.NameHash() == hash)
            {
                if (resetTime)
                {
                    existing.ResetTime();
                }
                return existing;
            }
        }
        StatusEffect clone = Object.Instantiate(statusEffect);
        clone.name = statusEffect.name;
        clone.ResetTime();
        m_statusEffects.Add(clone);
        clone.Setup(m_character);
        return clone;
    }

    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (se == null || !m_statusEffects.Remove(se))
        {
            return false;
        }
        se.Stop();
        return true;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect found = m_statusEffects.Find(se => se.NameHash() == nameHash);
        return RemoveStatusEffect(found, quiet);
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    // 推进计时，到时的效果移除。
    public void Update(float dt)
    {
        for (int i = m_statusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect se = m_statusEffects[i];
            se.UpdateStatusEffect(dt);
            if (se.IsDone())
            {
                RemoveStatusEffect(se);
            }
        }
    }
}
