/*
 * Adds optional fishing changes driven by synced config: random fish size, catch data on the item,
 * volume-scaled weight, value and fillet yield, a longer hook window, and a richer catch message.
 * The owner of a fish's ZNetView rolls its size into the ZDO, SyncSizes reapplies it to loaded
 * fish, and MarkCatch copies it with the fisher's name into the caught item's m_customData.
 * Weight, value, tooltip text, fillet output and the chat link read only that custom data. A size
 * of 1 is the neutral value everywhere, and an item counts as a catch once it carries either key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace SolviZo
{
    /// <summary>
    /// 钓鱼强化——让原版钓鱼更顺手。
    ///
    /// 作用（启用后）：
    /// 1. 鱼咬钩时随机放大模型（1–最大倍率），尺寸存在 ZDO 里；钓上来后写进物品的
    ///    m_customData，重量与售价按尺寸³（体积）折算。
    /// 2. 物品说明里补上钓鱼者、尺寸、实际重量与价值；大鱼加工时多出鱼肉。
    /// 3. 钓获提示补上品质星级、尺寸、额外掉落与首次钓获，
    ///    可再发一次到聊天框，并附带可悬停的鱼名链接。
    /// 4. 拉长「咬钩后按右键」的窗口，倍率在 config 里暴露。
    /// </summary>
    internal static class FishingBoost
    {
        /// <summary>
        /// SizeKey and SizeDataKey hold the same string, so the ZDO key and the item custom data
        /// key match; SizeDataKey is the one exposed to other classes.
        /// </summary>
        private const string SizeKey = "VELNEVEX_FishSize";

        internal const string SizeDataKey = "VELNEVEX_FishSize";
        internal const string FisherDataKey = "VELNEVEX_Fisher";

        /// <summary>
        /// Neutral size: the default for missing data, and the threshold every enlarged-fish test
        /// checks with a strict greater-than.
        /// </summary>
        private const float NoSize = 1f;

        // 原版咬钩后按右键的窗口
        private const float VanillaHookWindow = 0.5f;

        // 远处加载进来的鱼的尺寸，半秒同步一次
        private const float SizeSyncInterval = 0.5f;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> NotifyEnabled;
        internal static ConfigEntry<bool> ChatNotifyEnabled;
        internal static ConfigEntry<bool> ChatItemLink;
        internal static ConfigEntry<bool> BigFishEnabled;
        internal static ConfigEntry<bool> FishStackOne;
        internal static ConfigEntry<bool> FishFilletBonus;
        internal static ConfigEntry<bool> HookEnabled;
        internal static ConfigEntry<float> MaxSizeMultiplier;
        internal static ConfigEntry<float> HookChanceMultiplier;
        internal static ConfigEntry<float> HookWindowMultiplier;

        /// <summary>
        /// Next Time.time at which SyncSizes may run.
        /// </summary>
        private static float _nextSizeSync;
        // ---------- 开关闸门 ----------

        internal static bool HookBoost => SolviZoPlugin.ModEnabled.Value && Enabled.Value && HookEnabled.Value;
        /// <summary>
        /// Item rules need the mod and this feature on. Hook boost also needs its own toggle, and
        /// chat hover also needs the chat-link option.
        /// </summary>
        internal static bool FishItemRules => SolviZoPlugin.ModEnabled.Value && Enabled.Value;
        internal static bool ChatHoverReady => FishItemRules && ChatItemLink.Value;

        internal static void BindConfig(SolviZoPlugin plugin)
        {
            const string section = "36 - 钓鱼强化";

            // The value ranges clamp the multipliers: max size stays within 1–2, and the hook
            // multipliers stay within 1–5.
            Enabled = plugin.BindSynced(section, "启用钓鱼强化", true,
                "让原版钓鱼更顺手：钓到会播报、鱼更大、咬钩更容易。关闭后与原版完全一致。");
            NotifyEnabled = plugin.BindSynced(section, "启用渔获播报强化", true,
                "钓到时提示品质星级、是否首次钓到、额外掉落几样。");
            ChatNotifyEnabled = plugin.BindSynced(section, "播报发送到聊天框", true,
                "把播报那句再发一次到聊天框，附近玩家也能看到。");
            ChatItemLink = plugin.BindSynced(section, "聊天框物品悬停", true,
                "聊天框里带可悬停的鱼名，鼠标扫过弹出物品面板（钓鱼者、重量、尺寸、价值都在里面，效果参照 kg.ItemLink）。");
            BigFishEnabled = plugin.BindSynced(section, "启用大鱼尺寸", true,
                "鱼咬钩时随机放大模型，重量价值按体积折算，钓到时一并播报。");
            FishStackOne = plugin.BindSynced(section, "鱼堆叠固定为1", true,
                "鱼一条占一格，尺寸数据才不会丢。");
            FishFilletBonus = plugin.BindSynced(section, "大鱼多出鱼肉", true,
                "大鱼在备餐台加工时多出鱼肉，材料还是只吃 1 条鱼。");
            HookEnabled = plugin.BindSynced(section, "启用咬钩强化", true,
                "放大咬钩概率与「咬钩后按右键」的窗口，减少空等与手忙脚乱。");
            MaxSizeMultiplier = plugin.BindSynced(section, "最大尺寸倍率", 2f,
                "尺寸倍率上限（1 = 原版大小），会连碰撞体一起放大，默认已拉到上限。", new AcceptableValueRange<float>(1f, 2f));
            HookChanceMultiplier = plugin.BindSynced(section, "咬钩概率倍率", 1.5f,
                "同时乘在「鱼选中鱼漂」与「鱼饵成功率」上；原版鱼选中鱼漂是 0.5，2 倍即 1.0（鱼必定游过来）。",
                new AcceptableValueRange<float>(1f, 5f));
            HookWindowMultiplier = plugin.BindSynced(section, "挂钩窗口倍率", 2f,
                "咬钩后按右键的窗口；原版 0.5 秒，2 倍即 1 秒。", new AcceptableValueRange<float>(1f, 5f));

            // 切换后重新应用堆叠设置
            FishStackOne.SettingChanged += (_, _) => StackWeightUtils.Apply();
        }
        // ---------- 尺寸 ----------

        internal static void RollSize(Fish fish)
        {
            if (!FishItemRules || !BigFishEnabled.Value)
            {
                return;
            }

            // Only the ZDO owner writes the size, so each fish gets one roll that all clients then
            // read.
            ZNetView nview = Nview(fish);
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }

            ZDO zdo = nview.GetZDO();
            // Reads with a default of 1, so a fish with no entry counts as unrolled.
            if (zdo.GetFloat(SizeKey, NoSize) > NoSize)
            {
                return;
            }

            // 已经掷过的鱼不再重掷
            float size = UnityEngine.Random.Range(NoSize, Mathf.Max(NoSize, MaxSizeMultiplier.Value));
            zdo.Set(SizeKey, size);
            Apply(fish, size);
            SolviZoPlugin.Log.LogDebug($"钓鱼强化：{fish.GetHoverName()} 掷出尺寸倍率 {size:0.00}");
        }

        // 远处加载进来的鱼里可能已经带了尺寸，缩放交给这里
        internal static void SyncSizes()
        {
            // The throttle runs before the gate check, so the interval advances even while the
            // feature is off.
            if (Time.time < _nextSizeSync)
            {
                return;
            }
            _nextSizeSync = Time.time + SizeSyncInterval;

            if (!FishItemRules || !BigFishEnabled.Value)
            {
                return;
            }

            // Fish.Instances holds IMonoUpdater entries, so non-fish and destroyed entries are
            // skipped. Unsized fish keep the scale the game gave them.
            foreach (IMonoUpdater updater in Fish.Instances)
            {
                if (!(updater is Fish fish) || fish == null)
                {
                    continue;
                }

                ZNetView nview = Nview(fish);
                if (nview == null || !nview.IsValid())
                {
                    continue;
                }

                float size = nview.GetZDO().GetFloat(SizeKey, NoSize);
                if (size > NoSize)
                {
                    Apply(fish, size);
                }
            }
        }
        // 掉落物自己的比例 × 尺寸倍率
        private static void Apply(Fish fish, float size)
        {
            ItemDrop drop = Drop(fish);
            // Scale is relative to the drop item's own scale; e.g. item scale 0.8 and size 1.5
            // give 1.2 on each axis. Without a drop, the size alone is used.
            Vector3 dropScale = drop != null ? drop.m_itemData.GetScale() : Vector3.one;
            Vector3 target = dropScale * size;

            // Assigns only on change, so the transform is not rewritten every sync.
            if (fish.transform.localScale != target)
            {
                fish.transform.localScale = target;
            }
        }

        /// <summary>
        /// Reads the live ZDO value, or 1 when the fish has no valid network view.
        /// </summary>
        private static float SizeOf(Fish fish)
        {
            ZNetView nview = Nview(fish);
            if (nview == null || !nview.IsValid())
            {
                return NoSize;
            }

            return nview.GetZDO().GetFloat(SizeKey, NoSize);
        }

        /// <summary>
        /// Missing, unparseable and sub-1 values all give 1, so callers can use the result as a
        /// multiplier directly.
        /// </summary>
        internal static float SizeOfItem(ItemDrop.ItemData item)
        {
            if (item == null || item.m_customData == null ||
                !item.m_customData.TryGetValue(SizeKey, out string raw) ||
                !float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float size))
            {
                return NoSize;
            }

            return size > NoSize ? size : NoSize;
        }

        /// <summary>
        /// An empty string means no recorded fisher, and AppendCatchInfo skips on it.
        /// </summary>
        internal static string FisherOfItem(ItemDrop.ItemData item)
        {
            return item != null && item.m_customData != null && item.m_customData.TryGetValue(FisherDataKey, out string name)
                ? name
                : string.Empty;
        }

        /// <summary>
        /// Needs a non-null m_customData. The old size is removed first so an unsized catch keeps
        /// no stale value. The fisher key is always written, which makes IsCatch true even for
        /// unsized fish.
        /// </summary>
        internal static void SetCatchData(ItemDrop.ItemData item, float size, string fisher)
        {
            item.m_customData.Remove(SizeKey);
            if (size > NoSize)
            {
                item.m_customData[SizeKey] = size.ToString("0.###", CultureInfo.InvariantCulture);
            }
            item.m_customData[FisherDataKey] = fisher;
        }

        // 重量/价值按体积折算
        internal static float VolumeOf(ItemDrop.ItemData item)
        {
            // Cube of the size; e.g. 1.5 gives 3.375, so a 150% fish weighs and sells for 3.375
            // times the base.
            float size = SizeOfItem(item);
            return size * size * size;
        }

        internal static bool IsCatch(ItemDrop.ItemData item)
        {
            // Either key marks a catch, so items from SetCatchData qualify and items with only
            // other custom data do not.
            return item != null && item.m_customData != null && item.m_customData.Count > 0 && (item.m_customData.ContainsKey(FisherDataKey) || item.m_customData.ContainsKey(SizeKey));
        }

        internal static void ScaleWeight(ItemDrop.ItemData item, ref float weight)
        {
            if (IsCatch(item))
            {
                // Scales whatever weight the caller passes; non-catch items are unchanged.
                weight *= VolumeOf(item);
            }
        }

        // 加工件取材料里最大的那条
        internal static void BoostFilletOutput(Recipe recipe, ItemDrop.ItemData input, ref int amount)
        {
            if (!FishItemRules || !FishFilletBonus.Value)
            {
                return;
            }
            // Only recipes that produce a Material get the bonus.
            ItemDrop result = recipe.m_item;
            if (result == null || result.m_itemData == null || result.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Material)
            {
                return;
            }
            // Uses the given input if it is a catch. Otherwise it takes the largest matching catch
            // in the local inventory, which need not be the fish actually consumed.
            ItemDrop.ItemData fish = IsCatch(input) ? input : FindFishInResources(recipe);
            if (fish != null)
            {
                // Rounds and never lowers the amount; e.g. 2 fillets at size 1.5 give round(2 ×
                // 3.375) = 7.
                amount = Mathf.Max(amount, Mathf.RoundToInt(amount * VolumeOf(fish)));
            }
        }

        // 在背包里找配方材料中尺寸最大的那条渔获
        private static ItemDrop.ItemData FindFishInResources(Recipe recipe)
        {
            Player player = Player.m_localPlayer;
            Inventory inventory = player != null ? player.GetInventory() : null;
            // Without a local player or a resource list there is no fish to measure, so no bonus
            // applies.
            if (inventory == null || recipe.m_resources == null)
            {
                return null;
            }

            ItemDrop.ItemData best = null;
            foreach (Piece.Requirement req in recipe.m_resources)
            {
                if (req == null || req.m_resItem == null)
                {
                    continue;
                }
                // Matches by shared name token, so any catch of the required kind counts, wherever
                // it sits in the inventory.
                string name = req.m_resItem.m_itemData.m_shared.m_name;
                foreach (ItemDrop.ItemData item in inventory.GetAllItems())
                {
                    // Strict greater-than keeps the first one found among equal sizes.
                    if (item.m_shared.m_name == name && IsCatch(item) && (best == null || SizeOfItem(item) > SizeOfItem(best)))
                    {
                        best = item;
                    }
                }
            }

            return best;
        }

        internal static void ScaleValue(ItemDrop.ItemData item, ref int value)
        {
            if (!IsCatch(item))
            {
                return;
            }

            // A fish with no price gets ten times its weight as a base, and the result covers the
            // whole stack; e.g. value 0, weight 0.5, stack 1 and size 2 give round(5 × 8) = 40.
            float baseValue = item.m_shared.m_value > 0 ? item.m_shared.m_value : item.m_shared.m_weight * 10f;
            value = Mathf.RoundToInt(baseValue * item.m_stack * VolumeOf(item));
        }

        // ---------- 渔获播报 ----------

        // 把尺寸与钓鱼者写进钓上来那条鱼的物品数据
        internal static void MarkCatch(Fish fish, Character owner)
        {
            if (!FishItemRules)
            {
                return;
            }

            // Only a Player owner is recorded; a catch by any other character leaves the item
            // unmarked.
            ItemDrop drop = Drop(fish);
            if (drop == null || drop.m_itemData == null || !(owner is Player player) || player == null)
            {
                return;
            }

            // The size comes from the fish's ZDO, then the drop's Save is invoked through
            // reflection so the new data is stored with the drop.
            SetCatchData(drop.m_itemData, SizeOf(fish), player.GetPlayerName());
            Access.ItemDropSave.Invoke(drop, null);
        }

        internal static void AppendCatchInfo(ItemDrop.ItemData item, bool crafting, ref string result)
        {
            // Skipped for crafting tooltips and for items without a fisher, which covers every
            // item not marked as a catch.
            if (crafting)
            {
                return;
            }

            string fisher = FisherOfItem(item);
            if (fisher.Length == 0)
            {
                return;
            }

            // 在说明末尾补钓鱼者与尺寸
            StringBuilder builder = new StringBuilder(result);
            builder.AppendFormat("\n钓鱼者: <color=green>{0}</color>", fisher);

            float size = SizeOfItem(item);
            if (size > NoSize)
            {
                // The percent is rounded; e.g. 1.234 shows as 123%.
                builder.AppendFormat("\n尺寸: <color=green>{0}%</color>", Mathf.RoundToInt(size * 100f));
                // 实际重量 = 原始重量 × 体积
                builder.AppendFormat("\n实际重量: <color=green>{0:0.0} kg</color>", StackWeightUtils.OriginalWeight(item.m_shared) * VolumeOf(item));
            }

            // 没有原版售价的鱼，补上折算后的价值
            if (item.m_shared.m_value <= 0)
            {
                builder.AppendFormat("\n价值: <color=green>{0}</color>", item.GetValue());
            }

            result = builder.ToString();
        }

        /// <summary>
        /// Fish's private fields are read by reflection through Access.
        /// </summary>
        private static ZNetView Nview(Fish fish) => Access.FishMNview.GetValue(fish) as ZNetView;
        private static ItemDrop Drop(Fish fish) => Access.FishMItemDrop.GetValue(fish) as ItemDrop;

        // ---------- 咬钩窗口 ----------

        // 原版咬钩后只给 0.5 秒按右键；已过 0.5 秒但仍在放大后的窗口内时，
        // 把 mNibbleTime 推到当前时间
        internal static void WidenHookWindow(FishingFloat fishingFloat)
        {
            if (!HookBoost)
            {
                return;
            }
            // E.g. multiplier 2 gives a 1 s window; multiplier 1 gives a window of 0.5 and returns
            // below, leaving vanilla timing untouched.
            float window = VanillaHookWindow * HookWindowMultiplier.Value;
            Fish nibbler = Access.FishingFloatMNibbler.GetValue(fishingFloat) as Fish;
            if (window <= VanillaHookWindow
                || nibbler == null
                || fishingFloat.GetCatch() != null)
            {
                return;
            }

            float nibbleTime = (float)Access.FishingFloatMNibbleTime.GetValue(fishingFloat);
            float elapsed = Time.time - nibbleTime;
            // Once 0.5 s have passed but the widened window has not, the nibble time is moved to
            // now, which restarts the elapsed count from 0.
            if (elapsed >= VanillaHookWindow && elapsed < window)
            {
                Access.FishingFloatMNibbleTime.SetValue(fishingFloat, Time.time);
            }
        }

        /// <summary>
        /// Looks the fish's hover name up in the first player stats entry; a missing or
        /// non-positive count means a first catch.
        /// </summary>
        internal static bool IsFirstCatch(Fish fish)
        {
            string name = fish.GetHoverName();

            PlayerProfile profile = Game.instance.GetPlayerProfile();
            return !profile.m_playerStats[0].m_pickableStats.TryGetValue(name, out float count) || count <= 0f;
        }

        // 给钓获提示补上星级、尺寸、额外掉落与首次钓获
        internal static void OnCaught(Fish fish, bool firstCatch, ref string msg)
        {
            if (!FishItemRules || !NotifyEnabled.Value || string.IsNullOrEmpty(msg))
            {
                return;
            }

            ItemDrop drop = Drop(fish);
            // Quality 1 or less adds no stars; e.g. quality 3 appends three ★ after an ideographic
            // space.
            int quality = drop != null ? drop.m_itemData.m_quality : 0;

            StringBuilder builder = new StringBuilder(msg);
            if (quality > 1)
            {
                builder.Append("\u3000").Append(new string('★', quality));
            }

            // 没有放大过的鱼不报尺寸
            float size = SizeOf(fish);
            if (drop != null && size > NoSize)
            {
                // Uses the raw shared weight times size cubed; e.g. 1 kg at size 1.5 shows 3.4 kg.
                float weight = drop.m_itemData.m_shared.m_weight * size * size * size;
                builder.Append($"\u3000尺寸 {size * 100:0}%（{weight:0.0} kg）");
            }

            // GetDropListItems() 每次都 new 一份列表，这里调 1 次
            int extraDrop = fish.m_extraDrops != null && !fish.m_extraDrops.IsEmpty() ? fish.m_extraDrops.GetDropListItems().Count : 0;
            if (extraDrop > 0)
            {
                builder.Append($"\u3000额外 {extraDrop} 样");
            }
            if (firstCatch)
            {
                // Inserted last so it lands in front of the game's own message.
                builder.Insert(0, "首次钓获！");
            }

            msg = builder.ToString();

            // 再发一次到聊天框，可附带鱼名悬停链接
            if (ChatNotifyEnabled.Value && Chat.instance != null)
            {
                // The chat copy is localized here and the link goes after it; an empty result from
                // Build adds nothing.
                string content = Localization.instance.Localize(msg);
                if (ChatItemLink.Value && drop != null)
                {
                    string link = FishItemLink.Build(drop.m_itemData);
                    if (link.Length > 0)
                    {
                        content = content + ' ' + link;
                    }
                }
                // Qualified with the namespace because inside this class ChatItemLink names the
                // config field, not the class that sends.
                SolviZo.ChatItemLink.Send(content, Talker.Type.Normal);
            }
        }
    }
}
