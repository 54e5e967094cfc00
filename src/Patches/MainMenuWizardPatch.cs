/*
 * Adds a settings-wizard button to the main menu before FejdStartup.Awake. It clones the first
 * menu button, places the clone below the lowest button, relabels it and wires it to open
 * ConfigWizard. Two prefixes then block menu keyboard and gamepad handling while the wizard is
 * open.
 */
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo.Patches;

/// <summary>
/// 主菜单「设置向导」按钮：复制菜单中的第一个按钮，放到列表最下方，点击时打开配置向导。
/// </summary>
[HarmonyPatch(typeof(FejdStartup), "Awake")]
internal static class MainMenuWizardPatch
{
    private const string ButtonName = "VELNEVEX_WizardButton";
    private const float ExtraGap = 36f;

    private static void Prefix(GameObject ___m_menuList)
    {
        Transform list = ___m_menuList.transform;
        // The name check keeps a second Awake from adding another button.
        if (list.Find(ButtonName) != null) return;

        Button[] buttons = ___m_menuList.GetComponentsInChildren<Button>();
        if (buttons.Length == 0) return;

        GameObject clone = UnityEngine.Object.Instantiate(buttons[0].gameObject, list);
        clone.name = ButtonName;
        clone.transform.SetAsLastSibling();
        PlaceBelow(clone, buttons);
        SetText(clone, "便捷工艺 设置向导");

        Button button = clone.GetComponent<Button>();
        // The clone carries the source button's editor-assigned listeners, so they are cleared
        // before the wizard listener is added.
        ClearPersistentCalls(button);
        FejdStartup startup = ___m_menuList.GetComponentInParent<FejdStartup>();
        // The canvas is looked up at click time, and the wizard falls back to the button itself as
        // parent when there is no canvas.
        button.onClick.AddListener(() => { var canvas = button.GetComponentInParent<Canvas>(); VanillaUi.UseStartup(startup); ConfigWizard.Open(canvas != null ? canvas.transform : button.transform); });
    }

    /// <summary>
    /// Buttons at y 0, −50 and −100 give a lowest of −100 and a pitch of 50, so the clone lands at
    /// −100 − (50 + 36) = −186; with one button the gap is its height plus 8.
    /// </summary>
    private static void PlaceBelow(GameObject clone, Button[] buttons)
    {
        RectTransform lowest = null;
        foreach (Button b in buttons)
        {
            RectTransform rt = (RectTransform)b.transform;
            if (lowest == null || rt.anchoredPosition.y < lowest.anchoredPosition.y) lowest = rt;
        }
        float gap = lowest.sizeDelta.y + 8f;
        float pitch = float.MaxValue;
        foreach (Button b in buttons)
        {
            float distance = ((RectTransform)b.transform).anchoredPosition.y - lowest.anchoredPosition.y;
            if (distance > 0.01f && distance < pitch) pitch = distance;
        }
        if (pitch < float.MaxValue) gap = pitch;
        ((RectTransform)clone.transform).anchoredPosition =
            lowest.anchoredPosition + new Vector2(0f, -(gap + ExtraGap));
    }

    private static void SetText(GameObject buttonObject, string text)
    {
        Text legacy = buttonObject.GetComponentInChildren<Text>();
        if (legacy != null) { legacy.text = text; return; }
        TMP_Text tmp = buttonObject.GetComponentInChildren<TMP_Text>();
        if (tmp != null) tmp.text = text;
    }

    private static void ClearPersistentCalls(Button button)
    {
        // Unity keeps persistent listeners in UnityEventBase's private m_PersistentCalls group,
        // and RemoveAllListeners removes only runtime ones, so the group is cleared by reflection.
        object calls = typeof(UnityEngine.Events.UnityEventBase)
            .GetField("m_PersistentCalls", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(button.onClick);
        calls.GetType().GetMethod("Clear").Invoke(calls, null);
    }
}

/// <summary>
/// 向导打开时冻结主菜单键盘交互。
/// </summary>
[HarmonyPatch(typeof(FejdStartup), "UpdateKeyboard")]
internal static class MainMenuWizardKeyboardPatch
{
    private static bool Prefix() => !ConfigWizard.Opened;
}

/// <summary>
/// 向导打开时冻结主菜单手柄交互。
/// </summary>
[HarmonyPatch(typeof(FejdStartup), "UpdateGamepad")]
internal static class MainMenuWizardGamepadPatch
{
    private static bool Prefix() => !ConfigWizard.Opened;
}
