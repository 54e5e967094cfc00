/*
 * Adds a second bar of eight quick slots below the game's own hotbar and routes key presses to it.
 * The bar is cloned once per Hud from the game's HotKeyBar and driven by a QuickSlotBar component.
 * Each frame, SuppressVanillaHotbarForThisFrame suppresses the main keys of pressed configured
 * shortcuts, then uses the first quick slot whose shortcut went down. VanillaHotbarShouldYield
 * reports whether a digit hotbar key is currently part of a held modifier combo, and KeyName turns
 * key codes into display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using HarmonyLib;

namespace SolviZo
{
    internal static class QuickSlots
    {
        internal const int SlotCount = 8;
        internal const string BarName = "LLCB_QuickSlotBar";
        private const string VanillaBarName = "HotKeyBar";

        /// <summary>
        /// _bar is the created bar; _barTriedFor records which Hud creation was attempted for, so a
        /// failed attempt is not retried every frame for the same Hud.
        /// </summary>
        private static QuickSlotBar _bar;
        private static Hud _barTriedFor;

        /// <summary>
        /// Both config switches must be on, and SeneaLCompat must not suppress the quick slot
        /// feature.
        /// </summary>
        internal static bool Active =>
            SolviZoPlugin.ModEnabled.Value &&
            SolviZoPlugin.QuickSlotsEnabled.Value &&
            !SeneaLCompat.Suppress(SeneaLCompat.Features.QuickSlot);

        /// <summary>
        /// Clones the game's hotbar while keeping its world position, places the copy right after
        /// the original in sibling order, and lowers it by one element spacing. The element prefab
        /// and spacing are read from the original by reflection and passed to QuickSlotBar.Setup.
        /// The copied HotkeyBar is then removed so only QuickSlotBar drives the clone.
        /// </summary>
        internal static void CreateBar(Hud hud)
        {
            if (!Active) return;
            Transform root = ((GameObject)Access.HudMRootObject.GetValue(hud)).transform;
            Transform original = root.Find(VanillaBarName);
            if (original == null)
            {
                SolviZoPlugin.Log.LogError("HUD 上找不到 HotKeyBar，快捷槽显示条无法创建。");
                return;
            }

            HotkeyBar originalBar = original.GetComponent<HotkeyBar>();
            GameObject elementPrefab = (GameObject)Access.HotkeyBarElementPrefab.GetValue(originalBar);
            float space = (float)Access.HotkeyBarElementSpace.GetValue(originalBar);

            RectTransform bar = UnityEngine.Object.Instantiate((RectTransform)original, root, true);
            bar.name = BarName;
            bar.SetSiblingIndex(original.GetSiblingIndex() + 1);
            bar.anchoredPosition -= new Vector2(0f, space);

            QuickSlotBar quickBar = bar.gameObject.AddComponent<QuickSlotBar>();
            quickBar.Setup(elementPrefab, space);
            _bar = quickBar;

            HotkeyBar copiedBar = bar.GetComponent<HotkeyBar>();
            if (copiedBar != null)
            {
                // Disabling first stops it from updating for the rest of this frame, because
                // Unity's Destroy only takes effect at the end of the frame.
                copiedBar.enabled = false;
                UnityEngine.Object.Destroy(copiedBar);
            }
        }

        internal static void EnsureBar()
        {
            // Returns early when a bar exists, the feature is off, no Hud exists, or this Hud was
            // already tried; a new Hud instance allows one more attempt.
            if (_bar != null || !Active || Hud.instance == null || Hud.instance == _barTriedFor) return;
            _barTriedFor = Hud.instance;
            CreateBar(Hud.instance);
        }

        internal static string KeyText(int index)
        {
            return SolviZoPlugin.QuickSlotKeys[index].Value.KeyText();
        }

        /// <summary>
        /// Digits give their number (Alpha7 → "7"), keypad digits get a keypad prefix, listed keys
        /// use the table, and anything else falls back to the enum name.
        /// </summary>
        internal static string KeyName(KeyCode key)
        {
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (key - KeyCode.Alpha0).ToString();
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return "小键盘 " + (key - KeyCode.Keypad0);
            return KeyNames.TryGetValue(key, out string name) ? name : key.ToString();
        }

        /// <summary>
        /// Left and right variants of a modifier share one label.
        /// </summary>
        private static readonly Dictionary<KeyCode, string> KeyNames = new Dictionary<KeyCode, string>
        {
            { KeyCode.Backspace, "退格" }, { KeyCode.Tab, "Tab" }, { KeyCode.Return, "回车" },
            { KeyCode.Escape, "Esc" }, { KeyCode.Space, "空格" }, { KeyCode.Delete, "Delete" },
            { KeyCode.Insert, "Insert" }, { KeyCode.Home, "Home" }, { KeyCode.End, "End" },
            { KeyCode.PageUp, "PageUp" }, { KeyCode.PageDown, "PageDown" }, { KeyCode.Clear, "Clear" },
            { KeyCode.Help, "Help" }, { KeyCode.UpArrow, "↑" }, { KeyCode.DownArrow, "↓" },
            { KeyCode.LeftArrow, "←" }, { KeyCode.RightArrow, "→" }, { KeyCode.Exclaim, "!" },
            { KeyCode.DoubleQuote, "\"" }, { KeyCode.Hash, "#" }, { KeyCode.Dollar, "$" },
            { KeyCode.Percent, "%" }, { KeyCode.Ampersand, "&" }, { KeyCode.Quote, "'" },
            { KeyCode.LeftParen, "(" }, { KeyCode.RightParen, ")" }, { KeyCode.Asterisk, "*" },
            { KeyCode.Plus, "+" }, { KeyCode.Comma, "," }, { KeyCode.Minus, "-" },
            { KeyCode.Period, "." }, { KeyCode.Slash, "/" }, { KeyCode.Colon, ":" },
            { KeyCode.Semicolon, ";" }, { KeyCode.Less, "<" }, { KeyCode.Equals, "=" },
            { KeyCode.Greater, ">" }, { KeyCode.Question, "?" }, { KeyCode.At, "@" },
            { KeyCode.LeftBracket, "[" }, { KeyCode.Backslash, "\\" }, { KeyCode.RightBracket, "]" },
            { KeyCode.Caret, "^" }, { KeyCode.Underscore, "_" }, { KeyCode.BackQuote, "`" },
            { KeyCode.LeftCurlyBracket, "{" }, { KeyCode.Pipe, "|" }, { KeyCode.RightCurlyBracket, "}" },
            { KeyCode.Tilde, "~" }, { KeyCode.KeypadPeriod, "小键盘 ." },
            { KeyCode.KeypadDivide, "小键盘 /" }, { KeyCode.KeypadMultiply, "小键盘 *" },
            { KeyCode.KeypadMinus, "小键盘 -" }, { KeyCode.KeypadPlus, "小键盘 +" },
            { KeyCode.KeypadEnter, "小键盘 Enter" }, { KeyCode.KeypadEquals, "小键盘 =" },
            { KeyCode.Numlock, "Num Lock" }, { KeyCode.CapsLock, "Caps Lock" },
            { KeyCode.ScrollLock, "Scroll Lock" }, { KeyCode.RightShift, "Shift" }, { KeyCode.LeftShift, "Shift" },
            { KeyCode.RightControl, "Ctrl" }, { KeyCode.LeftControl, "Ctrl" }, { KeyCode.RightAlt, "Alt" },
            { KeyCode.LeftAlt, "Alt" }, { KeyCode.RightApple, "Cmd" }, { KeyCode.LeftApple, "Cmd" },
            { KeyCode.RightWindows, "Win" }, { KeyCode.LeftWindows, "Win" }, { KeyCode.AltGr, "AltGr" },
            { KeyCode.Print, "Print Screen" }, { KeyCode.SysReq, "SysRq" }, { KeyCode.Pause, "Pause" },
            { KeyCode.Break, "Break" }, { KeyCode.Menu, "菜单键" }, { KeyCode.Mouse0, "鼠标左键" },
            { KeyCode.Mouse1, "鼠标右键" }, { KeyCode.Mouse2, "鼠标中键" }, { KeyCode.Mouse3, "鼠标侧键 1" },
            { KeyCode.Mouse4, "鼠标侧键 2" }, { KeyCode.Mouse5, "按键 5" }, { KeyCode.Mouse6, "按键 6" },
            { (KeyCode)321, "滚轮上" }, { (KeyCode)322, "滚轮下" },
        };

        /// <summary>
        /// Other features' shortcuts that must also win over the game's hotbar; read through
        /// getters so config changes apply at once.
        /// </summary>
        private static readonly List<Func<KeyboardShortcut>> ShortcutGetters =
            new List<Func<KeyboardShortcut>>
            {
                () => SolviZoPlugin.QuickStackKey.Value,
                () => SolviZoPlugin.RestockKey.Value,
                () => SolviZoPlugin.SortKey.Value,
                () => SolviZoPlugin.IngredientCycleKey.Value,
                () => SolviZoPlugin.AutoRefillKey.Value,
                () => SolviZoPlugin.ClockToggleKey.Value,
                () => SolviZoPlugin.OutputChestKey.Value,
                () => SolviZoPlugin.CookedFoodTargetKey.Value,
                () => SolviZoPlugin.ItemCleanupKey.Value,
                () => SolviZoPlugin.PreventPullingShortcut.Value,
            };

        /// <summary>
        /// Frame of the last suppression pass, limiting that pass to once per frame.
        /// </summary>
        private static int _suppressFrame = -1;

        internal static bool VanillaHotbarShouldYield(int index)
        {
            // Only indices 1–8 map to Alpha1–Alpha8 (index 3 → Alpha3); any other index never
            // yields.
            if (index < 1 || index > 8) return false;
            KeyCode mainKey = KeyCode.Alpha1 + (index - 1);
            return IsBoundToCombo(mainKey);
        }

        /// <summary>只有绑定按了组合键、且组合里的普通键就是这个数字时，才算占用原版。</summary>
        private static bool IsBoundToCombo(KeyCode mainKey)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                // Quick slot bindings count only while the feature is active; the shortcuts in the
                // second loop count regardless.
                if (Active && MatchesHeldCombo(SolviZoPlugin.QuickSlotKeys[i].Value, mainKey))
                    return true;
            }

            for (int i = 0; i < ShortcutGetters.Count; i++)
            {
                if (MatchesHeldCombo(ShortcutGetters[i](), mainKey)) return true;
            }

            return false;
        }

        private static bool MatchesHeldCombo(KeyboardShortcut shortcut, KeyCode mainKey)
        {
            // A binding without modifiers never matches, so a bare digit binding leaves the game's
            // hotbar alone; every modifier must be held right now.
            return shortcut.MainKey == mainKey && shortcut.Modifiers.Any() &&
                   shortcut.Modifiers.All(Input.GetKey);
        }

        /// <summary>
        /// 任一绑定的组合键刚按下时，把它的主键挂到全局压制上。
        /// </summary>
        private static void SuppressVanillaForPressedShortcuts()
        {
            int frame = Time.frameCount;
            // Several callers in one frame share a single pass.
            if (_suppressFrame == frame) return;
            _suppressFrame = frame;

            for (int i = 0; i < SlotCount; i++)
            {
                KeyboardShortcut shortcut = SolviZoPlugin.QuickSlotKeys[i].Value;
                if (Active && KeyboardExtensions.IsKeyDown(shortcut)) VanillaInputSuppress.Suppress(shortcut.MainKey);
            }

            for (int i = 0; i < ShortcutGetters.Count; i++)
            {
                KeyboardShortcut shortcut = ShortcutGetters[i]();
                if (KeyboardExtensions.IsKeyDown(shortcut)) VanillaInputSuppress.Suppress(shortcut.MainKey);
            }
        }

        private static int _consumedFrame = -1;

        /// <summary>
        /// The suppression pass runs on every call, while slot use is limited to once per frame by
        /// _consumedFrame. No slot is used without a living local player, or while CanUseKeys
        /// reports a blocking UI.
        /// </summary>
        internal static void SuppressVanillaHotbarForThisFrame()
        {
            SuppressVanillaForPressedShortcuts();

            int frame = Time.frameCount;
            if (_consumedFrame == frame) return;
            _consumedFrame = frame;

            Player player = Player.m_localPlayer;
            if (!Active || player == null || player.IsDead() || !CanUseKeys()) return;

            for (int i = 0; i < SlotCount; i++)
            {
                if (KeyboardExtensions.IsKeyDown(SolviZoPlugin.QuickSlotKeys[i].Value))
                {
                    UseSlot(player, i);
                    // Only the first slot whose shortcut went down this frame is used.
                    break;
                }
            }
        }

        /// <summary>
        /// Looks up the inventory cell SlotLayout.QuickPos gives for this slot and uses its item
        /// through the Humanoid use method invoked by reflection; an empty cell does nothing.
        /// </summary>
        internal static void UseSlot(Player player, int index)
        {
            Inventory inventory = player.GetInventory();
            Vector2i pos = SlotLayout.QuickPos(inventory, index);
            ItemDrop.ItemData item = inventory.GetItemAt(pos.x, pos.y);
            if (item != null) Access.HumanoidUseItem.Invoke(player, new object[] { null, item, false });
        }

        /// <summary>
        /// False while the inventory, menu, free-fly camera, map, build menu, store, console, chat
        /// input, barber screen or radial menu is active.
        /// </summary>
        internal static bool CanUseKeys()
        {
            return !InventoryGui.IsVisible() && !Menu.IsVisible() && !GameCamera.InFreeFly() &&
                   !Minimap.IsOpen() && !Hud.IsPieceSelectionVisible() && !StoreGui.IsVisible() &&
                   !Console.IsVisible() && !Chat.instance.HasFocus() && !PlayerCustomizaton.IsBarberGuiVisible() &&
                   !Hud.InRadial();
        }
    }
}
