// 替身（stand-in）：游戏的 Character（角色：生物与玩家的基类，血量、状态效果）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour, IDestructible
{
    private static readonly List<Character> s_characters = new();

    protected ZNetView m_nview;
    protected ZSyncAnimation m_zanim;
    protected SEMan m_seman;

    private float m_health = 25f;
    private float m_maxHealth = 25f;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_seman = new SEMan(this, m_nview);
        if (!s_characters.Contains(this))
        {
            s_characters.Add(this);
        }
    }

    public virtual void FixedUpdate()
    {
        m_seman.Update(Time.fixedDeltaTime);
    }

    public virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (Character character in s_characters)
        {
            if (character && Vector3.Distance(character.transform.position, point) < radius)
            {
                characters.Add(character);
            }
        }
    }

    /// <summary>
    /// This stub applies the hit at once on whichever client calls it and keeps health in a field.
    /// The game's Character sends the hit by RPC to the owner, which applies it.
    /// </summary>
    public void Damage(HitData hit)
    {
        if (m_nview != null && !m_nview.IsValid())
        {
            return;
        }
        // 命中带的状态效果（例如鱼叉的牵引）与伤害多少无关，照样加上。
        StatusEffect effect = hit.m_statusEffectHash != 0 && ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(hit.m_statusEffectHash) : null;
        if (effect != null)
        {
            m_seman.AddStatusEffect(effect, true);
        }
        float damage = hit.GetTotalDamage();
        if (damage <= 0f)
        {
            return;
        }
        m_health = Mathf.Max(0f, m_health - damage);
        OnDamaged(hit);
    }

    protected virtual void OnDamaged(HitData hit)
    {
    }

    public virtual bool IsTamed()
    {
        Tameable tameable = GetComponent<Tameable>();
        return tameable != null && tameable.IsTamed();
    }

    public virtual bool IsDead() => m_health <= 0f;

    public virtual bool IsTeleporting() => false;

    public virtual bool InCutscene() => false;

    public virtual bool InAttack() => false;

    public virtual bool InDodge() => false;

    public virtual bool IsRiding() => false;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }

    public virtual bool HaveStamina(float amount = 0f) => true;

    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;

    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
    }

    public void SetMaxHealth(float health, bool flashBar)
    {
        m_maxHealth = health;
        m_health = Mathf.Min(m_health, m_maxHealth);
    }

    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
}
