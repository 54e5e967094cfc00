/*
 * Nearby containers take part in crafting, device feeding and output collection through Harmony
 * patches on the game's own methods. Crafting checks and item consumption are widened to nearby
 * containers. Smelters, cooking stations and beehives have their capacity and speed scaled, are
 * fed from containers on interaction or on each update, and send their output into containers. For
 * crafting, the GetFirstRequiredItem postfix records in PendingConsumption how much must come from
 * containers. DoCrafting's prefix clears that record and its postfix takes the recorded amount
 * from nearby containers. Most patches fall back to the game's own behaviour whenever
 * PullUtil.ShouldPrevent() is true or the container path fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace SolviZo.Patches
{
    // ---- 制作材料来源 ----
    [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), new Type[] { typeof(Recipe), typeof(bool), typeof(int), typeof(int) })]
    static class PlayerHaveRequirementsRecipePatch
    {
        // A prefix returning false skips the original, so a recipe counts as craftable as soon as
        // CanCraft agrees for this quality and amount. Discovery checks, null recipes and failed
        // CanCraft checks run the game's own test unchanged.
        [HarmonyPriority(Priority.VeryHigh)]
        static bool Prefix(Player __instance, Recipe recipe, bool discover, int qualityLevel, int amount, ref bool __result)
        {
            if (recipe == null || discover || PullUtil.ShouldPrevent()) return true;
            if (!PlayerHaveRequirementItemsPatch.CanCraft(__instance, recipe, qualityLevel, amount)) return true;
            __result = true;
            return false;
        }

        // Runs after the original and only upgrades a false result; a true result from the game or
        // from the prefix is never turned back to false.
        [HarmonyPriority(Priority.VeryHigh)]
        static void Postfix(Player __instance, Recipe recipe, bool discover, int qualityLevel, int amount, ref bool __result)
        {
            if (__result || recipe == null || discover || PullUtil.ShouldPrevent()) return;
            if (PlayerHaveRequirementItemsPatch.CanCraft(__instance, recipe, qualityLevel, amount)) __result = true;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.GetFirstRequiredItem))]
    static class PlayerGetFirstRequiredItemPatch
    {
        /// <summary>
        /// Runs only when the game found no suitable item in the player's own inventory. It then
        /// scans the recipe's requirements in order and returns the first active one whose
        /// nearby-container count covers the full need.
        /// </summary>
        [HarmonyPriority(Priority.VeryHigh)]
        static void Postfix(Player __instance, Recipe recipe, int qualityLevel,
            int craftMultiplier, ref int amount, ref int extraAmount, ref ItemDrop.ItemData __result)
        {
            if (__result != null || recipe == null || PullUtil.ShouldPrevent()) return;
            List<IContainer> nearby = Boxes.GetNearby(__instance, SolviZoPlugin.PullRange.Value);
            if (nearby.Count == 0) return;
            CraftingStation station = __instance.GetCurrentCraftingStation();
            foreach (Piece.Requirement req in recipe.m_resources)
            {
                if (req?.m_resItem == null || !PullUtil.IsRequirementActive(req, station)) continue;
                string displayName = req.m_resItem.m_itemData.m_shared.m_name;
                string prefab = Utils.GetPrefabName(req.m_resItem.gameObject);
                // Example: GetAmount gives 3 at this quality and craftMultiplier is 2, so needed
                // is 6 and any container total below 6 skips this requirement.
                int needed = req.GetAmount(qualityLevel) * craftMultiplier;
                if (Boxes.CountTotal(nearby, displayName, prefab) < needed) continue;
                ItemDrop.ItemData representative = Boxes.FindRepresentativeItem(nearby, displayName, prefab);
                if (representative == null) continue;
                __result = representative;
                amount = needed;
                extraAmount = req.m_extraAmountOnlyOneIngredient;
                // The player's own stock at the representative's quality is subtracted. With
                // needed 6 and 2 carried, 4 is recorded for containers. Mathf.Min keeps the record
                // at 0 rather than negative when the player already holds enough, and Consume then
                // takes nothing.
                int fromPlayer = __instance.GetInventory().CountItems(displayName, representative.m_quality, true);
                PendingConsumption.Record(displayName, prefab, needed - Mathf.Min(needed, fromPlayer));
                return;
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.ConsumeResources))]
    static class ConsumeResourcesPatch
    {
        /// <summary>
        /// Unless prevented, always replaces the game's consumption (returns false), so
        /// PullUtil.ConsumeRequirements must take items from both the inventory and the nearby
        /// containers itself.
        /// </summary>
        static bool Prefix(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
        {
            if (PullUtil.ShouldPrevent()) return true;
            List<IContainer> nearby = Boxes.GetNearby(__instance, SolviZoPlugin.PullRange.Value);
            PullUtil.ConsumeRequirements(requirements, qualityLevel, __instance.GetInventory(), nearby, itemQuality, multiplier,
                __instance.GetCurrentCraftingStation());
            return false;
        }
    }

    /// <summary>
    /// One shared slot of static state. Each Record overwrites the previous one, so only the last
    /// requirement recorded before Consume is taken from containers.
    /// </summary>
    internal static class PendingConsumption
    {
        private static string _itemName;
        private static string _itemPrefab;
        private static int _amount;

        public static void Record(string itemName, string itemPrefab, int amount)
        {
            _itemName = itemName;
            _itemPrefab = itemPrefab;
            _amount = amount;
        }

        public static void Clear()
        {
            _itemName = null;
            _itemPrefab = null;
            _amount = 0;
        }

        /// <summary>
        /// Walks nearby containers in the order GetNearby returns them and subtracts what each
        /// TakeItem reports. Example: 4 recorded, the first container gives 3 and the second gives
        /// 1, so remaining reaches 0 and the loop stops.
        /// </summary>
        public static void Consume()
        {
            Player player = Player.m_localPlayer;
            // Nothing is taken under the no-cost cheat, when crafting costs nothing.
            if (_itemName != null && _amount > 0 && player != null && !player.NoCostCheat())
            {
                int remaining = _amount;
                foreach (IContainer container in Boxes.GetNearby(player, SolviZoPlugin.PullRange.Value))
                {
                    if (remaining <= 0) break;
                    // Containers whose prefab may not supply this item, per Boxes.CanItemBePulled,
                    // are skipped.
                    if (container == null || !Boxes.CanItemBePulled(container.GetPrefabName(), _itemPrefab)) continue;
                    remaining -= container.TakeItem(_itemName, remaining);
                }
            }
            // The record is cleared whether or not anything was taken, so it can never be consumed
            // twice.
            Clear();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
    static class InventoryGuiDoCraftingPatch
    {
        /// <summary>
        /// Clearing before the craft drops any record left by an earlier GetFirstRequiredItem call
        /// outside crafting. Only a record made during this DoCrafting is consumed by the postfix.
        /// </summary>
        static void Prefix() => PendingConsumption.Clear();
        static void Postfix() => PendingConsumption.Consume();
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetStatusEffectTooltip),
        new Type[] { typeof(int), typeof(float) })]
    static class DemisterStatusEffectTooltipPatch
    {
        // Appends DemisterBoost's extra tooltip text after the game builds the status-effect
        // tooltip.
        static void Postfix(ItemDrop.ItemData __instance, ref string __result)
        {
            DemisterBoost.AppendTooltip(__instance, ref __result);
        }
    }

    // ---- 加工设备（同走原版流程，改为附近箱子供料）----
    [HarmonyPatch(typeof(Smelter), nameof(Smelter.Awake))]
    static class SmelterAwakePatch
    {
        /// <summary>
        /// Static, so the debug line is written once for the first smelter woken, not for every
        /// one.
        /// </summary>
        static bool _logged;

        /// <summary>
        /// Capacity is scaled by any multiplier other than 1, including values below 1. Example:
        /// m_maxOre 10 and m_maxFuel 20 at 1.5 become 15 and 30. Speed is applied only above 1,
        /// dividing the seconds per product, so 30 s at speed 2 becomes 15 s.
        /// </summary>
        static void Postfix(Smelter __instance)
        {
            if (!SolviZoPlugin.SmelterTweakEnabled.Value) return;
            float capacity = SolviZoPlugin.SmelterCapacityMultiplier.Value;
            float speed = SolviZoPlugin.SmelterSpeedMultiplier.Value;
            if (capacity != 1f)
            {
                if (__instance.m_maxOre > 0) __instance.m_maxOre = Mathf.RoundToInt(__instance.m_maxOre * capacity);
                if (__instance.m_maxFuel > 0) __instance.m_maxFuel = Mathf.RoundToInt(__instance.m_maxFuel * capacity);
            }
            if (speed > 1f && __instance.m_secPerProduct > 0f) __instance.m_secPerProduct /= speed;
            if (!_logged)
            {
                _logged = true;
                SolviZoPlugin.Log.LogDebug(
                    $"加工设备容量与速率调整已生效：容量倍率 {capacity}，速率倍率 {speed}");
            }
        }
    }

    [HarmonyPatch(typeof(Beehive), nameof(Beehive.Awake))]
    static class BeehiveCapacityPatch
    {
        /// <summary>
        /// Reuses the smelter capacity setting. Example: m_maxHoney 4 at a multiplier of 1.5
        /// becomes 6.
        /// </summary>
        static void Postfix(Beehive __instance)
        {
            if (!SolviZoPlugin.SmelterTweakEnabled.Value) return;
            float capacity = SolviZoPlugin.SmelterCapacityMultiplier.Value;
            if (capacity != 1f && __instance.m_maxHoney > 0)
                __instance.m_maxHoney = Mathf.RoundToInt(__instance.m_maxHoney * capacity);
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnAddFuel))]
    static class SmelterOnAddFuelPatch
    {
        /// <summary>
        /// Only handles the interaction when no specific item is given. DeviceFeed.AddFuel gets the
        /// device's fuel item, its maximum and its current fuel, read through reflection. If it
        /// feeds nothing, the game's own OnAddFuel runs.
        /// </summary>
        static bool Prefix(Smelter __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            if (item != null || !SolviZoPlugin.ModEnabled.Value) return true;
            if (!DeviceFeed.AddFuel(__instance, __instance.m_fuelItem, __instance.m_maxFuel,
                    (float)Access.SmelterGetFuel.Invoke(__instance, null), user, 1))
                return true;
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.OnAddOre))]
    static class SmelterOnAddOrePatch
    {
        /// <summary>
        /// Same pattern as fuel: with no item supplied, DeviceFeed.AddOre tries to load one ore
        /// from nearby storage, and the original runs only if that fails.
        /// </summary>
        static bool Prefix(Smelter __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            if (item != null || !SolviZoPlugin.ModEnabled.Value) return true;
            if (!DeviceFeed.AddOre(__instance, user, 1)) return true;
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Switch), nameof(Switch.GetHoverText))]
    static class SwitchGetHoverTextPatch
    {
        /// <summary>
        /// Adds device status text to any switch that sits under a smelter, such as its fuel or ore
        /// switch.
        /// </summary>
        static void Postfix(Switch __instance, ref string __result)
        {
            var smelter = __instance.GetComponentInParent<Smelter>();
            if (smelter == null || PullUtil.ShouldPrevent()) return;
            __result = __result + "\n" + PullUtil.DeviceHoverText(smelter);
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.UpdateSmelter))]
    static class SmelterAutoRefillPatch
    {
        /// <summary>
        /// Runs before each smelter update, only on the instance that owns the network object, so
        /// one client refills and the others don't duplicate it.
        /// </summary>
        static void Prefix(Smelter __instance, ZNetView ___m_nview)
        {
            if (!___m_nview.IsOwner() || PullUtil.ShouldPrevent()) return;
            string smelterPrefab = Utils.GetPrefabName(__instance.gameObject);

            if (SolviZoPlugin.AutoRefillEnabled.Value && PullUtil.IsAutoRefillOn(__instance))
            {
                // The threshold setting is a percentage. Example: 50 becomes 0.5, so refill starts
                // once fuel or queued ore falls to half capacity.
                float threshold = SolviZoPlugin.AutoRefillThreshold.Value / 100f;
                if (__instance.m_maxFuel > 0 && __instance.m_fuelItem?.m_itemData != null)
                {
                    float fuel = (float)Access.SmelterGetFuel.Invoke(__instance, null);
                    if (fuel <= __instance.m_maxFuel * threshold)
                    {
                        // Fills back to full, not just to the threshold. Example: m_maxFuel 20,
                        // threshold 0.5 and fuel 9.4 (≤ 10) give wanted = 20 − 10 = 10.
                        int wanted = __instance.m_maxFuel - Mathf.CeilToInt(fuel);
                        if (wanted > 0)
                        {
                            ItemDrop fuelPrefab = __instance.m_fuelItem;
                            int moved = PullUtil.PullFromContainers(__instance, smelterPrefab,
                                fuelPrefab.name, fuelPrefab.m_itemData.m_shared.m_name, wanted);
                            // Fuel goes in through one RPC_AddFuel per item actually moved, so the
                            // smelter's own RPC adds each unit.
                            for (int i = 0; i < moved; i++)
                                ___m_nview.InvokeRPC("RPC_AddFuel");
                        }
                    }
                }

                if (__instance.m_maxOre > 0)
                {
                    int queueSize = (int)Access.SmelterGetQueueSize.Invoke(__instance, null);
                    // Example: m_maxOre 10 and threshold 0.5 give a limit of 5, so a queue of 5
                    // triggers pulling and a queue of 6 does not.
                    if (queueSize < __instance.m_maxOre && queueSize <= Mathf.FloorToInt(__instance.m_maxOre * threshold))
                    {
                        string display = null;
                        string selected = PullUtil.SelectedIngredient(__instance);
                        // With no selected ingredient, pulled stays 0, and the call below pulls
                        // any ore instead.
                        int pulled = selected == null ? 0 : PullUtil.PullOre(__instance, ___m_nview, smelterPrefab, queueSize, selected, ref display);
                        // 首选材料在附近箱子里没有时，回退为任意矿石
                        if (pulled <= 0) PullUtil.PullOre(__instance, ___m_nview, smelterPrefab, queueSize, null, ref display);
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.Spawn))]
    static class SmelterSpawnCollectPatch
    {
        /// <summary>
        /// Catches each finished product before it is dropped into the world. The conversion for
        /// the input ore gives the product prefab. Containers within the output range are tried in
        /// Boxes.SortForStorage order, and the whole stack must fit in one container.
        /// </summary>
        static bool Prefix(Smelter __instance, string ore, int stack)
        {
            if (!SolviZoPlugin.AutoCollectOutput.Value || PullUtil.ShouldPrevent()) return true;
            Smelter.ItemConversion conversion = (Smelter.ItemConversion)Access.SmelterGetItemConversion.Invoke(__instance, new object[] { ore });
            ItemDrop product = conversion?.m_to;
            if (product == null) return true;
            string prefab = Utils.GetPrefabName(product.gameObject);
            foreach (IContainer container in Boxes.SortForStorage(
                Boxes.GetNearby(__instance, SolviZoPlugin.OutputCollectRange.Value),
                __instance, prefab))
            {
                if (container == null || !Boxes.CanItemBePulled(container.GetPrefabName(), prefab)) continue;
                if (!container.TryAddItem(prefab, stack)) continue;
                // The receiving container's position is remembered for this smelter. Returning
                // false skips the game's Spawn, so no item appears in the world.
                PullUtil.RememberOutputChest(__instance, container.GetPosition());
                return false;
            }
            // If no container accepts the stack, the game's Spawn runs as usual.
            return true;
        }
    }

    [HarmonyPatch(typeof(Smelter), nameof(Smelter.UpdateSmelter))]
    static class SmelterNearbySettlePatch
    {
        /// <summary>
        /// Runs on the owner after each update while the local player is within the output range.
        /// It acts only when the ZDO's spawn amount is positive, and then calls the smelter method
        /// reached through Access.SmelterSpawnProcessed.
        /// </summary>
        static void Postfix(Smelter __instance, ZNetView ___m_nview)
        {
            if (!SolviZoPlugin.AutoCollectOutput.Value || PullUtil.ShouldPrevent()
                || ___m_nview == null || !___m_nview.IsOwner()) return;
            Player player = Player.m_localPlayer;
            if (player == null) return;
            float range = SolviZoPlugin.OutputCollectRange.Value;
            // Comparing squared distances avoids a square root. Example: a range of 5 compares
            // against 25.
            if ((__instance.transform.position - player.transform.position).sqrMagnitude > range * range) return;
            if (___m_nview.GetZDO().GetInt(ZDOVars.s_spawnAmount, 0) <= 0) return;
            Access.SmelterSpawnProcessed.Invoke(__instance, null);
        }
    }

    // ---- 蜂箱（成熟蜂蜜由附近玩家收入容器）----
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.UpdateBees))]
    static class BeehiveAutoPopPatch
    {
        /// <summary>
        /// Acts only for the owner, with the local player within the output range, a hive level
        /// above 0 and ward access at the hive's position. When no container takes the honey, the
        /// hive's own extraction through Access.BeehiveExtract runs instead.
        /// </summary>
        static void Postfix(Beehive __instance, ZNetView ___m_nview)
        {
            if (!SolviZoPlugin.BeehiveAutoPop.Value || PullUtil.ShouldPrevent()
                || ___m_nview == null || !___m_nview.IsValid() || !___m_nview.IsOwner()) return;
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null) return;
            float range = SolviZoPlugin.OutputCollectRange.Value;
            if ((__instance.transform.position - localPlayer.transform.position).sqrMagnitude > range * range) return;
            int level = ___m_nview.GetZDO().GetInt(ZDOVars.s_level, 0);
            if (level <= 0 || !PrivateArea.CheckAccess(__instance.transform.position, 0f, true, false)) return;
            if (!TryCollect(__instance, ___m_nview, level))
                Access.BeehiveExtract.Invoke(__instance, null);
        }

        static bool TryCollect(Beehive beehive, ZNetView nview, int level)
        {
            if (beehive.m_honeyItem?.m_itemData?.m_shared == null || Game.instance == null) return false;
            string prefab = Utils.GetPrefabName(beehive.m_honeyItem.gameObject);
            // Example: level 4 with ScaleDrops giving 1 per unit means 4 honey, and all of it must
            // fit in one container.
            int moved = level * Game.instance.ScaleDrops(beehive.m_honeyItem.m_itemData, 1);
            foreach (IContainer container in Boxes.SortForStorage(
                Boxes.GetNearby(beehive, SolviZoPlugin.OutputCollectRange.Value), beehive, prefab))
            {
                if (container == null || !Boxes.CanItemBePulled(container.GetPrefabName(), prefab)) continue;
                if (!container.TryAddItem(prefab, moved)) continue;
                // The level is reset on the ZDO directly, because the honey has already been
                // placed in a container rather than dropped.
                nview.GetZDO().Set(ZDOVars.s_level, 0);
                return true;
            }
            return false;
        }
    }

    [HarmonyPatch(typeof(CookingStation), "OnAddFuelSwitch")]
    static class CookingStationOnAddFuelSwitchPatch
    {
        /// <summary>
        /// Same fallback pattern as the smelter fuel switch, using the cooking station's fuel item,
        /// maximum and current fuel.
        /// </summary>
        static bool Prefix(CookingStation __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            if (item != null || !SolviZoPlugin.ModEnabled.Value) return true;
            if (!DeviceFeed.AddFuel(__instance, __instance.m_fuelItem, __instance.m_maxFuel,
                    (float)Access.CookingStationGetFuel.Invoke(__instance, null), user, 1))
                return true;
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(CookingStation), "OnInteract")]
    static class CookingStationOnInteractPatch
    {
        /// <summary>
        /// Steps aside for the game whenever it would act itself: a finished item to take, a
        /// cookable item in the player's inventory, an unlit fire that must be lit, or no free
        /// slot.
        /// </summary>
        static bool Prefix(CookingStation __instance, Humanoid user, ref bool __result)
        {
            if (PullUtil.ShouldPrevent() || !PullUtil.IsCookAutoFillOn(__instance)) return true;
            if ((bool)Access.CookingStationHaveDoneItem.Invoke(__instance, null)
                || Access.CookingStationFindCookableItem.Invoke(__instance, new object[] { user.GetInventory() }) != null) return true;
            if (__instance.m_requireFire && !(bool)Access.CookingStationIsFireLit.Invoke(__instance, null)) return true;
            if ((int)Access.CookingStationGetFreeSlot.Invoke(__instance, null) == -1) return true;
            string stationPrefab = Utils.GetPrefabName(__instance.gameObject);
            string selected = PullUtil.SelectedIngredient(__instance);
            foreach (CookingStation.ItemConversion conversion in __instance.m_conversion)
            {
                ItemDrop food = conversion?.m_from;
                if (food?.m_itemData?.m_shared == null) continue;
                string foodName = food.name;
                // When an ingredient is selected, only the conversion whose input prefab name
                // matches it is tried.
                if (selected != null && foodName != selected) continue;
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(foodName) : null;
                ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
                // The ObjectDB prefab is checked before pulling, so no item leaves a container
                // unless it can then be placed.
                if (drop == null) continue;
                string displayName = food.m_itemData.m_shared.m_name;
                if (PullUtil.PullFromContainers(__instance, stationPrefab, foodName, displayName, 1) <= 0) continue;
                // A clone of the prefab's item data with its drop prefab set is passed to the
                // station's use-item method as if the player had used it.
                ItemDrop.ItemData itemData = drop.m_itemData.Clone();
                itemData.m_dropPrefab = prefab;
                Access.CookingStationOnUseItem.Invoke(__instance, new object[] { user, itemData });
                __result = true;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(CookingStation), "UpdateCooking")]
    static class CookingStationAutoFillPatch
    {
        /// <summary>
        /// Owner-side counterpart of the interaction patch. On each cooking update it pulls at most
        /// one input, the first that matches the selection and is present nearby, and adds it
        /// through RPC_AddItem. It stops early when a finished item waits, the fire is unlit where
        /// required or no slot is free.
        /// </summary>
        static void Postfix(CookingStation __instance, ZNetView ___m_nview)
        {
            if (PullUtil.ShouldPrevent() || !PullUtil.IsCookAutoFillOn(__instance)
                || ___m_nview == null || !___m_nview.IsOwner()) return;
            if ((bool)Access.CookingStationHaveDoneItem.Invoke(__instance, null)
                || (__instance.m_requireFire && !(bool)Access.CookingStationIsFireLit.Invoke(__instance, null))
                || (int)Access.CookingStationGetFreeSlot.Invoke(__instance, null) == -1) return;
            string stationPrefab = Utils.GetPrefabName(__instance.gameObject);
            string selected = PullUtil.SelectedIngredient(__instance);
            foreach (CookingStation.ItemConversion conversion in __instance.m_conversion)
            {
                ItemDrop food = conversion?.m_from;
                if (food?.m_itemData?.m_shared == null) continue;
                if (selected != null && food.name != selected) continue;
                if (PullUtil.PullFromContainers(__instance, stationPrefab, food.name, food.m_itemData.m_shared.m_name, 1) <= 0) continue;
                ___m_nview.InvokeRPC("RPC_AddItem", food.name, false);
                return;
            }
        }
    }

    [HarmonyPatch(typeof(CookingStation), "UpdateCooking")]
    static class CookingStationAutoTakePatch
    {
        static void Postfix(CookingStation __instance, ZNetView ___m_nview)
        {
            // Only the owner runs CookedFood.AutoTake, so finished food is taken by a single
            // client.
            if (!SolviZoPlugin.ModEnabled.Value || !SolviZoPlugin.CookedFoodAutoTake.Value
                || !___m_nview.IsOwner()) return;
            CookedFood.AutoTake(__instance, ___m_nview);
        }
    }

    [HarmonyPatch(typeof(CookingStation), "HoverText")]
    static class CookingStationHoverTextPatch
    {
        static void Postfix(CookingStation __instance, ref string __result)
        {
            if (!SolviZoPlugin.ModEnabled.Value) return;
            if (!PullUtil.ShouldPrevent()) __result = __result + "\n" + PullUtil.DeviceHoverText(__instance);
            if (SolviZoPlugin.CookedFoodAutoTake.Value) __result = __result + CookedFood.HoverLine();
            // The hold hint is added only for stations without a separate add-food switch.
            if (__instance.m_addFoodSwitch == null)
                __result = __result + Localization.instance.Localize(DeviceFeed.HoldHint);
        }
    }
}
