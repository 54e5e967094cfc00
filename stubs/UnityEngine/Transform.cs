// 替身（stand-in）：Unity 引擎的 UnityEngine.Transform / RectTransform。不是真品，只有本插件调用到的成员。
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Transform and RectTransform as a plain parent and child tree; unlike Unity, root
    /// transforms have no scene-level order, and reparenting with worldPositionStays keeps world
    /// position and rotation but not world scale.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private List<Transform> _children = new();
        private Vector3 _localPosition;

        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public virtual Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Transform parent => _parent;

        public Transform root => _parent == null ? this : _parent.root;

        public int childCount => _children.Count;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        internal List<Transform> ChildrenSnapshot() => new(_children);

        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// A root always reports 0 here, where Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                // Root transforms are left where they are, whereas Unity would reorder them among
                // the scene roots.
                return;
            }
            List<Transform> list = _parent._children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Detach();
            if (p != null)
            {
                _parent = p;
                p._children.Add(this);
            }
            // Only world position and rotation are restored. Unity also adjusts localScale to keep
            // the world scale, so here a scaled parent changes a child's size.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        internal void Detach()
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
                _parent = null;
            }
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            position = pos;
            rotation = rot;
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public IEnumerator GetEnumerator() => ChildrenSnapshot().GetEnumerator();

        internal virtual void CopyLocalFrom(Transform other)
        {
            _localPosition = other._localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        // AddComponent<RectTransform> 把普通 Transform 换成 RectTransform，层级随之移交。
        internal void MoveHierarchyTo(Transform replacement)
        {
            replacement.CopyLocalFrom(this);
            replacement._parent = _parent;
            if (_parent != null)
            {
                int i = _parent._children.IndexOf(this);
                _parent._children[i] = replacement;
            }
            replacement._children = _children;
            foreach (Transform child in _children)
            {
                child._parent = replacement;
            }
            _children = new List<Transform>();
            _parent = null;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private float _z;

        public Vector2 anchorMin = new(0.5f, 0.5f);
        public Vector2 anchorMax = new(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new(100f, 100f);
        public Vector2 pivot = new(0.5f, 0.5f);

        private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        // 锚点在父矩形中的参考点（父物体的本地坐标）。
        private Vector2 AnchorReference
        {
            get
            {
                if (parent is not RectTransform p)
                {
                    return Vector2.zero;
                }
                Rect pr = p.rect;
                Vector2 anchor = new(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return pr.min + Vector2.Scale(anchor, pr.size);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference + anchoredPosition;
                return new Vector3(p.x, p.y, _z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
                _z = value.z;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize;
            if (axis == Axis.Horizontal)
            {
                sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * parentSize.x, sizeDelta.y);
            }
            else
            {
                sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * parentSize.y);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal override void CopyLocalFrom(Transform other)
        {
            if (other is RectTransform o)
            {
                anchorMin = o.anchorMin;
                anchorMax = o.anchorMax;
                anchoredPosition = o.anchoredPosition;
                sizeDelta = o.sizeDelta;
                pivot = o.pivot;
                _z = o._z;
                localRotation = o.localRotation;
                localScale = o.localScale;
            }
            else
            {
                base.CopyLocalFrom(other);
            }
        }
    }
}
