/*
 * Packs an item's prefab name, quality, stack, fish size and fisher into a percent-escaped payload
 * inside a rich-text link tag, and TryExtract reverses that packing. TryMakeTooltip rebuilds the
 * game's own tooltip from that data by briefly rewriting the prefab's shared item data. Send
 * broadcasts the finished link through a routed RPC whose handler EnsureRegistered attaches once
 * per ZRoutedRpc instance. RPC_ItemLink then prints the received line into the chat after the
 * sender's name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace SolviZo
{
    /// <summary>
    /// 聊天物品链接：把物品打包成可悬停的链接文本，解析链接并生成原版物品提示，通过 RPC 发给所有人。
    /// </summary>
    internal static class ChatItemLink
    {
        /// <summary>
        /// Prefix that marks a link ID as one of these item links; TryExtract rejects any ID that
        /// does not start with it.
        /// </summary>
        const string LinkKey = "VELNEVEX_Item:";
        /// <summary>
        /// Field separator inside the payload; Build and TryExtract must agree on it and on the
        /// field order.
        /// </summary>
        const char Sep = '|';

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ShoutEnabled;

        internal const string RpcName = "VELNEVEX_ItemLink";

        // 游戏每次进世界都新建一个 ZRoutedRpc，记下注册过的那一个，新的来了再注册
        static ZRoutedRpc _rpcRegistered;

        /// <summary>
        /// True only when both the mod's master switch and this feature's own setting are on.
        /// </summary>
        internal static bool HoverReady
        {
            get { return SolviZoPlugin.ModEnabled.Value && Enabled.Value; }
        }

        internal static void BindConfig(SolviZoPlugin plugin)
        {
            Enabled = plugin.BindSynced<bool>("37 - 物品链接", "启用物品链接", true, "把背包里任意物品发成聊天框里的可悬停链接（效果参照 kg.ItemLink）：左 Shift + 左 Ctrl + 左键点击格子发到普通聊天，左 Shift + 左 Alt + 左键点击格子发到喊话聊天。按回车打开聊天，鼠标扫物品名就弹出原版物品面板。");
            ShoutEnabled = plugin.BindSynced<bool>("37 - 物品链接", "启用喊话链接", true, "是否允许用左 Shift + 左 Alt + 左键点击把物品发到喊话聊天（所有人可见）。");
        }

        internal static string Build(ItemDrop.ItemData item)
        {
            // Returns empty when the item lacks shared data or a drop prefab; Send treats an empty
            // string as nothing to send.
            if (item == null || item.m_shared == null || item.m_dropPrefab == null)
            {
                return string.Empty;
            }
            // Field order is prefab, quality, stack, size, fisher, and TryExtract reads them by
            // index. Size keeps at most three decimals, so 1.23456 becomes 1.235.
            string payload = string.Join(new string(Sep, 1), new string[]
            {
                item.m_dropPrefab.name,
                item.m_quality.ToString(CultureInfo.InvariantCulture),
                item.m_stack.ToString(CultureInfo.InvariantCulture),
                FishingBoost.SizeOfItem(item).ToString("0.###", CultureInfo.InvariantCulture),
                FishingBoost.FisherOfItem(item)
            });
            // EscapeDataString turns each separator into %7C and also escapes quotes, so a payload
            // like Wood|1|50|1| cannot close the link attribute early. The visible text is the
            // localized item name in brackets.
            return "<link=\"" + LinkKey + Uri.EscapeDataString(payload) + "\"><color=#4d9fff>[" + Localization.instance.Localize(item.m_shared.m_name) + "]</color></link>";
        }

        internal static bool TryExtract(string linkID, out (string prefab, int quality, int stack, float size, string fisher) data)
        {
            data = default((string, int, int, float, string));
            if (linkID == null || !linkID.StartsWith(LinkKey, StringComparison.Ordinal))
            {
                return false;
            }
            string[] parts = Uri.UnescapeDataString(linkID.Substring(LinkKey.Length)).Split(new char[] { Sep });
            // Three fields are the minimum accepted, so a payload like Wood|3|1 still parses, with
            // size 1 and no fisher.
            if (parts.Length < 3)
            {
                return false;
            }
            int quality;
            // A field that fails to parse leaves 0 instead of rejecting the whole link.
            int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out quality);
            int stack;
            int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out stack);
            float size = 1f;
            string fisher = string.Empty;
            if (parts.Length >= 5)
            {
                // Read only when both trailing fields are present; a failed parse here yields size
                // 0.
                float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out size);
                fisher = parts[4];
            }
            data = (parts[0], quality, stack, size, fisher);
            return true;
        }

        internal static bool TryMakeTooltip((string prefab, int quality, int stack, float size, string fisher) data, out string topic, out string text)
        {
            topic = null;
            text = null;
            ZNetScene scene = ZNetScene.instance;
            GameObject prefab = scene != null ? scene.GetPrefab(data.prefab) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponentInChildren<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                return false;
            }

            ItemDrop.ItemData item = drop.m_itemData;
            // The prefab's own ItemData is borrowed and changed in place, so its custom data,
            // quality and stack are saved here and put back once the tooltip is built.
            Dictionary<string, string> oldCustomData = item.m_customData;
            int oldQuality = item.m_quality;
            int oldStack = item.m_stack;

            item.m_quality = data.quality;
            // A stack of 0 or less, as after a failed parse, is shown as 1.
            item.m_stack = data.stack > 0 ? data.stack : 1;
            item.m_customData = new Dictionary<string, string>();
            // Size is recorded only above 1, so the default size of 1 adds no size entry.
            if (data.size > 1f)
            {
                item.m_customData[FishingBoost.SizeDataKey] = data.size.ToString("0.###", CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrEmpty(data.fisher))
            {
                item.m_customData[FishingBoost.FisherDataKey] = data.fisher;
            }

            topic = item.m_shared.m_name;
            // The flag is raised only around GetTooltip and is cleared in finally even if that
            // call throws.
            Patches.ItemLinkTooltipPatch.SkipPatch = true;
            try
            {
                text = item.GetTooltip(-1);
            }
            finally
            {
                Patches.ItemLinkTooltipPatch.SkipPatch = false;
            }

            item.m_customData = oldCustomData;
            item.m_quality = oldQuality;
            item.m_stack = oldStack;
            // Reports failure when the generated tooltip text is empty.
            return !string.IsNullOrEmpty(text);
        }

        internal static void Send(string linkText, Talker.Type type)
        {
            // An empty string, which is Build's result for an unusable item, sends nothing.
            if (linkText.Length == 0 || ZRoutedRpc.instance == null)
            {
                return;
            }
            EnsureRegistered();
            // Arguments match the Register<int, string, string> call: the Talker.Type as an int,
            // the link markup and the local user's name.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcName, new object[] { (int)type, linkText, UserInfo.GetLocalUser().Name });
        }

        internal static void EnsureRegistered()
        {
            // Compares by reference, so registration happens once per ZRoutedRpc instance and
            // again whenever a new instance appears.
            if (_rpcRegistered == ZRoutedRpc.instance || ZRoutedRpc.instance == null)
            {
                return;
            }
            _rpcRegistered = ZRoutedRpc.instance;
            ZRoutedRpc.instance.Register<int, string, string>(RpcName, RPC_ItemLink);
        }

        static void RPC_ItemLink(long sender, int type, string linkText, string senderName)
        {
            Chat chat = Chat.instance;
            if (chat == null)
            {
                return;
            }
            // Shout links are tinted yellow; every other type is white.
            Color color = type == (int)Talker.Type.Shout ? Color.yellow : Color.white;
            // Only the sender name is escaped; the link text goes in as markup so its link tag
            // stays active.
            string line = "<color=orange>" + EscapeRichText(senderName) + "</color>: <color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + linkText + "</color>";
            // Zeroes the chat's hide timer through reflection before the line is added.
            Access.ChatMHideTimer.SetValue(chat, 0f);
            chat.AddString(line);
        }

        static string EscapeRichText(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // Each '<' becomes a literal through noparse, so a name like <b>x shows its angle
            // bracket instead of turning bold.
            return value.Replace("<", "<noparse><</noparse>");
        }
    }
}
