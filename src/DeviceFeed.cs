/*
 * Fills a smelter, cooking station, shield generator or refillable fireplace in one go once Use
 * has been held for two seconds. Target picks the component to act on. HoldStart and HoldReached
 * time the hold through shared static state, and Fill routes to a per-device adder. Each adder
 * works out the free room and takes items one at a time, from the user's inventory first and then
 * from containers through PullUtil. It hands them to the device through its RPCs or its use-item
 * method and shows a centre message when something went in.
 */
using UnityEngine;

namespace SolviZo
{
    /// <summary>
    /// 投喂 / 填充：对准设备长按 Use 2 秒，一次把设备填满。
    ///
    /// 支持熔炉（矿石 / 燃料开关）、烹饪台（食材 / 燃料）、护盾发生器、可加柴的营火。
    /// 每件物资先从随身背包取，没有再从容器里拉（PullUtil），随后调用原版 RPC 放入。
    /// </summary>
    internal static class DeviceFeed
    {
        /// <summary>
        /// Seconds Use must be held before HoldReached fires; HoldHint states the same figure, so
        /// the two must change together.
        /// </summary>
        private const float HoldSeconds = 2f;

        /// <summary>长按 Use 的提示行。</summary>
        internal const string HoldHint = "\n[<color=yellow><b>$KEY_Use</b></color>] 长按 2 秒填满";

        /// <summary>
        /// Hold state shared by HoldStart and HoldReached: the component being held, the Time.time
        /// the hold began, and whether this hold has already fired. Only one hold is tracked at a
        /// time.
        /// </summary>
        private static Component _target;
        private static float _since;
        private static bool _done;

        /// <summary>识别可填充的设备/开关；其余返回 null。</summary>
        internal static Component Target(Interactable interactable)
        {
            // A switch is resolved through its parent device, and the first of smelter, cooking
            // station and shield generator found decides; a switch on that device other than its
            // fill switches yields null.
            if (interactable is Switch sw)
            {
                Smelter smelter = sw.GetComponentInParent<Smelter>();
                if (smelter != null)
                    return (sw == smelter.m_addOreSwitch || sw == smelter.m_addWoodSwitch) ? sw : null;
                CookingStation station = sw.GetComponentInParent<CookingStation>();
                if (station != null)
                    return (sw == station.m_addFoodSwitch || sw == station.m_addFuelSwitch) ? sw : null;
                ShieldGenerator shield = sw.GetComponentInParent<ShieldGenerator>();
                return (shield != null && sw == shield.m_addFuelSwitch) ? sw : null;
            }

            // Fireplaces qualify only when refillable, not on infinite fuel, and with a fuel item
            // whose shared data exists, the same checks AddFireplaceFuel makes.
            if (interactable is Fireplace fire)
                return (fire.m_canRefill && !fire.m_infiniteFuel && fire.m_fuelItem?.m_itemData?.m_shared != null)
                    ? fire : null;

            // A cooking station is the target itself only when it has no add-food switch; stations
            // that have one are reached through that switch.
            if (interactable is CookingStation cookingStation && cookingStation.m_addFoodSwitch == null)
                return cookingStation;

            return null;
        }

        /// <summary>按住计时；换了设备重新计时。</summary>
        internal static void HoldStart(Component target)
        {
            _target = target;
            _since = Time.time;
            _done = false;
        }

        /// <summary>是否已按住满 2 秒——每次按住只触发一次。</summary>
        internal static bool HoldReached(Component target)
        {
            // Example: HoldStart at Time.time 10; a call at 11.5 returns false, a call at 12.0
            // returns true and sets _done, and later calls return false. The timer resets only
            // when a different target is passed, so a new hold on the same target needs HoldStart.
            if (_target != target) HoldStart(target);
            if (_done || Time.time - _since < HoldSeconds) return false;
            _done = true;
            return true;
        }

        /// <summary>一把装满；返回是否实际放入了任何物资。</summary>
        internal static bool Fill(Component target, Humanoid user)
        {
            // Every path passes int.MaxValue, so only device room and available items limit the
            // fill.
            if (target is Switch sw)
                return FillSwitch(sw, user);
            if (target is Fireplace fire)
                return AddFireplaceFuel(fire, user, int.MaxValue);
            return target is CookingStation station && AddFood(station, user, int.MaxValue);
        }

        private static bool FillSwitch(Switch sw, Humanoid user)
        {
            Smelter smelter = sw.GetComponentInParent<Smelter>();
            if (smelter != null)
            {
                if (sw == smelter.m_addOreSwitch) return AddOre(smelter, user, int.MaxValue);
                // The fuel level is read through Access and cast to float; AddFuel rounds it up to
                // whole units.
                if (sw == smelter.m_addWoodSwitch)
                    return AddFuel(smelter, smelter.m_fuelItem, smelter.m_maxFuel,
                        (float)Access.SmelterGetFuel.Invoke(smelter, null), user, int.MaxValue);
                return false;
            }
            CookingStation station = sw.GetComponentInParent<CookingStation>();
            if (station != null)
            {
                if (sw == station.m_addFoodSwitch) return AddFood(station, user, int.MaxValue);
                if (sw == station.m_addFuelSwitch)
                    return AddFuel(station, station.m_fuelItem, station.m_maxFuel,
                        (float)Access.CookingStationGetFuel.Invoke(station, null), user, int.MaxValue);
                return false;
            }
            ShieldGenerator shield = sw.GetComponentInParent<ShieldGenerator>();
            if (shield != null && sw == shield.m_addFuelSwitch) return AddShieldFuel(shield, user, int.MaxValue);
            return false;
        }

        /// <summary>矿石：先放当前选中的矿石，放不进再放任意可炼的矿石。</summary>
        internal static bool AddOre(Smelter smelter, Humanoid user, int amount)
        {
            // If a selected ingredient yields nothing, a second pass with null accepts any
            // convertible ore; with nothing selected, the first pass already accepts any.
            string selected = PullUtil.SelectedIngredient(smelter);
            return AddOreMatching(smelter, user, amount, selected)
                   || (selected != null && AddOreMatching(smelter, user, amount, null));
        }

        private static bool AddOreMatching(Smelter smelter, Humanoid user, int amount, string onlyPrefab)
        {
            if (smelter.m_maxOre <= 0) return false;
            ZNetView nview = smelter.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return false;

            // Room is capacity minus queued ore: m_maxOre 10 with 7 queued gives 3, further capped
            // by amount.
            int room = Mathf.Min(amount, smelter.m_maxOre - (int)Access.SmelterGetQueueSize.Invoke(smelter, null));
            if (room <= 0) return false;

            // Conversions are tried in list order, and the method returns after the first one that
            // added anything, so one call loads a single ore type.
            foreach (Smelter.ItemConversion conversion in smelter.m_conversion)
            {
                ItemDrop from = conversion?.m_from;
                if (from?.m_itemData?.m_shared == null) continue;
                if (onlyPrefab != null && from.name != onlyPrefab) continue;

                string itemName = from.m_itemData.m_shared.m_name;
                int added = 0;
                for (int i = 0; i < room; i++)
                {
                    // Each item sends its own RPC with the prefab name and the cheated flag; the
                    // loop stops at the first item TakeOne cannot supply.
                    if (!TakeOne(smelter, from.name, itemName, user, out bool cheated)) break;
                    nview.InvokeRPC("RPC_AddOre", from.name, cheated);
                    added++;
                }
                if (added > 0)
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_added " + itemName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>灌燃料：一次灌到上限。</summary>
        internal static bool AddFuel(Component device, ItemDrop fuel, int maxFuel, float current,
            Humanoid user, int amount)
        {
            if (fuel?.m_itemData?.m_shared == null) return false;
            ZNetView nview = device.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return false;

            // Current fuel is rounded up, so fractional fuel counts as a full unit: maxFuel 10 and
            // current 6.3 give room 3.
            int room = Mathf.Min(amount, maxFuel - Mathf.CeilToInt(current));
            if (room <= 0) return false;

            string itemName = fuel.m_itemData.m_shared.m_name;
            int added = 0;
            for (int i = 0; i < room; i++)
            {
                if (!TakeOne(device, fuel.name, itemName, user, out _)) break;
                nview.InvokeRPC("RPC_AddFuel");
                added++;
            }
            if (added <= 0) return false;
            user.Message(MessageHud.MessageType.Center, "$msg_added " + itemName);
            return true;
        }

        /// <summary>投食：先煮随身带的，剩下的从容器里取。</summary>
        internal static bool AddFood(CookingStation station, Humanoid user, int amount)
        {
            // Food is refused while a finished item sits on the station, or while the fire is
            // unlit on a station that requires fire.
            if ((bool)Access.CookingStationHaveDoneItem.Invoke(station, null)
                || (station.m_requireFire && !(bool)Access.CookingStationIsFireLit.Invoke(station, null)))
                return false;

            string selected = PullUtil.SelectedIngredient(station);
            string devicePrefab = Utils.GetPrefabName(station.gameObject);
            int added = 0;

            // Each pass adds at most one item. The loop stops at amount, when no slot is free
            // (-1), when no source is left, when the station refuses the item, or when the slot
            // still reads free afterwards (another peer owns the station and fills it later).
            int slot;
            while (added < amount && (slot = (int)Access.CookingStationGetFreeSlot.Invoke(station, null)) != -1)
            {
                // A carried ingredient is preferred on every pass; containers are used only when
                // none is carried and PullUtil does not block pulling.
                ItemDrop.ItemData own = FindCookable(user.GetInventory(), station, selected);
                if (own != null)
                {
                    if (!(bool)Access.CookingStationOnUseItem.Invoke(station, new object[] { user, own })) break;
                    added++;
                }
                else if (PullUtil.ShouldPrevent() || !PullFood(station, devicePrefab, selected, user))
                {
                    break;
                }
                else
                {
                    added++;
                }
                if ((int)Access.CookingStationGetFreeSlot.Invoke(station, null) == slot) break;
            }
            return added > 0;
        }

        /// <summary>营火加柴：一次加满。</summary>
        internal static bool AddFireplaceFuel(Fireplace fireplace, Humanoid user, int amount)
        {
            ItemDrop fuel = fireplace.m_fuelItem;
            if (!fireplace.m_canRefill || fireplace.m_infiniteFuel || fireplace.m_maxFuel <= 0f
                || fuel?.m_itemData?.m_shared == null)
                return false;

            ZNetView nview = fireplace.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return false;
            // Ownership is claimed when the view has no owner, before the fuel level is read from
            // the ZDO.
            if (!nview.HasOwner()) nview.ClaimOwnership();

            // The float m_maxFuel is truncated and the stored fuel rounded up: max 10 with fuel
            // 3.2 leaves room 6.
            int room = Mathf.Min(amount,
                (int)fireplace.m_maxFuel - Mathf.CeilToInt(nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f)));
            if (room <= 0) return false;

            string itemName = fuel.m_itemData.m_shared.m_name;
            int added = 0;
            // Unlike the other adders, items are collected first and a single RPC then adds the
            // whole count as a float.
            for (int i = 0; i < room; i++)
            {
                if (!TakeOne(fireplace, fuel.name, itemName, user, out _)) break;
                added++;
            }
            if (added <= 0) return false;

            nview.InvokeRPC("RPC_AddFuelAmount", (float)added);
            user.Message(MessageHud.MessageType.Center, "$msg_fireadding " + itemName);
            return true;
        }

        /// <summary>护盾发生器：一把灌满。</summary>
        internal static bool AddShieldFuel(ShieldGenerator shield, Humanoid user, int amount)
        {
            ZNetView nview = shield.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return false;

            int room = Mathf.Min(amount,
                shield.m_maxFuel - Mathf.CeilToInt((float)Access.ShieldGeneratorGetFuel.Invoke(shield, null)));
            if (room <= 0) return false;

            // Fuel types are tried in order, and the first type that adds anything ends the call.
            foreach (ItemDrop from in shield.m_fuelItems)
            {
                if (from?.m_itemData?.m_shared == null) continue;
                string itemName = from.m_itemData.m_shared.m_name;
                int added = 0;
                for (int i = 0; i < room; i++)
                {
                    if (!TakeOne(shield, from.name, itemName, user, out _)) break;
                    nview.InvokeRPC("RPC_AddFuel");
                    added++;
                }
                if (added > 0)
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_added " + itemName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>拿 1 件：随身有就用随身的，否则从容器里拉。</summary>
        private static bool TakeOne(Component device, string itemPrefab, string itemName,
            Humanoid user, out bool cheated)
        {
            Inventory inventory = user.GetInventory();
            // The inventory is matched by shared display name, while containers also get the
            // prefab name; cheated can be true only for an item from the user's own inventory.
            ItemDrop.ItemData own = inventory.GetItem(itemName);
            cheated = own != null && own.m_cheated;
            if (own != null)
            {
                inventory.RemoveItem(own, 1);
                return true;
            }
            // When PullUtil says to prevent pulling, only carried items count.
            if (PullUtil.ShouldPrevent()) return false;

            return PullUtil.PullFromContainers(device, Utils.GetPrefabName(device.gameObject),
                       itemPrefab, itemName, 1) > 0;
        }

        /// <summary>玩家随身拿着的可煮食材。</summary>
        private static ItemDrop.ItemData FindCookable(Inventory inventory, CookingStation station, string only)
        {
            // Returns the first carried item matching a conversion in list order, limited to the
            // selected ingredient when one is given.
            foreach (CookingStation.ItemConversion conversion in station.m_conversion)
            {
                ItemDrop from = conversion?.m_from;
                if (from?.m_itemData?.m_shared == null) continue;
                if (only != null && from.name != only) continue;

                ItemDrop.ItemData item = inventory.GetItem(from.m_itemData.m_shared.m_name);
                if (item != null) return item;
            }
            return null;
        }

        /// <summary>往锅里投一份食材：从容器里拉一件，再用预制体的副本触发锅的加料。</summary>
        private static bool PullFood(CookingStation station, string devicePrefab, string only, Humanoid user)
        {
            foreach (CookingStation.ItemConversion conversion in station.m_conversion)
            {
                ItemDrop from = conversion?.m_from;
                if (from?.m_itemData?.m_shared == null) continue;
                if (only != null && from.name != only) continue;

                // A conversion is skipped if its prefab is missing from ObjectDB or no container
                // supplies it.
                GameObject prefab = ObjectDB.instance != null
                    ? ObjectDB.instance.GetItemPrefab(from.name) : null;
                ItemDrop prefabItem = prefab ? prefab.GetComponent<ItemDrop>() : null;
                if (prefabItem == null) continue;

                if (PullUtil.PullFromContainers(station, devicePrefab, from.name,
                        from.m_itemData.m_shared.m_name, 1) <= 0)
                    continue;

                // The pulled item is not in the user's inventory, so a clone of the prefab's item
                // data, with its drop prefab set, goes to the station's use-item method, whose
                // result is returned.
                ItemDrop.ItemData item = prefabItem.m_itemData.Clone();
                item.m_dropPrefab = prefab;
                return (bool)Access.CookingStationOnUseItem.Invoke(station, new object[] { user, item });
            }
            return false;
        }
    }
}
