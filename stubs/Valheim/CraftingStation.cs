// 替身（stand-in）：游戏的 CraftingStation。不是真品，只有本插件调用到的成员。
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public bool m_craftRequireRoof = true;
    public bool m_craftRequireFire = true;
    public bool m_upgrader;
    public EffectList m_repairItemDoneEffects = new();

    /// <summary>
    /// This is never set here, so the default requirements always fail. The game checks for a real
    /// roof and fire.
    /// </summary>
    private bool m_haveRoof;
    private bool m_haveFire;

    public bool CheckUsable(Player player, bool showMessage)
    {
        if (m_craftRequireRoof && !m_haveRoof)
        {
            if (showMessage)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_stationneedroof");
            }
            return false;
        }
        if (m_craftRequireFire && !m_haveFire)
        {
            if (showMessage)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_needfire");
            }
            return false;
        }
        return true;
    }
}
