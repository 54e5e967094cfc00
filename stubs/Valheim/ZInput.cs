// 替身（stand-in）：游戏的 ZInput（按键与绑定按钮的输入层）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

// 按键状态来自引擎替身的 Input（宿主用 Input.SetKey 设置）；按钮是绑定到按键上的名字。
// ResetButtonStatus 让一个按钮在它的键松开之前读作未按下。
public class ZInput
{
    public static ZInput instance;

    private static readonly Dictionary<string, KeyCode> s_buttons = new()
    {
        { "Forward", KeyCode.W },
        { "Left", KeyCode.A },
        { "Backward", KeyCode.S },
        { "Right", KeyCode.D },
        { "Jump", KeyCode.Space },
        { "Run", KeyCode.LeftShift },
        { "Crouch", KeyCode.LeftControl },
        { "Use", KeyCode.E },
        { "Inventory", KeyCode.Tab },
        { "Map", KeyCode.M },
        { "Chat", KeyCode.Return },
        { "Hotbar1", KeyCode.Alpha1 },
        { "Hotbar2", KeyCode.Alpha2 },
        { "Hotbar3", KeyCode.Alpha3 },
        { "Hotbar4", KeyCode.Alpha4 },
        { "Hotbar5", KeyCode.Alpha5 },
        { "Hotbar6", KeyCode.Alpha6 },
        { "Hotbar7", KeyCode.Alpha7 },
        { "Hotbar8", KeyCode.Alpha8 },
    };

    private static readonly HashSet<string> s_reset = new();

    public ZInput()
    {
        instance = this;
    }

    public static Vector2 pointerPosition => new Vector2(Input.mousePosition.x, Input.mousePosition.y);

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    public static bool GetButton(string name) => ButtonKey(name, out KeyCode key) && Input.GetKey(key);

    public static bool GetButtonDown(string name) => ButtonKey(name, out KeyCode key) && Input.GetKeyDown(key);

    public static void ResetButtonStatus(string name)
    {
        if (s_buttons.ContainsKey(name))
        {
            s_reset.Add(name);
        }
    }

    private static bool ButtonKey(string name, out KeyCode key)
    {
        if (!s_buttons.TryGetValue(name, out key))
        {
            return false;
        }
        if (s_reset.Contains(name))
        {
            if (Input.GetKey(key))
            {
                return false;
            }
            s_reset.Remove(name);
        }
        return true;
    }
}
