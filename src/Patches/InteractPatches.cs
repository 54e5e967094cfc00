/*
 * Harmony hooks that route player input and game events into several features. Interact calls on a
 * heat-source switch drive DeviceFeed's hold timer and fill, and the switch's hover text gets a
 * hold hint. The home rune starts a chant from UseItem and reports it through GetActionProgress;
 * movement, jumping or damage interrupts it, and its registration is refreshed after each ObjectDB
 * copy. The vendor compass takes over attack and block input, claims location answers, extends
 * tooltips and moves its model to the left hand. Player teleports carry companions along.
 */
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches;

/// <summary>
/// 长按交互键快速填充热源：刚按下时开始计时，持续到位时执行填充。
/// 短按及其余交互类型一律原样放行。
/// </summary>
[HarmonyPatch(typeof(Player), "Interact")]
internal static class PlayerInteractHoldPatch
{
    /// <summary>
    /// A call with hold false starts the timer and lets vanilla run, so a short press keeps its
    /// normal effect. A call with hold true on a feedable target always skips vanilla, and it fills
    /// only once DeviceFeed.HoldReached reports the hold as long enough.
    /// </summary>
    private static bool Prefix(Player __instance, GameObject go, bool hold)
    {
        if (!SolviZoPlugin.ModEnabled.Value) return true;
        Interactable interactable = go.GetComponentInParent<Interactable>();
        if (interactable == null) return true;
        Component target = DeviceFeed.Target(interactable);
        if (target == null) return true;
        if (!hold) { DeviceFeed.HoldStart(target); return true; }
        if (DeviceFeed.HoldReached(target)) DeviceFeed.Fill(target, __instance);
        return false;
    }
}

/// <summary>
/// 悬停提示追加长按填满一行（按键名取本体动作绑定）。
/// </summary>
[HarmonyPatch(typeof(Switch), nameof(Switch.GetHoverText))]
internal static class SwitchHoldHintPatch
{
    private static void Postfix(Switch __instance, ref string __result)
    {
        if (SolviZoPlugin.ModEnabled.Value && DeviceFeed.Target(__instance) != null)
            __result += Localization.instance.Localize(DeviceFeed.HoldHint);
    }
}

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem), typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool))]
internal static class HomeRuneUseItemPatch
{
    /// <summary>
    /// Vanilla UseItem is skipped exactly when TryStartChant accepts the item.
    /// </summary>
    private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item) =>
        !HomeRune.TryStartChant(__instance, inventory, item);
}

[HarmonyPatch]
internal static class HomeRuneActionProgressPatch
{
    /// <summary>
    /// The overload is picked by its three by-ref parameter types, so Harmony patches the
    /// GetActionProgress that returns name, progress and data through ref.
    /// </summary>
    private static System.Reflection.MethodBase TargetMethod() =>
        AccessTools.Method(typeof(Player), nameof(Player.GetActionProgress), new[]
        {
            typeof(string).MakeByRefType(), typeof(float).MakeByRefType(),
            typeof(Player.MinorActionData).MakeByRefType(),
        });

    private static void Postfix(ref string name, ref float progress, ref Player.MinorActionData data)
    {
        // While a chant runs, its values replace vanilla's so the progress display shows the
        // chant; otherwise vanilla's output is kept.
        if (!HomeRune.TryGetChantProgress(out var actionName, out var actionProgress, out var actionData)) return;
        name = actionName; progress = actionProgress; data = actionData;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.SetControls), typeof(Vector3), typeof(bool), typeof(bool), typeof(bool),
    typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool))]
internal static class HomeRuneSetControlsPatch
{
    /// <summary>
    /// Any nonzero move direction or a jump cancels the chant.
    /// </summary>
    private static void Postfix(Player __instance, Vector3 movedir, bool jump)
    { if (movedir != Vector3.zero || jump) HomeRune.Interrupt(__instance); }
}

[HarmonyPatch(typeof(Player), "OnDamaged", typeof(HitData))]
internal static class HomeRuneDamagedPatch
{
    private static void Postfix(Player __instance) => HomeRune.Interrupt(__instance);
}

[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
internal static class HomeRuneObjectDBCopyPatch
{
    private static void Postfix() => HomeRune.EnsureRegistered();
}

[HarmonyPatch(typeof(Player), nameof(Player.SetControls), typeof(Vector3), typeof(bool), typeof(bool), typeof(bool),
    typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool))]
internal static class VendorCompassControlsPatch
{
    /// <summary>
    /// 手持商人罗盘：格挡/副攻击切换祭品，主攻击献祭；罗盘接手的输入本帧不再交给原版。
    /// </summary>
    private static void Prefix(Player __instance, ref bool attack, ref bool secondaryAttack, ref bool block, ref bool blockHold)
    {
        // blockHold is cleared together with block and secondaryAttack, so no part of a block
        // reaches vanilla on the frame the compass switches offerings.
        if ((block || secondaryAttack) && VendorFinder.TrySwitch(__instance)) block = blockHold = secondaryAttack = false;
        if (attack && VendorFinder.TryOffer(__instance)) attack = false;
    }
}

[HarmonyPatch(typeof(Game), "RPC_DiscoverLocationResponse")]
internal static class VendorCompassAnswerPatch
{
    /// <summary>
    /// 罗盘认领的回包不再插原版图钉。
    /// </summary>
    private static bool Prefix(string pinName, Vector3 pos) => !VendorFinder.TryIntercept(pos, pinName);
}

[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(ItemDrop.ItemData), typeof(int),
    typeof(bool), typeof(float), typeof(int), typeof(bool))]
internal static class VendorCompassTooltipPatch
{
    private static void Postfix(ItemDrop.ItemData item, ref string __result) => VendorFinder.AppendTooltip(item, ref __result);
}

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupVisEquipment))]
internal static class VendorCompassVisEquipmentPatch
{
    private static void Postfix(Humanoid __instance, VisEquipment visEq, bool isRagdoll) =>
        VendorFinder.MoveCompassToLeftHand(__instance, visEq, isRagdoll);
}

[HarmonyPatch(typeof(Player), nameof(Player.TeleportTo))]
internal static class CompanionTeleportPatch
{
    /// <summary>
    /// 玩家换位之前先把同伴搬过去（按出发点找同伴），传送成功后再搬坐骑。
    /// </summary>
    private static void Prefix(Player __instance, Vector3 pos, out Vector3 __state)
    {
        __state = __instance.transform.position;
        // Companions are moved before the player leaves, whether or not the teleport then
        // succeeds.
        CompanionTeleport.TeleportCompanionsNow(__instance, pos);
    }

    private static void Postfix(Player __instance, Vector3 pos, Vector3 __state, bool __result)
    {
        // __state is the position recorded in the prefix and is passed with the destination so
        // OnArrived knows the departure site; mounts follow only on success.
        if (__result) CompanionTeleport.OnArrived(__instance, __state, pos);
    }
}

[HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverText))]
internal static class CompanionPortalHoverPatch
{
    private static void Postfix(TeleportWorld __instance, ref string __result) =>
        __result += CompanionTeleport.HoverLine(__instance.transform.position);
}
