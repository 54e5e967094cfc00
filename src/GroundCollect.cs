/*
 * Moves ground item drops into nearby containers that already hold an item with the same shared
 * name. Every 0.5 s UpdateLocal copies the drop list, and CollectBoxes rebuilds the locally owned
 * containers with their positions and a name-to-container index. Pickup then picks the nearest
 * container in range for each drop and falls back to the others. A successful add destroys the
 * network drop and may spawn a flyer that only flies to the container for show. The static lists
 * are reused between scans and hold only the current scan's data.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SolviZo
{
    /// <summary>
    /// 地面物品收集——把地上的掉落物收进范围内已存有同名物品的箱子。
    ///
    /// 只处理本机拥有的箱子与掉落物，每 0.5 秒扫一次。
    /// </summary>
    internal static class GroundCollect
    {
        // 扫描间隔
        private const float Interval = 0.5f;

        /// <summary>
        /// Scratch copy of the game's drop list; the scan loops over this copy, not the game's
        /// list.
        /// </summary>
        private static readonly List<ItemDrop> Drops = new List<ItemDrop>();
        private static readonly List<VanillaContainer> Targets = new List<VanillaContainer>();
        /// <summary>
        /// Parallel to Targets: the same index, with the position cached at scan time.
        /// </summary>
        private static readonly List<Vector3> TargetPositions = new List<Vector3>();

        // 物品名 → 存有该物品的箱子在 Targets 里的索引
        private static readonly Dictionary<string, List<int>> Holders = new Dictionary<string, List<int>>();

        private static float _nextScan;

        internal static void UpdateLocal()
        {
            // All three toggles must be on.
            if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.ContainerPickup.Value || !PullUtil.IsContainerPickupOn())
            {
                return;
            }

            if (Player.m_localPlayer == null || Time.time < _nextScan)
            {
                return;
            }
            // The next time is set before the work, so a scan that finds no drops or boxes still
            // waits 0.5 s.
            _nextScan = Time.time + Interval;

            Drops.Clear();
            Drops.AddRange((List<ItemDrop>)Access.ItemDropSInstances.GetValue(null));
            if (Drops.Count == 0 || !CollectBoxes())
            {
                return;
            }

            // A squared range lets Pickup compare sqrMagnitude without square roots; e.g. range 10
            // gives 100.
            float range = SolviZoPlugin.OutputCollectRange.Value;
            float sqrRange = range * range;
            foreach (ItemDrop drop in Drops)
            {
                Pickup(drop, sqrRange);
            }
        }

        // 登记本机拥有的箱子，并按物品名记下存有该物品的箱子
        private static bool CollectBoxes()
        {
            Targets.Clear();
            TargetPositions.Clear();
            // Lists are emptied, not removed, so a name seen in an earlier scan keeps an empty
            // entry and matches no box.
            foreach (List<int> indices in Holders.Values)
            {
                indices.Clear();
            }

            foreach (Container box in Boxes.RegisteredContainers())
            {
                VanillaContainer target = new VanillaContainer(box);
                // Boxes not owned here are not registered, so they never receive items from this
                // client.
                if (!target.IsOwner())
                {
                    continue;
                }

                int index = Targets.Count;
                Targets.Add(target);
                TargetPositions.Add(target.GetPosition());

                // A box with no inventory stays a target but records no names, so nothing is
                // routed to it.
                Inventory inventory = (Inventory)Access.ContainerMInventory.GetValue(box);
                if (inventory == null)
                {
                    continue;
                }
                foreach (ItemDrop.ItemData item in (List<ItemDrop.ItemData>)Access.InventoryMInventory.GetValue(inventory))
                {
                    if (item == null || item.m_shared == null)
                    {
                        continue;
                    }
                    // Keyed only by shared name token, so quality plays no part in the match.
                    if (!Holders.TryGetValue(item.m_shared.m_name, out List<int> holders))
                    {
                        holders = new List<int>(2);
                        Holders[item.m_shared.m_name] = holders;
                    }
                    // 同一箱子只记一次
                    if (holders.Count == 0 || holders[holders.Count - 1] != index)
                    {
                        holders.Add(index);
                    }
                }
            }

            // False when there is no owned box, which ends the scan early.
            return Targets.Count > 0;
        }

        private static void Pickup(ItemDrop drop, float sqrRange)
        {
            ItemDrop.ItemData item = drop != null ? drop.m_itemData : null;
            // Piece drops and empty stacks stay on the ground.
            if (item == null || item.m_shared == null || item.m_stack <= 0 || drop.IsPiece())
            {
                return;
            }
            if (!Holders.TryGetValue(item.m_shared.m_name, out List<int> holders))
            {
                return;
            }

            Vector3 dropPosition = drop.transform.position;
            // 先挑范围内最近的箱子
            int pick = -1;
            // Starts at the squared range, so only boxes strictly inside range can be picked.
            float nearest = sqrRange;
            foreach (int index in holders)
            {
                float distance = (TargetPositions[index] - dropPosition).sqrMagnitude;
                if (distance < nearest)
                {
                    pick = index;
                    nearest = distance;
                }
            }
            if (pick < 0)
            {
                return;
            }

            // The drop must also be owned here, because it is destroyed through its view.
            ZNetView nview = (ZNetView)Access.ItemDropMNview.GetValue(drop);
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                // 只处理本机拥有的掉落物
                return;
            }
            // Only the prefab name and stack count are handed to the container; the drop's other
            // item data is not passed.
            string prefabName = Utils.GetPrefabName(drop.gameObject);

            if (Take(nview, pick, prefabName, item.m_stack, drop))
            {
                return;
            }
            // 最近的箱子装不下时，按登记顺序试范围内其余箱子
            foreach (int index in holders)
            {
                // The nearest box is skipped here because it already refused.
                if (index != pick
                    && (TargetPositions[index] - dropPosition).sqrMagnitude < sqrRange
                    && Take(nview, index, prefabName, item.m_stack, drop))
                {
                    return;
                }
            }
        }

        // 箱子装得下 → 放飞 + 销毁掉落物；装不下 → 不动
        private static bool Take(ZNetView nview, int index, string prefabName, int stack, ItemDrop drop)
        {
            VanillaContainer target = Targets[index];
            // On refusal the drop is left untouched, so the next box or the next scan can try.
            if (!target.TryAddItem(prefabName, stack))
            {
                return false;
            }
            SpawnFlyer(drop, TargetPositions[index]);
            // The flyer is spawned before the destroy because it copies the drop's meshes and
            // transform.
            nview.Destroy();
            return true;
        }

        private static void SpawnFlyer(ItemDrop drop, Vector3 target)
        {
            if (!SolviZoPlugin.PickupFlyEnabled.Value)
            {
                return;
            }

            // Visual only: a new object with no network view or item data.
            GameObject go = new GameObject("VELNEVEX_PickupFlyer");
            go.transform.SetPositionAndRotation(drop.transform.position, drop.transform.rotation);

            // 只复制各个 MeshRenderer 的网格与材质，按其世界位置、朝向与缩放摆放
            foreach (MeshRenderer renderer in drop.GetComponentsInChildren<MeshRenderer>(true))
            {
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    continue;
                }

                GameObject part = new GameObject("part");
                part.transform.SetParent(go.transform, false);
                part.transform.position = renderer.transform.position;
                part.transform.rotation = renderer.transform.rotation;
                part.transform.localScale = renderer.transform.lossyScale;
                part.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                part.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
            }

            // A drop with no mesh produces no flyer.
            if (go.transform.childCount == 0)
            {
                Object.Destroy(go);
                return;
            }

            // Flies from the drop's position to half a unit above the container over the
            // configured duration.
            go.AddComponent<PickupFlyer>().Setup(drop.transform.position, target + Vector3.up * 0.5f, SolviZoPlugin.PickupFlyDuration.Value);
        }
    }
}
