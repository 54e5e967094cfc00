// 替身（stand-in）：游戏的 ZNetScene（网络预制体表与场景中联网物体的查找）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();

    private readonly Dictionary<int, GameObject> m_namedPrefabs = new();

    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null)
                m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public GameObject GetPrefab(string name)
    {
        return GetPrefab(name.GetStableHashCode());
    }

    public GameObject GetPrefab(int hash)
    {
        return m_namedPrefabs.TryGetValue(hash, out GameObject prefab) && prefab != null ? prefab : null;
    }

    public GameObject FindInstance(ZDOID id)
    {
        ZNetView view = ZNetView.Find(id);
        return view != null ? view.gameObject : null;
    }
}
