/*
 * Keeps a container window's scrollbar covering only the viewport's visible height rather than the
 * whole row area. Bind must run first to set the bar and viewport; until then LateUpdate does
 * nothing. LateUpdate maps the viewport's corners into the bar's parent space and anchors the bar
 * along the parent's right edge with matching vertical offsets. The layout is rewritten only when
 * those offsets change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolviZo
{
    // Keeps the scrollbar at the container window's own visible height instead of the full row height.
    internal sealed class ScrollbarFollower : MonoBehaviour
    {
        internal const float ScrollbarReserve = 20f;

        private RectTransform _bar;
        private RectTransform _viewport;
        /// <summary>
        /// NaN never compares equal, so the first LateUpdate always applies the layout.
        /// </summary>
        private float _lastTop = float.NaN;
        private float _lastBottom = float.NaN;

        internal void Bind(RectTransform viewport)
        {
            _bar = (RectTransform)transform;
            _viewport = viewport;
        }

        private void LateUpdate()
        {
            if (_bar == null || _viewport == null)
            {
                return;
            }
            // The container window's own rect, converted into the scrollbar's parent.
            Rect viewRect = _viewport.rect;
            RectTransform parent = (RectTransform)_bar.parent;
            // The corners go through world space, which makes the conversion independent of how
            // the viewport and the bar's parent are nested.
            Vector2 minInParent = parent.InverseTransformPoint(_viewport.TransformPoint(viewRect.min));
            Vector2 maxInParent = parent.InverseTransformPoint(_viewport.TransformPoint(viewRect.max));
            float top = maxInParent.y - parent.rect.yMax;    // offsetMax.y: 0 rests at the parent's top edge
            float bottom = minInParent.y - parent.rect.yMin; // offsetMin.y
            // Skipping unchanged offsets avoids rewriting the RectTransform every frame.
            if (Mathf.Approximately(top, _lastTop) && Mathf.Approximately(bottom, _lastBottom))
            {
                return;
            }
            _lastTop = top;
            _lastBottom = bottom;
            // Stretching vertically along the right edge makes offsetMin.y and offsetMax.y
            // distances from the parent's bottom and top edges, matching the computed values.
            _bar.anchorMin = new Vector2(1f, 0f);
            _bar.anchorMax = new Vector2(1f, 1f);
            _bar.pivot = new Vector2(1f, 1f);
            _bar.offsetMin = new Vector2(2f, bottom);
            _bar.offsetMax = new Vector2(-2f, top);
            // Setting sizeDelta last overrides the 2 and -2 horizontal insets with the configured
            // width, while the height set by the offsets is kept.
            _bar.sizeDelta = new Vector2(ConfigWizard.ScrollbarWidth, _bar.sizeDelta.y);
        }
    }
}
