/*
 * When a pickaxe hit lands on a rock this peer owns, the object's other hit areas are damaged too,
 * each with a scaled clone of the hit. ChainMineUtil holds the shared checks: only pickaxe hits
 * count, the hit must still do damage after resistances and pass the tool tier, and an object
 * chains at most once per 0.1 s, keyed by its Unity instance id. MineRock5 areas are hit through
 * DamageArea. Plain MineRock areas are hit through RPC_Hit, guarded by the static Chaining flag
 * because those calls re-enter the same prefix.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SolviZo.Patches;

internal static class ChainMineUtil
{
	// 标记：正在连锁中，防止连锁触发的 RPC_Hit 再次连锁
	internal static bool Chaining;

	// 同一矿石在短时间内只连锁一次
	private const float ChainDedupeWindow = 0.1f;
	/// <summary>
	/// Maps an instance id to the Time.time of its last chain; stale entries are pruned only after
	/// the map holds more than 256.
	/// </summary>
	private static readonly Dictionary<int, float> LastChainTime = new();

	// 只有镐的命中会触发连锁
	internal static bool IsPickaxeHit(HitData hit) => hit.m_skill == Skills.SkillType.Pickaxes;

	// 用克隆体试算抗性后的伤害，真实 hit 不受影响
	internal static bool CanDamage(HitData hit, HitData.DamageModifiers modifiers, int minToolTier)
	{
		HitData clone = hit.Clone();
		clone.ApplyResistance(modifiers, out _);
		// Both must hold: damage remaining on the clone after resistances, and a tier check on the
		// original hit.
		return clone.GetTotalDamage() > 0f && hit.CheckToolTier(minToolTier);
	}

	// 连锁用的克隆 hit，按连锁破坏伤害倍率缩放伤害；原 hit 不受本次连锁影响
	internal static HitData BuildChainHit(HitData hit)
	{
		HitData clone = hit.Clone();
		float percent = SolviZoPlugin.ChainMineDamagePercent.Value / 100f;
		// Values of 100 or more leave the damage as is, so a chained area never takes more than
		// the hit; e.g. 40 scales every damage type by 0.4.
		if (percent < 1f)
			clone.m_damage.Modify(percent);
		return clone;
	}

	// 返回 false 表示该矿石刚连锁过
	internal static bool TryBeginChain(int instanceId)
	{
		float now = Time.time;
		if (LastChainTime.TryGetValue(instanceId, out float last) && now - last < ChainDedupeWindow)
			return false;

		// Pruning walks the whole map, so it waits until more than 256 ids are stored, and drops
		// only ids outside the window.
		if (LastChainTime.Count > 256)
		{
			List<int>? stale = null;
			foreach (KeyValuePair<int, float> kvp in LastChainTime)
				if (now - kvp.Value >= ChainDedupeWindow)
					(stale ??= new()).Add(kvp.Key);
			if (stale != null)
				foreach (int id in stale)
					LastChainTime.Remove(id);
		}

		LastChainTime[instanceId] = now;
		return true;
	}

}

// 分块矿石（MineRock5）：镐命中一个分块时，用连锁 hit 对其余分块调用 DamageArea
[HarmonyPatch(typeof(MineRock5), nameof(MineRock5.RPC_Damage)), UsedImplicitly]
internal static class ChainMineRock5Patch
{
	/// <summary>
	/// Runs before the original damages hitAreaIndex; that index is skipped in the loop, so the
	/// struck area takes only the original hit.
	/// </summary>
	private static void Prefix(MineRock5 __instance, ZNetView ___m_nview, HitData hit, int hitAreaIndex)
	{
		if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.ChainMineEnabled.Value || !ChainMineUtil.IsPickaxeHit(hit))
			return;
		// 只由拥有者执行连锁
		if (___m_nview == null || !___m_nview.IsOwner())
			return;

		// 通过反射取分块列表
		if (!(Access.MineRock5HitAreas.GetValue(__instance) is IList hitAreas))
			return;

		if (!ChainMineUtil.CanDamage(hit, __instance.m_damageModifiers, __instance.m_minToolTier))
			return;
		if (!ChainMineUtil.TryBeginChain(__instance.GetInstanceID()))
			return;

		for (int i = 0; i < hitAreas.Count; i++)
		{
			if (i != hitAreaIndex)
				Access.MineRock5DamageArea.Invoke(__instance, [i, ChainMineUtil.BuildChainHit(hit)]);
		}
	}
}

// 自然岩石（MineRock）：镐命中一个区域时，用连锁 hit 对其余区域调用 RPC_Hit
[HarmonyPatch(typeof(MineRock), nameof(MineRock.RPC_Hit)), UsedImplicitly]
internal static class ChainMineRockPatch
{
	private static void Prefix(MineRock __instance, ZNetView ___m_nview, HitData hit, int hitAreaIndex)
	{
		if (ChainMineUtil.Chaining || !SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.ChainMineEnabled.Value
		    || !SolviZoPlugin.ChainMinePlainRock.Value || !ChainMineUtil.IsPickaxeHit(hit))
			return;
		if (___m_nview == null || !___m_nview.IsOwner())
			return;
		if (!(Access.MineRockHitAreas.GetValue(__instance) is Collider[] hitAreas))
			return;
		if (!ChainMineUtil.CanDamage(hit, __instance.m_damageModifiers, __instance.m_minToolTier))
			return;
		if (!ChainMineUtil.TryBeginChain(__instance.GetInstanceID()))
			return;
		ChainMineUtil.Chaining = true;
		try
		{
			for (int i = 0; i < hitAreas.Length; i++)
			{
				if (i != hitAreaIndex)
					Access.MineRockRPCHit.Invoke(__instance, [0L, ChainMineUtil.BuildChainHit(hit), i]);
			}
		}
		finally
		{
			// Cleared in finally so a throwing RPC_Hit can't leave chaining blocked for every
			// later hit.
			ChainMineUtil.Chaining = false;
		}
	}
}
