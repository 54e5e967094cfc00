/*
 * Stores a per-item amount to keep for the local player in customData as newline-separated
 * "name=amount" entries. Amounts parses that string once per Player object and caches the
 * dictionary; Set changes the cached dictionary and rewrites the whole string. Of and OfName read
 * from it and return 0 when the feature is off, there is no local player, or the name has no
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

// 按物品记保留数量
// 该值随玩家存进存档（customData，键 VELNEVEX_KeepAmounts），换角色互不污染。
namespace SolviZo
{
    internal static class KeepAmount
    {
        private const string KeepAmountsKey = "VELNEVEX_KeepAmounts";

        // customData 整串重新解析有开销，按对象缓存；玩家实例变化时重算
        private static Player _cachedPlayer;
        private static Dictionary<string, int> _cachedAmounts;

        internal static bool Enabled => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.KeepAmountEnabled.Value;

        // 该物品在该玩家处登记的保底数量；未登记或特性关闭时返回 0
        internal static int Of(ItemDrop.ItemData item)
        {
            return item == null ? 0 : OfName(item.m_shared.m_name);
        }

        // 按物品名称登记的保底数量（只存正数，移除即删条目）
        internal static int OfName(string name)
        {
            Player player = Player.m_localPlayer;
            // Reads the local player's data, while Set works on the player passed in.
            if (!Enabled || player == null || name == null || !Amounts(player).TryGetValue(name, out int amount))
            {
                return 0;
            }
            return amount;
        }

        // 登记保留数量；小于等于 0 即移除登记，返回实际登记值
        internal static int Set(Player player, string name, int amount)
        {
            Dictionary<string, int> amounts = Amounts(player);
            // Only positive amounts are stored; for example Set(p, name, -3) removes the entry and
            // returns 0.
            if (amount > 0)
            {
                amounts[name] = amount;
            }
            else
            {
                amount = 0;
                amounts.Remove(name);
            }
            List<string> entries = new List<string>(amounts.Count);
            foreach (KeyValuePair<string, int> pair in amounts)
            {
                entries.Add(pair.Key + "=" + pair.Value);
            }
            player.m_customData[KeepAmountsKey] = string.Join("\n", entries);
            return amount;
        }

        private static Dictionary<string, int> Amounts(Player player)
        {
            if (player == _cachedPlayer && _cachedAmounts != null)
            {
                return _cachedAmounts;
            }
            _cachedPlayer = player;
            _cachedAmounts = new Dictionary<string, int>();
            if (player.m_customData.TryGetValue(KeepAmountsKey, out string value))
            {
                foreach (string entry in value.Split('\n'))
                {
                    // LastIndexOf splits at the final '=', so a name that itself contains '='
                    // still parses; index > 0 rejects entries with an empty name.
                    int index = entry.LastIndexOf('=');
                    // Entries whose number does not parse or is not positive are dropped, for
                    // example "x=0" or "x=abc".
                    if (index > 0 && int.TryParse(entry.Substring(index + 1), out int amount) && amount > 0)
                    {
                        _cachedAmounts[entry.Substring(0, index)] = amount;
                    }
                }
            }
            return _cachedAmounts;
        }
    }
}
