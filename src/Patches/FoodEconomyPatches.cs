/*
 * Changes how long food lasts and what it gives. In the 联动控制 mode, a food just eaten has its time
 * scaled by cooking skill and comfort. GetTotalFoodValue results are scaled by a factor built from
 * those same inputs, or by a single multiplier. With FoodNoDecay on, the once-a-second food step
 * is handled here: each food's values are reset to the item's full values and its time counted
 * down, then max health, stamina and eitr are set again from the totals.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

// 食物耗尽时间（m_time 秒）：联动模式下按料理技能与宜居等级延长
[HarmonyPatch(typeof(Player), nameof(Player.EatFood)), UsedImplicitly]
internal static class FoodEatBonusPatch
{
	private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
	{
		if (
			!__result || 
			!SolviZoPlugin.ModEnabled.Value || 
			!SolviZoPlugin.DurationEnabled.Value ||
			SolviZoPlugin.DurationMode.Value != DurationModeEnum.联动控制
		)
			return;

		// Example: bonus settings 0.5 and 0.1, skill factor 0.4 and comfort 5 give 0.2 + 0.5 =
		// 0.7, so m_time grows 1.7 times.
		float bonus =
			SolviZoPlugin.CookingDurationBonus.Value * __instance.GetSkillFactor(Skills.SkillType.Cooking) +
			SolviZoPlugin.ComfortDurationBonus.Value * __instance.GetComfortLevel();
		if (bonus <= 0f)
			return;

		foreach (Player.Food food in __instance.GetFoods())
		{
			// Only the first food with the same shared name is scaled.
			if (food.m_item.m_shared.m_name == item.m_shared.m_name)
			{
				food.m_time *= 1f + bonus;
				break;
			}
		}
	}
}

// 食物效果总合 = 生命/耐力倍增超出基础值部分 + 以太直接倍增；
// 联动模式下 料理技能提升+宜居等级提升，直接模式下由一个倍率控制
[HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue)), UsedImplicitly]
internal static class FoodValueBonusPatch
{
	private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
	{
		if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.DurationEnabled.Value || !SolviZoPlugin.FoodValueBonusEnabled.Value)
			return;

		float factor = ValueFactor(__instance);
		if (factor <= 1f)
			return;

		// Only the part above the base value is scaled: base 25, total 85 and factor 1.5 give 25 +
		// 60 × 1.5 = 115. Eitr has no base here and is scaled whole.
		hp = __instance.m_baseHP + (hp - __instance.m_baseHP) * factor;
		stamina = __instance.m_baseStamina + (stamina - __instance.m_baseStamina) * factor;
		eitr *= factor;
	}

	private static float ValueFactor(Player player)
	{
		if (SolviZoPlugin.DurationMode.Value == DurationModeEnum.联动控制)
			return 1f + SolviZoPlugin.CookingValueBonus.Value * player.GetSkillFactor(Skills.SkillType.Cooking) + SolviZoPlugin.ComfortValueBonus.Value * player.GetComfortLevel();
		return SolviZoPlugin.FoodValueMultiplier.Value;
	}
}

// 食物停止衰减：每秒把各食物的生命/耐力/以太重置为食物最大值，m_time 用尽时移除该食物
[HarmonyPatch(typeof(Player), nameof(Player.UpdateFood)), UsedImplicitly]
internal static class FoodNoDecayPatch
{
	/// <summary>
	/// Reflection handles to the player's food timer and to the two methods called in NoDecayTick.
	/// </summary>
	private static readonly AccessTools.FieldRef<Player, float> FoodTimerRef = AccessTools.FieldRefAccess<Player, float>("m_foodUpdateTimer");
	private static readonly MethodInfo GetTotalFoodValueMethod = AccessTools.Method(typeof(Player), nameof(Player.GetTotalFoodValue));
	private static readonly MethodInfo SetMaxEitrMethod = AccessTools.Method(typeof(Player), nameof(Player.SetMaxEitr), [typeof(float), typeof(bool)]);

	private static bool Enabled => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.DurationEnabled.Value && SolviZoPlugin.FoodNoDecay.Value;

	private static bool Prefix(Player __instance, float dt, bool forceUpdate)
	{
		if (!Enabled || forceUpdate)
			return true;
		// 逐秒推进由此处接管，并从计时器中扣除，原方法本次不再推进
		ref float timer = ref FoodTimerRef(__instance);
		// Tests the same sum the timer reaches this frame; if it stays under one second, nothing
		// is done here.
		if (timer + dt * Game.m_foodRate < 1f)
			return true;
		timer -= 1f;
		NoDecayTick(__instance, advanceTime: true, flash: true);
		// The original still runs, with the timer one second lower.
		return true;
	}

	private static void Postfix(Player __instance, bool forceUpdate)
	{
		// 强制刷新时只重置数值，不推进时间
		if (!Enabled || !forceUpdate)
			return;
		NoDecayTick(__instance, advanceTime: false, flash: false);
	}

	private static void NoDecayTick(Player player, bool advanceTime, bool flash)
	{
		foreach (Player.Food food in player.GetFoods())
		{
			ItemDrop.ItemData.SharedData shared = food.m_item.m_shared;
			food.m_health = shared.m_food;
			food.m_stamina = shared.m_foodStamina;
			food.m_eitr = shared.m_foodEitr;

			if (!advanceTime)
				continue;
			food.m_time -= 1f;
			if (food.m_time <= 0f)
			{
				player.Message(MessageHud.MessageType.Center, "$msg_food_done");
				// Removing a food ends the loop at once because the list can't change during
				// enumeration; another food reaching zero waits for the next tick.
				player.GetFoods().Remove(food);
				break;
			}
		}

		// GetTotalFoodValue returns its three values through out parameters, which reflection
		// writes back into this array.
		object[] totals = [0f, 0f, 0f];
		GetTotalFoodValueMethod.Invoke(player, totals);
		player.SetMaxHealth((float)totals[0], flash);
		player.SetMaxStamina((float)totals[1], flash);
		SetMaxEitrMethod.Invoke(player, [(float)totals[2], flash]);
		if ((float)totals[2] > 0f)
			player.ShowTutorial("eitr");
	}
}
