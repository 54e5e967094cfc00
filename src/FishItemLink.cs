/*
 * Encodes a caught fish as a TextMeshPro link tag for chat and, while the chat has focus, shows an
 * item tooltip when the pointer is over such a link. Build packs prefab name, quality, stack, size
 * and fisher into a pipe-separated, URI-escaped link ID, and TryExtract reverses it.
 * TryMakeTooltip writes those values onto the prefab's item for a moment to render the tooltip,
 * then restores them. FishItemLinkHover hit-tests the pointer against links in its attached text
 * every LateUpdate. It tries fish links first and chat item links second, and reuses one lazily
 * built UITooltip that borrows the inventory grid's tooltip prefab.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using SolviZo.Patches;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace SolviZo
{
    /// <summary>
    /// 钓鱼播报在聊天框里的鱼名链接。
    ///
    /// 链接里带预制体名、品质、数量、尺寸与钓鱼者；悬停时把这些数据临时套到
    /// 预制体的 ItemDrop 物品上生成 tooltip，生成后还原。
    /// </summary>
    internal static class FishItemLink
    {
        /// <summary>
        /// Prefix that marks a link ID as a fish link; TryExtract rejects any ID that does not
        /// start with it, compared ordinally.
        /// </summary>
        private const string LinkKey = "VELNEVEX_Fish:";
        /// <summary>
        /// Field separator. The joined string is escaped as a whole, so the separator and the tag's
        /// quote marks never appear raw in the link ID.
        /// </summary>
        private const char Sep = '|';

        /// <summary>
        /// Hover is active when either the fishing chat-link option or the general chat item link
        /// feature reports ready.
        /// </summary>
        internal static bool HoverReady => FishingBoost.ChatHoverReady || ChatItemLink.HoverReady;

        internal static string Build(ItemDrop.ItemData item)
        {
            // Without a drop prefab there is no name to resolve on hover, so no link is built;
            // callers check for the empty result.
            if (item == null || item.m_shared == null || item.m_dropPrefab == null)
            {
                return string.Empty;
            }

            // Field order is fixed and must match TryExtract's indices 0–4: prefab, quality,
            // stack, size, fisher. Numbers use invariant culture so clients with comma decimals
            // parse them back; e.g. size 1.5 becomes "1.5", and an unsized fish gives "1".
            string data = string.Join(Sep.ToString(),
                item.m_dropPrefab.name,
                item.m_quality.ToString(CultureInfo.InvariantCulture),
                item.m_stack.ToString(CultureInfo.InvariantCulture),
                FishingBoost.SizeOfItem(item).ToString("0.###", CultureInfo.InvariantCulture),
                FishingBoost.FisherOfItem(item));

            // The visible text is only the localized item name in amber brackets; all the data
            // travels in the link ID.
            return $"<link=\"{LinkKey}{Uri.EscapeDataString(data)}\"><color=#ffbf00>[{Localization.instance.Localize(item.m_shared.m_name)}]</color></link>";
        }

        internal static bool TryExtract(string linkID, out (string prefabName, int quality, int stack, float size, string fisher) data)
        {
            data = default;
            if (linkID == null || !linkID.StartsWith(LinkKey, StringComparison.Ordinal))
            {
                return false;
            }
            // Unescapes before splitting, the mirror of Build, which escaped after joining.
            string[] parts = Uri.UnescapeDataString(linkID.Substring(LinkKey.Length)).Split(Sep);
            // Fewer than five fields is not a fish link; extra fields are ignored.
            if (parts.Length < 5)
            {
                return false;
            }
            // A field that fails to parse leaves 0 instead of rejecting the link. Stack 0 is later
            // raised to 1, and size 0 counts as unsized because it is not above 1.
            _ = int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int quality);
            _ = int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int stack);
            _ = float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float size);
            data = (parts[0], quality, stack, size, parts[4]);
            return true;
        }

        internal static bool TryMakeTooltip((string prefabName, int quality, int stack, float size, string fisher) data, out string topic, out string text)
        {
            topic = null;
            text = null;

            // Resolves the prefab by name through the scene; before the scene exists, or for an
            // unknown name, no tooltip is made.
            ZNetScene scene = ZNetScene.instance;
            GameObject prefab = scene != null ? scene.GetPrefab(data.prefabName) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponentInChildren<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                return false;
            }

            // This is the prefab's own ItemData, so every field changed below is saved first and
            // put back after the tooltip is built.
            ItemDrop.ItemData item = drop.m_itemData;
            var saved = item.m_customData;
            int quality = item.m_quality;
            int stack = item.m_stack;

            item.m_quality = data.quality;
            // A stack of 0 or less from a bad link is shown as 1.
            item.m_stack = data.stack > 0 ? data.stack : 1;
            // A fresh dictionary replaces the saved one instead of being edited, so the prefab's
            // own custom data is not written into.
            item.m_customData = new Dictionary<string, string>();
            // Mirrors SetCatchData: size is stored only above 1, so a size of exactly 1 produces
            // no size line.
            if (data.size > 1f)
            {
                item.m_customData[FishingBoost.SizeDataKey] = data.size.ToString("0.###", CultureInfo.InvariantCulture);
            }
            item.m_customData[FishingBoost.FisherDataKey] = data.fisher;

            topic = item.m_shared.m_name;
            // The flag is set only for the GetTooltip call, and the finally clears it even if
            // GetTooltip throws.
            ItemLinkTooltipPatch.SkipPatch = true;
            try { text = item.GetTooltip(-1); }
            finally { ItemLinkTooltipPatch.SkipPatch = false; }

            item.m_customData = saved;
            item.m_quality = quality;
            item.m_stack = stack;
            // An empty tooltip counts as failure, so the caller logs a diagnostic instead of
            // showing a blank panel.
            return !string.IsNullOrEmpty(text);
        }
    }

    /// <summary>挂在聊天文本的物体上；指针与链接求交，命中就显示 tooltip，离开就隐藏</summary>
    internal class FishItemLinkHover : MonoBehaviour
    {
        /// <summary>
        /// Created on the first Show and reused for every later link; it is parented under the
        /// text's canvas.
        /// </summary>
        private UITooltip _tooltip;
        private TMP_Text _output;
        /// <summary>
        /// Link ID currently shown, or null. Hide uses null to skip work, and LateUpdate compares
        /// against it so the tooltip is not rebuilt every frame.
        /// </summary>
        private string _showing;
        /// <summary>
        /// Static, so all hover components share the one two-second diagnostic throttle.
        /// </summary>
        private static float _lastDiag;

        // 当前显示中的 UITooltip
        private static UITooltip Current => Access.UITooltipMCurrent.GetValue(null) as UITooltip;

        /// <summary>
        /// Until this is called, LateUpdate only hides.
        /// </summary>
        internal void Attach(TMP_Text output)
        {
            _output = output;
        }

        private void LateUpdate()
        {
            Chat chat = Chat.instance;
            if (_output == null || chat == null || !chat.HasFocus() || !FishItemLink.HoverReady)
            {
                Hide();
                return;
            }

            Canvas canvas = _output.canvas;
            // TMP hit-testing takes no camera for overlay canvases and the canvas camera
            // otherwise.
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            int index = TMP_TextUtilities.FindIntersectingLink(_output, ZInput.pointerPosition, camera);

            var info = _output.textInfo;
            if (index < 0 || info == null || index >= info.linkCount)
            {
                Hide();
                return;
            }

            string linkID = info.linkInfo[index].GetLinkID();
            // Keeps the panel when the pointer is on the same link, the global current tooltip is
            // still this one, and its panel object still exists. If another tooltip took over or
            // the panel is gone, the tooltip is rebuilt.
            if (Equals(linkID, _showing) && Current == _tooltip && Access.UITooltipMTooltip.GetValue(null) != null)
            {
                return;
            }

            // Hides first so a failed show never leaves the previous link's panel up. On failure
            // _showing stays null, so the next frame tries again.
            Hide();
            if (TryShow(linkID))
            {
                _showing = linkID;
            }
        }

        /// <summary>
        /// A link with the fish prefix never falls through to the chat item parser, even when its
        /// tooltip fails.
        /// </summary>
        private bool TryShow(string linkID)
        {
            // 优先识别鱼链接，再识别聊天物品链接
            if (FishItemLink.TryExtract(linkID, out var fishData))
            {
                if (FishItemLink.TryMakeTooltip(fishData, out string topic, out string text))
                {
                    if (Show(topic, text))
                    {
                        return true;
                    }
                    Diag(linkID, "鱼面板显示失败");
                }
                else
                {
                    Diag(linkID, "鱼 tooltip 生成失败");
                }
                return false;
            }

            if (ChatItemLink.TryExtract(linkID, out var itemData))
            {
                if (ChatItemLink.TryMakeTooltip(itemData, out string topic, out string text))
                {
                    if (Show(topic, text))
                    {
                        return true;
                    }
                    Diag(linkID, "物品面板显示失败");
                }
                else
                {
                    Diag(linkID, "物品 tooltip 生成失败");
                }
                return false;
            }

            return false;
        }

        private void Diag(string linkID, string why)
        {
            // Logs only with debug logs on and at most once every two seconds, because a failing
            // link is retried every frame while hovered.
            if (!SolviZoPlugin.DebugLogs.Value || Time.time - _lastDiag < 2f)
            {
                return;
            }
            _lastDiag = Time.time;
            ZLog.LogWarning($"[VELNEVEX] 悬停失败：{why}，link={linkID}");
        }

        private bool Show(string topic, string text)
        {
            if (_tooltip == null)
            {
                _tooltip = CreateTooltip();
            }
            if (_tooltip == null)
            {
                return false;
            }
            _tooltip.m_topic = topic;
            _tooltip.m_text = text;

            _tooltip.OnHoverStart(_output.gameObject);

            Access.UITooltipMShowTimer.SetValue(_tooltip, 1f);
            return true;
        }

        private void Hide()
        {
            // Does nothing when this component shows nothing, so LateUpdate can call it every
            // frame.
            if (_showing == null)
            {
                return;
            }
            _showing = null;
            // Closes the global tooltip only if it is this one, so a tooltip shown by other UI
            // stays open.
            if (Current == _tooltip)
            {
                UITooltip.HideTooltip();
            }
        }

        /// <summary>
        /// Returns null if the inventory GUI chain or the canvas is missing; Show then fails and
        /// creation is tried again on the next show.
        /// </summary>
        private UITooltip CreateTooltip()
        {
            GameObject prefab = FindTooltipPrefab();
            Canvas canvas = _output.canvas;
            if (prefab == null || canvas == null)
            {
                return null;
            }

            GameObject go = new GameObject("VELNEVEX_FishTooltip");
            go.transform.SetParent(canvas.transform, false);
            UITooltip tooltip = go.AddComponent<UITooltip>();
            Access.UITooltipMTooltipPrefab.SetValue(tooltip, prefab);
            return tooltip;
        }

        /// <summary>
        /// Walks inventory GUI, player grid, element prefab, its UITooltip and that tooltip's
        /// prefab. It returns null at the first missing step; otherwise the panel is the one
        /// inventory slots use.
        /// </summary>
        private static GameObject FindTooltipPrefab()
        {
            InventoryGui gui = InventoryGui.instance;
            InventoryGrid grid = gui != null ? Access.InventoryGuiMPlayerGrid.GetValue(gui) as InventoryGrid : null;
            GameObject elementPrefab = grid != null ? Access.InventoryGridMElementPrefab.GetValue(grid) as GameObject : null;
            InventoryElement element = elementPrefab != null ? elementPrefab.GetComponent<InventoryElement>() : null;
            UITooltip source = element != null ? Access.InventoryElementMTooltip.GetValue(element) as UITooltip : null;
            return source != null ? Access.UITooltipMTooltipPrefab.GetValue(source) as GameObject : null;
        }
    }
}
