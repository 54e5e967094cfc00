/*
 * Looks a name up over every loaded object of the type, including inactive objects and assets
 * outside the scene, and returns the first exact match.
 */
using UnityEngine;
namespace SolviZo
{
    internal static partial class VanillaUi
    {
        // 在已加载的资源里按名字找，找不到返回 null。
        private static T FindByName<T>(string name) where T : Object
        {
            foreach (var found in Resources.FindObjectsOfTypeAll<T>())
            {
                if (found != null && found.name == name)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
