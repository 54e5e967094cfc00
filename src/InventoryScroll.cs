/*
 * Lets the player inventory grid scroll vertically once it holds more rows than fit. Ensure is the
 * entry point: when the GUI's player grid is a new object and the feature is active, Build adds a
 * ScrollRect to the grid, with the grid's root as content and a scrollbar created by BuildBar. On
 * every call Ensure then matches the ScrollRect, any RectMask2D on the grid and the scrollbar to
 * the Active setting. ScrollByWheel moves the content directly and needs Ensure to have built the
 * ScrollRect first. The built objects are kept in static fields and torn down by Release before
 * each rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo
{
    // 背包扩容后给玩家背包网格加上竖向滚动与滚动条
    internal static class InventoryScroll
    {
        internal const int MaxVisibleRows = 9;
        private const float BarWidth = 10f;
        private const float BarGap = 8f;
        /// <summary>
        /// Scroll distance per wheel notch is RowHeight times RowsPerNotch, 70 times 5 = 350 units.
        /// </summary>
        private const float RowHeight = 70f;
        private const int RowsPerNotch = 5;

        private static ScrollRect _scroll;
        private static Scrollbar _bar;
        private static InventoryGrid _bound;

        internal static bool Active =>
            SolviZoPlugin.ModEnabled.Value
            && SolviZoPlugin.BigBackpackEnabled.Value
            && !SeneaLCompat.Suppress(SeneaLCompat.Features.Backpack);

        internal static ScrollRect Scroll => _scroll;

        internal static void ScrollByWheel(float delta)
        {
            var position = _scroll.content.anchoredPosition;
            // A positive delta lowers the content's y; for example one notch moves it by 350.
            position.y -= Notches(delta) * RowHeight * RowsPerNotch;
            _scroll.content.anchoredPosition = position;
        }

        // 鼠标滚轮按整格计；触控板等小增量按比例放大
        private static float Notches(float delta)
        {
            // Example: 0.1 becomes one notch and 0.05 half a notch; 1.4 rounds to one and 0.5
            // away from zero, to one.
            if (Mathf.Abs(delta) < 0.5f)
            {
                return delta * 10f;
            }
            return (float)System.Math.Round(delta, System.MidpointRounding.AwayFromZero);
        }

        internal static void Ensure(InventoryGui gui)
        {
            var grid = gui.m_playerGrid;
            if (grid == null || grid.m_gridRoot == null)
            {
                return;
            }

            // A rebuild happens only when the GUI hands over a different grid object, and only
            // while the feature is active.
            if (_bound != grid)
            {
                if (!Active)
                {
                    return;
                }
                Build(gui, grid);
            }

            // Turning the feature off disables scrolling and puts the content back at the origin
            // so the grid shows from its first row.
            if (_scroll != null && _scroll.enabled != Active)
            {
                _scroll.enabled = Active;
                if (!Active && _scroll.content != null)
                {
                    _scroll.content.anchoredPosition = Vector2.zero;
                }
            }

            // A RectMask2D is only switched on or off here, never added, so clipping depends on
            // one already being on the grid.
            var mask = grid.GetComponent<RectMask2D>();
            if (mask != null && mask.enabled != Active)
            {
                mask.enabled = Active;
            }

            if (_bar != null && _bar.gameObject.activeSelf != Active)
            {
                _bar.gameObject.SetActive(Active);
            }
        }

        private static void Build(InventoryGui gui, InventoryGrid grid)
        {
            // The previous ScrollRect and bar are destroyed first, so a grid never carries two of
            // them.
            Release();
            var viewport = grid.transform as RectTransform;
            // The grid's own RectTransform becomes the viewport and m_gridRoot the content that
            // moves inside it.
            var scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.content = grid.m_gridRoot;
            scroll.viewport = viewport;
            scroll.horizontal = false;
            scroll.vertical = true;
            // Clamped movement with no inertia keeps the content from overshooting the ends of the
            // grid.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.inertia = false;
            scroll.verticalScrollbar = BuildBar(gui);
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            scroll.verticalScrollbarSpacing = 0f;
            _scroll = scroll;
            _bound = grid;
        }

        private static Scrollbar BuildBar(InventoryGui gui)
        {
            var parent = gui.m_player;
            if (parent == null)
            {
                // Without the player panel no bar is made, and the ScrollRect is built with no
                // scrollbar.
                return null;
            }

            var background = parent.Find("Bkg");
            var backgroundImage = background != null ? background.GetComponent<Image>() : null;
            // The bar borrows the panel background's sprite, sliced, so it matches the panel's
            // frame; a missing background leaves it with no sprite.
            var sprite = backgroundImage != null ? backgroundImage.sprite : null;

            var barObject = new GameObject("BianJieGongYi_ScrollBar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            var barRect = (RectTransform)barObject.transform;
            barRect.SetParent(parent, false);
            // Anchored to the panel's right edge over its full height; offsets place it 8 units
            // outside that edge and 10 units wide.
            barRect.anchorMin = new Vector2(1f, 0f);
            barRect.anchorMax = new Vector2(1f, 1f);
            barRect.pivot = new Vector2(0f, 1f);
            barRect.offsetMin = new Vector2(BarGap, 0f);
            barRect.offsetMax = new Vector2(BarGap + BarWidth, 0f);

            var barImage = barObject.GetComponent<Image>();
            barImage.sprite = sprite;
            barImage.type = Image.Type.Sliced;
            barImage.color = new Color(0.08f, 0.08f, 0.08f, 0.55f);
            barImage.raycastTarget = true;

            var slidingArea = new GameObject("SlidingArea", typeof(RectTransform));
            var slidingRect = (RectTransform)slidingArea.transform;
            slidingRect.SetParent(barRect, false);
            slidingRect.anchorMin = Vector2.zero;
            slidingRect.anchorMax = Vector2.one;
            slidingRect.offsetMin = Vector2.zero;
            slidingRect.offsetMax = Vector2.zero;

            var handle = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            var handleRect = (RectTransform)handle.transform;
            handleRect.SetParent(slidingRect, false);
            // The handle fills the sliding area; the Scrollbar then resizes and moves it through
            // its anchors.
            handleRect.anchorMin = Vector2.zero;
            handleRect.anchorMax = Vector2.one;
            handleRect.offsetMin = Vector2.zero;
            handleRect.offsetMax = Vector2.zero;

            var handleImage = handle.GetComponent<Image>();
            handleImage.sprite = sprite;
            handleImage.type = Image.Type.Sliced;
            handleImage.color = new Color(0.86f, 0.83f, 0.72f, 0.95f);

            var bar = barObject.GetComponent<Scrollbar>();
            // Bottom-to-top direction makes the ScrollRect drive the bar with the top of the
            // content at a value of 1.
            bar.direction = Scrollbar.Direction.BottomToTop;
            bar.handleRect = handleRect;
            bar.targetGraphic = handleImage;
            bar.transition = Selectable.Transition.ColorTint;
            _bar = bar;
            return bar;
        }

        private static void Release()
        {
            if (_bar != null)
            {
                Object.Destroy(_bar.gameObject);
                _bar = null;
            }
            if (_scroll != null)
            {
                // Only the ScrollRect component is destroyed; the grid object it sits on stays.
                Object.Destroy(_scroll);
                _scroll = null;
            }
            _bound = null;
        }
    }
}
