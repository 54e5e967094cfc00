/*
 * Lets building and crafting count items held in nearby containers. Both postfixes act only when
 * the game said no and PullUtil.ShouldPrevent is false, and they can only turn a false result
 * true. Containers come from Boxes.GetNearby within PullRange. A requirement is met when
 * Boxes.CountTotal across those containers alone reaches the needed amount.
 */
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

// 建造与制作时把附近容器中的物品计入原料：
// 仅后置 HaveRequirements / HaveRequirementItems，原版判定不足时再按附近容器内的物品总数判定

[HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), typeof(Piece), typeof(Player.RequirementMode)), UsedImplicitly]
internal static class PlayerHaveRequirementsPatch
{
	private static void Postfix(Player __instance, ref bool __result, Piece piece, Player.RequirementMode mode)
	{
		if (__result || PullUtil.ShouldPrevent() || piece == null)
			return;
		switch (mode)
		{
			// Any other mode keeps the game's answer.
			case Player.RequirementMode.CanBuild or Player.RequirementMode.CanAlmostBuild:
				List<IContainer> containers = Boxes.GetNearby(__instance, SolviZoPlugin.PullRange.Value);
				if (containers.Count == 0)
					return;
				// CanAlmostBuild asks only whether each item is present, so one of it is enough.
				bool ignoreAmount = mode == Player.RequirementMode.CanAlmostBuild;

				foreach (Piece.Requirement? requirement in piece.m_resources)
				{
					if (requirement?.m_resItem == null || requirement.m_amount <= 0)
						continue;
					string name = requirement.m_resItem.m_itemData.m_shared.m_name;
					string prefabName = Utils.GetPrefabName(requirement.m_resItem.gameObject);
					int amount = ignoreAmount ? 1 : requirement.m_amount;
					if (Boxes.CountTotal(containers, name, prefabName) >= amount)
						continue;
					// A single short requirement leaves the result false.
					return;
				}

				// Reached only when every requirement with an item and a positive amount was met.
				__result = true;
				break;
		}
	}
}

// 物品合成需求：原版判定不足且非发现检查时，按附近容器内的物品数量重新判定
[HarmonyPatch(typeof(Player), nameof(Player.HaveRequirementItems), typeof(Recipe), typeof(bool), typeof(int), typeof(int)), UsedImplicitly]
internal static class PlayerHaveRequirementItemsPatch
{
	// 按 Player.HaveRequirementItems 的规则，用附近容器内的物品数量判断配方原料是否足够
	internal static bool CanCraftWithContainers(Player player, Recipe recipe, int qualityLevel, int amount)
	{
		List<IContainer> containers = Boxes.GetNearby(player, SolviZoPlugin.PullRange.Value);
		if (containers.Count == 0)
			return false;
		bool hasItem = false;
		CraftingStation? currentStation = player.GetCurrentCraftingStation();
		foreach (Piece.Requirement? requirement in recipe.m_resources)
		{
			if (requirement?.m_resItem == null || !PullUtil.IsRequirementActive(requirement, currentStation))
				continue;
			// The per-craft amount for this quality times the number of crafts, e.g. 3 × 2 = 6.
			int needed = requirement.GetAmount(qualityLevel) * amount;
			if (needed <= 0)
				continue;
			string name = requirement.m_resItem.m_itemData.m_shared.m_name;
			string prefabName = Utils.GetPrefabName(requirement.m_resItem.gameObject);
			bool enough = Boxes.CountTotal(containers, name, prefabName) >= needed;
			// With m_requireOnlyOneIngredient set, any one met requirement is enough; otherwise
			// the first short one fails the recipe.
			if (recipe.m_requireOnlyOneIngredient)
			{
				if (enough)
					hasItem = true;
			}
			else if (!enough)
				return false;
		}
		// With no active requirements, this is true for a normal recipe and false for a
		// one-ingredient recipe.
		return !recipe.m_requireOnlyOneIngredient || hasItem;
	}

	/// <summary>
	/// Runs the station and DLC checks before the container count; the postfix below uses only the
	/// container count.
	/// </summary>
	internal static bool CanCraft(Player player, Recipe recipe, int qualityLevel, int amount)
	{
		if (!player.RequiredCraftingStation(recipe, qualityLevel, true))
			return false;
		if (recipe.m_item != null && recipe.m_item.m_itemData.m_shared.m_dlc.Length > 0 && !DLCMan.instance.IsDLCInstalled(recipe.m_item.m_itemData.m_shared.m_dlc))
			return false;
		return CanCraftWithContainers(player, recipe, qualityLevel, amount);
	}

	private static void Postfix(Player __instance, Recipe piece, bool discover, int qualityLevel, int amount, ref bool __result)
	{
		// Discover checks keep the game's result, so items in containers never count toward recipe
		// discovery.
		if (__result || discover || PullUtil.ShouldPrevent() || piece == null)
			return;
		if (CanCraftWithContainers(__instance, piece, qualityLevel, amount))
			__result = true;
	}
}
