// Stand-in for the cloning behind Object.Instantiate (Unity is not available here): copies objects and GameObject hierarchies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Clones like Unity: a GameObject (or a component's GameObject) with its children and components. Component fields are
    /// copied field by field (private and base-class ones too); [Serializable] classes and lists/arrays are deep-copied; references
    /// to objects inside the cloned hierarchy point to their clones, others stay, as do the objects that serialized delegates
    /// (persistent calls) are bound to. Delegate fields, [NonSerialized] fields and other
    /// non-serializable objects (dictionaries, tasks, ...) that the new instance's constructor already set keep that fresh value.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.isDestroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var go = original as GameObject;
            var component = original as Component;
            if (go == null && component == null)
            {
                return CloneLooseObject(original);
            }
            var sourceRoot = go ?? component.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var sources = new List<GameObject>();
            var clones = new List<GameObject>();
            GameObject cloneRoot = CreateShells(sourceRoot, null, map, sources, clones);
            cloneRoot.name = sourceRoot.name + "(Clone)";

            for (int i = 0; i < sources.Count; i++)
            {
                var src = sources[i];
                var dst = clones[i];
                dst.layer = src.layer;
                dst.tag = src.tag;
                dst.SetActiveRaw(src.activeSelf);
                for (int k = 0; k < src.ComponentList.Count; k++)
                {
                    var sc = src.ComponentList[k];
                    if (sc.isDestroyed)
                    {
                        continue;
                    }
                    var dc = (Component)map[sc];
                    CopyFields(sc, dc, map);
                    var sb = sc as Behaviour;
                    if (sb != null)
                    {
                        ((Behaviour)dc).SetEnabledRaw(sb.enabled);
                    }
                }
            }

            var rootTransform = cloneRoot.transform;
            var sourceTransform = sourceRoot.transform;
            if (position.HasValue)
            {
                rootTransform.SetParentRaw(parent);
                rootTransform.position = position.Value;
                rootTransform.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null)
            {
                rootTransform.SetParentRaw(parent);
                if (worldPositionStays)
                {
                    rootTransform.position = sourceTransform.position;
                    rootTransform.rotation = sourceTransform.rotation;
                }
            }
            else if (sourceTransform.parent != null)
            {
                rootTransform.position = sourceTransform.position;
                rootTransform.rotation = sourceTransform.rotation;
                rootTransform.localScale = sourceTransform.lossyScale;
            }

            Engine.ClonedHierarchyAdded(clones);
            return go != null ? (Object)cloneRoot : (Object)map[component];
        }

        /// <summary>New GameObjects (not registered, no messages) and uninitialised components; fills map source -> clone.</summary>
        private static GameObject CreateShells(GameObject src, Transform cloneParent, Dictionary<object, object> map, List<GameObject> sources, List<GameObject> clones)
        {
            var dst = new GameObject(src.name, false);
            sources.Add(src);
            clones.Add(dst);
            map[src] = dst;
            foreach (var sc in src.ComponentList)
            {
                if (sc.isDestroyed)
                {
                    continue;
                }
                Component dc;
                if (sc is Transform)
                {
                    if (sc.GetType() != typeof(Transform))
                    {
                        var replacement = (Transform)Engine.CreateComponentInstance(sc.GetType());
                        dst.transform.MoveStateTo(replacement);
                        replacement.AttachTo(dst);
                        dst.ReplaceTransform(replacement);
                    }
                    dc = dst.transform;
                    dst.transform.CopyLocalFrom((Transform)sc);
                }
                else
                {
                    dc = Engine.CreateComponentInstance(sc.GetType());
                    dc.AttachTo(dst);
                    dst.ComponentList.Add(dc);
                }
                map[sc] = dc;
            }
            if (cloneParent != null)
            {
                dst.transform.SetParentRaw(cloneParent);
            }
            foreach (var child in src.transform.Children)
            {
                CreateShells(child.gameObject, dst.transform, map, sources, clones);
            }
            return dst;
        }

        /// <summary>ScriptableObjects, materials, textures ...: a new instance with the fields copied.</summary>
        private static Object CloneLooseObject(Object original)
        {
            var type = original.GetType();
            Object clone;
            try
            {
                clone = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                clone = (Object)FormatterServices.GetUninitializedObject(type);
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject)
            {
                Messages.Send(clone, "Awake");
                Messages.Send(clone, "OnEnable");
            }
            return clone;
        }

        /// <summary>Copies the fields declared below the engine's own base classes (Object, Component, Behaviour, MonoBehaviour, Transform).</summary>
        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                CopyDeclaredFields(t, src, dst, map);
            }
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);
        }

        private static void CopyDeclaredFields(Type t, object src, object dst, Dictionary<object, object> map)
        {
            foreach (var field in t.GetFields(FieldFlags))
            {
                if (field.IsLiteral)
                {
                    continue;
                }
                object fresh = field.GetValue(dst);
                object value = field.GetValue(src);
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) || field.IsNotSerialized)
                {
                    continue;
                }
                // Readonly instance fields are copied here by reflection too. Unity does not
                // serialize readonly fields, so in a Unity clone they keep what the constructor
                // set.
                field.SetValue(dst, CopyValue(value, fresh, map));
            }
        }

        private static object CopyValue(object value, object fresh, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            var unityObject = value as Object;
            if (unityObject != null)
            {
                object mapped;
                return map.TryGetValue(unityObject, out mapped) ? mapped : value;
            }
            var call = value as Delegate;
            if (call != null)
            {
                // A persistent call bound to an object inside the hierarchy is bound to its clone.
                object target;
                return call.Target is Object && map.TryGetValue(call.Target, out target) ? Delegate.CreateDelegate(call.GetType(), target, call.Method) : value;
            }
            object done;
            if (!type.IsValueType && map.TryGetValue(value, out done))
            {
                return done;
            }
            var array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1)
                {
                    // A multidimensional array is shallow-copied here. Unity does not serialize
                    // multidimensional arrays, so in its clone such a field keeps the new
                    // instance's own value.
                    return array.Clone();
                }
                // Arrays of arrays, and lists of lists in the branch below, are deep-copied level
                // by level here, though Unity serializes neither.
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), null, map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (var item in (IList)value)
                {
                    list.Add(CopyValue(item, null, map));
                }
                return list;
            }
            if (type.IsValueType)
            {
                if (!HasReferenceFields(type))
                {
                    return value;
                }
                object boxed = RuntimeHelpers.GetObjectValue(value);
                object copy = FormatterServices.GetUninitializedObject(type);
                for (var t = type; t != null && t != typeof(ValueType); t = t.BaseType)
                {
                    CopyDeclaredFields(t, boxed, copy, map);
                }
                return copy;
            }
            if (IsUserSerializable(type))
            {
                object copy;
                try
                {
                    copy = Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    copy = FormatterServices.GetUninitializedObject(type);
                }
                map[value] = copy;
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    CopyDeclaredFields(t, value, copy, map);
                }
                return copy;
            }
            // Not serializable by Unity (dictionaries, tasks, plain classes ...): keep what the new instance's constructor set,
            // else share the reference.
            return fresh ?? value;
        }

        private static bool HasReferenceFields(Type type)
        {
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
                {
                    if (!f.FieldType.IsValueType || HasReferenceFields(f.FieldType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>[Serializable] classes outside the framework (the project's and the engine stand-in's own).</summary>
        private static bool IsUserSerializable(Type type)
        {
            if (!type.IsSerializable || type.IsAbstract)
            {
                return false;
            }
            var assembly = type.Assembly;
            return assembly != typeof(object).Assembly && assembly != typeof(Uri).Assembly && assembly != typeof(Enumerable).Assembly
                && !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal)
                && !(type.Namespace ?? "").StartsWith("Newtonsoft", StringComparison.Ordinal);
        }

        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
