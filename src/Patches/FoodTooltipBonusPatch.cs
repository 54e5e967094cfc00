/*
 * Adds coloured bonus notes to food tooltips. In the 联动控制 mode, duration and value bonuses from
 * cooking skill and from comfort each get their own colour. In the direct mode, a single colour
 * shows the multiplier minus one. Each note is inserted right after the first closing color tag
 * that follows the stat's localisation key, so a line without that key or tag stays unchanged.
 * Value notes are added only when FoodValueBonusEnabled is on.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

// 食物悬浮信息高亮加成：对游戏本就用 color 标签着色的食物行，在原着色标签闭合处插入加成小字
[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool)), UsedImplicitly]
internal static class FoodTooltipBonusPatch
{
	private const string CookingColor = "#80ff80ff";
	private const string ComfortColor = "#ffa066ff";
	private const string DirectColor = "#80c0ffff";

	private static void Postfix(ItemDrop.ItemData item, bool appending, ref string __result)
	{
		if (appending || item == null || __result == null || !SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.DurationEnabled.Value)
			return;
		float burnTime = item.m_shared.m_foodBurnTime;
		// 联动模式下，面板提示料理技能与宜居等级对价值/时长的等级动态加成
		if (SolviZoPlugin.DurationMode.Value == DurationModeEnum.联动控制)
		{
			Player? player = Player.m_localPlayer;
			// The linked bonuses come from the local player's skill and comfort, so without a
			// local player no note is shown.
			if (player == null)
				return;
			float skill = player.GetSkillFactor(Skills.SkillType.Cooking);
			float comfort = player.GetComfortLevel();
			__result = AppendBonuses(__result, "$item_food_duration",
				Mark(DurationText(burnTime, SolviZoPlugin.CookingDurationBonus.Value * skill), CookingColor) +
				Mark(DurationText(burnTime, SolviZoPlugin.ComfortDurationBonus.Value * comfort), ComfortColor));
			if (!SolviZoPlugin.FoodValueBonusEnabled.Value)
				return;
			float cookingValueBonus = SolviZoPlugin.CookingValueBonus.Value * skill;
			float comfortValueBonus = SolviZoPlugin.ComfortValueBonus.Value * comfort;
			AppendValueLines(item, ref __result,
				Mark(NumberText(item.m_shared.m_food, cookingValueBonus), CookingColor) + Mark(NumberText(item.m_shared.m_food, comfortValueBonus), ComfortColor),
				Mark(NumberText(item.m_shared.m_foodStamina, cookingValueBonus), CookingColor) + Mark(NumberText(item.m_shared.m_foodStamina, comfortValueBonus), ComfortColor),
				Mark(NumberText(item.m_shared.m_foodEitr, cookingValueBonus), CookingColor) + Mark(NumberText(item.m_shared.m_foodEitr, comfortValueBonus), ComfortColor));
			return;
		}
		// Example: a multiplier of 1.5 on an 1800 s burn time formats 900 s of extra duration.
		__result = AppendBonuses(__result, "$item_food_duration", Mark(DurationText(burnTime, SolviZoPlugin.FoodDurationMultiplier.Value - 1f), DirectColor));
		if (!SolviZoPlugin.FoodValueBonusEnabled.Value)
			return;
		float directValueBonus = SolviZoPlugin.FoodValueMultiplier.Value - 1f;
		AppendValueLines(item, ref __result, Mark(NumberText(item.m_shared.m_food, directValueBonus), DirectColor), Mark(NumberText(item.m_shared.m_foodStamina, directValueBonus), DirectColor), Mark(NumberText(item.m_shared.m_foodEitr, directValueBonus), DirectColor));
	}

	private static void AppendValueLines(ItemDrop.ItemData item, ref string tooltip, string health, string stamina, string eitr)
	{
		tooltip = AppendBonuses(tooltip, "$item_food_health", health);
		tooltip = AppendBonuses(tooltip, "$item_food_stamina", stamina);
		tooltip = AppendBonuses(tooltip, "$item_food_eitr", eitr);
	}

	/// <summary>
	/// Empty text gives an empty mark, so AppendBonuses sees zero length and leaves the tooltip
	/// alone.
	/// </summary>
	private static string Mark(string text, string color) => string.IsNullOrEmpty(text) ? "" : $" <color={color}>(+{text})</color>";

	private static string AppendBonuses(string tooltip, string key, string marks)
	{
		if (marks.Length == 0)
			return tooltip;
		int start = tooltip.IndexOf(key, System.StringComparison.Ordinal);
		if (start < 0)
			return tooltip;
		// Searching from the key finds the closing tag of that stat's own coloured value, not one
		// from an earlier line.
		int end = tooltip.IndexOf("</color>", start, System.StringComparison.Ordinal);
		if (end < 0)
			return tooltip;
		return tooltip.Insert(end + "</color>".Length, marks);
	}

	// 用游戏的时长格式化结果（去掉首尾空白）
	private static string DurationText(float burnTime, float bonus) => bonus <= 0f ? "" : ItemDrop.ItemData.GetDurationString(burnTime * bonus).Trim();

	private static string NumberText(float baseValue, float bonus)
	{
		float amount = baseValue * bonus;
		// Amounts of 0.05 or less show nothing; e.g. base 50 with bonus 0.15 gives 7.5.
		return amount <= 0.05f ? "" : amount.ToString("0.#");
	}
}
