// 替身（stand-in）：Unity 引擎的 UnityEngine.UI（Graphic、Image、RawImage、Text、Selectable、Button、Slider、Scrollbar、ScrollRect、LayoutElement、RectMask2D、Shadow、Outline）。不是真品，只有本插件调用到的成员。
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// These UI components hold their settings as plain fields and nothing here draws, builds a
    /// mesh or lays out. Only ScrollRect acts, by moving its content on scroll and syncing a
    /// vertical scrollbar once per frame.
    /// </summary>
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class MaskableGraphic : Graphic
    {
    }

    // 显示一块纹理；uvRect 是显示的那一块（0..1 的纹理坐标）。
    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite;
        public Type type;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock => new()
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic;
        public bool interactable = true;

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new();
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;
        private float _minValue;
        private float _maxValue = 1f;
        private bool _wholeNumbers;

        public Direction direction;
        /// <summary>
        /// A value change never moves fillRect or handleRect here, whereas Unity's Slider
        /// repositions them.
        /// </summary>
        public RectTransform fillRect;
        public RectTransform handleRect;
        public SliderEvent onValueChanged = new();

        // 改范围或取整方式时，当前值按新规则重新夹取（变了也触发 onValueChanged）。
        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set
            {
                _wholeNumbers = value;
                Set(_value);
            }
        }

        // 赋值时夹在 [minValue, maxValue] 内，wholeNumbers 时取整；值变了就触发 onValueChanged。
        public float value
        {
            get => _value;
            set => Set(value);
        }

        private void Set(float input)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (v == _value)
            {
                return;
            }
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        public Direction direction;
        public RectTransform handleRect;
        // 滑块位置 0..1（玩家拖动滑块时改的就是它）。
        public float value;
    }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public bool inertia = true;
        public float scrollSensitivity = 1f;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
        public float verticalScrollbarSpacing;

        private float ViewHeight => viewport != null ? viewport.rect.height : transform is RectTransform rt ? rt.rect.height : 0f;

        private float Overflow => content != null ? Mathf.Max(0f, content.rect.height - ViewHeight) : 0f;

        // 1 = 顶端，0 = 底端；内容向上移动 anchoredPosition.y 即向下滚动。
        public float verticalNormalizedPosition
        {
            get
            {
                float overflow = Overflow;
                return overflow <= 0f ? 1f : 1f - content.anchoredPosition.y / overflow;
            }
            set
            {
                if (content == null)
                {
                    return;
                }
                Vector2 p = content.anchoredPosition;
                p.y = (1f - value) * Overflow;
                content.anchoredPosition = p;
            }
        }

        // 帧末与竖向滚动条对账：滚动条被拖动过（值变了）就让内容跟过去，否则滚动条跟着内容。
        private float? m_barValue;

        public void LateUpdate()
        {
            if (verticalScrollbar == null || content == null)
            {
                return;
            }
            if (m_barValue.HasValue && verticalScrollbar.value != m_barValue.Value)
            {
                verticalNormalizedPosition = verticalScrollbar.value;
            }
            verticalScrollbar.value = verticalNormalizedPosition;
            m_barValue = verticalScrollbar.value;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (content == null || !vertical)
            {
                return;
            }
            Vector2 p = content.anchoredPosition;
            p.y -= data.scrollDelta.y * scrollSensitivity;
            // Only Clamped limits the offset. Unlike in Unity, Elastic content is never pulled
            // back and inertia has no effect.
            if (movementType == MovementType.Clamped)
            {
                p.y = Mathf.Clamp(p.y, 0f, Overflow);
            }
            content.anchoredPosition = p;
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
    }

    public class RectMask2D : UIBehaviour
    {
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new(1f, -1f);
    }

    public class Outline : Shadow
    {
    }
}
