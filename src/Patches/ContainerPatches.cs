/*
 * Ties containers into the rest of the mod. Each container's height is adjusted before its Awake,
 * it is registered with Boxes afterwards, and it is removed when destroyed. Container hover text
 * gets PullUtil's extra line. The open container grid is forced to rebuild when its element count
 * doesn't match the inventory size. The player's current crafting station prefab name is cached in
 * SolviZoPlugin.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

[HarmonyPatch(typeof(Container), nameof(Container.Awake)), UsedImplicitly]
internal static class ContainerAwakePatch
{
	// 容器尺寸调整须在原版 Awake 之前执行
	private static void Prefix(Container __instance) => ContainerSizeUtils.AdjustHeight(__instance);

	// 登记容器，供制作/建造时从附近容器取料
	private static void Postfix(Container __instance) => Boxes.AddContainer(__instance);
}

[HarmonyPatch(typeof(Container), nameof(Container.OnDestroyed)), UsedImplicitly]
internal static class ContainerOnDestroyedPatch
{
	private static void Postfix(Container __instance) => Boxes.RemoveContainer(__instance);
}

// 在容器悬浮提示末尾追加取物提示行
[HarmonyPatch(typeof(Container), nameof(Container.GetHoverText)), UsedImplicitly]
internal static class ContainerGetHoverTextPatch
{
	private static void Postfix(ref string __result)
	{
		__result += PullUtil.ContainerPickupHoverLine();
	}
}

// InventoryGrid 仍维护自身元素数量而不感知 Inventory 尺寸是否改变，
// 二者不一致时使容器格网失效以强制重建
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer), typeof(Player)), UsedImplicitly]
internal static class ContainerGridRebuildPatch
{
	private static void Postfix(InventoryGui __instance)
	{
		// There is nothing to check unless a container is open and its panel is shown.
		if (__instance.m_container == null || !__instance.m_container.gameObject.activeSelf)
			return;
		InventoryGrid grid = (InventoryGrid)Access.InventoryGuiMContainerGrid.GetValue(__instance);
		Inventory? inventory = (Inventory?)Access.InventoryGridMInventory.GetValue(grid);
		System.Collections.IList? elements = (System.Collections.IList?)Access.InventoryGridMElements.GetValue(grid);
		// 元素数量与容器格数不一致时将宽度改为 -1，使其完全重建
		if (inventory == null || (elements != null && elements.Count == inventory.GetWidth() * inventory.GetHeight()))
			return;
		Access.InventoryGridMWidth.SetValue(grid, -1);
	}
}

// 记录当前使用的工作台预制体名
[HarmonyPatch(typeof(Player), nameof(Player.SetCraftingStation)), UsedImplicitly]
internal static class CacheCraftingStationPatch
{
	private static void Postfix(CraftingStation station)
	{
		// A null or destroyed station fails Unity's bool check and stores an empty string.
		SolviZoPlugin.CurrentStationPrefab = station ? Utils.GetPrefabName(station.gameObject) : string.Empty;
	}
}
