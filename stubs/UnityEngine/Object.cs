// 替身（stand-in）：Unity 引擎的 UnityEngine.Object / Component / Behaviour / MonoBehaviour / ScriptableObject。不是真品，只有本插件调用到的成员。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private static readonly List<Object> Assets = new();
        private int _id = ++_nextId;
        private string _name = "";
        internal bool destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _id;

        // 资源类对象（Sprite、Font 等，不属于 GameObject 的）登记在这里，供 Resources.FindObjectsOfTypeAll 查找。
        internal static void RegisterAsset(Object asset)
        {
            Assets.Add(asset);
        }

        internal static bool IsRegisteredAsset(Object asset) => Assets.Contains(asset);

        internal static IEnumerable<Object> LiveAssets()
        {
            Assets.RemoveAll(a => a.destroyed);
            return Assets.ToArray();
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => _id;

        public override string ToString() => _name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Clone(original, null, false);
            Transform t = clone is GameObject go ? go.transform : clone is Component c ? c.transform : null;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        private static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go)
            {
                return (T)(Object)GameObject.CloneTree(go, parent, worldPositionStays);
            }
            if (original is Component comp)
            {
                var map = new Dictionary<Object, Object>();
                GameObject copy = GameObject.CloneTree(comp.gameObject, parent, worldPositionStays, map);
                return (T)map[comp];
            }
            var plain = (Object)FieldCopier.NewInstance(original.GetType());
            plain.ResetIdentity();
            new FieldCopier(new Dictionary<Object, Object> { [original] = plain }).CopyFields(original, plain, typeof(Object));
            plain._name = original._name + "(Clone)";
            if (Assets.Contains(original) && !Assets.Contains(plain))
            {
                RegisterAsset(plain);
            }
            return (T)plain;
        }

        internal void ResetIdentity()
        {
            _id = ++_nextId;
            _name ??= "";
            destroyed = false;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            if (t > 0f)
            {
                EngineLoop.ScheduleDestroy(obj, Time.time + t);
                return;
            }
            // With no delay, the object is torn down at once and compares equal to null straight
            // away. Unity's Destroy waits until after the current Update loop, so the object still
            // looks alive for the rest of that frame.
            DestroyNow(obj);
        }

        internal static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    go.DestroyTree();
                    break;
                // Destroying a Transform silently does nothing here. Unity also leaves it in
                // place, but it logs an error.
                case Transform:
                    break;
                case Component c:
                    c.gameObject?.RemoveComponent(c);
                    c.CallOnDestroy();
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    result.Add(g);
                }
                foreach (Component c in go.ComponentsSnapshot())
                {
                    if (c is T tc && (c is not Behaviour b || b.enabled))
                    {
                        result.Add(tc);
                    }
                }
            }
            return result.ToArray();
        }

    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject => go;

        public Transform transform => go?.transform;

        public override string name
        {
            get => go != null ? go.name : base.name;
            set
            {
                if (go != null)
                {
                    go.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>() => go.GetComponent<T>();

        public Component GetComponent(Type type) => go.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);

        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);

        internal void CallAwake()
        {
            if (awoken)
            {
                return;
            }
            awoken = true;
            EngineLoop.CallMessage(this, "Awake");
        }

        internal void CallOnDestroy()
        {
            if (awoken)
            {
                EngineLoop.CallMessage(this, "OnDestroy");
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it sends neither OnEnable nor OnDisable, unlike
        /// Unity's enabled property, which does.
        /// </summary>
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// Only Awake is sent. Unity also sends OnEnable to a newly created ScriptableObject right
        /// after Awake.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.CallMessage(so, "Awake");
            return so;
        }
    }

    // Instantiate 的字段复制，照 Unity 序列化的做法：副本先用无参构造新建（字段初值照常），再把可序列化的字段逐个复制过去。
    // 可序列化：基本类型、枚举、字符串、结构、UnityEngine.Object 引用（指向被复制树内部的改指向副本）、
    // 一维数组与 List<T>（逐元素复制），以及普通的类（替身没有标 [Serializable]，所以凡非 System 的类都当作可序列化，深复制）。
    // 委托、字典等 System 类型不复制，副本保留构造时的初值；标了 [NonSerialized] 的字段也不复制。
    internal sealed class FieldCopier
    {
        private readonly Dictionary<Object, Object> _map;
        private readonly Dictionary<object, object> _copied = new(ReferenceEqualityComparer.Instance);

        internal FieldCopier(Dictionary<Object, Object> map)
        {
            _map = map;
        }

        internal static object NewInstance(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                return ctor.Invoke(null);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // 复制 from 的字段到 to：从实际类型沿继承链向上，到 stopAt（不含）为止。
        internal void CopyFields(object from, object to, Type stopAt, bool keepAll = false)
        {
            for (Type t = from.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    // Private fields are copied whether or not they carry [SerializeField], and
                    // readonly ones are copied too. Unity's Instantiate copies only public or
                    // [SerializeField] fields that are not readonly and leaves the rest at their
                    // constructor values.
                    if (IsSerializable(f.FieldType))
                    {
                        f.SetValue(to, Copy(f.GetValue(from)));
                    }
                    else if (keepAll)
                    {
                        f.SetValue(to, f.GetValue(from));
                    }
                }
            }
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object) || t.IsPointer)
            {
                return false;
            }
            // Nested collections such as int[][] or List<List<int>> pass this check and are
            // deep-copied. Unity does not serialize them, so in Unity such fields keep their
            // initial values in the clone.
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            string ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal) || ns.StartsWith("Microsoft.", StringComparison.Ordinal))
            {
                return t.IsValueType;
            }
            return true;
        }

        private object Copy(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return _map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsValueType || value is string)
            {
                return value;
            }
            // Repeated references to one plain object, array or list all map to one shared copy,
            // and cycles end here. Unity serializes such plain classes inline, so each field
            // referring to them would get its own separate copy.
            if (_copied.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                _copied[value] = copy;
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i)), i);
                }
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t)!;
                _copied[value] = copy;
                foreach (object e in list)
                {
                    copy.Add(Copy(e));
                }
                return copy;
            }
            if (!IsSerializable(t))
            {
                return value;
            }
            bool hasCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            object plain = NewInstance(t);
            _copied[value] = plain;
            CopyFields(value, plain, typeof(object), keepAll: !hasCtor);
            return plain;
        }
    }
}
