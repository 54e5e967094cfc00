// 替身（stand-in）：Unity 引擎的 UnityEngine.Events（UnityEvent、UnityAction）。不是真品，只有本插件调用到的成员。
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // 编辑器里配置的一条持久回调：目标对象与方法名（Instantiate 时随事件一起复制，目标在被复制的树内时改指向副本）。
    internal sealed class PersistentCall
    {
        internal Object m_Target;
        internal string m_MethodName;

        internal void Invoke(object[] args)
        {
            if (m_Target == null)
            {
                return;
            }
            // This picks the first method with the stored name and the same parameter count,
            // without checking parameter types. Unity stores the argument type and call state with
            // each persistent call and skips calls that are switched off.
            for (Type t = m_Target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == m_MethodName && m.GetParameters().Length == args.Length)
                    {
                        m.Invoke(m_Target, args);
                        return;
                    }
                }
            }
        }
    }

    // 编辑器里配置的持久回调组；插件用反射调用它的 Clear 清空。
    internal sealed class PersistentCallGroup
    {
        internal List<PersistentCall> Calls = new();

        public void Clear()
        {
            Calls.Clear();
        }
    }

    public abstract class UnityEventBase
    {
        private PersistentCallGroup m_PersistentCalls = new();

        // 替身专用：代替编辑器里的连线，给事件加一条持久回调（目标对象上按名字找的方法）。
        public void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Calls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName });
        }

        internal void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.Calls.ToArray())
            {
                call.Invoke(args);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new();

        public void AddListener(UnityAction<T0> call)
        {
            _listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> call in _listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
