/*
 * Lets the player move the open container panel by holding a configured key while moving the
 * mouse. Each UpdateLocal call measures the mouse movement since the previous call and, when
 * dragging is enabled, the key is held and the container panel is active, moves the panel by that
 * amount converted into canvas units.
 */
using UnityEngine;

namespace SolviZo
{
    // ============================================================
    //  箱子面板拖动
    // ------------------------------------------------------------
    //  按住配置里的拖动键 + 移动鼠标，就能把打开的箱子面板换个地方
    // ============================================================
    internal static class PanelDrag
    {
        /// <summary>
        /// Updated on every call, even when nothing is dragged, so the delta never includes
        /// movement made while the key was up.
        /// </summary>
        private static Vector3 _lastMousePos;

        internal static void UpdateLocal()
        {
            Vector3 mousePos = Input.mousePosition;
            Vector2 mouseDelta = mousePos - _lastMousePos;
            _lastMousePos = mousePos;

            // No mouse movement means nothing to do, so this returns before the config and UI
            // lookups.
            if (mouseDelta.sqrMagnitude <= 0f)
            {
                return;
            }

            if (!SolviZoPlugin.PanelDragEnabled.Value)
            {
                return;
            }

            // 只在按住拖动键（SolviZoPlugin.PanelDragKey）时拖
            if (!KeyboardExtensions.IsKeyHeld(SolviZoPlugin.PanelDragKey.Value))
            {
                return;
            }

            var inventoryGui = InventoryGui.instance;
            if (inventoryGui == null || inventoryGui.m_container == null ||
                !inventoryGui.m_container.gameObject.activeSelf)
            {
                return;
            }

            Drag(inventoryGui.m_container, mouseDelta);
        }

        // 光标朝右（delta 为正）时窗口得跟着朝右走
        private static void Drag(RectTransform target, Vector2 delta)
        {
            // 屏幕像素按所在 Canvas 的缩放换算成面板坐标
            var canvas = target.GetComponentInParent<Canvas>();
            // With a canvas scaleFactor of 2, moving the mouse 10 screen pixels moves the panel 5
            // units, so the panel stays under the cursor.
            target.anchoredPosition += delta / (canvas != null ? canvas.scaleFactor : 1f);
        }
    }
}
