// 替身（stand-in）：游戏的 Fish（水里的鱼，本身也是 ItemDrop）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Fish : MonoBehaviour, IMonoUpdater
{
    public class BaitSetting
    {
        public ItemDrop m_bait;
        public float m_chance = 1f;
    }

    // 鱼漂在这个距离内才会被鱼发现。
    private const float FloatSearchRange = 10f;

    public static List<IMonoUpdater> Instances { get; } = new List<IMonoUpdater>();

    public string m_name = "";
    public float m_baseHookChance = 0.5f;
    public List<BaitSetting> m_baits = new List<BaitSetting>();
    public DropTable m_extraDrops = new DropTable();

    private ZNetView m_nview;
    private ItemDrop m_itemDrop;
    private FishingFloat m_fishingFloat;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_itemDrop = GetComponent<ItemDrop>();
        Instances.Add(this);
    }

    private void OnDestroy()
    {
        Instances.Remove(this);
    }

    // 游戏由 MonoUpdaters 每个物理帧调用 CustomFixedUpdate；替身由引擎的 FixedUpdate 代为调用。
    private void FixedUpdate()
    {
        CustomFixedUpdate(Time.fixedDeltaTime);
    }

    // 替身里鱼不游动：没有目标鱼漂就找一个；到了鱼漂（没有别的鱼在咬、也没钩住鱼）就按鱼饵判定，
    // 咬钩则记到鱼漂上，不咬就走开。
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (m_fishingFloat == null)
        {
            FindFloat();
            return;
        }
        if (m_fishingFloat.GetCatch() != null || m_fishingFloat.GetNibbler() != null)
            return;
        if (TestBate(m_fishingFloat.m_bait))
            m_fishingFloat.Nibble(this);
        else
            m_fishingFloat = null;
    }

    // 找范围内还没钓到鱼的鱼漂，以 m_baseHookChance 的概率游向它。
    public void FindFloat()
    {
        foreach (FishingFloat ff in FindObjectsOfType<FishingFloat>())
        {
            if (ff.GetCatch() != null || Vector3.Distance(ff.transform.position, transform.position) > FloatSearchRange)
                continue;
            if (Random.value <= m_baseHookChance)
                m_fishingFloat = ff;
            return;
        }
    }

    // 鱼饵对得上时按该鱼饵的 m_chance 判定是否咬钩。
    public bool TestBate(ItemDrop.ItemData bait)
    {
        if (bait == null)
            return false;
        foreach (BaitSetting setting in m_baits)
        {
            if (setting?.m_bait?.m_itemData?.m_shared?.m_name == bait.m_shared.m_name)
                return Random.value <= setting.m_chance;
        }
        return false;
    }

    public void OnHooked(FishingFloat ff)
    {
        m_fishingFloat = ff;
    }

    public string GetHoverName()
    {
        return m_name;
    }
}
