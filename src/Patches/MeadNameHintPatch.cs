/*
 * With DebugLogs on, logs the name and category of each consumed item's status effect, once per
 * name while the process runs.
 */
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;

namespace SolviZo.Patches;

// 药剂（非食物类，如咒文酒/毒药）生效时，其状态效果写在 ItemDrop.ItemData.SharedData.m_consumeStatusEffect；
// 它并不在 Player.m_foods（那是食物计时队列）中。在此记录该效果名，便于在「咒文酒持续时间白名单」中配置
[HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem)), UsedImplicitly]
internal static class MeadNameHintPatch
{
	/// <summary>
	/// Names already logged; Add returns false for a repeat, which suppresses the line.
	/// </summary>
	private static readonly HashSet<string> Logged = new();

	private static void Postfix(ItemDrop.ItemData item)
	{
		if (!SolviZoPlugin.DebugLogs.Value)
			return;
		StatusEffect? se = item.m_shared.m_consumeStatusEffect;
		if (se == null || !Logged.Add(se.name))
			return;
		SolviZoPlugin.Log.LogInfo($"消耗品效果名：{se.name}（分类：{se.m_category}）");
	}
}
