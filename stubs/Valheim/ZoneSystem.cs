// 替身（stand-in）：游戏的 ZoneSystem（世界分区系统：全局键与已放下的地点）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    // 全局键不分大小写。
    private readonly HashSet<string> m_globalKeys = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

    // 世界里已放下的地点（商人营地等）。
    private readonly List<LocationInstance> m_locationInstances = new List<LocationInstance>();

    public class ZoneLocation
    {
        public string m_prefabName = "";
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public bool GetGlobalKey(string name)
    {
        return m_globalKeys.Contains(name);
    }

    // 枚举键按枚举名查，例如 GlobalKeys.NoWorkbench 查 "NoWorkbench"。
    public bool GetGlobalKey(GlobalKeys key)
    {
        return GetGlobalKey(key.ToString());
    }

    public void SetGlobalKey(string name)
    {
        m_globalKeys.Add(name);
    }

    public void RemoveGlobalKey(string name)
    {
        m_globalKeys.Remove(name);
    }

    // 生成世界时登记放下的地点。
    public void RegisterLocation(ZoneLocation location, Vector3 pos, bool generated)
    {
        // Here generated is ignored; the game keeps it as the instance's placed flag.
        m_locationInstances.Add(new LocationInstance { m_location = location, m_position = pos });
    }

    // 同名地点里离 point 最近的一个。
    public bool FindClosestLocation(string name, Vector3 point, out LocationInstance closest)
    {
        closest = default;
        float best = float.MaxValue;
        foreach (LocationInstance instance in m_locationInstances)
        {
            float distance = Vector3.Distance(instance.m_position, point);
            if (instance.m_location.m_prefabName == name && distance < best)
            {
                best = distance;
                closest = instance;
            }
        }
        return best < float.MaxValue;
    }
}
