// 替身（stand-in）：游戏的 ItemDrop（地上的物品）与 ItemData / SharedData。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    private static readonly List<ItemDrop> s_instances = new();

    public ItemData m_itemData = new();

    // 宿主用（游戏没有这个成员）：替身没有液体，物品是否泡在焦油里由宿主标记。
    public bool m_inTar;

    private static readonly int s_spawnTimeHash = "spawntime".GetStableHashCode();

    private ZNetView m_nview;
    private double m_spawnTime;
    private float m_nextSlowUpdate;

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
            public bool m_teleportable = true;
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public float m_maxDurability = 100f;
            public float m_equipDuration = 0.5f;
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

        /// <summary>
        /// Always one here; in the game items that scale by quality grow with it.
        /// </summary>
        public Vector3 GetScale()
        {
            return Vector3.one;
        }

        public float GetNonStackedWeight()
        {
            return m_shared.m_weight;
        }

        // 与 GetNonStackedWeight 各自从 m_shared.m_weight 算起（本插件分别给两者打补丁）。
        public float GetWeight()
        {
            return m_shared.m_weight * m_stack;
        }

        public int GetValue()
        {
            return m_shared.m_value * m_stack;
        }

        public string GetTooltip(int stackOverride = -1)
        {
            return GetTooltip(this, m_quality, false, 0f, stackOverride, false);
        }

        /// <summary>
        /// Much shorter than the game's tooltip, which also lists weight, value, durability and
        /// combat stats.
        /// </summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            int stack = stackOverride >= 0 ? stackOverride : item.m_stack;
            string text = item.m_shared.m_description;
            if (item.m_shared.m_maxStackSize > 1)
                text += "\n" + stack + "/" + item.m_shared.m_maxStackSize;
            // 食物：生命、耐力、以太（有才写）与持续时间各一行，数值用 color 标签着色。
            if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f)
            {
                text += "\n$item_food_health: <color=orange>" + item.m_shared.m_food + "</color>";
                text += "\n$item_food_stamina: <color=orange>" + item.m_shared.m_foodStamina + "</color>";
                if (item.m_shared.m_foodEitr > 0f)
                    text += "\n$item_food_eitr: <color=orange>" + item.m_shared.m_foodEitr + "</color>";
                text += "\n$item_food_duration: <color=orange>" + GetDurationString(item.m_shared.m_foodBurnTime) + "</color>";
            }
            // 装备带的状态效果：一行说明。
            if (item.m_shared.m_equipStatusEffect != null)
                text += "\n" + item.GetStatusEffectTooltip(qualityLevel, 0f);
            return text;
        }

        /// <summary>
        /// Gives only the effect's name; the game uses the effect's full tooltip text.
        /// </summary>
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
        // 掉落预制体是物品库里的预制体；克隆时指向自身的引用会被改指向副本，也按名字找回。
        if ((m_itemData.m_dropPrefab == null || m_itemData.m_dropPrefab == gameObject) && ObjectDB.instance != null)
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
        // Save writes stack, quality, durability and custom data to the ZDO, but nothing reads
        // them back; the game's Awake loads them from the ZDO.
        m_nview = GetComponent<ZNetView>();
        m_spawnTime = (double)Time.time;
        // 出生时间记在 ZDO 里，随物体存档。
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetFloat(s_spawnTimeHash, -1f) < 0f)
            m_nview.GetZDO().Set(s_spawnTimeHash, Time.time);
        m_nextSlowUpdate = Time.time + 1f;
        s_instances.Add(this);
    }

    // 慢更新：出生 1 秒后第一次，此后每 10 秒一次；本机拥有的掉落物检查是否到时销毁。
    private void Update()
    {
        if (Time.time < m_nextSlowUpdate)
            return;
        m_nextSlowUpdate = Time.time + 10f;
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
            TimedDestruction();
    }

    protected virtual void OnDestroy()
    {
        s_instances.Remove(this);
    }

    /// <summary>
    /// Every owned drop older than 3600 seconds goes; IsInsideBase is not consulted, whereas in the
    /// game items inside a player base do not despawn.
    /// </summary>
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
        return m_inTar;
    }

    private double GetTimeSinceSpawned()
    {
        double spawned = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(s_spawnTimeHash, (float)m_spawnTime) : m_spawnTime;
        return (double)Time.time - spawned;
    }

    // 替身的基地：任一守护石（PrivateArea）半径之内。
    private bool IsInsideBase()
    {
        foreach (PrivateArea area in FindObjectsOfType<PrivateArea>())
        {
            if (Vector3.Distance(area.transform.position, transform.position) < area.m_radius)
                return true;
        }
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
