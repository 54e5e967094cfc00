/*
 * Links smelters, cooking stations, fireplaces and containers to nearby chests. Per-device choices
 * (selected ingredient, auto-refill, cook auto-fill, recorded output chest position) live in each
 * device's ZDO. The per-player pulling switch lives in the player's custom data, and a world-wide
 * container pickup flag is a global key. Hover-text builders and hotkey handlers read and flip
 * these values on whatever the player is hovering. PullOre and PullFromContainers take items from
 * containers returned by Boxes.GetNearby, capped by free capacity. ConsumeRequirements spends
 * crafting costs from the player inventory first, then from a supplied container list.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace SolviZo
{
    public static class PullUtil
    {
        /// <summary>
        /// Storage keys read and written by the methods below; renaming one leaves values saved
        /// under the old key unread.
        /// </summary>
        private const string IngredientZdoKey = "LLCB_Ingredient";
        private const string AutoRefillZdoKey = "LLCB_AutoRefill";
        private const string CookAutoFillZdoKey = "LLCB_CookAutoFill";
        private const string OutputChestZdoKey = "LLCB_OutputChest";
        private const string ContainerPickupKey = "llcb_containerpickup";

        /// <summary>
        /// Reads the player's stored flag, where "1" means allowed and any other number means
        /// prevented. A missing or non-numeric value is rewritten to "1" and counts as allowed, so
        /// this read can also write custom data. A null player counts as allowed.
        /// </summary>
        public static bool IsPullingAllowed(Player player)
        {
            if (player == null) return true;
            if (!player.m_customData.TryGetValue("LLCB_PreventPulling", out string valueString) ||
                !int.TryParse(valueString, out int value))
            {
                value = 1;
                player.m_customData["LLCB_PreventPulling"] = "1";
            }

            return value == 1;
        }

        /// <summary>
        /// Reading first also seeds a missing entry, then the inverse is stored as "1" or "0".
        /// Returns the new state, true when pulling is now allowed.
        /// </summary>
        public static bool TogglePulling(Player player)
        {
            bool allowed = !IsPullingAllowed(player);
            player.m_customData["LLCB_PreventPulling"] = allowed ? "1" : "0";
            return allowed;
        }

        /// <summary>
        /// True when either config switch is off, or when a local player exists and has pulling
        /// turned off; with no local player only the config switches decide.
        /// </summary>
        public static bool ShouldPrevent()
        {
            return !SolviZoPlugin.ModEnabled.Value ||
                   !SolviZoPlugin.PullingEnabled.Value ||
                   (Player.m_localPlayer != null && !IsPullingAllowed(Player.m_localPlayer));
        }

        /// <summary>
        /// Yields null for a null device, a device without ZNetView, or an invalid view, which is
        /// why every caller uses ?. and falls back to a default.
        /// </summary>
        private static ZDO DeviceZdo(Component device)
        {
            ZNetView nview = device != null ? device.GetComponent<ZNetView>() : null;
            return nview != null && nview.IsValid() ? nview.GetZDO() : null;
        }

        public static string SelectedIngredient(Component device)
        {
            // An empty stored string means automatic, so it is returned as null and callers only
            // test for null.
            string prefab = DeviceZdo(device)?.GetString(IngredientZdoKey, "");
            return string.IsNullOrEmpty(prefab) ? null : prefab;
        }

        private static void SetIngredient(Component device, string prefab)
        {
            // Null is stored as the empty string, which SelectedIngredient reads back as
            // automatic.
            DeviceZdo(device)?.Set(IngredientZdoKey, prefab ?? "");
        }

        public static bool HoveringCookingStation(Player player)
        {
            GameObject hover = player != null ? player.GetHoverObject() : null;
            return hover != null && hover.GetComponentInParent<CookingStation>() != null;
        }

        /// <summary>
        /// Smelter is looked up before CookingStation, so an object with both among its parents is
        /// treated as a smelter; hovering neither does nothing.
        /// </summary>
        public static void CycleIngredient(Player player)
        {
            GameObject hover = player.GetHoverObject();
            if (hover == null) return;

            Smelter smelter = hover.GetComponentInParent<Smelter>();
            if (smelter != null)
                CycleIngredient(player, smelter, Candidates(smelter.m_conversion, smelter.gameObject), "熔炼原料");
            else
            {
                CookingStation station = hover.GetComponentInParent<CookingStation>();
                if (station != null)
                    CycleIngredient(player, station, Candidates(station.m_conversion, station.gameObject), "烧烤食材");
            }
        }

        /// <summary>
        /// Collects each distinct conversion input in list order, filtered through AddCandidate;
        /// the two overloads differ only in conversion type.
        /// </summary>
        private static List<ItemDrop> Candidates(List<Smelter.ItemConversion> conversions, GameObject device)
        {
            string devicePrefab = Utils.GetPrefabName(device);
            List<ItemDrop> candidates = new List<ItemDrop>();
            foreach (Smelter.ItemConversion conversion in conversions)
                AddCandidate(candidates, conversion?.m_from, devicePrefab);
            return candidates;
        }

        private static List<ItemDrop> Candidates(List<CookingStation.ItemConversion> conversions, GameObject device)
        {
            string devicePrefab = Utils.GetPrefabName(device);
            List<ItemDrop> candidates = new List<ItemDrop>();
            foreach (CookingStation.ItemConversion conversion in conversions)
                AddCandidate(candidates, conversion?.m_from, devicePrefab);
            return candidates;
        }

        private static void AddCandidate(List<ItemDrop> candidates, ItemDrop from, string devicePrefab)
        {
            // Skips incomplete item definitions, repeats (several conversions can share one
            // input), and inputs that Boxes.CanItemBePulled rejects for this device prefab.
            if (from?.m_itemData?.m_shared == null || candidates.Contains(from) ||
                !Boxes.CanItemBePulled(devicePrefab, from.name))
                return;

            candidates.Add(from);
        }

        /// <summary>
        /// Steps through automatic, candidate 1 … candidate n, then back to automatic, storing the
        /// choice and announcing it.
        /// </summary>
        private static void CycleIngredient(Player player, Component device, List<ItemDrop> candidates, string label)
        {
            if (candidates.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, "这台设备没有可选的" + label);
                return;
            }

            string current = SelectedIngredient(device);
            // Position 0 is automatic and k+1 is candidate k. With 3 candidates: nothing stored
            // gives (0+1)%4=1, the first; stored candidate at index 2 gives (3+1)%4=0, automatic.
            // A stored name no longer in the list gives FindIndex -1, so (0+1)%4=1 and the cycle
            // restarts at the first candidate.
            int next = ((current != null
                           ? candidates.FindIndex(drop => drop.name == current) + 1
                           : 0) + 1) % (candidates.Count + 1);
            if (next == 0)
            {
                SetIngredient(device, "");
                player.Message(MessageHud.MessageType.Center, label + "：自动");
                return;
            }

            ItemDrop chosen = candidates[next - 1];
            SetIngredient(device, chosen.name);
            player.Message(MessageHud.MessageType.Center, label + "：" + chosen.m_itemData.m_shared.m_name);
        }

        /// <summary>
        /// Shows the stored ingredient's display name, or the automatic label when nothing is
        /// selected or ObjectDB can't resolve the prefab. Cooking stations get the cook auto-fill
        /// line; other devices get the auto-refill and output chest lines, either of which may be
        /// empty when its feature is off. The whole string is localized so the item's name token is
        /// translated.
        /// </summary>
        public static string DeviceHoverText(Component device)
        {
            string ingredient = "自动";
            string selected = SelectedIngredient(device);
            if (selected != null)
            {
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(selected) : null;
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop?.m_itemData?.m_shared != null)
                    ingredient = drop.m_itemData.m_shared.m_name;
            }

            bool isCookingStation = device is CookingStation;
            string line = string.Format("[<color=yellow><b>{0}</b></color>] {1}：<color=orange>{2}</color>{3}",
                SolviZoPlugin.IngredientCycleKey.Value.KeyText(),
                isCookingStation ? "烧烤食材" : "熔炼原料", ingredient,
                isCookingStation ? CookAutoFillHoverLine(device) : AutoRefillHoverLine(device) + OutputChestHoverLine(device));
            return Localization.instance.Localize(line);
        }

        /// <summary>
        /// Empty when auto-refill is disabled in config, adding nothing to the hover text.
        /// </summary>
        public static string AutoRefillHoverLine(Component device)
        {
            if (!SolviZoPlugin.AutoRefillEnabled.Value) return string.Empty;
            return string.Format("\n[<color=yellow><b>{0}</b></color>] 自动补充：<color=orange>{1}</color>",
                SolviZoPlugin.AutoRefillKey.Value.KeyText(), IsAutoRefillOn(device) ? "开启" : "关闭");
        }

        public static bool IsAutoRefillOn(Component device)
        {
            // A missing ZDO reads as off.
            return DeviceZdo(device)?.GetBool(AutoRefillZdoKey) ?? false;
        }

        public static bool IsCookAutoFillOn(Component device)
        {
            return DeviceZdo(device)?.GetBool(CookAutoFillZdoKey) ?? false;
        }

        /// <summary>
        /// Shown regardless of the auto-refill config setting, and it displays the same key as the
        /// auto-refill line.
        /// </summary>
        public static string CookAutoFillHoverLine(Component device)
        {
            return string.Format("\n[<color=yellow><b>{0}</b></color>] 自动加食材：<color=orange>{1}</color>",
                SolviZoPlugin.AutoRefillKey.Value.KeyText(), IsCookAutoFillOn(device) ? "开启" : "关闭");
        }

        /// <summary>
        /// One key does three jobs depending on what is hovered. A cooking station flips cook
        /// auto-fill without checking AutoRefillEnabled. With that setting on, a smelter or
        /// qualifying fireplace flips auto-refill. Otherwise a container flips the world-wide
        /// pickup flag when ContainerPickup is on.
        /// </summary>
        public static void ToggleAutoRefill(Player player)
        {
            GameObject hover = player.GetHoverObject();
            if (hover == null) return;

            CookingStation station = hover.GetComponentInParent<CookingStation>();
            if (station != null)
            {
                bool on = !IsCookAutoFillOn(station);
                DeviceZdo(station)?.Set(CookAutoFillZdoKey, on);
                player.Message(MessageHud.MessageType.Center, "自动加食材：" + (on ? "开启" : "关闭"));
                return;
            }

            Component device = null;
            if (SolviZoPlugin.AutoRefillEnabled.Value)
            {
                Smelter smelter = hover.GetComponentInParent<Smelter>();
                if (smelter != null)
                    device = smelter;
                else
                {
                    Fireplace fireplace = hover.GetComponentInParent<Fireplace>();
                    // Only fireplaces that accept refills, don't burn forever and have a fuel item
                    // defined qualify.
                    if (fireplace != null && fireplace.m_canRefill && !fireplace.m_infiniteFuel &&
                        fireplace.m_fuelItem?.m_itemData != null)
                        device = fireplace;
                }
            }

            if (device != null)
            {
                bool on = !IsAutoRefillOn(device);
                DeviceZdo(device)?.Set(AutoRefillZdoKey, on);
                player.Message(MessageHud.MessageType.Center, "自动补充：" + (on ? "开启" : "关闭"));
            }
            else if (SolviZoPlugin.ContainerPickup.Value && hover.GetComponentInParent<Container>() != null)
            {
                ToggleContainerPickup(player);
            }
        }

        public static bool IsContainerPickupOn()
        {
            // Stored as a world global key, so the value is shared by all players; false when no
            // ZoneSystem exists.
            return ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(ContainerPickupKey);
        }

        /// <summary>
        /// Does nothing without a ZoneSystem; otherwise sets or removes the global key based on its
        /// current presence.
        /// </summary>
        public static void ToggleContainerPickup(Player player)
        {
            if (ZoneSystem.instance == null) return;
            if (IsContainerPickupOn())
            {
                ZoneSystem.instance.RemoveGlobalKey(ContainerPickupKey);
                player.Message(MessageHud.MessageType.Center, "箱子自动拾取：关闭（全服）");
            }
            else
            {
                ZoneSystem.instance.SetGlobalKey(ContainerPickupKey);
                player.Message(MessageHud.MessageType.Center, "箱子自动拾取：开启（全服）");
            }
        }

        public static string ContainerPickupHoverLine()
        {
            if (!SolviZoPlugin.ContainerPickup.Value) return string.Empty;
            return string.Format("\n[<color=yellow><b>{0}</b></color>] 箱子自动拾取：<color=orange>{1}</color>",
                SolviZoPlugin.AutoRefillKey.Value.KeyText(),
                IsContainerPickupOn() ? "开启" : "关闭");
        }

        /// <summary>
        /// Vector3.zero doubles as the never-recorded marker that ShowOutputChest checks for.
        /// </summary>
        public static void RememberOutputChest(Component device, Vector3 position)
        {
            DeviceZdo(device)?.Set(OutputChestZdoKey, position);
        }

        private static Vector3 OutputChestPosition(Component device)
        {
            // A missing ZDO and a missing key both yield Vector3.zero.
            return DeviceZdo(device)?.GetVec3(OutputChestZdoKey, Vector3.zero) ?? Vector3.zero;
        }

        public static string OutputChestHoverLine(Component device)
        {
            if (!SolviZoPlugin.AutoCollectOutput.Value) return string.Empty;
            return string.Format("\n[<color=yellow><b>{0}</b></color>] 指示产出箱",
                SolviZoPlugin.OutputChestKey.Value.KeyText());
        }

        /// <summary>
        /// Works only on smelters. The recorded point is matched to the nearest registered
        /// container, and a match farther than 2 m (4 is the squared distance) is treated as gone.
        /// Otherwise the player gets a direction and a rounded distance, and the chest is
        /// highlighted.
        /// </summary>
        public static void ShowOutputChest(Player player)
        {
            GameObject hover = player.GetHoverObject();
            Smelter smelter = hover != null ? hover.GetComponentInParent<Smelter>() : null;
            if (smelter == null) return;
            Vector3 target = OutputChestPosition(smelter);
            if (target == Vector3.zero)
            {
                player.Message(MessageHud.MessageType.Center, "这台设备还没有产出记录（还没收过产物）");
                return;
            }

            Container nearest = null;
            float nearestSqr = float.MaxValue;
            foreach (Container container in Boxes.RegisteredContainers())
            {
                if (container == null) continue;
                float sqrDistance = (container.transform.position - target).sqrMagnitude;
                if (sqrDistance < nearestSqr)
                {
                    nearestSqr = sqrDistance;
                    nearest = container;
                }
            }

            if (nearest == null || nearestSqr > 4f)
            {
                player.Message(MessageHud.MessageType.Center, "记录的那口箱子已经不在了");
                return;
            }

            Vector3 toChest = nearest.transform.position - player.transform.position;
            // Height is dropped so both the direction and the distance are horizontal.
            toChest.y = 0f;
            player.Message(MessageHud.MessageType.Center,
                string.Format("产物收进你的{0}，约 {1} 米外的箱子",
                    VendorFinder.DirectionText(player, toChest), Mathf.RoundToInt(toChest.magnitude)));
            OutputChestGlow.Show(nearest.gameObject);
        }

        /// <summary>
        /// Walks the smelter's conversions in order, filling up to m_maxOre minus the already
        /// queued amount. Example: m_maxOre 10, queue 4; if the first input yields 6, added becomes
        /// 6 and the next iteration breaks. Each pulled unit triggers one RPC_AddOre call.
        /// pulledName ends as the display name of the last input actually pulled, and is untouched
        /// if nothing was pulled. A non-null onlyPrefab limits pulling to that input.
        /// </summary>
        public static int PullOre(Smelter smelter, ZNetView nview, string devicePrefab, int queue, string onlyPrefab,
            ref string pulledName)
        {
            int added = 0;
            foreach (Smelter.ItemConversion conversion in smelter.m_conversion)
            {
                if (queue + added >= smelter.m_maxOre) break;
                ItemDrop from = conversion?.m_from;
                if (from?.m_itemData?.m_shared == null) continue;
                if (onlyPrefab != null && from.name != onlyPrefab) continue;

                string itemPrefab = from.name;
                if (!Boxes.CanItemBePulled(devicePrefab, itemPrefab)) continue;

                string itemName = from.m_itemData.m_shared.m_name;
                int pulled = PullFromContainers(smelter, devicePrefab, itemPrefab, itemName,
                    smelter.m_maxOre - (queue + added));
                for (int i = 0; i < pulled; i++)
                {
                    nview.InvokeRPC("RPC_AddOre", itemPrefab, false);
                }

                if (pulled > 0)
                {
                    added += pulled;
                    pulledName = itemName;
                }
            }

            return added;
        }

        /// <summary>
        /// Requires both the container's own access check, invoked by reflection with the local
        /// player's ID, and a PrivateArea check at the container's position. Without a Game
        /// instance there is no player ID, so the result is false.
        /// </summary>
        public static bool HasAccessToContainer(Container container)
        {
            if (Game.instance == null) return false;
            long playerID = Game.instance.GetPlayerProfile().GetPlayerID();
            return (bool)Access.ContainerCheckAccess.Invoke(container, new object[] { playerID }) &&
                PrivateArea.CheckAccess(container.transform.position, 0f, false, true);
        }

        /// <summary>
        /// Takes up to maxAmount of itemName from containers within DevicePullRange. The device
        /// prefab and each container's prefab must pass CanItemBePulled. Returns the amount taken,
        /// which can be less than maxAmount; zero or negative maxAmount takes nothing.
        /// </summary>
        public static int PullFromContainers(Component device, string devicePrefab, string itemPrefab, string itemName,
            int maxAmount)
        {
            if (maxAmount <= 0 || !Boxes.CanItemBePulled(devicePrefab, itemPrefab)) return 0;

            int pulled = 0;
            foreach (IContainer container in Boxes.GetNearby(device, SolviZoPlugin.DevicePullRange.Value))
            {
                if (container == null || !Boxes.CanItemBePulled(container.GetPrefabName(), itemPrefab)) continue;
                // Requesting only maxAmount - pulled stops the running total from passing
                // maxAmount, provided TakeItem never returns more than asked.
                pulled += container.TakeItem(itemName, maxAmount - pulled);
                if (pulled >= maxAmount) break;
            }

            return pulled;
        }

        /// <summary>
        /// At a station, a requirement counts only when its upgrader flag matches the station's;
        /// with no station, only non-upgrader requirements count.
        /// </summary>
        public static bool IsRequirementActive(Piece.Requirement requirement, CraftingStation station)
        {
            return station != null
                ? station.m_upgrader == requirement.m_upgraderResource
                : !requirement.m_upgraderResource;
        }

        /// <summary>
        /// For each active requirement, removes GetAmount(qualityLevel) × multiplier, first from
        /// the player inventory, then from containers in list order. Example: need 10, inventory
        /// holds 7, so 7 come from the inventory and 3 from containers. If the containers hold too
        /// little, the loop simply ends with remaining above zero.
        /// </summary>
        public static void ConsumeRequirements(Piece.Requirement[] requirements, int qualityLevel, Inventory inventory,
            List<IContainer> containers, int itemQuality, int multiplier, CraftingStation station)
        {
            foreach (Piece.Requirement requirement in requirements)
            {
                if (requirement == null || requirement.m_resItem == null || requirement.m_amount <= 0 ||
                    !IsRequirementActive(requirement, station))
                    continue;

                ItemDrop.ItemData itemData = requirement.m_resItem.m_itemData;
                if (itemData == null || itemData.m_shared == null) continue;

                int remaining = requirement.GetAmount(qualityLevel) * multiplier;
                if (remaining <= 0) continue;

                string itemName = itemData.m_shared.m_name;
                string itemPrefab = Utils.GetPrefabName(requirement.m_resItem.gameObject);
                int fromPlayer = Mathf.Min(remaining, inventory.CountItems(itemName, -1, true));
                if (fromPlayer > 0)
                {
                    inventory.RemoveItem(itemName, fromPlayer, itemQuality, true);
                    remaining -= fromPlayer;
                }

                if (remaining > 0)
                {
                    foreach (IContainer container in containers)
                    {
                        // Containers in the supplied list are still filtered by CanItemBePulled
                        // against their own prefab.
                        if (container == null || !Boxes.CanItemBePulled(container.GetPrefabName(), itemPrefab))
                            continue;
                        remaining -= container.TakeItem(itemName, remaining);
                        if (remaining <= 0) break;
                    }
                }
            }
        }
    }
}
