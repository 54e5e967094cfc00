// 替身（stand-in）：游戏的 ZDO。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    private static uint s_nextId;

    public ZDOID m_uid;

    private long m_owner;
    private readonly Dictionary<int, object> m_values = new();

    public ZDO(long owner)
    {
        m_uid = new ZDOID(owner, ++s_nextId);
        m_owner = owner;
    }

    public long GetOwner() => m_owner;

    public void SetOwner(long uid)
    {
        m_owner = uid;
    }

    public bool HasOwner() => m_owner != 0L;

    public bool IsOwner() => m_owner == ZNet.GetUID();

    public void Set(int hash, int value) => m_values[hash] = value;

    public void Set(int hash, float value) => m_values[hash] = value;

    public void Set(int hash, long value) => m_values[hash] = value;

    public void Set(int hash, bool value) => m_values[hash] = value;

    public void Set(int hash, string value) => m_values[hash] = value;

    public void Set(int hash, Vector3 value) => m_values[hash] = value;

    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);

    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);

    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);

    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);

    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);

    public void Set(string name, Vector3 value) => Set(name.GetStableHashCode(), value);

    public int GetInt(int hash, int defaultValue = 0) => m_values.TryGetValue(hash, out object v) && v is int i ? i : defaultValue;

    public float GetFloat(int hash, float defaultValue = 0f) => m_values.TryGetValue(hash, out object v) && v is float f ? f : defaultValue;

    public long GetLong(int hash, long defaultValue = 0L) => m_values.TryGetValue(hash, out object v) && v is long l ? l : defaultValue;

    public bool GetBool(int hash, bool defaultValue = false) => m_values.TryGetValue(hash, out object v) && v is bool b ? b : defaultValue;

    public string GetString(int hash, string defaultValue = "") => m_values.TryGetValue(hash, out object v) && v is string s ? s : defaultValue;

    public Vector3 GetVec3(int hash, Vector3 defaultValue) => m_values.TryGetValue(hash, out object v) && v is Vector3 p ? p : defaultValue;

    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);

    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);

    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);

    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);

    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);

    public Vector3 GetVec3(string name, Vector3 defaultValue) => GetVec3(name.GetStableHashCode(), defaultValue);
}
