/*
 * Keeps the set of locked item names for the local player in the player's customData, as one
 * string of names joined by newlines. Locks go by the item's shared name, so every stack of the
 * same kind of item is locked together. Names parses that string once per Player object and caches
 * the set; Toggle changes the cached set in place and writes the whole string back, so cache and
 * saved data stay in step.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

// 物品锁定：按物品名称记录锁定状态，随玩家存档保存
namespace SolviZo
{
    internal static class ItemLock
    {
        private const string LockedItemsKey = "VELNEVEX_LockedItems";

        // customData 整串重新解析有开销，按对象缓存；玩家实例变化时重算
        private static Player _cachedPlayer;
        /// <summary>
        /// The cached set belongs to _cachedPlayer; a different Player object makes Names parse
        /// again.
        /// </summary>
        private static HashSet<string> _cachedNames;

        internal static bool Enabled => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.ItemLockEnabled.Value && !SeneaLCompat.Suppress(SeneaLCompat.Features.ItemLock);
        
        internal static bool IsLocked(ItemDrop.ItemData item)
        {
            Player player = Player.m_localPlayer;
            return Enabled && item != null && player != null && Names(player).Contains(item.m_shared.m_name);
        }

        /// <summary>
        /// Returns true when the item is now locked and false when it was unlocked. It does not
        /// check Enabled, and expects a local player and a non-null item.
        /// </summary>
        internal static bool Toggle(ItemDrop.ItemData item)
        {
            Player player = Player.m_localPlayer;
            string name = item.m_shared.m_name;
            HashSet<string> names = Names(player);
            bool added = !names.Contains(name);
            if (added)
            {
                names.Add(name);
            }
            else
            {
                names.Remove(name);
            }
            player.m_customData[LockedItemsKey] = string.Join("\n", names);
            return added;
        }
        
        private static HashSet<string> Names(Player player)
        {
            if (player == _cachedPlayer && _cachedNames != null)
            {
                return _cachedNames;
            }
            _cachedPlayer = player;
            _cachedNames = new HashSet<string>();
            if (player.m_customData.TryGetValue(LockedItemsKey, out string value))
            {
                foreach (string name in value.Split('\n'))
                {
                    // Empty pieces are skipped, so an empty saved string gives an empty set.
                    if (name.Length > 0)
                    {
                        _cachedNames.Add(name);
                    }
                }
            }
            return _cachedNames;
        }
    }
}
