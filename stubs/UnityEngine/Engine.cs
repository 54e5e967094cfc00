// 替身（stand-in）：Unity 引擎的运行部分（Time、Input、KeyCode、Physics、Screen、Resources、Debug）以及跑帧的 EngineLoop。不是真品，只有本插件调用到的成员。
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // 引擎替身的跑帧器：宿主每调用一次 Frame 就跑一帧。
    public static class EngineLoop
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();
        private static readonly List<(Object obj, float at)> PendingDestroys = new();

        // 组件回调抛出的异常（Unity 只记日志然后继续）；一次运行可以读取。
        public static readonly List<Exception> Errors = new();

        public static void Frame() => Frame(Time.fixedDeltaTime);

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            GUI.Drawn.Clear();
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour mb in live)
            {
                if (!mb.started && IsRunning(mb))
                {
                    mb.started = true;
                    CallMessage(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, whatever deltaTime is. Unity runs it
            // zero or more times per frame to keep pace with fixedDeltaTime.
            Run(live, "FixedUpdate");
            EventSystems.PointerInput.Dispatch();
            Run(live, "Update");
            Run(live, "LateUpdate");
            // OnGUI 每个 GUI 事件调用一次：先是本帧由鼠标状态变化得到的输入事件，最后是 Repaint。
            foreach (Event e in Event.FromInput())
            {
                Event.current = e;
                Run(live, "OnGUI");
            }
            Event.current = new Event { type = EventType.Repaint, mousePosition = Event.GuiMousePosition() };
            Run(live, "OnGUI");
            Event.current = null;
            for (int i = PendingDestroys.Count - 1; i >= 0; i--)
            {
                if (PendingDestroys[i].at <= Time.time)
                {
                    Object obj = PendingDestroys[i].obj;
                    PendingDestroys.RemoveAt(i);
                    Object.DestroyImmediate(obj);
                }
            }
            Input.EndFrame();
        }

        internal static void ScheduleDestroy(Object obj, float at)
        {
            PendingDestroys.Add((obj, at));
        }

        private static bool IsRunning(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject != null && mb.gameObject.activeInHierarchy;

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.ComponentsSnapshot())
                {
                    if (c is MonoBehaviour mb)
                    {
                        list.Add(mb);
                    }
                }
            }
            return list;
        }

        private static void Run(List<MonoBehaviour> live, string message)
        {
            foreach (MonoBehaviour mb in live)
            {
                if (mb.started && IsRunning(mb))
                {
                    CallMessage(mb, message);
                }
            }
        }

        // 按名字找无参实例方法（公开或私有，沿继承链向上），有就调用。
        internal static void CallMessage(object target, string message)
        {
            Type type = target.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException ?? e);
                Console.Error.WriteLine(type.Name + "." + message + ": " + (e.InnerException ?? e));
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        /// <summary>
        /// Unlike Unity, deltaTime is not switched to fixedDeltaTime while FixedUpdate runs. It
        /// keeps the value passed to Frame.
        /// </summary>
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
        }
    }

    // 键盘与鼠标状态由宿主设置：Input.SetKey(键, 是否按下)（鼠标键是 KeyCode.Mouse0 等）、mousePosition（屏幕像素，左下角为原点）、
    // mouseScrollDelta（只在本帧有效）；GetKeyDown/GetKeyUp 比较本帧与上一帧。
    public static class Input
    {
        private static readonly HashSet<KeyCode> Current = new();
        private static readonly HashSet<KeyCode> Previous = new();

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        internal static Vector3 previousMousePosition { get; private set; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                Current.Add(key);
            }
            else
            {
                Current.Remove(key);
            }
        }

        public static bool GetKey(KeyCode key) => Current.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Current.Contains(key) && !Previous.Contains(key);

        public static bool GetKeyUp(KeyCode key) => !Current.Contains(key) && Previous.Contains(key);

        internal static void EndFrame()
        {
            Previous.Clear();
            Previous.UnionWith(Current);
            previousMousePosition = mousePosition;
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        LeftCurlyBracket = 123,
        Pipe = 124,
        RightCurlyBracket = 125,
        Tilde = 126,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightApple = 309,
        LeftApple = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329,
        JoystickButton0 = 330
    }

    public static class Screen
    {
        /// <summary>
        /// These are a fixed default that the host may assign. In Unity they report the real window
        /// size and cannot be set.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Debug
    {
        /// <summary>
        /// This prints a plain line on standard output. Unity sends it to its log marked as a
        /// warning.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public static class Resources
    {
        // 已加载的对象：活着的 GameObject 及其组件，加上登记过的资源（Sprite、Font、Material ...）。
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (go is T g)
                {
                    result.Add(g);
                }
                foreach (Component c in go.ComponentsSnapshot())
                {
                    if (c is T tc)
                    {
                        result.Add(tc);
                    }
                }
            }
            foreach (Object asset in Object.LiveAssets())
            {
                if (asset is T ta)
                {
                    result.Add(ta);
                }
            }
            return result.ToArray();
        }

        // 内置资源：按名字返回一个空白的占位资源（同名只建一次）。
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            foreach (Object asset in Object.LiveAssets())
            {
                if (asset is T t && asset.name == path)
                {
                    return t;
                }
            }
            // Any path succeeds here and yields an empty object with that name. Unity loads only
            // the built-in resources it ships and reports an error for any other name.
            var created = (T)Activator.CreateInstance(typeof(T), true)!;
            created.name = path;
            if (!Object.IsRegisteredAsset(created))
            {
                Object.RegisterAsset(created);
            }
            return created;
        }
    }

    public enum ForceMode
    {
        Force,
        Impulse,
        VelocityChange,
        Acceleration
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;

        // 刚体位置即所在物体的位置。
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            // The position argument is ignored, so no torque arises and angularVelocity is left as
            // it is. Unity also spins the body when the point is off its centre of mass.
            Vector3 dv = mode switch
            {
                ForceMode.Force => force * Time.fixedDeltaTime / mass,
                ForceMode.Impulse => force / mass,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                _ => force
            };
            linearVelocity += dv;
        }
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, -1);

        // 在活着的、启用的碰撞体里找：所在层在 layerMask 内，且位置到球心的距离不超过半径；按距离排序。
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var hits = new List<(Collider c, float d)>();
            // Each collider counts as the single point at its transform. A large collider whose
            // centre lies beyond the radius is therefore missed here, while Unity tests the
            // collider's shape and returns hits in no set order.
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                float d = Vector3.Distance(position, c.transform.position);
                if (d <= radius)
                {
                    hits.Add((c, d));
                }
            }
            hits.Sort((a, b) => a.d.CompareTo(b.d));
            return hits.ConvertAll(h => h.c).ToArray();
        }
    }
}
