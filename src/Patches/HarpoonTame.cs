/*
 * Reports whether a status-effect hash belongs to a harpoon effect. A hash of zero returns false
 * without any lookup.
 */
using System.Collections.Concurrent;
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches
{
    internal static class HarpoonTame
    {
        internal static bool IsHarpoonEffect(int hash)
        {
            return hash != 0 && ObjectDB.instance.GetStatusEffect(hash) is SE_Harpooned;
        }
    }
}
