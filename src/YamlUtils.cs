/*
 * Fills the named item groups in SolviZoPlugin.Groups from two sources. ReadYaml parses
 * configuration text into SolviZoPlugin.YamlData, and ParseGroups, which depends on that data
 * being set first, copies its "groups" section into Groups. CreatePredefinedGroups walks the
 * ObjectDB items and adds each one to a computed category and to "All". Classification uses food
 * values, item type and weapon skill, and for materials it uses smelter conversions and Cultivator
 * build pieces, so those results depend on ZNetScene and ObjectDB already being loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolviZo
{
    public static class YamlUtils
    {
        public static void ReadYaml(string yamlInput)
        {
            // Blank input installs an empty dictionary instead of keeping older data, so a later
            // ParseGroups finds no "groups" section and changes nothing.
            if (string.IsNullOrWhiteSpace(yamlInput))
            {
                SolviZoPlugin.YamlData = new Dictionary<string, Dictionary<string, List<string>>>();
                return;
            }

            SolviZoPlugin.YamlData = MiniYaml.Parse(yamlInput);
            SolviZoPlugin.Log.LogDebug("yaml 内容：\n" + yamlInput);
        }

        public static void ParseGroups()
        {
            if (!SolviZoPlugin.YamlData.TryGetValue("groups", out Dictionary<string, List<string>> groupsDict))
                return;

            foreach (KeyValuePair<string, List<string>> group in groupsDict)
            {
                // Assignment replaces any existing group of the same name wholesale, unlike
                // AddToGroup, which only adds; duplicate names in the list collapse into one set
                // entry.
                SolviZoPlugin.Groups[group.Key] = new HashSet<string>(group.Value);
            }
        }

        /// <summary>
        /// Creates the set on first use, and logs only when the name is new, so repeated runs over
        /// the same items add and log nothing more.
        /// </summary>
        private static void AddToGroup(string groupName, string prefabName)
        {
            if (!SolviZoPlugin.Groups.TryGetValue(groupName, out var group))
            {
                group = new HashSet<string>();
                SolviZoPlugin.Groups[groupName] = group;
            }
            if (group.Add(prefabName))
            {
                SolviZoPlugin.Log.LogDebug($"(预定义分组) 将 {prefabName} 加入 {groupName}");
            }
        }

        public static void CreatePredefinedGroups(ObjectDB db)
        {
            // apply item into correct group
            if (!db) { return; }

            foreach (var gameObject in db.m_items)
            {
                ItemDrop itemDrop = gameObject.GetComponentInChildren<ItemDrop>();
                if (!itemDrop || itemDrop.m_itemData is null || itemDrop.m_itemData.m_shared is null) { continue; }

                itemDrop.m_itemData.m_dropPrefab = itemDrop.gameObject;
                string prefabName = Utils.GetPrefabName(itemDrop.gameObject);

                string groupName = ClassifyItem(itemDrop);
                if (!string.IsNullOrEmpty(groupName))
                {
                    AddToGroup(groupName, prefabName);
                }
                // Every item that passed the null checks joins "All", even when ClassifyItem gave
                // no category.
                AddToGroup("All", prefabName);
            }
        }

        private static string ClassifyItem(ItemDrop drop)
        {
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            // The food checks run before the item type is looked at, so any item with a food value
            // is Food or Potion whatever its type: food 20 with stamina 15 gives Food, and food 20
            // with stamina exactly 0 gives Potion.
            if (shared.m_food > 0f && shared.m_foodStamina > 0f) { return "Food"; }
            if (shared.m_food > 0f && shared.m_foodStamina == 0f) { return "Potion"; }

            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Fish:
                    return "Fish";
                case ItemDrop.ItemData.ItemType.Torch:
                    return "Equipment";
                case ItemDrop.ItemData.ItemType.Trinket:
                    return "Trinkets";
                case ItemDrop.ItemData.ItemType.Trophie:
                    return IsBossTrophy(shared.m_name) ? "Boss Trophy" : "Trophy";
                case ItemDrop.ItemData.ItemType.Material:
                    return ClassifyMaterial(shared);
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return ClassifyWeapon(shared.m_skillType);
                default:
                    // Any other type returns null, which leaves the item only in "All".
                    return null;
            }
        }

        /// <summary>
        /// Maps the weapon's skill to a group name; skills not listed here return null, so such
        /// weapons join only "All".
        /// </summary>
        private static string ClassifyWeapon(Skills.SkillType skill)
        {
            switch (skill)
            {
                case Skills.SkillType.Swords:
                    return "Swords";
                case Skills.SkillType.Knives:
                    return "Knives";
                case Skills.SkillType.Clubs:
                    return "Clubs";
                case Skills.SkillType.Polearms:
                    return "Polearms";
                case Skills.SkillType.Spears:
                    return "Spears";
                case Skills.SkillType.Axes:
                    return "Axes";
                case Skills.SkillType.Bows:
                    return "Bows";
                case Skills.SkillType.Pickaxes:
                    return "Pickaxes";
                case Skills.SkillType.Crossbows:
                    return "Crossbows";
                default:
                    return null;
            }
        }

        private static string ClassifyMaterial(ItemDrop.ItemData.SharedData shared)
        {
            string itemName = shared.m_name;
            // The checks run in a fixed order: kiln inputs and elderbark give Woods, then smelter
            // or blast furnace outputs give Metals, then their inputs give Ores. An item that is
            // both an output and an input therefore counts as a metal.
            if (SmelterHandles("charcoal_kiln", itemName, asInput: true) || itemName == "$item_elderbark")
            {
                return "Woods";
            }
            if (SmelterHandles("smelter", itemName, asInput: false) || SmelterHandles("blastfurnace", itemName, asInput: false))
            {
                return "Metals";
            }
            if (SmelterHandles("smelter", itemName, asInput: true) || SmelterHandles("blastfurnace", itemName, asInput: true))
            {
                return "Ores";
            }

            return ClassifyPlantable(itemName);
        }

        /// <summary>
        /// asInput picks m_from or m_to from each conversion and compares by shared name token. It
        /// returns false when the scene, the prefab or its Smelter is missing, so before the scene
        /// loads every material falls through to the plantable check.
        /// </summary>
        private static bool SmelterHandles(string prefabName, string itemName, bool asInput)
        {
            ZNetScene instance = ZNetScene.instance;
            if (!instance) { return false; }
            GameObject prefab = instance.GetPrefab(prefabName);
            Smelter smelter = prefab ? prefab.GetComponent<Smelter>() : null;
            if (!smelter) { return false; }

            foreach (Smelter.ItemConversion conversion in smelter.m_conversion)
            {
                ItemDrop itemDrop = asInput ? conversion.m_from : conversion.m_to;
                if (!itemDrop || itemDrop.m_itemData is null || itemDrop.m_itemData.m_shared is null) { continue; }

                if (itemDrop.m_itemData.m_shared.m_name == itemName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for a Cultivator build piece whose single resource is this item; pieces that cost
        /// several resources are ignored.
        /// </summary>
        private static string ClassifyPlantable(string itemName)
        {
            GameObject cultivatorPrefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab("Cultivator") : null;
            ItemDrop cultivatorDrop = cultivatorPrefab ? cultivatorPrefab.GetComponent<ItemDrop>() : null;
            if (!cultivatorDrop || !cultivatorDrop.m_itemData.m_shared.m_buildPieces) { return null; }

            foreach (GameObject gameObject in cultivatorDrop.m_itemData.m_shared.m_buildPieces.m_pieces)
            {
                Piece piece = gameObject.GetComponent<Piece>();
                if (!piece) { continue; }
                if (piece.m_resources.Length != 1 || !piece.m_resources[0].m_resItem || piece.m_resources[0].m_resItem.m_itemData.m_shared.m_name != itemName) { continue; }

                Plant plant = gameObject.GetComponent<Plant>();
                // A matching piece with no Plant, or a Plant with no grown prefabs, counts as a
                // seed.
                if (!plant || plant.m_grownPrefabs.Length == 0) { return "Seeds"; }

                Pickable pickable = plant.m_grownPrefabs[0].GetComponent<Pickable>();
                // The first matching piece decides, and only the first grown prefab is checked: a
                // Pickable amount of 3 gives Crops, while 1 or no Pickable gives Seeds.
                return pickable && pickable.m_amount > 1 ? "Crops" : "Seeds";
            }
            return null;
        }

        private static bool IsBossTrophy(string itemName)
        {
            // Names are compared against the end of the item's name token only; the item type is
            // not checked here.
            string[] bossTrophies =
            {
                "eikthyr",
                "elder",
                "bonemass",
                "dragonqueen",
                "goblinking",
                "SeekerQueen",
            };
            foreach (string bossTrophy in bossTrophies)
            {
                // A case-insensitive suffix match, so "SeekerQueen" also matches the lowercase
                // token "$item_trophy_seekerqueen".
                if (itemName.EndsWith(bossTrophy, System.StringComparison.OrdinalIgnoreCase)) { return true; }
            }
            return false;
        }
    }
}
