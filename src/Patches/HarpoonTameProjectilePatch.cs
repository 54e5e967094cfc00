/*
 * Lets a player's harpoon-type projectile act on tamed creatures without hurting them. The first
 * prefix makes Projectile.IsValidTarget return true for a tamed Character when the projectile
 * belongs to a Player and HarpoonTame.IsHarpoonEffect accepts its status-effect hash. The second
 * prefix zeroes the damage of such a hit inside Character.Damage and leaves monster-owned hits
 * untouched.
 */
using HarmonyLib;

namespace SolviZo.Patches;

/// <summary>
/// 驯服工艺：玩家发出的魔杖/长钩射弹把驯服物视为有效目标。
/// 判定复用 <see cref="HarpoonTame.IsHarpoonEffect"/>。
/// </summary>
[HarmonyPatch(typeof(Projectile), "IsValidTarget")]
internal static class HarpoonTameProjectilePatch
{
    private static bool Prefix(IDestructible destr, Character ___m_owner, int ___m_statusEffectHash,
        ref bool __result)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.HarpoonTameEnabled.Value) return true;
        if (___m_owner is not Player || destr is not Character character || !character.IsTamed()) return true;
        if (!HarpoonTame.IsHarpoonEffect(___m_statusEffectHash)) return true;
        // Setting the result and returning false skips the original check, so the forced true
        // stands.
        __result = true;
        return false;
    }
}

/// <summary>
/// 玩家的魔杖/长钩射弹命中驯服物时不造成伤害。怪物命中仍结算。
/// </summary>
[HarmonyPatch(typeof(Character), "Damage")]
internal static class HarpoonTameNoDamagePatch
{
    private static void Prefix(Character __instance, HitData hit)
    {
        if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.HarpoonTameEnabled.Value) return;
        if (!__instance.IsTamed() || hit.GetAttacker() is not Player) return;
        if (!HarpoonTame.IsHarpoonEffect(hit.m_statusEffectHash)) return;
        hit.m_damage = default;
    }
}
