/*
 * Extension methods that decide, through Unity's legacy Input, whether a BepInEx KeyboardShortcut
 * was pressed this frame or is being held, and that turn it into display text. A shortcut with
 * modifiers needs every listed modifier held. A shortcut without modifiers fires only while no
 * Ctrl, Alt or Shift key other than its own main key is down, so a bare binding stays quiet during
 * modified chords.
 */
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace SolviZo
{
    public static class KeyboardExtensions
    {
        private static readonly KeyCode[] OccupiedModifiers =
        {
            KeyCode.LeftControl, KeyCode.RightControl,
            KeyCode.LeftAlt, KeyCode.RightAlt,
            KeyCode.LeftShift, KeyCode.RightShift,
        };

        /// <summary>
        /// The main key is skipped, so a shortcut bound to LeftShift alone still counts while only
        /// LeftShift is held.
        /// </summary>
        private static bool AnyOccupiedModifierHeld(KeyCode except)
        {
            for (int i = 0; i < OccupiedModifiers.Length; i++)
            {
                KeyCode k = OccupiedModifiers[i];
                if (k == except) { continue; }
                if (Input.GetKey(k)) { return true; }
            }
            return false;
        }

        public static bool IsKeyDown(this KeyboardShortcut shortcut)
        {
            if (shortcut.MainKey == KeyCode.None || !Input.GetKeyDown(shortcut.MainKey))
            {
                return false;
            }

            // When modifiers are listed, extra held modifiers are not rejected, so holding
            // Ctrl+Shift+K still satisfies a Ctrl+K shortcut.
            return shortcut.Modifiers.Any()
                ? shortcut.Modifiers.All(Input.GetKey)
                : !AnyOccupiedModifierHeld(shortcut.MainKey);
        }

        public static bool IsKeyHeld(this KeyboardShortcut shortcut)
        {
            if (shortcut.MainKey == KeyCode.None || !Input.GetKey(shortcut.MainKey))
            {
                return false;
            }

            return shortcut.Modifiers.Any()
                ? shortcut.Modifiers.All(Input.GetKey)
                : !AnyOccupiedModifierHeld(shortcut.MainKey);
        }

        public static string KeyText(this KeyboardShortcut shortcut)
        {
            var keyText = QuickSlots.KeyName(shortcut.MainKey);
            foreach (var k in shortcut.Modifiers)
            {
                // Each modifier is put in front, so modifiers come out in reverse order before the
                // main key: modifiers [A, B] with main key K give "B + A + K".
                keyText = QuickSlots.KeyName(k) + " + " + keyText;
            }
            return keyText;
        }
    }
}
