// 替身（stand-in）：游戏的 FishingFloat（鱼漂：记着正在咬钩的鱼与咬钩时刻）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class FishingFloat : MonoBehaviour
{
    // 咬钩后按键的窗口（秒）。
    private const float HookWindow = 0.5f;

    // 钓竿抛出时挂上的鱼饵（宿主设置）。
    public ItemDrop.ItemData m_bait;

    private Fish m_nibbler;
    private float m_nibbleTime;
    private Fish m_catch;

    // 鱼咬钩：记下是哪条鱼、什么时刻。
    public void Nibble(Fish fish)
    {
        m_nibbler = fish;
        m_nibbleTime = Time.time;
    }

    public Fish GetNibbler()
    {
        return m_nibbler;
    }

    // 咬钩后窗口内拉杆：正在咬钩的鱼上钩。
    public void TryToHook()
    {
        if (m_nibbler == null || m_catch != null || Time.time - m_nibbleTime > HookWindow)
            return;
        m_catch = m_nibbler;
        m_nibbler = null;
        m_catch.OnHooked(this);
    }

    // 收杆：鱼（本身是 ItemDrop）的物品进钓鱼者的背包，本地玩家的档案按鱼名记一次钓获，返回给钓鱼者看的提示。
    // 水里那条鱼在下一帧末移除（Unity 的 Destroy 推迟到帧末才生效，替身的 Destroy 是立即的）。
    public static string Catch(Fish fish, Character owner)
    {
        if (fish == null)
            return "";
        ItemDrop drop = fish.GetComponent<ItemDrop>();
        if (owner is Humanoid humanoid && drop != null && humanoid.GetInventory().AddItem(drop.m_itemData.Clone()))
            Destroy(fish.gameObject, Time.fixedDeltaTime);
        if (owner != null && owner == Player.m_localPlayer && Game.instance != null)
        {
            Dictionary<string, float> stats = Game.instance.GetPlayerProfile().m_playerStats[0].m_pickableStats;
            stats.TryGetValue(fish.GetHoverName(), out float count);
            stats[fish.GetHoverName()] = count + 1f;
        }
        return "$msg_fishing_catched " + fish.GetHoverName();
    }

    public Fish GetCatch()
    {
        return m_catch;
    }
}
