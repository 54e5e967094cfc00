// 替身（stand-in）：游戏的 EffectList。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    /// <summary>
    /// This ignores the parent, scale and variant, unlike the game's version.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        List<GameObject> created = new();
        foreach (GameObject prefab in m_effectPrefabs)
        {
            if (prefab != null)
            {
                created.Add(Object.Instantiate(prefab, basePos, baseRot));
            }
        }
        return created.ToArray();
    }
}
