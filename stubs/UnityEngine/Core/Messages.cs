// Stand-in for Unity's script messages (Unity is not available here): finds and calls Awake, Update ... by reflection, any visibility.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<ValueTuple<Type, string>, MethodInfo> Cache = new ConcurrentDictionary<ValueTuple<Type, string>, MethodInfo>();

        /// <summary>The most derived parameterless instance method of that name (any visibility, base classes included).</summary>
        public static MethodInfo Find(Type type, string name)
        {
            return Cache.GetOrAdd(ValueTuple.Create(type, name), _ =>
            {
                for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(Flags))
                    {
                        if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition && !m.IsAbstract)
                        {
                            return m;
                        }
                    }
                }
                return null;
            });
        }

        /// <summary>Calls the message if the object has it; exceptions are logged, not thrown. Returns the method's result.</summary>
        public static object Send(object target, string name)
        {
            var method = Find(target.GetType(), name);
            return method == null ? null : Invoke(target, method);
        }

        public static object Invoke(object target, MethodInfo method, params object[] args)
        {
            try
            {
                var ps = method.GetParameters();
                return method.Invoke(target, ps.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>Calls Start; a Start returning IEnumerator runs as a coroutine.</summary>
        public static void SendStart(Component target)
        {
            var result = Send(target, "Start");
            var routine = result as IEnumerator;
            var mb = target as MonoBehaviour;
            if (routine != null && mb != null)
            {
                mb.StartCoroutine(routine);
            }
        }
    }
}
