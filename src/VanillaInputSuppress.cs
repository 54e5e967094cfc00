/*
 * Resets the game's own ZInput buttons that are bound to a key this mod has just read as pressed,
 * so the game's action for that key does not fire as well. Suppress looks the key up in a fixed
 * key-to-button table. If the key is not in the table, it treats keypad digits 1 to 8 as hotbar
 * slots. It skips any name in NeverSuppress and passes every other name to Reset, which calls
 * ZInput.ResetButtonStatus. IsVanillaBoundKey answers the same lookup without resetting anything.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SolviZo
{
    // 修饰键、主键和小键盘数字键，原版也在用它们做事时，
    // 原生热键表和 ZInput 绑定按钮双份独立检测。
    // 所以这里在所有玩家输入更新（ZInput.UpdateButtons）之后，针对本工艺模组
    // 刚刚读到为 true 的按键，把"绑定了该键的原版按钮"整个重置一次。
    // 原版按键消失 → 整条原版分支不会执行；
    // 本模组只读 ZInput.GetButton/GetButtonDown，不受影响。
    internal static class VanillaInputSuppress
    {
        /// <summary>
        /// Each key lists every ZInput button name Suppress may reset for it; a key missing here
        /// gets no reset unless it is a keypad digit.
        /// </summary>
        private static readonly Dictionary<KeyCode, string[]> VanillaButtons = new Dictionary<KeyCode, string[]>
        {
            { KeyCode.W, new[] { "Forward" } },
            { KeyCode.A, new[] { "Left" } },
            { KeyCode.S, new[] { "Backward" } },
            { KeyCode.D, new[] { "Right" } },
            { KeyCode.Space, new[] { "Jump" } },
            { KeyCode.LeftShift, new[] { "Run", "AltPlace", "LShift" } },
            { KeyCode.LeftControl, new[] { "Crouch" } },
            { KeyCode.E, new[] { "Use", "TabRight" } },
            { KeyCode.R, new[] { "Hide" } },
            { KeyCode.F, new[] { "GP" } },
            { KeyCode.Q, new[] { "AutoRun", "TabLeft" } },
            { KeyCode.C, new[] { "ToggleWalk" } },
            { KeyCode.X, new[] { "Sit" } },
            { KeyCode.V, new[] { "AutoPickup" } },
            { KeyCode.Tab, new[] { "Inventory", "Tab" } },
            { KeyCode.M, new[] { "Map" } },
            { KeyCode.Comma, new[] { "MapZoomOut" } },
            { KeyCode.Period, new[] { "MapZoomIn" } },
            { KeyCode.G, new[] { "OpenRadial" } },
            { KeyCode.T, new[] { "OpenEmote" } },
            { KeyCode.F5, new[] { "Console" } },
            { KeyCode.Return, new[] { "Chat" } },
            { KeyCode.PageUp, new[] { "ScrollChatUp" } },
            { KeyCode.PageDown, new[] { "ScrollChatDown" } },
            { KeyCode.UpArrow, new[] { "ChatUp" } },
            { KeyCode.DownArrow, new[] { "ChatDown" } },
            { KeyCode.Alpha1, new[] { "Hotbar1" } },
            { KeyCode.Alpha2, new[] { "Hotbar2" } },
            { KeyCode.Alpha3, new[] { "Hotbar3" } },
            { KeyCode.Alpha4, new[] { "Hotbar4" } },
            { KeyCode.Alpha5, new[] { "Hotbar5" } },
            { KeyCode.Alpha6, new[] { "Hotbar6" } },
            { KeyCode.Alpha7, new[] { "Hotbar7" } },
            { KeyCode.Alpha8, new[] { "Hotbar8" } }
        };

        /// <summary>
        /// Array position gives the hotbar number: index 0 is slot 1, so only keypad 1 to 8 count
        /// and Keypad0 or Keypad9 yield 0.
        /// </summary>
        private static readonly KeyCode[] KeypadDigits =
        {
            KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4,
            KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8
        };

        // 这些原版按钮一律不重置。
        private static readonly HashSet<string> NeverSuppress = new HashSet<string>
        {
            "Run", "AltPlace", "Crouch", "Block", "JoyRun", "JoyCrouch", "JoyAltKeys"
        };

        /// <summary>
        /// Set on the first failed reset and never cleared here, so the warning is logged only once
        /// however many later resets fail.
        /// </summary>
        private static bool _resetFailed;

        /// <summary>
        /// Example: LeftShift lists Run, AltPlace and LShift, but the first two are in
        /// NeverSuppress, so only LShift is reset; LeftControl resets nothing because its only
        /// name, Crouch, is exempt.
        /// </summary>
        internal static void Suppress(KeyCode mainKey)
        {
            if (mainKey == KeyCode.None)
            {
                return;
            }
            if (VanillaButtons.TryGetValue(mainKey, out var names))
            {
                foreach (var name in names)
                {
                    if (!NeverSuppress.Contains(name))
                    {
                        Reset(name);
                    }
                }
                // A key found in the table never falls through to the keypad check.
                return;
            }
            // Example: Keypad3 sits at index 2, so KeypadNumber returns 3 and the button Hotbar3
            // is reset.
            int index = KeypadNumber(mainKey);
            if (index > 0)
            {
                Reset("Hotbar" + index);
            }
        }

        /// <summary>设置界面用：这个键是否绑定了原版功能（按下时原版会一起触发）。</summary>
        internal static bool IsVanillaBoundKey(KeyCode mainKey)
            => mainKey != KeyCode.None && (VanillaButtons.ContainsKey(mainKey) || KeypadNumber(mainKey) > 0);

        private static int KeypadNumber(KeyCode key)
        {
            for (int i = 0; i < KeypadDigits.Length; i++)
            {
                if (KeypadDigits[i] == key)
                {
                    return i + 1;
                }
            }
            return 0;
        }

        private static void Reset(string buttonName)
        {
            // With no ZInput instance there is no button state to clear, so the call does nothing.
            if (ZInput.instance == null)
            {
                return;
            }
            // Every exception is caught here, so a failed reset never propagates to the caller and
            // the remaining names are still reset.
            try
            {
                ZInput.ResetButtonStatus(buttonName);
            }
            catch (System.Exception e)
            {
                if (!_resetFailed)
                {
                    _resetFailed = true;
                    SolviZoPlugin.Log.LogWarning("按键兼容：清不掉原版按键「" + buttonName + "」的状态（" + e.Message + "），按组合键时原版功能可能也会跟着触发。");
                }
            }
        }
    }
}
