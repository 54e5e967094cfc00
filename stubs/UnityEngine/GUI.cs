// 替身（stand-in）：Unity 引擎的即时 GUI（GUI、GUIStyle、GUIContent、Event）、Canvas、Camera 及若干枚举。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        // 本帧 GUI.Label 画出的内容与当时样式的副本（EngineLoop.Frame 开始时清空），一次运行可以读取。
        public static readonly List<(Rect rect, string text, GUIStyle style)> Drawn = new();

        public static GUISkin skin { get; } = new();

        // 只在重绘（或不在 OnGUI 里直接调用）时记下画出的内容，输入事件那几次调用不重复记。
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current == null || Event.current.type == EventType.Repaint)
            {
                Drawn.Add((position, text, new GUIStyle(style)));
            }
        }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
    }

    public class GUISkin
    {
        public GUIStyle label = new();
    }

    public class GUIStyleState
    {
        public Color textColor = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            richText = other.richText;
            clipping = other.clipping;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool richText = true;
        public TextClipping clipping;
        public GUIStyleState normal = new();

        // 粗略的排版：每个字符占半个字号宽（全角字符一个字号宽），每行高 1.2 个字号。
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13;
            string text = content?.text ?? "";
            float widest = 0f;
            string[] lines = text.Split('\n');
            foreach (string line in lines)
            {
                float w = 0f;
                // Every character counts toward the width, including rich text tags such as <b>.
                // Unity leaves those tags out of the measured size when richText is on.
                foreach (char ch in line)
                {
                    w += ch < 0x2E80 ? size * 0.5f : size;
                }
                widest = Mathf.Max(widest, w);
            }
            return new Vector2(widest, lines.Length * size * 1.2f);
        }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        Repaint = 7,
        Used = 12
    }

    // GUI 事件；mousePosition 是 GUI 坐标（左上角为原点，y 向下）。
    public class Event
    {
        public static Event current { get; set; }

        public EventType type;
        public int button;
        public Vector2 mousePosition;

        public void Use()
        {
            type = EventType.Used;
        }

        internal static Vector2 GuiMousePosition() => new(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        // 由宿主设置的鼠标状态得出本帧的 GUI 输入事件：鼠标键（左、右、中）按下、松开，按住时移动则是拖动。
        internal static List<Event> FromInput()
        {
            // Only mouse presses, releases and drags become events here. Unity also sends key,
            // scroll-wheel and mouse-move events, so OnGUI code that waits for those never sees
            // them in this stub.
            var events = new List<Event>();
            Vector2 pos = GuiMousePosition();
            bool moved = Input.mousePosition != Input.previousMousePosition;
            for (int b = 0; b < 3; b++)
            {
                KeyCode key = KeyCode.Mouse0 + b;
                if (Input.GetKeyDown(key))
                {
                    events.Add(new Event { type = EventType.MouseDown, button = b, mousePosition = pos });
                }
                else if (Input.GetKey(key) && moved)
                {
                    events.Add(new Event { type = EventType.MouseDrag, button = b, mousePosition = pos });
                }
                else if (Input.GetKeyUp(key))
                {
                    events.Add(new Event { type = EventType.MouseUp, button = b, mousePosition = pos });
                }
            }
            return events;
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextClipping
    {
        Overflow,
        Clip
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public float scaleFactor = 1f;
        public Camera worldCamera;
    }
}
