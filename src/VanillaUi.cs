/*
 * Finds the game's own UI assets at runtime and applies them to Unity UI images, buttons,
 * scrollbars and sliders so that the mod's windows look like the game's. The UIAtlas sprite atlas
 * and the litpanel material are looked up by name and cached in static fields. Reset, which
 * UseStartup calls when a different FejdStartup arrives, clears that cache. Panel backgrounds fall
 * back through three sources, and every Apply method leaves a target unchanged where a sprite is
 * missing. BuildScrollbar creates a scrollbar hierarchy and then styles it through
 * ApplyScrollbarStyle.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
namespace SolviZo
{
    // 游戏真实 UI 的样式来源：
    //   精灵：图集 UIAtlas 里的 woodpanel_*/button/UISprite/Background，带 border 的精灵切 Sliced。
    //   按钮：代码补状态色（ColorTint），文字用原版橙色。
    //   滚动条：状态色 + 半透明底板。
    //   面板背景：先找图集，找不到再从主菜单的大图或物品栏面板的 Bkg 取，材质用 litpanel。
    internal static partial class VanillaUi
    {
        /// <summary>
        /// Last FejdStartup passed to UseStartup; PanelSprite reads its m_mainMenu as the second
        /// background source. Reset does not clear it.
        /// </summary>
        private static FejdStartup _startup;
        private static SpriteAtlas _uiAtlas;
        /// <summary>
        /// The resolved flags become true only when a lookup finds something, so a missing atlas or
        /// material is searched for again on every call until it turns up.
        /// </summary>
        private static bool _uiAtlasResolved;
        private static Material _panelMaterial;
        private static bool _panelMaterialResolved;

        // 当作面板背景的最小尺寸，小图不计。
        private const float MinPanelWidth = 200f;
        private const float MinPanelHeight = 120f;
        private const string ButtonSpriteName = "button";
        private const string UiSpriteName = "UISprite";
        private const string BackgroundSpriteName = "Background";
        /// <summary>
        /// Tried in order; the first name for which the atlas returns a sprite wins.
        /// </summary>
        private static readonly string[] PanelSpriteNames = { "woodpanel_settings", "woodpanel_trophys" };
        // 原版文字橙色。
        internal static readonly Color VanillaOrange = new Color(1f, 0.631f, 0.235f, 1f);

        /// <summary>
        /// Clears only the cached atlas and material, so the next UiAtlas or PanelMaterial call
        /// repeats its lookup.
        /// </summary>
        internal static void Reset()
        {
            _uiAtlas = null;
            _uiAtlasResolved = false;
            _panelMaterial = null;
            _panelMaterialResolved = false;
        }

        /// <summary>记下当前的 FejdStartup，换了就清空缓存。</summary>
        internal static void UseStartup(FejdStartup startup)
        {
            // Null or the same startup keeps the caches; a different one replaces the stored
            // startup and drops them.
            if (startup != null && startup != _startup)
            {
                _startup = startup;
                Reset();
            }
        }

        private static SpriteAtlas UiAtlas()
        {
            if (_uiAtlasResolved)
            {
                return _uiAtlas;
            }
            _uiAtlas = FindByName<SpriteAtlas>("UIAtlas");
            _uiAtlasResolved = _uiAtlas != null;
            return _uiAtlas;
        }

        private static Material PanelMaterial()
        {
            if (_panelMaterialResolved)
            {
                return _panelMaterial;
            }
            _panelMaterial = FindByName<Material>("litpanel");
            _panelMaterialResolved = _panelMaterial != null;
            return _panelMaterial;
        }

        /// <summary>
        /// Falls back in three steps: the named atlas sprites, then a large image under the main
        /// menu, then the inventory's Bkg image. Returns null when all three fail.
        /// </summary>
        internal static Sprite PanelSprite()
        {
            SpriteAtlas atlas = UiAtlas();
            if (atlas != null)
            {
                foreach (var name in PanelSpriteNames)
                {
                    Sprite s = atlas.GetSprite(name);
                    if (s != null)
                    {
                        return s;
                    }
                }
            }
            return FromBigSprite(_startup != null ? _startup.m_mainMenu : null) ?? FromInventory();
        }

        internal static bool ApplyPanelBackground(Image target)
        {
            Sprite sprite = PanelSprite();
            // When no sprite is found, the target is not touched, and the false result tells the
            // caller to keep its own background.
            if (target == null || sprite == null)
            {
                return false;
            }
            target.sprite = sprite;
            target.type = SliceTypeFor(sprite);
            // White leaves the sprite's own colours untinted.
            target.color = Color.white;
            Material mat = PanelMaterial();
            // Without litpanel the image keeps whatever material it already had.
            if (mat != null)
            {
                target.material = mat;
            }
            return true;
        }

        // 带 border 的精灵切 Sliced，否则 Simple。
        private static Image.Type SliceTypeFor(Sprite sprite)
        {
            Vector4 b = sprite.border;
            // Any edge over 0.01 counts as a border: a border of (0,0,0,0) gives Simple, and
            // (0,8,0,0) gives Sliced.
            return (b.x > 0.01f || b.y > 0.01f || b.z > 0.01f || b.w > 0.01f) ? Image.Type.Sliced : Image.Type.Simple;
        }

        // 主菜单（FejdStartup.m_mainMenu）里找第一张够大的图当面板背景。
        private static Sprite FromBigSprite(GameObject root)
        {
            if (root == null)
            {
                return null;
            }
            // Includes inactive children and walks them in hierarchy order, so the first image
            // whose current rect is at least 200 by 120 wins.
            foreach (var img in root.GetComponentsInChildren<Image>(true))
            {
                if (img.sprite == null)
                {
                    continue;
                }
                Rect r = img.rectTransform.rect;
                if (r.width >= MinPanelWidth && r.height >= MinPanelHeight)
                {
                    return img.sprite;
                }
            }
            return null;
        }

        // 游戏内：用物品栏/容器面板的 Bkg 背景。
        private static Sprite FromInventory()
        {
            InventoryGui inv = InventoryGui.instance;
            // The player panel is tried before the container panel.
            return inv == null ? null : FindBkg(inv.m_player) ?? FindBkg(inv.m_container);
        }

        private static Sprite FindBkg(RectTransform panel)
        {
            if (panel == null)
            {
                return null;
            }
            // Find with a plain name only searches the panel's direct children.
            Transform bkg = panel.Find("Bkg");
            if (bkg == null)
            {
                return null;
            }
            Image fill = bkg.GetComponent<Image>();
            return fill == null ? null : fill.sprite;
        }

        // 按钮的状态色。
        internal static ColorBlock ButtonColors()
        {
            ColorBlock c = ColorBlock.defaultColorBlock;
            c.normalColor = new Color(0.824f, 0.824f, 0.824f, 1f);
            // Components above 1 brighten the graphic under ColorTint, so a hovered button looks
            // lighter than its sprite.
            c.highlightedColor = new Color(1.3f, 1.3f, 1.3f, 1f);
            c.pressedColor = new Color(0.537f, 0.556f, 0.556f, 1f);
            c.selectedColor = new Color(0.824f, 0.824f, 0.824f, 1f);
            c.disabledColor = new Color(0.566f, 0.566f, 0.566f, 0.502f);
            c.colorMultiplier = 1f;
            c.fadeDuration = 0.1f;
            return c;
        }

        // 滚动条的状态色。
        internal static ColorBlock ScrollbarColors()
        {
            ColorBlock c = ColorBlock.defaultColorBlock;
            c.normalColor = new Color(0.926f, 0.645f, 0.34f, 1f);
            c.highlightedColor = new Color(1f, 0.786f, 0.088f, 1f);
            c.pressedColor = new Color(0.838f, 0.647f, 0.03f, 1f);
            c.selectedColor = new Color(1f, 0.786f, 0.088f, 1f);
            c.disabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f);
            c.colorMultiplier = 1f;
            c.fadeDuration = 0.1f;
            return c;
        }

        private static Sprite AtlasSprite(string name)
        {
            SpriteAtlas atlas = UiAtlas();
            return atlas == null ? null : atlas.GetSprite(name);
        }

        // 按钮：换成图集里的 button 精灵，补状态色，文字改成原版橙色、居中。
        internal static bool ApplyButtonStyle(Button button, int fontSize = 16)
        {
            if (button == null)
            {
                return false;
            }
            Image img = button.GetComponent<Image>();
            // Returns true only when the atlas sprite was applied; the tint colours and label
            // style are still set whenever the button exists, even with no sprite.
            bool styled = false;
            Sprite buttonSprite = AtlasSprite(ButtonSpriteName);
            if (img != null && buttonSprite != null)
            {
                img.sprite = buttonSprite;
                img.type = SliceTypeFor(buttonSprite);
                // GuiScale is 1, so sliced borders keep the sprite's own pixel size.
                img.pixelsPerUnitMultiplier = GuiScale;
                // Pointing button.image at this Image makes it the graphic that the colour tint
                // acts on.
                button.image = img;
                styled = true;
            }
            button.transition = Selectable.Transition.ColorTint;
            button.colors = ButtonColors();
            // Only the first Text found, inactive ones included, is restyled.
            Text label = button.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.color = VanillaOrange;
                label.fontSize = fontSize;
                label.alignment = TextAnchor.MiddleCenter;
            }
            return styled;
        }

        // 精灵的 pixelsPerUnitMultiplier。
        private static float GuiScale => 1f;

        // 滚动条：handle 用 UISprite，底板用 Background，半透明。
        internal static void ApplyScrollbarStyle(Scrollbar bar)
        {
            if (bar == null)
            {
                return;
            }
            bar.transition = Selectable.Transition.ColorTint;
            bar.colors = ScrollbarColors();

            Sprite uiSprite = AtlasSprite(UiSpriteName);
            // The cast yields null when targetGraphic is not an Image, and the handle is then left
            // as it is.
            var handleImg = bar.targetGraphic as Image;
            if (handleImg != null && uiSprite != null)
            {
                handleImg.sprite = uiSprite;
                handleImg.type = Image.Type.Simple;
                handleImg.pixelsPerUnitMultiplier = GuiScale;
            }

            Image barImg = bar.GetComponent<Image>();
            Sprite groove = AtlasSprite(BackgroundSpriteName);
            if (barImg != null)
            {
                if (groove != null)
                {
                    barImg.sprite = groove;
                    barImg.type = Image.Type.Simple;
                }
                // Alpha 0.12 is applied even when no Background sprite was found, so the track
                // stays faint either way.
                barImg.color = new Color(1f, 1f, 1f, 0.12f);
            }
        }

        // 滑块：设 handle 尺寸，填充条换 UISprite 并染橙色，滑动区左右各缩进半个 handle。
        internal static void ApplySliderStyle(Slider slider, float handleW, float handleH)
        {
            if (slider == null)
            {
                return;
            }
            if (slider.handleRect != null)
            {
                slider.handleRect.sizeDelta = new Vector2(handleW, handleH);
            }
            Sprite uiSprite = AtlasSprite(UiSpriteName);
            if (slider.fillRect != null && uiSprite != null)
            {
                Image fill = slider.fillRect.GetComponent<Image>();
                if (fill != null)
                {
                    fill.sprite = uiSprite;
                    fill.type = SliceTypeFor(uiSprite);
                    fill.color = VanillaOrange;
                }
            }
            if (slider.handleRect != null && slider.handleRect.parent != null)
            {
                var slide = (RectTransform)slider.handleRect.parent;
                // Example: handleW 20 gives an inset of 10, so the slide area shrinks by 10 on
                // each side. At minimum and full value, the handle's edges then line up with the
                // slider's ends instead of sticking out by half its width.
                float inset = handleW * 0.5f;
                slide.offsetMin = new Vector2(inset, slide.offsetMin.y);
                slide.offsetMax = new Vector2(-inset, slide.offsetMax.y);
            }
        }

        /// <summary>代码自建一个竖直（自下而上）的滚动条并套用原版样式。</summary>
        internal static Scrollbar BuildScrollbar(Transform parent, string name)
        {
            // Builds Scrollbar, SlidingArea and Handle objects; the bar's own size and position
            // are left to the caller or the parent's layout.
            var barObj = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            var barRt = (RectTransform)barObj.transform;
            barRt.SetParent(parent, false);
            // A raycast target on the track lets clicks on the empty track reach the Scrollbar.
            barObj.GetComponent<Image>().raycastTarget = true;

            var area = new GameObject("SlidingArea", typeof(RectTransform));
            var areaRt = (RectTransform)area.transform;
            areaRt.SetParent(barRt, false);
            areaRt.anchorMin = Vector2.zero;
            areaRt.anchorMax = Vector2.one;
            areaRt.offsetMin = Vector2.zero;
            areaRt.offsetMax = Vector2.zero;

            var handle = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            var handleRt = (RectTransform)handle.transform;
            handleRt.SetParent(areaRt, false);
            // The Scrollbar rewrites the vertical anchors from its value and size; the x anchors
            // at 0.5 keep the handle centred at its fixed width.
            handleRt.anchorMin = new Vector2(0.5f, 0f);
            handleRt.anchorMax = new Vector2(0.5f, 1f);
            handleRt.pivot = new Vector2(0.5f, 0.5f);
            handleRt.sizeDelta = new Vector2(ConfigWizard.ScrollbarHandleWidth, 0f);
            Image handleImg = handle.GetComponent<Image>();

            var bar = barObj.GetComponent<Scrollbar>();
            bar.direction = Scrollbar.Direction.BottomToTop;
            bar.handleRect = handleRt;
            bar.targetGraphic = handleImg;
            // Styling comes last because ApplyScrollbarStyle finds the handle through
            // targetGraphic, which is assigned just above.
            ApplyScrollbarStyle(bar);
            return bar;
        }
    }
}
