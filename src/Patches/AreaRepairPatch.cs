/*
 * After the local player repairs with a tool in place mode, repairs every other damaged piece
 * within AreaRepairRadius. The area is centred on the hovered piece, or on the player when nothing
 * is hovered. Each extra piece gets its own Player.Repair call, with the player's hovering field
 * pointed at it for that call.
 */
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

// 参考 MagicTools 范围修理：榔头修复准星所指的部件后，顺带修复周围受损部件；
// 每个部件实际走一遍原版 Player.Repair
[HarmonyPatch]
internal static class AreaRepairPatch
{
	/// <summary>
	/// True while the loop runs; the nested Repair calls reach this postfix again and would
	/// otherwise recurse.
	/// </summary>
	private static bool _repairing;

	[HarmonyPostfix, UsedImplicitly, HarmonyPatch(typeof(Player), nameof(Player.Repair), typeof(ItemDrop.ItemData), typeof(Piece))]
	private static void RepairPostfix(Player __instance, ItemDrop.ItemData toolItem, Piece repairPiece)
	{
		if (_repairing || !SolviZoPlugin.ModEnabled.Value || !ReferenceEquals(__instance, Player.m_localPlayer) || !__instance.InPlaceMode())
			return;

		Piece hovering = __instance.GetHoveringPiece();
		Vector3 center = hovering != null ? hovering.transform.position : __instance.transform.position;

		List<Piece> pieces = new();
		Piece.GetAllPiecesInRadius(center, SolviZoPlugin.AreaRepairRadius.Value, pieces);
		if (pieces.Count == 0)
			return;

		float staminaCost = toolItem.m_shared.m_attack.m_attackStamina;
		bool useDurability = toolItem.m_shared.m_useDurability;

		_repairing = true;
		// Saved so the finally block can restore the real hovered piece even if a repair throws.
		Piece oldHovering = (Piece)Access.PlayerHoveringPiece.GetValue(__instance)!;
		try
		{
			foreach (Piece piece in pieces)
			{
				if (ReferenceEquals(piece, hovering))
					continue;
				WearNTear? target = piece.GetComponent<WearNTear>();
				if (target == null || target.GetHealthPercentage() >= 1f)
					continue;
				// The loop stops at the first damaged piece the player lacks stamina for, or once
				// a durability-using tool reaches zero; pieces at full health are skipped without
				// cost.
				if (!__instance.HaveStamina(staminaCost))
					break;
				if (useDurability && toolItem.m_durability <= 0f)
					break;

				// The target is passed through the hovering field, while toolItem and repairPiece
				// are forwarded unchanged.
				Access.PlayerHoveringPiece.SetValue(__instance, piece);
				Access.PlayerRepair.Invoke(__instance, new object[] { toolItem, repairPiece });
			}
		}
		finally
		{
			Access.PlayerHoveringPiece.SetValue(__instance, oldHovering);
			_repairing = false;
		}
	}
}
