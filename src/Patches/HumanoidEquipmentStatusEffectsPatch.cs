/*
 * Makes items in SlotLayout's dedicated slots add their equip status effects. The transpiler finds
 * where Humanoid.UpdateEquipmentStatusEffects creates its HashSet<StatusEffect> and stores it in
 * local 0. It inserts a call to Collect(this, set) right after that store. Dedicated-slot effects
 * then go into the same set the game fills from normal equipment. If the pattern is not found, the
 * instructions come back unchanged and an error is logged.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches
{
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UpdateEquipmentStatusEffects))]
    internal static class HumanoidEquipmentStatusEffectsPatch
    {
        /// <summary>
        /// Collect acts only for players while dedicated slots are active. It scans from
        /// WishboneSlot up to EquipSlotCount and skips indices that are not dedicated. The HashSet
        /// drops an effect that is already present.
        /// </summary>
        private static void Collect(Humanoid humanoid, HashSet<StatusEffect> effects)
        {
            Player player = humanoid as Player;
            if (player == null || !SlotLayout.EquipActive)
                return;
            Inventory inventory = player.GetInventory();
            if (inventory == null)
                return;
            for (int i = SlotLayout.WishboneSlot; i < SlotLayout.EquipSlotCount; i++)
            {
                if (!SlotLayout.IsDedicatedSlot(i))
                    continue;
                ItemDrop.ItemData item = SlotLayout.ItemInSlot(inventory, i);
                if (item != null && item.m_shared.m_equipStatusEffect != null)
                    effects.Add(item.m_shared.m_equipStatusEffect);
            }
        }

        private static System.Collections.Generic.IEnumerable<HarmonyLib.CodeInstruction> Transpiler(
            System.Collections.Generic.IEnumerable<HarmonyLib.CodeInstruction> instructions)
        {
            List<CodeInstruction> code = System.Linq.Enumerable.ToList(instructions);
            // The loop stops one short of the end so that code[i + 1] is always in range.
            for (int i = 0; i < code.Count - 1; i++)
            {
                if (code[i].opcode != System.Reflection.Emit.OpCodes.Newobj)
                    continue;
                if (!(code[i].operand is System.Reflection.ConstructorInfo ctor)
                    || ctor.DeclaringType != typeof(HashSet<StatusEffect>))
                    continue;
                // A match needs the new set stored straight into local 0, because the injected
                // Ldloc_0 reads it from there.
                if (code[i + 1].opcode != System.Reflection.Emit.OpCodes.Stloc_0)
                    continue;

                code.InsertRange(i + 2, new[]
                {
                    // Collect(this, hashEffects)
                    new CodeInstruction(System.Reflection.Emit.OpCodes.Ldarg_0),
                    new CodeInstruction(System.Reflection.Emit.OpCodes.Ldloc_0),
                    new CodeInstruction(System.Reflection.Emit.OpCodes.Call,
                        AccessTools.Method(typeof(HumanoidEquipmentStatusEffectsPatch), nameof(Collect)))
                });
                // Only the first matching construction is patched.
                return code;
            }

            SolviZoPlugin.Log.LogError(
                "Humanoid.UpdateEquipmentStatusEffects 的指令结构与预期不符，许愿骨/祛雾灯专属槽不会生效。");
            return code;
        }
    }
}
