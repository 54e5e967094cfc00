// 替身（stand-in）：游戏的 Utils（杂项工具：由物体名得出预制体名）。不是真品，只有本插件调用到的成员。
using UnityEngine;

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }
}
