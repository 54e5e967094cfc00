/*
 * Scales the demister ball's mist-clearing force field. The radius is the captured base range × (1
 * + (quality − 1) × PerLevel), times BoostMultiplier while a boost runs. UpdateLocal drives
 * everything: it patches the recipe once per ObjectDB through EnsureSetup, ends expired boosts,
 * handles the boost key, and finally writes the field's endRange. Boost state lives in _boostUntil
 * and _boostEffect, and the status effect shows the bar icon. The boost ends when the clock passes
 * _boostUntil or when the effect disappears from the player's SEMan.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace SolviZo
{
    // Widens the demister ball's mist-clearing radius: passively by item quality (the demister is
    // made upgradable), and temporarily by a key press that spends material.
    internal static class DemisterBoost
    {
        /// <summary>
        /// The raw name token compared against m_shared.m_name to recognise the demister in
        /// recipes, tooltips and the utility slot.
        /// </summary>
        private const string ItemName = "$item_demister";

        /// <summary>
        /// The entries are null until BindConfig runs, so BindConfig must be called before anything
        /// that reads Active.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<int> MaxQuality;
        internal static ConfigEntry<float> PerLevel;
        private static ConfigEntry<string> MaterialItem;
        internal static ConfigEntry<int> UpgradeCost;
        private static ConfigEntry<KeyboardShortcut> BoostKey;
        internal static ConfigEntry<int> BoostCost;
        internal static ConfigEntry<float> BoostSeconds;
        internal static ConfigEntry<float> BoostMultiplier;

        // Patch the recipe once per ObjectDB instance.
        private static ObjectDB _setupDb;
        internal static bool Active => SolviZoPlugin.ModEnabled.Value && Enabled.Value;

        /// <summary>
        /// Only a found material is cached. A failed lookup stays null and is retried on the next
        /// call, and WarnOnce keeps the log from repeating.
        /// </summary>
        private static ItemDrop _material;
        /// <summary>
        /// The field's endRange is captured from the first ball seen and never re-read, so every
        /// later radius is computed from this value.
        /// </summary>
        private static float _baseRange;
        private static bool _hasBaseRange;
        /// <summary>
        /// A nonzero value doubles as the "boost running" flag for the radius calculation.
        /// </summary>
        private static float _boostUntil; // Time.time the current short boost runs out; 0 = inactive
        private static StatusEffect _boostEffect; // the bar icon, alive while the SEMan has it
        /// <summary>
        /// Created once by Template and reused as the source each time a boost effect is added.
        /// </summary>
        private static StatusEffect _boostTemplate;

        /// <summary>
        /// Only the boost key is bound unsynced, so each player keeps their own key while the
        /// remaining values are bound synced.
        /// </summary>
        internal static void BindConfig(SolviZoPlugin plugin)
        {
            Enabled = plugin.BindSynced("41 - 冥火之光强化", "启用冥火之光强化", true, "放大冥火之光的去雾范围：被动部分跟着物品等级走（先把冥火之光改成可升级物品），另外可以按快捷键消耗材料，短时间再放大一段。关闭后与原版完全一致。（雾气是各端各自算的，多人游戏里只有装了本 mod 的客户端看得见范围变化。）");
            MaxQuality = plugin.BindSynced("41 - 冥火之光强化", "最高等级", 4, "冥火之光能升到几级。原版是 1 级（不可升级），改成 4 级后可以拿到能升级的制作站（工作台 / 铁砧 / 黑铁砧 / 咒文台等）升级，和升武器一样。改这一项要重进游戏。", new AcceptableValueRange<int>(1, 8));
            PerLevel = plugin.BindSynced("41 - 冥火之光强化", "每级范围加成", 0.5f, "每升 1 级，去雾半径在基础上多出来的比例。0.5 = 每级 +50%（升到 4 级是 2.5 倍半径）。注意雾粒子量按半径的平方涨，倍率拉太高、又在雾里待久了会掉帧。", new AcceptableValueRange<float>(0f, 2f));
            MaterialItem = plugin.BindSynced("41 - 冥火之光强化", "材料物品", "Wisp", "升级与短时强化消耗的材料，写物品预制体名（微光是 Wisp）。改这一项要重进游戏。");
            UpgradeCost = plugin.BindSynced("41 - 冥火之光强化", "每级升级消耗", 2, "升级时，每升 1 级消耗几个材料。改这一项要重进游戏。", new AcceptableValueRange<int>(1, 50));
            BoostKey = plugin.BindUnsynced("41 - 冥火之光强化", "强化快捷键", new KeyboardShortcut(KeyCode.G), "按下后消耗材料，在被动范围上再乘「强化倍率」，持续「强化时长」秒。");
            BoostCost = plugin.BindSynced("41 - 冥火之光强化", "强化消耗", 5, "按一次强化快捷键消耗几个材料。", new AcceptableValueRange<int>(1, 100));
            BoostSeconds = plugin.BindSynced("41 - 冥火之光强化", "强化时长（秒）", 60f, "一次短时强化持续多少秒。", new AcceptableValueRange<float>(5f, 600f));
            BoostMultiplier = plugin.BindSynced("41 - 冥火之光强化", "强化倍率", 1.5f, "短时强化期间，在被动范围上再乘的倍数。1.5 = 半径再放大一半。", new AcceptableValueRange<float>(1f, 5f));
        }

        /// <summary>
        /// The key is polled with IsKeyDown, so presses are only seen if this runs every frame.
        /// Without a local player, the boost state is dropped.
        /// </summary>
        internal static void UpdateLocal()
        {
            EnsureSetup();
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                _boostUntil = 0f;
                _boostEffect = null;
                return;
            }
            if (Active)
            {
                // Expiry by the clock removes the bar icon and tells the player. It is checked first,
                // because the icon's own countdown runs out in the same step.
                if (_boostUntil > 0f && Time.time >= _boostUntil)
                {
                    EndBoost(player);
                    player.Message(MessageHud.MessageType.Center, "冥火之光的强化结束了。");
                }
                // Covers the effect being removed some other way: the boost ends without the
                // expiry message.
                if (_boostUntil > 0f && _boostEffect != null && !IsBoostEffectAlive(player))
                {
                    _boostUntil = 0f;
                    _boostEffect = null;
                }
                if (KeyboardExtensions.IsKeyDown(BoostKey.Value))
                {
                    TryBoost(player);
                }
            }
            Demister demister = FindBall(player);
            if (demister == null)
            {
                return;
            }
            ParticleSystemForceField field = Access.DemisterMForceField.GetValue(demister) as ParticleSystemForceField;
            if (field == null)
            {
                return;
            }
            // The base is read before the first write, so it holds the field's unmodified range.
            if (!_hasBaseRange)
            {
                _baseRange = field.endRange;
                _hasBaseRange = true;
                SolviZoPlugin.Log.LogInfo("冥火之光强化：光球原始去雾半径 " + _baseRange + "。");
            }
            // With the feature off, the captured base radius is written back, which undoes any
            // earlier scaling.
            if (!Active)
            {
                field.endRange = _baseRange;
                return;
            }
            // Example: a base of 10, quality 4 and PerLevel 0.5 give 10 × (1 + 3 × 0.5) = 25; with
            // a 1.5 boost the radius is 37.5. With no demister item, QualityOf returns 1 and the
            // base is used unchanged.
            float range = _baseRange * (1f + (QualityOf(player) - 1) * PerLevel.Value);
            if (_boostUntil > 0f)
            {
                range *= BoostMultiplier.Value;
            }
            field.endRange = range;
        }

        private static void EnsureSetup()
        {
            // _setupDb is set before the MaxQuality check, so the same ObjectDB is not scanned
            // again even when no patch is needed.
            if (!Active || ObjectDB.instance == null || _setupDb == ObjectDB.instance)
            {
                return;
            }
            _setupDb = ObjectDB.instance;
            if (MaxQuality.Value <= 1)
            {
                return;
            }
            Recipe recipe = null;
            foreach (Recipe candidate in ObjectDB.instance.m_recipes)
            {
                if (candidate != null && candidate.m_item != null && candidate.m_item.m_itemData.m_shared.m_name == ItemName)
                {
                    recipe = candidate;
                    break;
                }
            }
            if (recipe == null)
            {
                WarnOnce("recipe", "冥火之光强化：ObjectDB 里没找到冥火之光的配方，没法把它改成可升级物品（短时强化不受影响）。");
                return;
            }
            PatchRecipe(recipe);
        }

        private static void PatchRecipe(Recipe recipe)
        {
            // If the recipe already has an upgrade resource, it is kept and only the max quality
            // changes. Otherwise the configured material is appended.
            recipe.m_item.m_itemData.m_shared.m_maxQuality = MaxQuality.Value;
            foreach (Piece.Requirement requirement in recipe.m_resources)
            {
                if (requirement != null && requirement.m_upgraderResource)
                {
                    SolviZoPlugin.Log.LogInfo("冥火之光强化：已改为最高 " + MaxQuality.Value + " 级，升级材料沿用配方里原有的「" + requirement.m_resItem.m_itemData.m_shared.m_name + "」。");
                    return;
                }
            }
            ItemDrop upgradeItem = Material();
            if (upgradeItem == null)
            {
                return;
            }
            Piece.Requirement[] grown = recipe.m_resources;
            // Array.Resize builds a new, longer array, and that array is assigned back to
            // m_resources once the entry has been filled in.
            System.Array.Resize(ref grown, grown.Length + 1);
            // Costs nothing to craft (m_amount 0), UpgradeCost per upgrade level, and is not
            // recovered.
            grown[grown.Length - 1] = new Piece.Requirement
            {
                m_resItem = upgradeItem,
                m_amount = 0,
                m_amountPerLevel = UpgradeCost.Value,
                m_upgraderResource = true,
                m_recover = false,
            };
            recipe.m_resources = grown;
            SolviZoPlugin.Log.LogInfo("冥火之光强化：已改为最高 " + MaxQuality.Value + " 级，升级材料「" + upgradeItem.m_itemData.m_shared.m_name + "」×" + UpgradeCost.Value + "/级。");
        }

        private static void TryBoost(Player player)
        {
            if (FindBall(player) == null)
            {
                player.Message(MessageHud.MessageType.Center, "戴上冥火之光才能强化去雾。");
                return;
            }
            ItemDrop material = Material();
            if (material == null)
            {
                return;
            }
            string materialName = material.m_itemData.m_shared.m_name; // CountItems/RemoveItem take the raw "$..." token here
            Inventory inventory = player.GetInventory();
            int cost = BoostCost.Value;
            // Checked before anything is removed, so a short inventory spends nothing.
            if (inventory.CountItems(materialName) < cost)
            {
                player.Message(MessageHud.MessageType.Center, "强化需要 " + cost + " 个" + Localization.instance.Localize(materialName) + "，背包里不够。");
                return;
            }
            inventory.RemoveItem(materialName, cost);
            // Pressing again while a boost runs restarts the timer from now rather than adding to
            // the time left, and charges the full cost again.
            _boostUntil = Time.time + BoostSeconds.Value;
            ShowBoostEffect(player, BoostSeconds.Value);
            player.Message(MessageHud.MessageType.Center, "冥火之光已强化：去雾范围 ×" + BoostMultiplier.Value.ToString("0.##") + "，持续 " + BoostSeconds.Value.ToString("0") + " 秒。");
        }

        private static void ShowBoostEffect(Player player, float seconds)
        {
            SEMan man = Access.CharacterMSeman.GetValue(player) as SEMan;
            if (man == null)
            {
                return;
            }
            // An existing effect gets its time-to-live reset in place instead of adding a second
            // icon.
            if (_boostEffect != null)
            {
                Access.StatusEffectMTtl.SetValue(_boostEffect, seconds);
                _boostEffect.ResetTime();
                return;
            }
            // The arguments are passed positionally to the reflected AddStatusEffect. The result
            // is kept only when an effect comes back.
            StatusEffect added = Access.SEManAddStatusEffect.Invoke(man, new object[] { Template(), false, 0, 0f, (short)-1 }) as StatusEffect;
            if (added == null)
            {
                return;
            }
            ItemDrop.ItemData item = FindItem(player);
            // The icon is taken from the demister item currently found; without one, the icon is
            // set to null.
            Access.StatusEffectMIcon.SetValue(added, item != null ? item.GetIcon() : null);
            Access.StatusEffectMTooltip.SetValue(added, "去雾范围 ×" + BoostMultiplier.Value.ToString("0.##"));
            Access.StatusEffectMTtl.SetValue(added, seconds);
            _boostEffect = added;
        }

        private static bool IsBoostEffectAlive(Player player)
        {
            SEMan man = Access.CharacterMSeman.GetValue(player) as SEMan;
            if (man == null)
            {
                return false;
            }
            List<StatusEffect> effects = Access.SEManGetStatusEffects.Invoke(man, null) as List<StatusEffect>;
            // Contains compares by reference, so only the exact instance added by ShowBoostEffect
            // counts as alive.
            return effects != null && effects.Contains(_boostEffect);
        }

        private static StatusEffect Template()
        {
            if (_boostTemplate == null)
            {
                _boostTemplate = ScriptableObject.CreateInstance<StatusEffect>();
                _boostTemplate.name = "VELNEVEX_DemisterBoost";
                Access.StatusEffectMName.SetValue(_boostTemplate, "冥火之光强化");
            }
            return _boostTemplate;
        }

        /// <summary>
        /// Clears the timer even when there is no effect to remove, so the radius stops being
        /// multiplied either way.
        /// </summary>
        private static void EndBoost(Player player)
        {
            _boostUntil = 0f;
            if (_boostEffect == null)
            {
                return;
            }
            SEMan man = Access.CharacterMSeman.GetValue(player) as SEMan;
            if (man != null)
            {
                Access.SEManRemoveStatusEffect.Invoke(man, new object[] { _boostEffect, false });
            }
            _boostEffect = null;
        }

        internal static void AppendTooltip(ItemDrop.ItemData item, ref string result)
        {
            // Nothing is added while the demister is not upgradable, that is, when MaxQuality is 1
            // or below.
            if (!Active || MaxQuality.Value <= 1 || item == null || item.m_shared.m_name != ItemName)
            {
                return;
            }
            // Example: quality 3 with PerLevel 0.5 gives 1 + 2 × 0.5 = 2, shown as "×2" with
            // "+50%" per level.
            float factor = 1f + (item.m_quality - 1) * PerLevel.Value;
            result += "\n去雾半径 <color=orange>×" + factor.ToString("0.##") + "</color>（每级 <color=orange>+" + (PerLevel.Value * 100f).ToString("0.#") + "%</color>）";
        }

        private static int QualityOf(Player player)
        {
            ItemDrop.ItemData item = FindItem(player);
            return item == null ? 1 : item.m_quality;
        }

        private static ItemDrop.ItemData FindItem(Player player)
        {
            Inventory inventory = player.GetInventory();
            if (inventory == null)
            {
                return null;
            }
            // The dedicated demister slot is checked first. The utility item is used only when its
            // name matches the demister.
            if (SlotLayout.EquipActive)
            {
                ItemDrop.ItemData dedicated = SlotLayout.ItemInSlot(inventory, SlotLayout.DemisterSlot);
                if (dedicated != null)
                {
                    return dedicated;
                }
            }
            ItemDrop.ItemData utility = (ItemDrop.ItemData)Access.HumanoidUtilityItem.GetValue(player);
            if (utility == null || utility.m_shared.m_name != ItemName)
            {
                return null;
            }
            return utility;
        }

        private static Demister FindBall(Player player)
        {
            SEMan man = Access.CharacterMSeman.GetValue(player) as SEMan;
            if (man == null)
            {
                return null;
            }
            foreach (StatusEffect effect in Access.SEManGetStatusEffects.Invoke(man, null) as List<StatusEffect>)
            {
                // The first demister status effect found decides the result; the ball component is
                // searched among the spawned ball's children.
                if (effect is SE_Demister demisterEffect)
                {
                    GameObject ball = Access.SEDemisterBallInstance.GetValue(demisterEffect) as GameObject;
                    return ball != null ? ball.GetComponentInChildren<Demister>() : null;
                }
            }
            return null;
        }

        private static ItemDrop Material()
        {
            if (_material != null)
            {
                return _material;
            }
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(MaterialItem.Value) : null;
            _material = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (_material == null)
            {
                WarnOnce("material:" + MaterialItem.Value, "冥火之光强化：找不到材料物品「" + MaterialItem.Value + "」，升级材料没补上，短时强化也用不了。");
            }
            return _material;
        }

        /// <summary>
        /// Keys for a missing material include its configured name, so a different misspelled name
        /// is warned about again.
        /// </summary>
        private static readonly HashSet<string> WarnedKeys = new HashSet<string>();

        private static void WarnOnce(string key, string message)
        {
            if (WarnedKeys.Add(key))
            {
                SolviZoPlugin.Log.LogWarning(message);
            }
        }
    }
}
