/*
 * Common interface for nearby chests: count by display name, take up to an amount, add by prefab
 * name all or nothing, and report ownership, position and prefab.
 */
using UnityEngine;

// 可取放物品的容器：附近箱子的统一接口。
namespace SolviZo
{
    public interface IContainer
    {
        // 按物品名（m_name）计数
        int ItemCount(string itemName);

        // 返回实际取出的数量
        int TakeItem(string itemName, int amount);

        // 按预制体名放入，全部放得下才放
        bool TryAddItem(string itemPrefab, int amount);

        bool IsOwner();

        Vector3 GetPosition();

        string GetPrefabName();
    }
}
