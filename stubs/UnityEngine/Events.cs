// Stand-in for UnityEngine.Events (no Unity on this machine). A UnityEvent has the listeners the scene
// data set (persistent calls: a target object and a method name, copied by Instantiate) and the ones
// code adds at run time; Invoke calls the persistent ones first, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Persistent calls are resolved by reflection on every Invoke and run before the run-time
    /// listeners. Both lists are copied before iterating, so listeners added or removed during an
    /// Invoke take effect only on the next one.
    /// </summary>
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName = "";
        public object m_Argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Stand-in for the inspector: a call the scene data makes to target.methodName(argument).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_Argument = argument });
        }

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToList())
            {
                if (call.m_Target == null)
                {
                    continue;
                }
                object[] args = call.m_Argument != null ? new[] { call.m_Argument } : dynamicArgs;
                // Methods are matched only by name and argument count, with a parameterless one as
                // fallback. Unity binds each persistent call to a method with a fixed signature
                // and argument mode.
                MethodInfo method = call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == call.m_MethodName && m.GetParameters().Length == args.Length)
                    ?? call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == call.m_MethodName && m.GetParameters().Length == 0);
                if (method == null)
                {
                    Debug.LogError("Method " + call.m_MethodName + " not found on " + call.m_Target);
                    continue;
                }
                try
                {
                    method.Invoke(method.IsStatic ? null : call.m_Target, method.GetParameters().Length == 0 ? null : args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { (m_calls ??= new List<UnityAction>()).Add(call); }

        public void RemoveListener(UnityAction call) { m_calls?.Remove(call); }

        public void RemoveAllListeners() { m_calls?.Clear(); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction call in (m_calls ?? new List<UnityAction>()).ToList())
            {
                call();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { (m_calls ??= new List<UnityAction<T0>>()).Add(call); }

        public void RemoveListener(UnityAction<T0> call) { m_calls?.Remove(call); }

        public void RemoveAllListeners() { m_calls?.Clear(); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in (m_calls ?? new List<UnityAction<T0>>()).ToList())
            {
                call(arg0);
            }
        }
    }
}
