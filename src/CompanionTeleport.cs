/*
 * Carries a player's companions along through a teleport, but only while both the mod-wide switch
 * and this feature's synced switch are on. TeleportCompanionsNow collects creatures within
 * SearchRadius of the player's current position and lines them up beside targetPos. OnArrived then
 * moves the ridden mount to wherever the player actually landed. HoverLine counts the same mount
 * and companions for the portal's hover text. FindCompanions fills one shared static list, so its
 * result is only valid until the next call.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace SolviZo;

// 过传送门时把身边的一起带过去：骑着的坐骑，以及搜索半径内已驯服的生物（原版只有玩家自己过去）。
// 默认关闭：改变了传送的手感，需要的玩家在配置里自己打开
internal static class CompanionTeleport
{
    internal static ConfigEntry<bool> Enabled = null!;
    internal static ConfigEntry<float> SearchRadius = null!;

    /// <summary>
    /// Reused by every FindCompanions call, which returns this same list; a caller must finish with
    /// the result before searching again.
    /// </summary>
    private static readonly List<Character> _buffer = new();

    internal static void BindConfig(SolviZoPlugin plugin)
    {
        Enabled = plugin.BindSynced("33 - 随行传送", "启用随行传送", false,
            "过传送门时把身边的一起带过去：骑着的坐骑，以及 10 米内驯服的生物。" +
            "原版只有玩家自己过去（坐骑会把玩家拉回原地）。默认关闭；范围见下方的「搜索半径」。");
        SearchRadius = plugin.BindSynced("33 - 随行传送", "搜索半径", 10f,
            "过传送门时，在出发地点多远的范围内找要一起带走的同伴（米）。" +
            "骑坐骑冲传送门、宠物跟不上被甩开时，调大这个值能让宠物一起过来；调太大会把远处不相干的驯服生物也一起拉过来。",
            new AcceptableValueRange<float>(1f, 50f));
    }

    // 玩家传送到 targetPos 后调用
    internal static void OnArrived(Player player, Vector3 fromPos, Vector3 targetPos)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !Enabled.Value)
            return;

        Vector3 arrival = player.transform.position;   // 玩家实际落脚点
        if (Vector3.Distance(fromPos, arrival) < 1f)   // 玩家还没被挪走：用目标点兜底
        {
            if (Vector3.Distance(targetPos, fromPos) < 1f)
                return;                                // 目标就在出发点附近：没有要搬的
            arrival = targetPos;
        }

        Quaternion rot = player.transform.rotation;

        int moved = 0;
        Transform? mount = MountOf(player);
        if (mount != null) { Move(mount, arrival, rot); moved++; }     // 坐骑跟着玩家一起搬过去
        if (moved > 0)
            player.Message(MessageHud.MessageType.Center, moved + " 个随行同伴一起传送过来了");
    }

    // 玩家实际换位的那一刻调用：原版只搬了玩家
    internal static void TeleportCompanionsNow(Player player, Vector3 targetPos)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !Enabled.Value)
            return;

        Quaternion rot = player.transform.rotation;     // 沿用玩家朝向
        Transform? mount = MountOf(player);
        // The search is centred on the player's position at the time of the call, not on
        // targetPos.
        List<Character> mates = FindCompanions(player.transform.position, player);

        int moved = 0;
        foreach (Character? character in mates)
        {
            // The mount is left out here because OnArrived moves it; matching by Transform stops a
            // tamed mount from also being placed in the line.
            if (character == null || character.transform == mount) continue;
            moved++;
            // The counter is raised before use, so offsets start at 1.5 m along the player's
            // right: three companions land 1.5, 3 and 4.5 m from targetPos.
            Move(character.transform, targetPos + rot * Vector3.right * (1.5f * moved), rot);      // 错开排开，别和玩家叠在一起
        }
        if (moved > 0)
            player.Message(MessageHud.MessageType.Center, moved + " 个随行同伴一起传送过去了");
    }

    // 准星对着传送门时告诉玩家，有多少随行同伴会一起传送
    internal static string HoverLine(Vector3 portalPos)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !Enabled.Value)
            return "";
        Player? player = Player.m_localPlayer;
        if (player == null)
            return "";
        Transform? mount = MountOf(player);
        // Counts the mount once, then adds companions found around the portal rather than the
        // player, leaving out the mount's own Transform.
        int count = (mount != null ? 1 : 0) + FindCompanions(portalPos, player).Count(c => c.transform != mount);
        return count == 0 ? "" : "\n" + count + " 个随行同伴会一起传送";
    }

    // 玩家正骑着坐骑时，返回坐骑的 Transform（没骑就是 null）
    private static Transform? MountOf(Player player)
    {
        if (!player.IsRiding())
            return null;
        // Reaches the controller through the Access accessor; if the result is not an
        // IDoodadController, or it controls no component, the method returns null.
        Component? mount = (Access.PlayerGetDoodadController.Invoke(player, null) as IDoodadController)?.GetControlledComponent();
        return mount != null ? mount.transform : null;
    }

    // 在指定地点附近找要跟着走的生物
    private static List<Character> FindCompanions(Vector3 pos, Player player)
    {
        _buffer.Clear();
        Character.GetCharactersInRange(pos, SearchRadius.Value, _buffer);
        // Walking backwards keeps RemoveAt from shifting entries that have not been checked yet.
        for (int i = _buffer.Count - 1; i >= 0; i--)
            if (!Qualifies(_buffer[i], player))
                _buffer.RemoveAt(i);
        return _buffer;
    }

    // 已驯服的生物或正跟着本玩家的生物都算随行同伴
    private static bool Qualifies(Character character, Player player)
    {
        Tameable? tameable = character.GetComponent<Tameable>();
        MonsterAI? ai = character.GetComponent<MonsterAI>();
        // A creature needs both Tameable and MonsterAI; if it lacks either, it never qualifies,
        // even when it is following the player.
        if (tameable == null || ai == null) return false;
        return tameable.IsTamed() || ai.GetFollowTarget() == player.gameObject;
    }

    // 不归本机所有的对象先认领，再搬 Rigidbody / Transform，并立即同步 ZSyncTransform
    private static void Move(Transform target, Vector3 pos, Quaternion rot)
    {
        ZNetView? nview = target.GetComponent<ZNetView>();
        // An object with no ZNetView, or with an invalid one, is moved without claiming ownership.
        if (nview != null && nview.IsValid() && !nview.IsOwner())
            nview.ClaimOwnership();

        if (target.GetComponent<Rigidbody>() is { } body)
        {
            // Velocities are zeroed so the body carries none of its old momentum into the new
            // spot.
            body.position = pos;
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
        target.position = pos;
        target.rotation = rot;
        if (target.GetComponent<ZSyncTransform>() is { } sync)
            sync.SyncNow();
    }
}
