// 替身（stand-in）：游戏的 Ragdoll（死后的布娃娃尸体）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    public bool m_dropItems = true;
    // 尸体存在多久后消失（秒）。
    public float m_ttl = 8f;

    private readonly List<GameObject> m_loot = new();
    private float m_age;

    // loot：死者该掉的物品预制体。m_dropItems 时尸体收下（清空列表），消失时才掉出来；否则留给调用方当场掉落。
    public void Setup(Vector3 velocity, List<GameObject> loot)
    {
        // This stub ignores velocity, while the game applies it to the ragdoll's bodies.
        if (!m_dropItems || loot == null)
            return;
        m_loot.AddRange(loot);
        loot.Clear();
    }

    private void Update()
    {
        m_age += Time.deltaTime;
        if (m_age < m_ttl)
            return;
        foreach (GameObject prefab in m_loot)
            Instantiate(prefab, transform.position + Vector3.up * 0.5f, Quaternion.identity);
        m_loot.Clear();
        Destroy(gameObject);
    }
}
