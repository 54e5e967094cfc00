// 替身（stand-in）：Unity 引擎的 UnityEngine.GameObject。不是真品，只有本插件调用到的成员。
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> All = new();
        private readonly List<Component> _components = new();
        private bool _activeSelf = true;
        private bool _asset;
        private Transform _transform;

        /// <summary>
        /// This is a plain field, so any int is accepted. Unity's layer property takes only 0 to 31
        /// and reports an error for anything else.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform();
            Attach(_transform);
            All.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        // 宿主用（Unity 没有这个成员）：像从资源包载入的预制体，不在场景里——不醒来、不跑帧；实例化出的副本才在场景里。
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name) { _asset = true };
            return go;
        }

        internal bool isAsset => _asset || (_transform.parent != null && _transform.parent.gameObject.isAsset);

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => !destroyed && _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

        internal static List<GameObject> LiveObjects()
        {
            All.RemoveAll(g => g.destroyed);
            return All.FindAll(g => !g.isAsset);
        }

        internal List<Component> ComponentsSnapshot() => new(_components);

        private void Attach(Component c)
        {
            c.go = this;
            _components.Add(c);
        }

        internal void RemoveComponent(Component c)
        {
            _components.Remove(c);
        }

        /// <summary>
        /// Becoming active in the hierarchy only wakes components that have not woken yet. This
        /// stub sends no OnEnable or OnDisable when activation changes, while Unity sends them to
        /// enabled behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!was && activeInHierarchy)
            {
                AwakeTree();
            }
        }

        private void AwakeTree()
        {
            if (!activeInHierarchy || isAsset)
            {
                return;
            }
            foreach (Component c in ComponentsSnapshot())
            {
                if (!c.destroyed)
                {
                    c.CallAwake();
                }
            }
            foreach (Transform child in _transform.ChildrenSnapshot())
            {
                child.gameObject.AwakeTree();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return _transform;
            }
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                if (_transform is RectTransform existing)
                {
                    return existing;
                }
                var rt = (RectTransform)Activator.CreateInstance(componentType, true)!;
                _transform.MoveHierarchyTo(rt);
                _components.Remove(_transform);
                _transform.destroyed = true;
                _transform = rt;
                rt.go = this;
                _components.Insert(0, rt);
                return rt;
            }
            var c = (Component)Activator.CreateInstance(componentType, true)!;
            if (c is EventSystems.UIBehaviour && _transform is not RectTransform)
            {
                AddComponent(typeof(RectTransform));
            }
            Attach(c);
            if (activeInHierarchy && !isAsset)
            {
                c.CallAwake();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T t && !c.destroyed)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            list.AddRange(GetComponents<T>());
            foreach (Transform child in _transform.ChildrenSnapshot())
            {
                child.gameObject.CollectInChildren(list, includeInactive);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal void DestroyTree()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Transform child in _transform.ChildrenSnapshot())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component c in ComponentsSnapshot())
            {
                // Components get only OnDestroy, and CallOnDestroy skips any that never woke.
                // Unity first sends OnDisable to the enabled behaviours of an active object being
                // destroyed.
                c.CallOnDestroy();
                c.destroyed = true;
            }
            _transform.Detach();
            destroyed = true;
            All.Remove(this);
        }

        // Instantiate：复制整棵子树（物体、变换、组件），再按序列化的规则复制各组件的字段；指向被复制树内部的引用改指向副本。
        internal static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays, Dictionary<Object, Object> map = null)
        {
            map ??= new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CopyNode(original, map, pairs);
            root.name = original.name + "(Clone)";
            var copier = new FieldCopier(map);
            foreach ((Component from, Component to) in pairs)
            {
                copier.CopyFields(from, to, typeof(Component));
            }
            if (parent != null)
            {
                // Only world position and rotation are carried over. Scale stays local to the new
                // parent, while Unity's worldPositionStays also adjusts scale to keep the
                // world-space scale.
                if (worldPositionStays)
                {
                    Vector3 pos = original.transform.position;
                    Quaternion rot = original.transform.rotation;
                    root.transform.SetParent(parent, false);
                    root.transform.position = pos;
                    root.transform.rotation = rot;
                }
                else
                {
                    root.transform.SetParent(parent, false);
                }
            }
            root.AwakeTree();
            return root;
        }

        private static GameObject CopyNode(GameObject original, Dictionary<Object, Object> map, List<(Component from, Component to)> pairs)
        {
            var copy = new GameObject(original.name);
            copy._activeSelf = original._activeSelf;
            copy.layer = original.layer;
            map[original] = copy;
            if (original._transform is RectTransform)
            {
                copy.AddComponent(original._transform.GetType());
            }
            copy._transform.CopyLocalFrom(original._transform);
            map[original._transform] = copy._transform;
            foreach (Component c in original._components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var cc = (Component)FieldCopier.NewInstance(c.GetType());
                cc.ResetIdentity();
                copy.Attach(cc);
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (Transform child in original._transform.ChildrenSnapshot())
            {
                GameObject childCopy = CopyNode(child.gameObject, map, pairs);
                childCopy._transform.SetParent(copy._transform, false);
            }
            return copy;
        }
    }
}
