// 替身（stand-in）：游戏的 TeleportWorld（传送门：同名的两扇门相连，玩家走进门就传到另一扇门前）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class TeleportWorld : MonoBehaviour
{
    private static readonly List<TeleportWorld> s_portals = new();

    // 出门点在目标门正前方多远。
    public float m_exitDistance = 1f;

    private ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_portals.Add(this);
    }

    public void OnDestroy()
    {
        s_portals.Remove(this);
    }

    // 门的名字存在 ZDO 的 "tag" 上。
    public string GetText() => m_nview.GetZDO().GetString("tag");

    public void SetText(string text)
    {
        m_nview.GetZDO().Set("tag", text);
    }

    public string GetHoverText() => "$piece_portal_tag:\"" + GetText() + "\"";

    // 玩家走进门：传到同名的另一扇门前，朝向与那扇门一致；没有相连的门就提示。
    public void Teleport(Player player)
    {
        // Any portal with the same name is taken as the target, and the player is never checked
        // for items the game bars from portals.
        TeleportWorld target = s_portals.Find(portal => portal != this && portal && portal.GetText() == GetText());
        if (target == null)
        {
            player.Message(MessageHud.MessageType.Center, "$msg_portal_noconnection");
            return;
        }
        player.TeleportTo(target.transform.position + target.transform.forward * m_exitDistance, target.transform.rotation, true);
    }
}
