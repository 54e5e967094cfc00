/*
 * Repairs every worn item the inventory GUI reports as repairable, setting durability to its
 * maximum and raising the Crafting skill. Enabled and AutoEnabled each combine the mod switch with
 * a repair setting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolviZo
{
    internal static class EquipRepair
    {
        internal static bool Enabled =>
            SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.RepairAllEnabled.Value;

        internal static bool AutoEnabled =>
            SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.AutoRepairEnabled.Value;

        /// <summary>修好已装备的装备，返回修了几件。</summary>
        internal static int RepairAll(Player player)
        {
            if (player == null) return 0;

            CraftingStation station = player.GetCurrentCraftingStation();
            // A usable crafting station is needed unless the no-cost cheat is on; then a null
            // station is allowed and no effect plays.
            if (station == null && !player.NoCostCheat()) return 0;
            if (station != null && !station.CheckUsable(player, false)) return 0;

            List<ItemDrop.ItemData> worn = new List<ItemDrop.ItemData>();
            player.GetInventory().GetWornItems(worn);

            InventoryGui gui = InventoryGui.instance;
            int repaired = 0;
            foreach (ItemDrop.ItemData item in worn)
            {
                if (!(bool)Access.InventoryGuiCanRepair.Invoke(gui, new object[] { item })) continue;
                float max = (float)Access.ItemDataGetMaxDurability.Invoke(item, null);
                // Skill gain is the missing fraction of durability: 50 out of a maximum of 200
                // raises Crafting by 0.75.
                player.RaiseSkill(Skills.SkillType.Crafting, 1f - item.m_durability / max);
                item.m_durability = max;
                repaired++;
            }
            if (repaired > 0 && station != null)
                station.m_repairItemDoneEffects.Create(station.transform.position, Quaternion.identity);
            return repaired;
        }
    }
}
