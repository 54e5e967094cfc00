// 替身（stand-in）：游戏的 HitData（一次命中的伤害数据）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class HitData
{
    public DamageTypes m_damage;
    public int m_toolTier;
    public int m_statusEffectHash;
    public Skills.SkillType m_skill;
    public ZDOID m_attacker = ZDOID.None;

    /// <summary>
    /// The game's enum also has very and slightly resistant or weak and an ignore modifier; this
    /// stub keeps only these four.
    /// </summary>
    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
    }

    /// <summary>
    /// The game's DamageTypes also carries fire, frost, lightning, poison and spirit damage; this
    /// stub has only the physical and tool parts.
    /// </summary>
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
        }

        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe;
    }

    public struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
    }

    public HitData Clone() => (HitData)MemberwiseClone();

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public bool CheckToolTier(int minToolTier) => m_toolTier >= minToolTier;

    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        significantModifier = DamageModifier.Normal;
        m_damage.m_blunt *= Factor(modifiers.m_blunt, ref significantModifier);
        m_damage.m_slash *= Factor(modifiers.m_slash, ref significantModifier);
        m_damage.m_pierce *= Factor(modifiers.m_pierce, ref significantModifier);
        m_damage.m_chop *= Factor(modifiers.m_chop, ref significantModifier);
        m_damage.m_pickaxe *= Factor(modifiers.m_pickaxe, ref significantModifier);
    }

    private static float Factor(DamageModifier modifier, ref DamageModifier significant)
    {
        if (modifier != DamageModifier.Normal)
        {
            significant = modifier;
        }
        switch (modifier)
        {
            case DamageModifier.Resistant:
                return 0.5f;
            case DamageModifier.Weak:
                return 1.5f;
            case DamageModifier.Immune:
                return 0f;
            default:
                return 1f;
        }
    }

    public Character GetAttacker()
    {
        GameObject go = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(m_attacker) : null;
        return go != null ? go.GetComponent<Character>() : null;
    }
}
