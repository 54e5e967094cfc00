/*
 * Scales skill gain and death loss by the configured multipliers, only when both the mod and this
 * feature are on, by changing the factor argument before the original method runs.
 */
using HarmonyLib;
using JetBrains.Annotations;

namespace SolviZo.Patches;

// 技能经验倍率与死亡技能损失倍率：关闭时原版数值不变
[HarmonyPatch]
internal static class SkillTweakPatch
{
	private static bool Active => SolviZoPlugin.ModEnabled.Value && SolviZoPlugin.SkillTweakEnabled.Value;

	// 每次涨技能的量乘以经验倍率（0 = 不再涨）
	[HarmonyPrefix, UsedImplicitly, HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
	private static void RaiseSkillPrefix(ref float factor)
	{
		// Example: a factor of 1 with a multiplier of 2 becomes 2.
		if (Active)
			factor *= SolviZoPlugin.SkillGainMultiplier.Value;
	}

	// 死亡时各技能下降的比例乘以损失倍率（0 = 不掉）
	[HarmonyPrefix, UsedImplicitly, HarmonyPatch(typeof(Skills), nameof(Skills.LowerAllSkills))]
	private static void LowerAllSkillsPrefix(ref float factor)
	{
		if (Active)
			factor *= SolviZoPlugin.SkillDeathLossMultiplier.Value;
	}
}
