// 替身（stand-in）：游戏的 ZInput（按键与绑定按钮的输入层）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine;

// 按键状态来自引擎替身的 Input（宿主用 Input.SetKey 设置）；按钮是绑定到按键上的名字。
// ResetButtonStatus 让一个按钮在它的键松开之前读作未按下。
public class ZInput
{
    public static ZInput instance;

    /// <summary>
    /// Fixed bindings in this stub; the game lets players rebind buttons.
    /// </summary>
    private static readonly Dictionary<string, KeyCode> s_buttons = new()
    {
        { "Forward", KeyCode.W },
        { "Left", KeyCode.A },
        { "Backward", KeyCode.S },
        { "Right", KeyCode.D },
        { "Jump", KeyCode.Space },
        { "Run", KeyCode.LeftShift },
        { "Crouch", KeyCode.LeftControl },
        { "Attack", KeyCode.Mouse0 },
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
        { "JoyButtonA", KeyCode.JoystickButton0 },
    };

    // 被重置的按钮与重置时的帧号。
    private static readonly Dictionary<string, int> s_reset = new();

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
            s_reset[name] = Time.frameCount;
        }
    }

    private static bool ButtonKey(string name, out KeyCode key)
    {
        if (!s_buttons.TryGetValue(name, out key))
        {
            return false;
        }
        if (s_reset.TryGetValue(name, out int frame))
        {
            // 重置之后键一直按着：读作未按下；键松开过（之后的帧里重新按下也算）就恢复。
            if (Input.GetKey(key) && !(Input.GetKeyDown(key) && Time.frameCount > frame))
            {
                return false;
            }
            s_reset.Remove(name);
        }
        return true;
    }
}
