/*
 * Lets the player Shift-click an inventory item to post a link for it in chat. When Chat wakes,
 * its output text gets a hover component. ZNetScene.Awake calls ChatItemLink.EnsureRegistered and
 * SeneaLCompat.LateCheck. Tooltips for items the local player carries get a key hint. While chat
 * has focus, the camera's mouse capture is skipped so the cursor stays free. An inventory click
 * with Shift+Ctrl sends the link to the normal channel, and Shift+Alt sends it as a shout; a
 * prefix that returns false stops the game's own click handling.
 */
using BepInEx.Logging;
using HarmonyLib;
using System.IO.Compression;
using UnityEngine;

namespace SolviZo.Patches
{
    [HarmonyPatch(typeof(Chat), nameof(Chat.Awake))]
    static class ChatHoverPatch
    {
        static void Postfix(Chat __instance)
        {
            var go = __instance.gameObject;
            // The check keeps a second hover component off the same chat object if Awake runs on
            // it again.
            if (go.GetComponent<FishItemLinkHover>() == null)
                go.AddComponent<FishItemLinkHover>().Attach(__instance.m_output);
            // The output text must accept raycasts, or the hover component attached to it gets no
            // pointer events.
            __instance.m_output.raycastTarget = true;
        }
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    static class ItemLinkRpcPatch
    {
        static void Postfix()
        {
            ChatItemLink.EnsureRegistered();
            SeneaLCompat.LateCheck();
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    static class ItemLinkTooltipPatch
    {
        // While this is true, the share hint is not appended to tooltips.
        internal static bool SkipPatch;
        static void Postfix(ItemDrop.ItemData item, bool crafting, bool appending, ref string __result)
        {
            // The hint goes only on item tooltips for things in the local player's inventory, and
            // not in crafting or appended tooltip calls.
            if (appending || crafting || SkipPatch || !ChatItemLink.HoverReady || Player.m_localPlayer == null || Player.m_localPlayer.GetInventory() == null || !Player.m_localPlayer.GetInventory().ContainsItem(item))
                return;
            __result += "\n\n<color=#ffffff70>[左Shift + 左Ctrl]</color> 分享到<color=#ffffff70>普通</color>频道\n<color=#ffffff70>[左Shift + 左Alt]</color> 分享到<color=#ffffff70>喊话</color>频道";
        }
    }

    [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateMouseCapture))]
    static class ChatCursorPatch
    {
        static bool Prefix()
        {
            var chat = Chat.instance;
            if (chat == null || !chat.HasFocus() || !FishItemLink.HoverReady)
                return true;
            // Returning false skips the game's UpdateMouseCapture, so it cannot re-lock the cursor
            // while the chat box has focus.
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
            return false;
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.OnLeftDown))]
    static class ItemLinkGridPatch
    {
        static bool Prefix(InventoryGrid __instance, UIInputHandler clickHandler)
        {
            if (!ChatItemLink.HoverReady) return true;
            // The clicked button is mapped to a grid position through reflection. The item at that
            // position is what gets linked.
            var pos = (Vector2i)Access.InventoryGridGetButtonPos.Invoke(__instance, new object[] { clickHandler.gameObject });
            var inventory = Access.InventoryGridMInventory.GetValue(__instance) as Inventory;
            var item = inventory?.GetItemAt(pos.x, pos.y);
            if (item == null)
                return true;
            // Without Shift the click falls through to normal inventory handling.
            if (!(ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetKey(KeyCode.RightShift, true)))
                return true;
            // Ctrl is tested first, so Shift+Ctrl+Alt sends to the normal channel.
            if (ZInput.GetKey(KeyCode.LeftControl, true) || ZInput.GetKey(KeyCode.RightControl, true))
                return Send(item, Talker.Type.Normal);
            // With shouting disabled, Shift+Alt is treated as an ordinary click.
            if (!ChatItemLink.ShoutEnabled.Value) return true;
            if (ZInput.GetKey(KeyCode.LeftAlt, true) || ZInput.GetKey(KeyCode.RightAlt, true))
                return Send(item, Talker.Type.Shout);
            return true;
        }

        static bool Send(ItemDrop.ItemData item, Talker.Type type)
        {
            // Returning true on any failure lets the original click run, so a click that sends
            // nothing is not swallowed.
            if (Chat.instance == null) return true;
            var link = ChatItemLink.Build(item);
            if (link.Length == 0) return true;
            ChatItemLink.Send(link, type);
            return false;
        }
    }
}
