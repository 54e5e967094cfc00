// 替身（stand-in）：游戏的 ItemDrop（地上的物品）与 ItemData / SharedData。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    private static readonly List<ItemDrop> s_instances = new();

    public ItemData m_itemData = new();

    private ZNetView m_nview;
    private double m_spawnTime;

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public bool m_equipped;
        public bool m_cheated;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new();

        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            Bow,
            Shield,
            Helmet,
            Chest,
            Ammo,
            Legs,
            Trophie,
            TwoHandedWeapon,
            TwoHandedWeaponLeft,
            Torch,
            Shoulder,
            Utility,
            Tool,
            Fish,
            Trinket,
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public int m_value;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public Skills.SkillType m_skillType;
            public StatusEffect m_equipStatusEffect;
            public StatusEffect m_consumeStatusEffect;
            public Attack m_attack = new();
            public Attack m_secondaryAttack = new();
            public PieceTable m_buildPieces;
            public string m_dlc = "";

            internal SharedData Copy() => (SharedData)MemberwiseClone();
        }

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            return icons.Length == 0 ? null : icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public float GetMaxDurability()
        {
            return GetMaxDurability(m_quality);
        }

        public float GetMaxDurability(int quality)
        {
            return m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
        }

        public float GetDurabilityPercentage()
        {
            float max = GetMaxDurability();
            return max <= 0f ? 1f : Mathf.Clamp01(m_durability / max);
        }

        public Vector3 GetScale()
        {
            return Vector3.one;
        }

        public float GetNonStackedWeight()
        {
            return m_shared.m_weight;
        }

        public float GetWeight()
        {
            return GetNonStackedWeight() * m_stack;
        }

        public int GetValue()
        {
            return m_shared.m_value * m_stack;
        }

        public string GetTooltip(int stackOverride = -1)
        {
            return GetTooltip(this, m_quality, false, 0f, stackOverride, false);
        }

        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            int stack = stackOverride >= 0 ? stackOverride : item.m_stack;
            string text = item.m_shared.m_description;
            if (item.m_shared.m_maxStackSize > 1)
                text += "\n" + stack + "/" + item.m_shared.m_maxStackSize;
            return text;
        }

        public string GetStatusEffectTooltip(int quality, float skillLevel)
        {
            StatusEffect effect = m_shared.m_equipStatusEffect;
            return effect == null ? "" : effect.m_name;
        }

        public static string GetDurationString(float time)
        {
            int minutes = Mathf.FloorToInt(time / 60f);
            int seconds = Mathf.FloorToInt(time % 60f);
            return minutes > 0 ? minutes + "m " + seconds + "s" : seconds + "s";
        }
    }

    protected virtual void Awake()
    {
        // Unity 克隆物体时会深拷贝可序列化的字段；引擎替身只做浅拷贝，所以在这里补上。
        m_itemData = m_itemData.Clone();
        m_itemData.m_shared = m_itemData.m_shared.Copy();
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
        m_nview = GetComponent<ZNetView>();
        m_spawnTime = (double)Time.time;
        s_instances.Add(this);
    }

    protected virtual void OnDestroy()
    {
        s_instances.Remove(this);
    }

    private void TimedDestruction()
    {
        if (m_nview != null && GetTimeSinceSpawned() > 3600d)
            m_nview.Destroy();
    }

    public bool IsPiece()
    {
        return GetComponent<Piece>() != null;
    }

    public bool InTar()
    {
        // 替身世界里没有焦油坑。
        return false;
    }

    private double GetTimeSinceSpawned()
    {
        return (double)Time.time - m_spawnTime;
    }

    private bool IsInsideBase()
    {
        return false;
    }

    // 把物品数据写进自己的 ZDO（数量、品质、耐久、自定义数据）。
    private void Save()
    {
        if (m_nview == null || !m_nview.IsValid())
            return;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set("stack", m_itemData.m_stack);
        zdo.Set("quality", m_itemData.m_quality);
        zdo.Set("durability", m_itemData.m_durability);
        zdo.Set("dataCount", m_itemData.m_customData.Count);
        int i = 0;
        foreach (KeyValuePair<string, string> pair in m_itemData.m_customData)
        {
            zdo.Set("data_" + i, pair.Key);
            zdo.Set("data__" + i, pair.Value);
            i++;
        }
    }

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item.m_dropPrefab == null)
            return null;
        ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        if (drop == null)
            return null;
        drop.m_itemData = item.Clone();
        if (amount > 0)
            drop.m_itemData.m_stack = amount;
        return drop;
    }
}
