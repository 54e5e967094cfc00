/*
 * Hooks into the EpicLoot mod purely through reflection. ApplyWhenLoaded tries at once and
 * otherwise listens for assembly loads until all three parts succeed. The first part registers
 * count and remove callbacks so EpicLoot can take materials from nearby containers. The second
 * appends enchanted items in dedicated slots to EpicLoot's equipment list. The third marks
 * EpicLoot list entries with ◆ for equipment-slot items or ● for quick-slot items. EpicLootRecycle
 * separately reads a magic item's augment costs as a material list. Each part keeps its own done
 * flag, so repeated attempts do not patch twice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo.Patches
{
    internal static class EpicLootCompatPatch
    {
        /// <summary>
        /// These reflection handles are filled by ApplySetItemPatch and read by SetItemPostfix.
        /// </summary>
        private static FieldInfo _itemField;
        private static MethodInfo _getItemMethod;
        private static FieldInfo _itemNameField;
        private static bool _patched;

        /// <summary>
        /// The marker child is found by this name, so each list element gets at most one marker.
        /// </summary>
        private const string MarkerName = "VELNEVEX_EquipMark";

        internal static void ApplyWhenLoaded()
        {
            if (TryApply(SolviZoPlugin.Harmony))
                return;
            // If EpicLoot is not ready yet, later assembly loads get another chance.
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
        }

        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Assembly loads that carry neither EpicLoot type are ignored.
            if (!IsEpicLootPart(args.LoadedAssembly))
                return;
            // The handler stays subscribed while any part still fails, so a later EpicLoot
            // assembly triggers another attempt.
            if (TryApply(SolviZoPlugin.Harmony))
                AppDomain.CurrentDomain.AssemblyLoad -= OnAssemblyLoad;
        }

        private static bool TryApply(Harmony harmony)
        {
            if (harmony == null || !IsEpicLootLoaded())
                return false;
            // All three parts run on every attempt rather than short-circuiting, so each one can
            // succeed on its own. Parts that are already done return true early.
            bool apiOk = EpicLootInventoryProvider.TryRegister();
            bool toolOk = EpicLootToolSlotProvider.TryApply(harmony);
            bool setItemOk = ApplySetItemPatch(harmony);
            return setItemOk && apiOk && toolOk;
        }

        private static bool IsEpicLootPart(System.Reflection.Assembly assembly)
        {
            return assembly.GetType("EpicLoot.API") != null
                || assembly.GetType("EpicLoot_UnityLib.InventoryManagement") != null;
        }

        private static bool IsEpicLootLoaded()
        {
            return FindType("EpicLoot.API") != null
                || FindType("EpicLoot_UnityLib.InventoryManagement") != null;
        }

        /// <summary>
        /// Scans every loaded assembly and returns the first type with that full name, or null if
        /// none has it.
        /// </summary>
        internal static Type FindType(string fullName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            return null;
        }

        private static bool ApplySetItemPatch(Harmony harmony)
        {
            if (_patched)
                return true;
            Type listType = FindType("EpicLoot_UnityLib.MultiSelectItemListElement");
            Type elementType = FindType("EpicLoot_UnityLib.IListElement");
            if (listType == null || elementType == null)
                return false;

            MethodInfo setItem = listType.GetMethod("SetItem", new Type[] { elementType });
            _itemField = listType.GetField("_item", BindingFlags.NonPublic | BindingFlags.Instance);
            _itemNameField = listType.GetField("ItemName", BindingFlags.Public | BindingFlags.Instance);
            _getItemMethod = elementType.GetMethod("GetItem");
            // _patched is set before the member check, so missing members count as handled and are
            // not retried. The list then simply shows no markers.
            _patched = true;
            if (setItem == null || _itemField == null || _itemNameField == null || _getItemMethod == null)
                return true;

            harmony.Patch(setItem, postfix: new HarmonyMethod(
                typeof(EpicLootCompatPatch).GetMethod("SetItemPostfix", BindingFlags.NonPublic | BindingFlags.Static)));
            return true;
        }

        private static void SetItemPostfix(object __instance)
        {
            // Any exception is dropped so a failure here does not spread into EpicLoot's SetItem.
            try
            {
                object element = _itemField.GetValue(__instance);
                // A null symbol hides the marker.
                string symbol = null;
                if (element != null)
                {
                    ItemDrop.ItemData data = _getItemMethod.Invoke(element, null) as ItemDrop.ItemData;
                    if (data != null)
                        symbol = EquipSlotSymbol(data);
                }
                UpdateOrCreateMarker((Component)__instance, symbol);
            }
            catch
            {
            }
        }

        private static void UpdateOrCreateMarker(Component instance, string symbol)
        {
            RectTransform root = instance.transform as RectTransform;
            if (root == null)
                return;
            RectTransform marker = root.Find(MarkerName) as RectTransform;
            if (marker == null)
            {
                // No marker object is created when there is nothing to show.
                if (symbol == null)
                    return;
                GameObject go = new GameObject(MarkerName, typeof(RectTransform), typeof(Text));
                go.transform.SetParent(root, false);
                // ignoreLayout keeps the list's layout group from moving the marker. It is
                // anchored middle-right, 6 units in from the edge, at 39×39.
                go.AddComponent<LayoutElement>().ignoreLayout = true;
                marker = go.GetComponent<RectTransform>();
                marker.anchorMin = new Vector2(1f, 0.5f);
                marker.anchorMax = new Vector2(1f, 0.5f);
                marker.pivot = new Vector2(1f, 0.5f);
                marker.anchoredPosition = new Vector2(-6f, 0f);
                marker.sizeDelta = new Vector2(39f, 39f);

                Text markerText = go.GetComponent<Text>();
                // Uses the element's name-text font when there is one, and falls back to Unity's
                // built-in fonts otherwise.
                Text nameText = _itemNameField.GetValue(instance) as Text;
                if (nameText != null)
                    markerText.font = nameText.font;
                if (markerText.font == null)
                {
                    Font fallback = Resources.GetBuiltinResource<Font>("Arial.ttf");
                    if (fallback == null)
                        fallback = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                    if (fallback != null)
                        markerText.font = fallback;
                }
                markerText.raycastTarget = false;
                markerText.alignment = TextAnchor.MiddleCenter;
                markerText.horizontalOverflow = HorizontalWrapMode.Overflow;
                markerText.verticalOverflow = VerticalWrapMode.Overflow;
                // The font size is 70% of the marker height: 39 × 0.7 = 27.3, which rounds to 27.
                markerText.fontSize = Mathf.RoundToInt(marker.sizeDelta.y * 0.7f);
            }

            Text text = marker.GetComponent<Text>();
            // A reused marker is hidden rather than destroyed when there is no symbol.
            marker.gameObject.SetActive(symbol != null);
            if (symbol == null)
                return;
            text.text = symbol;
            // ◆ (equipment slot) is drawn gold and anything else, which is ●, cyan.
            text.color = symbol == "◆"
                ? new Color(1f, 0.84f, 0f, 1f)
                : new Color(0.35f, 1f, 1f, 1f);
        }

        private static string EquipSlotSymbol(ItemDrop.ItemData item)
        {
            // Only the local player's inventory is checked, by grid position. The equipment slot
            // is tested first, so a position that matches both shows ◆.
            Inventory inventory = Player.m_localPlayer?.GetInventory();
            if (inventory == null)
                return null;
            int unused;
            if (SlotLayout.TryEquipmentSlot(inventory, item.m_gridPos, out unused))
                return "◆";
            if (SlotLayout.TryQuickSlot(inventory, item.m_gridPos, out unused))
                return "●";
            return null;
        }
    }

    internal static class EpicLootInventoryProvider
    {
        private const string ProviderId = "lanbefen_SolviZo";

        /// <summary>
        /// Maps an item's shared name to its prefab name. An empty string marks a name that was
        /// looked up and not found, so the search is not repeated.
        /// </summary>
        private static readonly Dictionary<string, string> PrefabByItemName = new Dictionary<string, string>();

        private static bool _registered;
        private static bool _loggedMissingApi;

        internal static bool TryRegister()
        {
            if (_registered)
                return true;

            // The method must match exactly: public static with these five parameter types.
            // Otherwise registration is skipped.
            MethodInfo registerMethod = EpicLootCompatPatch.FindType("EpicLoot.API")
                ?.GetMethod(
                    "RegisterInventoryProvider",
                    BindingFlags.Public | BindingFlags.Static,
                    null,
                    new Type[]
                    {
                        typeof(string),
                        typeof(Func<List<ItemDrop.ItemData>>),
                        typeof(Func<string, int>),
                        typeof(Func<string, int, int>),
                        typeof(Func<ItemDrop.ItemData, int, int>)
                    },
                    null);
            if (registerMethod == null)
            {
                // The missing-API message is logged only once across retries.
                if (!_loggedMissingApi)
                {
                    _loggedMissingApi = true;
                    SolviZoPlugin.Log.LogDebug(
                        "EpicLoot：未找到 API.RegisterInventoryProvider，附魔台等界面暂时用不到箱子里的材料");
                }
                return false;
            }

            // Only the count and remove callbacks are supplied; the first and fifth are passed as
            // null.
            object accepted = registerMethod.Invoke(null, new object[]
            {
                ProviderId,
                (Func<List<ItemDrop.ItemData>>)null,
                (Func<string, int>)CountItem,
                (Func<string, int, int>)RemoveItem,
                (Func<ItemDrop.ItemData, int, int>)null
            });
            // Registration counts as done even if EpicLoot rejected it, so a rejected provider is
            // not retried. The log line only reports which outcome happened.
            _registered = true;
            SolviZoPlugin.Log.LogDebug(
                "EpicLoot：附魔台材料来源扩展注册" + ((accepted is bool ok && ok) ? "成功" : "被拒绝（同名 provider 已存在）"));
            return true;
        }

        /// <summary>
        /// Adds up the amount across containers within PullRange that allow pulling this prefab.
        /// Each box's count passes through Boxes.ApplyLeaveOne. The result is 0 with no player, an
        /// unknown item name, or while PullUtil.ShouldPrevent is true.
        /// </summary>
        private static int CountItem(string itemName)
        {
            Player player = Player.m_localPlayer;
            string prefab = PrefabName(itemName);
            int total = 0;
            if (player != null && prefab != null && !PullUtil.ShouldPrevent())
            {
                foreach (IContainer box in Boxes.GetNearby(player, SolviZoPlugin.PullRange.Value))
                {
                    if (box == null || !Boxes.CanItemBePulled(box.GetPrefabName(), prefab))
                        continue;
                    total += Boxes.ApplyLeaveOne(box.ItemCount(itemName));
                }
            }
            return total;
        }

        private static int RemoveItem(string itemName, int amount)
        {
            Player player = Player.m_localPlayer;
            string prefab = PrefabName(itemName);
            if (player == null || prefab == null || amount <= 0 || PullUtil.ShouldPrevent())
                return 0;
            int total = 0;
            foreach (IContainer box in Boxes.GetNearby(player, SolviZoPlugin.PullRange.Value))
            {
                if (box == null || !Boxes.CanItemBePulled(box.GetPrefabName(), prefab))
                    continue;
                // Each box is asked only for the amount still missing. For example, with amount
                // 10, if the first box gives 6, the next is asked for 4. The loop stops once the
                // total is reached.
                total += box.TakeItem(itemName, amount - total);
                if (total >= amount)
                    break;
            }
            return total;
        }

        private static string PrefabName(string itemName)
        {
            string cached;
            if (PrefabByItemName.TryGetValue(itemName, out cached))
                return cached.Length == 0 ? null : cached;
            string found = null;
            ObjectDB db = ObjectDB.instance;
            // A linear search of ObjectDB items for the first one whose shared name matches.
            if (db != null && db.m_items != null)
            {
                foreach (GameObject go in db.m_items)
                {
                    ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
                    if (drop?.m_itemData?.m_shared != null && drop.m_itemData.m_shared.m_name == itemName)
                    {
                        found = Utils.GetPrefabName(go);
                        break;
                    }
                }
            }
            // Misses are cached as well, including lookups made while ObjectDB was unavailable.
            PrefabByItemName[itemName] = found ?? string.Empty;
            return found;
        }
    }

    internal static class EpicLootToolSlotProvider
    {
        /// <summary>
        /// Holds the magic items found in dedicated slots at the last rebuild.
        /// </summary>
        private static readonly List<ItemDrop.ItemData> Cached = new List<ItemDrop.ItemData>(3);
        /// <summary>
        /// Computed once from SlotLayout when the type initializes. The two arrays below have one
        /// entry per dedicated slot.
        /// </summary>
        private static readonly int[] DedicatedSlots = DedicatedSlotIndices();
        /// <summary>
        /// The items seen in each dedicated slot at the last rebuild, compared by reference.
        /// </summary>
        private static readonly ItemDrop.ItemData[] _lastInSlot = new ItemDrop.ItemData[DedicatedSlots.Length];
        /// <summary>
        /// Scratch storage for the items in each slot on the current call.
        /// </summary>
        private static readonly ItemDrop.ItemData[] _current = new ItemDrop.ItemData[DedicatedSlots.Length];
        private static bool _patched;
        private static MethodInfo _getMagicItem;

        private static int[] DedicatedSlotIndices()
        {
            var indices = new List<int>(3);
            for (int i = 0; i < SlotLayout.EquipSlotCount; i++)
            {
                if (SlotLayout.IsDedicatedSlot(i))
                    indices.Add(i);
            }
            return indices.ToArray();
        }

        internal static bool TryApply(Harmony harmony)
        {
            if (_patched)
                return true;
            if (harmony == null)
                return false;

            Type playerExtensionsType = EpicLootCompatPatch.FindType("EpicLoot.PlayerExtensions");
            if (playerExtensionsType == null)
                return false;
            MethodInfo getEquipment = playerExtensionsType.GetMethod(
                "GetEquipment", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Player) }, null);
            if (getEquipment == null)
            {
                // A missing method is treated as done and returns true, so the overall apply does
                // not keep retrying for it.
                _patched = true;
                SolviZoPlugin.Log.LogDebug("EpicLoot：未找到 PlayerExtensions.GetEquipment，专属槽附魔兼容未启用");
                return true;
            }

            _getMagicItem = EpicLootCompatPatch.FindType("EpicLoot.ItemDataExtensions")?.GetMethod(
                "GetMagicItem", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(ItemDrop.ItemData) }, null);
            if (_getMagicItem == null)
            {
                _patched = true;
                SolviZoPlugin.Log.LogDebug("EpicLoot：未找到 ItemDataExtensions.GetMagicItem，专属槽附魔兼容未启用");
                return true;
            }

            // Runs last among GetEquipment postfixes, so these items are added after the others
            // have run.
            harmony.Patch(getEquipment, postfix: new HarmonyMethod(
                typeof(EpicLootToolSlotProvider).GetMethod(
                    "GetEquipmentPostfix", BindingFlags.NonPublic | BindingFlags.Static))
            {
                priority = Priority.Last
            });
            _patched = true;
            SolviZoPlugin.Log.LogDebug("EpicLoot：许愿骨/祛雾灯专属槽的附魔兼容已启用");
            return true;
        }

        private static void GetEquipmentPostfix(Player player, ref List<ItemDrop.ItemData> __result)
        {
            try
            {
                // Acts only for the local player, with the option on and dedicated slots active.
                if (player == null || !SolviZoPlugin.EpicLootToolEnchant.Value || !SlotLayout.EquipActive || __result == null)
                    return;
                if (player != Player.m_localPlayer)
                    return;
                Inventory inventory = player.GetInventory();
                if (inventory == null)
                    return;

                // If every slot holds the same item reference as before, the cached list is reused
                // and the reflective IsMagic calls are skipped.
                bool sameAsCached = true;
                for (int i = 0; i < DedicatedSlots.Length; i++)
                {
                    ItemDrop.ItemData item = SlotLayout.ItemInSlot(inventory, DedicatedSlots[i]);
                    _current[i] = item;
                    if (item != _lastInSlot[i])
                        sameAsCached = false;
                }
                if (sameAsCached)
                {
                    for (int i = 0; i < Cached.Count; i++)
                    {
                        ItemDrop.ItemData item = Cached[i];
                        // The Contains check stops an item from being added twice when the result
                        // already lists it.
                        if (item != null && !__result.Contains(item))
                            __result.Add(item);
                    }
                    return;
                }

                // Something changed, so the snapshot and the magic-item cache are rebuilt
                // together.
                Cached.Clear();
                for (int i = 0; i < _current.Length; i++)
                {
                    ItemDrop.ItemData item = _current[i];
                    _lastInSlot[i] = item;
                    if (item != null && IsMagic(item))
                        Cached.Add(item);
                }
                for (int i = 0; i < Cached.Count; i++)
                {
                    ItemDrop.ItemData item = Cached[i];
                    if (!__result.Contains(item))
                        __result.Add(item);
                }
            }
            catch
            {
            }
        }

        private static bool IsMagic(ItemDrop.ItemData item)
        {
            // An item counts as magic exactly when GetMagicItem returns a non-null value.
            return _getMagicItem.Invoke(null, new object[] { item }) != null;
        }

        /// <summary>
        /// Forces a rebuild on the next GetEquipment call. The exception is when all dedicated
        /// slots are empty, because the cleared cache already matches that state.
        /// </summary>
        internal static void ResetCache()
        {
            Cached.Clear();
            for (int i = 0; i < _lastInSlot.Length; i++)
                _lastInSlot[i] = null;
        }
    }

    internal static class EpicLootRecycle
    {
        /// <summary>
        /// For each augmented effect index, calls GetAugmentCosts(item, index) and reads Key as an
        /// ItemDrop and Value as an int from each pair. Pairs with no material or an amount of 0 or
        /// less are skipped. The same material from different indices appears as separate entries.
        /// The result is null when the item is not magic, the method is missing, nothing qualifies,
        /// or any exception occurs.
        /// </summary>
        internal static List<KeyValuePair<GameObject, int>> AugmentMaterials(ItemDrop.ItemData item)
        {
            try
            {
                MethodInfo getCosts = AugmentCostsMethod();
                object magic = MagicItemOf(item);
                if (getCosts == null || magic == null)
                    return null;

                List<KeyValuePair<GameObject, int>> result = null;
                foreach (int index in AugmentedIndices(magic))
                {
                    foreach (object pair in (System.Collections.IEnumerable)getCosts.Invoke(null, new object[] { item, index }))
                    {
                        Type pairType = pair.GetType();
                        ItemDrop material = pairType.GetProperty("Key")?.GetValue(pair) as ItemDrop;
                        if (material == null)
                            continue;
                        object cost = pairType.GetProperty("Value")?.GetValue(pair);
                        int amount = cost is int ? (int)cost : 0;
                        if (amount <= 0)
                            continue;
                        if (result == null)
                            result = new List<KeyValuePair<GameObject, int>>();
                        result.Add(new KeyValuePair<GameObject, int>(material.gameObject, amount));
                    }
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        private static object MagicItemOf(ItemDrop.ItemData item)
        {
            // The extension method is looked up again on every call.
            MethodInfo extension = EpicLootCompatPatch.FindType("EpicLoot.ItemDataExtensions")?.GetMethod(
                "GetMagicItem", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(ItemDrop.ItemData) }, null);
            return extension?.Invoke(null, new object[] { item });
        }

        private static MethodInfo AugmentCostsMethod()
        {
            return EpicLootCompatPatch.FindType("EpicLoot.Crafting.AugmentHelper")?.GetMethod(
                "GetAugmentCosts", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(ItemDrop.ItemData), typeof(int) }, null);
        }

        /// <summary>
        /// Merges the single index field with the index list, drops negatives and skips repeats.
        /// For example, AugmentedEffectIndex 2 and AugmentedEffectIndices [2, -1, 0] give [2, 0].
        /// </summary>
        private static List<int> AugmentedIndices(object magic)
        {
            var indices = new List<int>();
            Type type = magic.GetType();
            object single = type.GetField("AugmentedEffectIndex")?.GetValue(magic);
            if (single is int)
            {
                int index = (int)single;
                if (index >= 0)
                    indices.Add(index);
            }
            if (type.GetField("AugmentedEffectIndices")?.GetValue(magic) is System.Collections.IEnumerable list)
            {
                foreach (object entry in list)
                {
                    if (!(entry is int))
                        continue;
                    int index = (int)entry;
                    if (index >= 0 && !indices.Contains(index))
                        indices.Add(index);
                }
            }
            return indices;
        }
    }
}
