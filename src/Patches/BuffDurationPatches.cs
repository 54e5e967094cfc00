/*
 * Lengthens food and status effects. In the 直接配置 mode, the world food rate is divided by
 * FoodDurationMultiplier after each UpdateWorldRates. Each added status effect with a positive ttl
 * can have its ttl multiplied. Names starting with GP_ use a fixed multiplier, or in the 联动控制 mode
 * a bonus per set key in DefeatedKeys. Other effects are scaled only if their name or category
 * appears in the comma-separated whitelist.
 */
using System;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

// 食物持续时间倍率（直接配置模式）：Game.m_foodRate 越小，Player.UpdateFood 推进进度越慢，食物效果驻留越久
[HarmonyPatch(typeof(Game), nameof(Game.UpdateWorldRates)), UsedImplicitly]
internal static class FoodDurationPatch
{
	private static void Postfix()
	{
		if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.DurationEnabled.Value || SolviZoPlugin.DurationMode.Value != DurationModeEnum.直接配置)
			return;
		// Example: a multiplier of 2 turns a rate of 1 into 0.5.
		Game.m_foodRate /= SolviZoPlugin.FoodDurationMultiplier.Value;
	}
}

// 状态效果持续时间倍率：SEMan.AddStatusEffect 的返回实例为该状态持有的实例，对它写入 m_ttl 即延长其持续时间。
// 分两类各有独立倍率：远古之力「GP_」按系数调整持续时间；咒文酒/毒类按白名单内的效果名或分类生效
[HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short)), UsedImplicitly]
internal static class BuffDurationPatch
{
	/// <summary>
	/// Five global keys; DefeatedBosses counts how many of them are set.
	/// </summary>
	private static readonly GlobalKeys[] DefeatedKeys =
	[
		(GlobalKeys)42,
		(GlobalKeys)43,
		(GlobalKeys)44,
		(GlobalKeys)45,
		(GlobalKeys)46,
	];

	private static void Postfix(StatusEffect statusEffect, StatusEffect __result)
	{
		if (__result == null || !SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.DurationEnabled.Value || statusEffect.m_ttl <= 0f)
			return;

		float factor = DurationFactor(statusEffect);
		// Factors of 1 or less keep the game's ttl, so this only ever lengthens an effect.
		if (factor <= 1f)
			return;

		// Scaled from the passed effect's ttl, e.g. 60 s with factor 1.5 gives 90 s on the
		// returned instance.
		__result.m_ttl = statusEffect.m_ttl * factor;
	}

	private static float DurationFactor(StatusEffect se)
	{
		if (se.name.StartsWith("GP_", StringComparison.Ordinal))
			return GuardianPowerFactor();
		if (!Whitelisted(se))
			return 1f;
		return SolviZoPlugin.MeadDurationMultiplier.Value;
	}

	// 联动模式下，叠加已击败的主要BOSS数，boss越多时效越长
	private static float GuardianPowerFactor()
	{
		if (SolviZoPlugin.DurationMode.Value == DurationModeEnum.联动控制)
			return 1f + DefeatedBosses() * SolviZoPlugin.BossProgressDurationBonus.Value;
		return SolviZoPlugin.GuardianPowerDurationMultiplier.Value;
	}

	private static int DefeatedBosses()
	{
		ZoneSystem? zones = ZoneSystem.instance;
		if (zones == null)
			return 0;
		int count = 0;
		foreach (GlobalKeys key in DefeatedKeys)
			if (zones.GetGlobalKey(key))
				count++;
		return count;
	}

	private static bool Whitelisted(StatusEffect se)
	{
		// The setting is split on every call. Blank entries from stray commas are skipped, and an
		// entry matches the effect name or its category, ignoring case.
		foreach (string rawEntry in SolviZoPlugin.MeadDurationWhitelist.Value.Split(','))
		{
			string entry = rawEntry.Trim();
			if (entry.Length == 0)
				continue;
			if (string.Equals(entry, se.name, StringComparison.OrdinalIgnoreCase) || string.Equals(entry, se.m_category, StringComparison.OrdinalIgnoreCase))
				return true;
		}
		return false;
	}
}
