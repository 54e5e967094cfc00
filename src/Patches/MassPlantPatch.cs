using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches;

/// <summary>
/// 批量种植：按住热键用锄头种下作物时，以放置虚影为中心按「宽 × 长」的网格一并种下同种作物。
/// 额外的每一株照原版扣种子；体力与工具耐久按设置决定扣不扣。
/// </summary>
[HarmonyPatch(typeof(Player), "PlacePiece")]
internal static class MassPlantPatch
{
    /// <summary>
    /// Runs after the game placed the plant at the ghost, which is the centre cell. The other cells
    /// are spaced by the plant's grow diameter, and the loop stops once seeds, stamina or tool
    /// durability run out.
    /// </summary>
    private static void Postfix(Player __instance, Piece piece, bool __result)
    {
        if (!__result || !MassActions.PlantHotkeyHeld || MassActions.GridSize <= 1) return;
        Plant plant = piece.GetComponent<Plant>();
        GameObject ghost = (GameObject)Access.PlayerPlacementGhost.GetValue(__instance);
        if (plant == null || ghost == null) return;

        ItemDrop.ItemData tool = __instance.GetRightItem();
        bool noCost = (bool)Access.PlayerNoPlacementCost.GetValue(__instance);
        bool payStamina = !SolviZoPlugin.PlantIgnoreStamina.Value;
        bool payDurability = !SolviZoPlugin.PlantIgnoreDurability.Value && tool.m_shared.m_useDurability;
        float stamina = tool.m_shared.m_attack.m_attackStamina;
        int width = SolviZoPlugin.PlantGridWidth.Value, length = SolviZoPlugin.PlantGridLength.Value;
        float spacing = plant.m_growRadius * 2f;

        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < length; z++)
            {
                // 中心格就是原版刚种下（已扣过材料）的那一株；偶数格数时多出的一格在左、后方。
                int dx = x - width / 2, dz = z - length / 2;
                if (dx == 0 && dz == 0) continue;
                if (!noCost && !__instance.HaveRequirements(piece, Player.RequirementMode.CanBuild)) return;
                if (payStamina && !__instance.HaveStamina(stamina)) return;
                if (payDurability && tool.m_durability <= 0f) return;

                Vector3 pos = ghost.transform.position + ghost.transform.rotation * new Vector3(dx * spacing, 0f, dz * spacing);
                Object.Instantiate(piece.gameObject, pos, ghost.transform.rotation);
                if (!noCost) __instance.ConsumeResources(piece.m_resources, 0);
                if (payStamina) __instance.UseStamina(stamina);
                if (payDurability) tool.m_durability -= tool.m_shared.m_useDurabilityDrain;
            }
        }
    }
}
