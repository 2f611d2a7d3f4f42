// Stand-in for Unity's events (UnityEngine.Events): persistent calls -
// the inspector's wiring, which the player adds with AddPersistentListener and Instantiate copies
// and re-points as it does other serialized references. Not Unity's code; written from the
// game's calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public enum PersistentListenerMode { EventDefined, Object, Int, Float, String, Bool }

    // One inspector-wired call: a method by name on a target, with an optional fixed argument.
    // EventDefined passes the event's own arguments when the method takes them, else none.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode kind;
        public Object objectArgument;
        public int intArgument;
        public float floatArgument;
        public string stringArgument;
        public bool boolArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only persistent calls run; Unity's runtime AddListener and RemoveListener have no
        /// counterpart here.
        /// </summary>
        List<PersistentCall> persistentCalls = new List<PersistentCall>();

        List<PersistentCall> Calls => persistentCalls ??= new List<PersistentCall>();

        public void AddPersistentListener(Object target, string methodName, Object objectArgument = null)
            => Calls.Add(new PersistentCall { target = target, methodName = methodName, objectArgument = objectArgument,
                kind = objectArgument is null ? PersistentListenerMode.EventDefined : PersistentListenerMode.Object });
        public void AddPersistentListener(Object target, string methodName, int intArgument)
            => Calls.Add(new PersistentCall { target = target, methodName = methodName, kind = PersistentListenerMode.Int, intArgument = intArgument });
        public void AddPersistentListener(Object target, string methodName, float floatArgument)
            => Calls.Add(new PersistentCall { target = target, methodName = methodName, kind = PersistentListenerMode.Float, floatArgument = floatArgument });
        public void AddPersistentListener(Object target, string methodName, string stringArgument)
            => Calls.Add(new PersistentCall { target = target, methodName = methodName, kind = PersistentListenerMode.String, stringArgument = stringArgument });
        public void AddPersistentListener(Object target, string methodName, bool boolArgument)
            => Calls.Add(new PersistentCall { target = target, methodName = methodName, kind = PersistentListenerMode.Bool, boolArgument = boolArgument });

        protected void InvokePersistent(object[] args, Type[] argTypes)
        {
            foreach (var call in Calls.ToArray())
            {
                if (call.target == null) continue;
                object[] values;
                MethodInfo m = Resolve(call, argTypes, out values, args);
                if (m == null)
                {
                    Debug.LogError("UnityEvent: no method " + call.methodName + " fitting the call on " + call.target.GetType().Name);
                    continue;
                }
                try { m.Invoke(call.target, values); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        static MethodInfo Resolve(PersistentCall call, Type[] argTypes, out object[] values, object[] args)
        {
            values = null;
            Type type = call.target.GetType();
            switch (call.kind)
            {
                case PersistentListenerMode.Int: values = new object[] { call.intArgument }; return Find(type, call.methodName, typeof(int));
                case PersistentListenerMode.Float: values = new object[] { call.floatArgument }; return Find(type, call.methodName, typeof(float));
                case PersistentListenerMode.String: values = new object[] { call.stringArgument }; return Find(type, call.methodName, typeof(string));
                case PersistentListenerMode.Bool: values = new object[] { call.boolArgument }; return Find(type, call.methodName, typeof(bool));
                case PersistentListenerMode.Object:
                    values = new object[] { call.objectArgument };
                    return Find(type, call.methodName, call.objectArgument is null ? typeof(Object) : call.objectArgument.GetType());
            }
            MethodInfo m = argTypes.Length > 0 ? Find(type, call.methodName, argTypes) : null;
            if (m != null) { values = args; return m; }
            m = Find(type, call.methodName);
            if (m != null) return m;
            // A one-parameter method wired with no argument gets the parameter's default.
            m = FindByCount(type, call.methodName, 1);
            if (m != null)
            {
                Type p = m.GetParameters()[0].ParameterType;
                values = new[] { p.IsValueType ? Activator.CreateInstance(p) : null };
            }
            return m;
        }

        static MethodInfo Find(Type type, string name, params Type[] argTypes)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length != argTypes.Length) continue;
                    bool fits = true;
                    for (int i = 0; i < ps.Length && fits; i++) fits = ps[i].ParameterType.IsAssignableFrom(argTypes[i]);
                    if (fits) return m;
                }
            return null;
        }

        static MethodInfo FindByCount(Type type, string name, int count)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == count) return m;
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke() => InvokePersistent(Array.Empty<object>(), Type.EmptyTypes);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokePersistent(new object[] { arg0 }, new[] { typeof(T0) });
    }
}
