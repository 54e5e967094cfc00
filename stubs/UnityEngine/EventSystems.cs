// 替身（stand-in）：Unity 引擎的 UnityEngine.EventSystems（指针事件数据、滚轮接口，以及事件系统把鼠标输入派发给界面元件的部分）。不是真品，只有本插件调用到的成员。
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 scrollDelta;
    }

    public interface IScrollHandler
    {
        void OnScroll(PointerEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour
    {
    }

    // 事件系统的派发（每帧一次，在 Update 之前）：界面坐标即屏幕像素。
    // 射线：指针落在哪些启用、raycastTarget 的 Graphic 的矩形里，取层级顺序中最后（画在最上面）的一个。
    // 滚轮：从命中的物体沿父链向上，找到第一个有 IScrollHandler 的物体，调用它上面所有的 OnScroll。
    // 点击：左键在某个 Button 上按下、又在同一个 Button 上松开，且它可交互，则触发 onClick。
    internal static class PointerInput
    {
        private static Button _pressed;

        internal static void Dispatch()
        {
            Vector2 pointer = Input.mousePosition;
            GameObject hit = Raycast(pointer);
            var data = new PointerEventData { scrollDelta = Input.mouseScrollDelta };
            if (hit != null && data.scrollDelta != Vector2.zero)
            {
                for (Transform t = hit.transform; t != null; t = t.parent)
                {
                    IScrollHandler[] handlers = HandlersOn<IScrollHandler>(t.gameObject);
                    if (handlers.Length > 0)
                    {
                        foreach (IScrollHandler h in handlers)
                        {
                            h.OnScroll(data);
                        }
                        break;
                    }
                }
            }
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                // Only a Button receives clicks here. Unity sends the click to the nearest
                // IPointerClickHandler on the hit object or its parents, whatever component that
                // is.
                _pressed = hit != null ? hit.GetComponentInParent<Button>() : null;
            }
            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                Button released = hit != null ? hit.GetComponentInParent<Button>() : null;
                Button pressed = _pressed;
                _pressed = null;
                if (pressed != null && released == pressed && pressed.isActiveAndEnabled && pressed.interactable)
                {
                    pressed.onClick.Invoke();
                }
            }
        }

        private static T[] HandlersOn<T>(GameObject go)
        {
            var list = new List<T>();
            foreach (T h in go.GetComponents<T>())
            {
                if (h is not Behaviour b || b.isActiveAndEnabled)
                {
                    list.Add(h);
                }
            }
            return list.ToArray();
        }

        private static GameObject Raycast(Vector2 pointer)
        {
            GameObject top = null;
            var corners = new Vector3[4];
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (go.transform.parent == null)
                {
                    Visit(go, pointer, corners, ref top);
                }
            }
            return top;
        }

        private static void Visit(GameObject go, Vector2 pointer, Vector3[] corners, ref GameObject top)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Graphic g in go.GetComponents<Graphic>())
            {
                if (g.enabled && g.raycastTarget && g.rectTransform != null)
                {
                    g.rectTransform.GetWorldCorners(corners);
                    // Corners 0 and 2 are treated as the bottom-left and top-right of an unrotated
                    // box. Unity's hit test also handles rotated rectangles.
                    if (pointer.x >= corners[0].x && pointer.x <= corners[2].x && pointer.y >= corners[0].y && pointer.y <= corners[2].y)
                    {
                        top = go;
                        break;
                    }
                }
            }
            foreach (Transform child in go.transform.ChildrenSnapshot())
            {
                Visit(child.gameObject, pointer, corners, ref top);
            }
        }
    }
}
