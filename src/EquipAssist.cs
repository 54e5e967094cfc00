/*
 * Equip helpers gated by the mod switch plus their own setting. The instant methods equip or
 * unequip directly and return true when they acted, false when disabled; AutoEquipShield adds a
 * shield after a one-handed weapon is equipped.
 */
namespace SolviZo
{
    internal static class EquipAssist
    {
        private static bool InstantActive =>
            SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.NoEquipDelay.Value;

        private static bool ShieldActive =>
            SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.AutoShield.Value;

        /// <summary>立即装备，省掉原版动画的等待时间。</summary>
        internal static bool InstantEquip(Player player, ItemDrop.ItemData item)
        {
            if (!InstantActive) return false;
            player.EquipItem(item);
            return true;
        }

        internal static bool InstantUnequip(Player player, ItemDrop.ItemData item)
        {
            if (!InstantActive) return false;
            player.UnequipItem(item);
            return true;
        }

        /// <summary>刚装上单手武器、左手又空着 → 补装盾牌。</summary>
        internal static void AutoEquipShield(Humanoid humanoid, ItemDrop.ItemData item)
        {
            // Acts only for the local player, only for one-handed weapons, and only while the
            // left-hand slot read through Access is empty.
            if (!ShieldActive || humanoid != Player.m_localPlayer
                || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon
                || Access.HumanoidLeftItem.GetValue(humanoid) != null)
                return;

            Inventory inventory = humanoid.GetInventory();
            if (inventory == null) return;

            // Shields are tried in inventory order, skipping equipped ones; EquipItem may not
            // equip one, so m_equipped is checked and the loop moves on until one succeeds.
            foreach (ItemDrop.ItemData shield in inventory.GetAllItems())
            {
                if (shield.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield || shield.m_equipped)
                    continue;
                humanoid.EquipItem(shield, false);
                if (shield.m_equipped) return;
            }
        }
    }
}
