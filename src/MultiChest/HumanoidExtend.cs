/*
 * Each component adds itself to Live in Awake and removes itself in OnDestroy, so Live holds only
 * characters that still exist, each with its Humanoid cached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolviZo.MultiChest;

// 挂在每个 Humanoid 上，登记在场的角色，供按背包反查持有者
internal sealed class HumanoidExtend : MonoBehaviour
{
    internal static readonly List<HumanoidExtend> Live = new();
    internal Humanoid Humanoid;

    private void Awake()
    {
        Humanoid = GetComponent<Humanoid>();
        Live.Add(this);
    }

    private void OnDestroy()
        => Live.Remove(this);
}
