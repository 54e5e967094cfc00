// 替身（stand-in）：游戏的 Skills（技能等级）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Clubs,
        Polearms,
        Spears,
        Axes,
        Bows,
        Pickaxes,
        Crossbows,
        Cooking,
        Crafting,
    }

    public float m_DeathLowerFactor = 0.25f;

    private readonly Dictionary<SkillType, float> m_levels = new();

    public float GetSkillFactor(SkillType skillType)
    {
        return m_levels.TryGetValue(skillType, out float level) ? Mathf.Clamp01(level / 100f) : 0f;
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        // This stub adds factor straight to the level, capped at 100, while the game puts it into
        // experience toward the next level.
        m_levels.TryGetValue(skillType, out float level);
        m_levels[skillType] = Mathf.Min(100f, level + factor);
    }

    // 死亡时由玩家调用：每项技能按 m_DeathLowerFactor 的比例下降。
    public void OnDeath()
    {
        LowerAllSkills(m_DeathLowerFactor);
    }

    public void LowerAllSkills(float factor)
    {
        foreach (SkillType skillType in new List<SkillType>(m_levels.Keys))
            m_levels[skillType] -= m_levels[skillType] * factor;
    }
}
