/*
 * Decides which dropped items may be removed and removes them. ShouldClean rules out drops that
 * are too new (automatic cleanup only), inside a base, near a player, in tar or pieces. CleanAll
 * applies it to every dropped item with manual rules and destroys those whose network view this
 * client owns, returning how many it removed.
 */
using System.Linq;
using UnityEngine;

// 清理掉落物
namespace SolviZo
{
    internal static class ItemCleanup
    {
        // 自动清理时，距玩家这么近的掉落物一律不动
        private const float AutoProtectRadius = 25f;
        // 手动一键清理时，距玩家这么近的掉落物一律不动
        private const float ManualProtectRadius = 3f;

        internal static bool ShouldClean(ItemDrop drop, bool manual)
        {
            if (drop == null || !SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.ItemCleanupEnabled.Value)
            {
                return false;
            }

            // The age test applies only to automatic cleanup; for example a setting of 5 minutes
            // protects drops for their first 300 seconds.
            if (!manual && (double)Access.ItemDropGetTimeSinceSpawned.Invoke(drop, null) < SolviZoPlugin.ItemCleanupMinutes.Value * 60d)
            {
                return false;
            }

            if ((bool)Access.ItemDropIsInsideBase.Invoke(drop, null) || Player.IsPlayerInRange(drop.transform.position, manual ? ManualProtectRadius : AutoProtectRadius) || drop.InTar() || drop.IsPiece())
            {
                return false;
            }

            return true;
        }

        internal static int CleanAll()
        {
            // The static instance list is copied so the loop is not affected if the list changes
            // while drops are destroyed.
            var drops = ((System.Collections.Generic.List<ItemDrop>)Access.ItemDropSInstances.GetValue(null)).ToList();
            var count = 0;
            foreach (var drop in drops)
            {
                if (!ShouldClean(drop, true))
                {
                    continue;
                }

                var netView = (ZNetView)Access.ItemDropMNview.GetValue(drop);
                // Only drops whose network view is valid and owned by this client are destroyed.
                if (netView == null || !netView.IsValid() || !netView.IsOwner())
                {
                    continue;
                }

                netView.Destroy();
                count++;
            }
            return count;
        }
    }
}
