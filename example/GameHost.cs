// 示例宿主：只做玩家带着本插件启动游戏时 BepInEx 与游戏做的那部分事——
// 配置目录、按 BepInEx 的方式加载插件，然后像进入世界那样搭一个小世界（物品库、网络场景、Hud、背包界面、聊天、本地玩家并让它出生）、跑帧。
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
    /// <summary>
    /// Static host state shared by Program's sequence: Boot first, then LoadPlugin, then
    /// StartWorld, then Frames. Plugin and Player stay null until their steps have run.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// Filled by the log listener that Boot installs; each write locks the list itself. Program
        /// prints the list after the frames have run.
        /// </summary>
        public static readonly List<string> LogLines = new List<string>();
        public static BaseUnityPlugin Plugin;
        public static Player Player;

        // 配置目录：参数 > 环境变量 SOLVIZO_CONFIG > 临时目录
        public static string DefaultConfigPath() =>
            Environment.GetEnvironmentVariable("SOLVIZO_CONFIG") ?? Path.Combine(Path.GetTempPath(), "solvizo-config-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Must run before LoadPlugin, so that a plugin's configuration files are created under the
        /// directory set here.
        /// </summary>
        public static void Boot(string configPath)
        {
            Paths.ConfigPath = configPath;
            // Does nothing if the directory already exists.
            Directory.CreateDirectory(configPath);
            BepInEx.Logging.Logger.LogEvent += (_, e) => { lock (LogLines) LogLines.Add(e.ToString()); };
        }

        // 游戏的部分（插件加载之后，进入世界时）：网络、物品库与网络场景、Hud、背包界面、聊天、本地玩家出生
        public static void StartWorld()
        {
            // The network manager, routed RPC and input objects are made before the item database
            // and the scene, which are built next.
            new GameObject("_NetworkManager").AddComponent<ZNet>();
            new ZRoutedRpc();
            new ZInput();
            var db = new GameObject("_ObjectDB");
            // The object starts inactive, so ObjectDB's Awake waits until all items and recipes
            // are in place. Reactivating it further down runs Awake on the full lists.
            db.SetActive(false);
            var objectDB = db.AddComponent<ObjectDB>();
            // Wood is added first and Club last. The recipe below relies on this order.
            objectDB.m_items.AddRange(new[]
            {
                Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50, 2f),
                Item("Stone", "$item_stone", ItemDrop.ItemData.ItemType.Material, 50, 2f),
                Item("CopperOre", "$item_copperore", ItemDrop.ItemData.ItemType.Material, 30, 10f),
                Item("Copper", "$item_copper", ItemDrop.ItemData.ItemType.Material, 30, 8f),
                Item("Coal", "$item_coal", ItemDrop.ItemData.ItemType.Material, 50, 2f),
                Item("TinOre", "$item_tinore", ItemDrop.ItemData.ItemType.Material, 30, 10f),
                Item("Tin", "$item_tin", ItemDrop.ItemData.ItemType.Material, 30, 8f),
                Item("Honey", "$item_honey", ItemDrop.ItemData.ItemType.Consumable, 50, 0.2f),
                Item("RawMeat", "$item_boar_meat", ItemDrop.ItemData.ItemType.Material, 20, 1f),
                Item("CookedMeat", "$item_boar_meat_cooked", ItemDrop.ItemData.ItemType.Consumable, 20, 1f),
                Item("Club", "$item_club", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 2f),
            });
            // Club from 5 Wood: Last() is Club and index 0 is Wood. Club is only last until the
            // arrow is added, so this line must stay here.
            objectDB.m_recipes.Add(Recipe(objectDB.m_items.Last(), 1, objectDB.m_items[0], 5));
            // 木箭：一份配方 8 木头出 20 支
            GameObject arrow = Item("ArrowWood", "$item_arrow_wood", ItemDrop.ItemData.ItemType.Ammo, 100, 0.1f);
            // Added to the item list before its recipe is made.
            objectDB.m_items.Add(arrow);
            objectDB.m_recipes.Add(Recipe(arrow, 20, objectDB.m_items[0], 8));
            // 鱼（本身也是物品，带鱼饵设置）、鱼饵、鱼肉，以及把一条鱼加工成鱼肉的配方
            GameObject bait = Item("FishingBait", "$item_fishingbait", ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
            // The fish is itself an item with a stack size of 1, and it also carries a Fish
            // component.
            GameObject fish = Item("Fish1", "$animal_fish1", ItemDrop.ItemData.ItemType.Fish, 1, 2f);
            Fish fishPart = fish.AddComponent<Fish>();
            fishPart.m_name = "$animal_fish1";
            // The bait setting refers to the bait's ItemDrop, so the bait must have been created
            // by Item first.
            fishPart.m_baits.Add(new Fish.BaitSetting { m_bait = bait.GetComponent<ItemDrop>() });
            GameObject fishRaw = Item("FishRaw", "$item_fish_raw", ItemDrop.ItemData.ItemType.Material, 20, 0.5f);
            objectDB.m_items.AddRange(new[] { bait, fish, fishRaw });
            // One fish gives two raw fish.
            Recipe fillet = Recipe(fishRaw, 2, fish, 1);
            fillet.m_requireOnlyOneIngredient = true;
            objectDB.m_recipes.Add(fillet);
            // 出行用的：矿石不能传送；符文与罗盘的克隆源、材料与祭品，燃核，冥火之光（装备时放出去雾光球）和它的配方
            objectDB.m_items.Find(i => i.name == "CopperOre").GetComponent<ItemDrop>().m_itemData.m_shared.m_teleportable = false;
            GameObject wisp = Item("Wisp", "$item_wisp", ItemDrop.ItemData.ItemType.Material, 50, 0.1f);
            GameObject demister = Item("Demister", "$item_demister", ItemDrop.ItemData.ItemType.Utility, 1, 0.5f);
            // The ball prefab has a Demister component, and that component's force field is a
            // ParticleSystemForceField on the same object.
            GameObject ball = GameObject.Prefab("demister_ball");
            ball.AddComponent<Demister>().m_forceField = ball.AddComponent<ParticleSystemForceField>();
            var mist = ScriptableObject.CreateInstance<SE_Demister>();
            mist.name = "Demister";
            mist.m_name = "$se_demister_name";
            mist.m_ballPrefab = ball;
            // The demister item carries the status effect that holds the ball prefab as its equip
            // effect.
            demister.GetComponent<ItemDrop>().m_itemData.m_shared.m_equipStatusEffect = mist;
            objectDB.m_items.AddRange(new[]
            {
                wisp, demister,
                Item("GreydwarfEye", "$item_greydwarfeye", ItemDrop.ItemData.ItemType.Material, 50, 0.2f),
                Item("StaffSpiritCaller", "$item_staffspiritcaller", ItemDrop.ItemData.ItemType.TwoHandedWeapon, 1, 3f),
                Item("Amber", "$item_amber", ItemDrop.ItemData.ItemType.Material, 20, 0.1f),
                Item("AmberPearl", "$item_amberpearl", ItemDrop.ItemData.ItemType.Material, 20, 0.1f),
                Item("Ruby", "$item_ruby", ItemDrop.ItemData.ItemType.Material, 20, 0.1f),
                Item("SurtlingCore", "$item_surtlingcore", ItemDrop.ItemData.ItemType.Material, 20, 1f),
            });
            // One demister costs 20 wisps.
            objectDB.m_recipes.Add(Recipe(demister, 1, wisp, 20));
            // Activating the object runs ObjectDB's Awake now that every item and recipe is
            // listed.
            db.SetActive(true);
            var sceneObject = new GameObject("_ZNetScene");
            // Kept inactive for the same reason as the item database: the scene gets every item
            // plus the workbench before it wakes.
            sceneObject.SetActive(false);
            sceneObject.AddComponent<ZNetScene>().m_prefabs.AddRange(objectDB.m_items);
            GameObject workbench = GameObject.Prefab("piece_workbench");
            workbench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
            sceneObject.GetComponent<ZNetScene>().m_prefabs.Add(workbench);
            sceneObject.SetActive(true);

            new GameObject("_GameMain").AddComponent<Game>();
            // The vendor location is registered at x 2000, z 2000.
            new GameObject("_ZoneSystem").AddComponent<ZoneSystem>()
                .RegisterLocation(new ZoneSystem.ZoneLocation { m_prefabName = "Vendor_BlackForest" }, new Vector3(2000f, 0f, 2000f), true);
            new GameObject("_Minimap").AddComponent<Minimap>();
            new GameObject("_EnvMan").AddComponent<EnvMan>();
            new GameObject("GamepadRumble").AddComponent<GamepadRumble>().m_globalSelectSfxVibration = GameObject.Prefab("sfx_gui_select");
            // 界面资源：UI 图集（面板、按钮、滚动条的精灵）与 litpanel 材质，都是空白的占位
            var uiAtlas = new UnityEngine.U2D.SpriteAtlas { name = "UIAtlas" };
            // Four 4×4 sprites, each pivoted at its centre, are named to match sprites that the UI
            // looks up by name.
            uiAtlas.Add(new[] { "woodpanel_settings", "button", "UISprite", "Background" }
                .Select(n => { Sprite s = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f)); s.name = n; return s; }).ToArray());
            // The material is not kept in a variable. It only has to exist among loaded objects,
            // so that a name lookup such as VanillaUi.FindByName can find it.
            new Material { name = "litpanel" };
            new GameObject("Hud").AddComponent<Hud>();
            var gui = new GameObject("GUI");
            gui.AddComponent<Canvas>();
            var chat = new GameObject("Chat");
            // Passing false keeps Chat's local layout when it is placed under the GUI canvas.
            chat.transform.SetParent(gui.transform, false);
            chat.AddComponent<Chat>();
            new GameObject("GameCamera").AddComponent<GameCamera>();
            new GameObject("MessageHud").AddComponent<MessageHud>();
            new GameObject("TextInput").AddComponent<TextInput>();
            new GameObject("InventoryGui").AddComponent<InventoryGui>();
            var playerObject = new GameObject("Player");
            // ZNetView, Skills and VisEquipment are added before Player, so they already exist
            // when Player's Awake runs.
            playerObject.AddComponent<ZNetView>();
            playerObject.AddComponent<Skills>();
            playerObject.AddComponent<VisEquipment>();
            Player = playerObject.AddComponent<Player>();
            // The local player is set before OnSpawned, for code that reads Player.m_localPlayer.
            Player.m_localPlayer = Player;
            Player.OnSpawned(false);
        }

        // 物品预制体：不在场景里，不会醒来；实例化出的副本才是世界里的物品（像游戏的掉落物那样带刚体）
        public static GameObject Item(string prefab, string name, ItemDrop.ItemData.ItemType type, int stack, float weight)
        {
            // Example: Item("Wood", "$item_wood", Material, 50, 2f) gives a prefab whose stacks
            // hold up to 50 and weigh 2 each.
            var go = GameObject.Prefab(prefab);
            go.AddComponent<ZNetView>();
            go.AddComponent<Rigidbody>();
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared = new ItemDrop.ItemData.SharedData { m_name = name, m_itemType = type, m_maxStackSize = stack, m_weight = weight };
            // The drop prefab points back to this same object, so a dropped copy is made from this
            // prefab.
            drop.m_itemData.m_dropPrefab = go;
            return go;
        }

        // 配方：用 amount 个材料做出 count 个物品
        private static Recipe Recipe(GameObject item, int count, GameObject material, int amount)
        {
            // Example: Recipe(arrow, 20, wood, 8) gives "Recipe_ArrowWood", which needs one
            // requirement of 8 wood and yields 20 arrows.
            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + item.name;
            recipe.m_item = item.GetComponent<ItemDrop>();
            recipe.m_amount = count;
            recipe.m_resources = new[] { new Piece.Requirement { m_resItem = material.GetComponent<ItemDrop>(), m_amount = amount } };
            return recipe;
        }

        // BepInEx 的部分：找标了 [BepInPlugin] 的类，挂到一个 GameObject 上（随即执行 Awake）
        public static BaseUnityPlugin LoadPlugin()
        {
            // Takes the first type in the plugin assembly that carries [BepInPlugin]. First throws
            // if no such type exists.
            Type type = typeof(SolviZoPlugin).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            var manager = new GameObject("BepInEx_Manager");
            // The manager object is active, so Awake runs inside AddComponent, before this line
            // returns.
            Plugin = (BaseUnityPlugin)manager.AddComponent(type);
            BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
            // Registers the plugin under its GUID, so lookups through Chainloader.PluginInfos find
            // it. A second load with the same GUID replaces the entry.
            Chainloader.PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta, Instance = Plugin };
            return Plugin;
        }

        // 装了 EpicLoot：按路径加载它的程序集（示例里由环境变量 SOLVIZO_EPICLOOT 指定），插件 Awake 之前或之后都行
        public static Assembly LoadEpicLoot(string path) => Assembly.LoadFrom(path);

        /// <summary>
        /// A count of zero or less runs no frames.
        /// </summary>
        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Frame();
                // Invokes queued during a frame run right after that frame, before the next one
                // starts.
                ThreadingHelper.RunQueuedInvokes();
            }
        }
    }
}
