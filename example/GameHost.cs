// 示例宿主：只做玩家带着本插件启动游戏时 BepInEx 与游戏做的那部分事——
// 配置目录、一个小世界（物品库、网络场景、本地玩家、Hud 与背包界面）、按 BepInEx 的方式加载插件、跑帧。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace SolviZo.Example
{
    public static class GameHost
    {
        public static readonly List<string> LogLines = new List<string>();
        public static BaseUnityPlugin Plugin;
        public static Player Player;

        // 配置目录：参数 > 环境变量 SOLVIZO_CONFIG > 临时目录
        public static string DefaultConfigPath() =>
            Environment.GetEnvironmentVariable("SOLVIZO_CONFIG") ?? Path.Combine(Path.GetTempPath(), "solvizo-config-" + Guid.NewGuid().ToString("N"));

        public static void Boot(string configPath)
        {
            Paths.ConfigPath = configPath;
            Directory.CreateDirectory(configPath);
            BepInEx.Logging.Logger.LogEvent += (_, e) => { lock (LogLines) LogLines.Add(e.ToString()); };

            // 游戏的部分：网络、物品库与网络场景、Hud、背包界面、本地玩家
            new GameObject("_NetworkManager").AddComponent<ZNet>();
            new ZRoutedRpc();
            var db = new GameObject("_ObjectDB");
            db.SetActive(false);
            var objectDB = db.AddComponent<ObjectDB>();
            objectDB.m_items.AddRange(new[]
            {
                Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50, 2f),
                Item("Stone", "$item_stone", ItemDrop.ItemData.ItemType.Material, 50, 2f),
                Item("CopperOre", "$item_copperore", ItemDrop.ItemData.ItemType.Material, 30, 10f),
                Item("Copper", "$item_copper", ItemDrop.ItemData.ItemType.Material, 30, 8f),
                Item("Coal", "$item_coal", ItemDrop.ItemData.ItemType.Material, 50, 2f),
                Item("RawMeat", "$item_boar_meat", ItemDrop.ItemData.ItemType.Material, 20, 1f),
                Item("CookedMeat", "$item_boar_meat_cooked", ItemDrop.ItemData.ItemType.Consumable, 20, 1f),
                Item("Club", "$item_club", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 2f),
            });
            var club = ScriptableObject.CreateInstance<Recipe>();
            club.name = "Recipe_Club";
            club.m_item = objectDB.m_items.Last().GetComponent<ItemDrop>();
            club.m_resources = new[] { new Piece.Requirement { m_resItem = objectDB.m_items[0].GetComponent<ItemDrop>(), m_amount = 5 } };
            objectDB.m_recipes.Add(club);
            db.SetActive(true);
            var sceneObject = new GameObject("_ZNetScene");
            sceneObject.SetActive(false);
            sceneObject.AddComponent<ZNetScene>().m_prefabs.AddRange(objectDB.m_items);
            sceneObject.SetActive(true);

            new GameObject("Hud").AddComponent<Hud>();
            new GameObject("Chat").AddComponent<Chat>();
            new GameObject("MessageHud").AddComponent<MessageHud>();
            new GameObject("TextInput").AddComponent<TextInput>();
            new GameObject("InventoryGui").AddComponent<InventoryGui>();
            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = Player;
        }

        // 物品预制体：不在场景里，不会醒来；实例化出的副本才是世界里的物品
        public static GameObject Item(string prefab, string name, ItemDrop.ItemData.ItemType type, int stack, float weight)
        {
            var go = GameObject.Prefab(prefab);
            go.AddComponent<ZNetView>();
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = name, m_itemType = type, m_maxStackSize = stack, m_weight = weight };
            drop.m_itemData.m_dropPrefab = go;
            return go;
        }

        // BepInEx 的部分：找标了 [BepInPlugin] 的类，挂到一个 GameObject 上（随即执行 Awake）
        public static BaseUnityPlugin LoadPlugin()
        {
            Type type = typeof(SolviZoPlugin).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            var manager = new GameObject("BepInEx_Manager");
            Plugin = (BaseUnityPlugin)manager.AddComponent(type);
            BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
            Chainloader.PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta, Instance = Plugin };
            return Plugin;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Frame();
                ThreadingHelper.RunQueuedInvokes();
            }
        }
    }
}
