// Stand-in for UnityEngine.Object (Unity is not available here): Unity's null semantics, Instantiate, deferred Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private readonly int instanceId;
        private string objectName;
        internal bool isDestroyed;

        public Object()
        {
            instanceId = Interlocked.Increment(ref nextId);
            objectName = "";
        }

        public virtual string name
        {
            // The name can still be read after Destroy here, while in Unity reading name on a
            // destroyed object throws a MissingReferenceException.
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return objectName + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareObjects(this, o);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        private static bool IsNullOrDestroyed(Object o)
        {
            return ReferenceEquals(o, null) || o.isDestroyed;
        }

        private static bool CompareObjects(Object a, Object b)
        {
            bool aNull = IsNullOrDestroyed(a);
            bool bNull = IsNullOrDestroyed(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            return CompareObjects(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !CompareObjects(a, b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNullOrDestroyed(o);
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the current frame (or after t seconds of scaled time).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There is a single scene here and no scene loading, so nothing is ever unloaded.
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        /// <summary>Components (or GameObjects) of the type on active GameObjects of the scene.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in Engine.SceneObjects())
            {
                // When the type is GameObject or a base of it such as Object, this branch gathers
                // only active GameObjects and never their components, whereas Unity's
                // FindObjectsOfType(typeof(Object)) also returns components and other loaded
                // objects.
                if (type == typeof(GameObject) || type.IsAssignableFrom(typeof(GameObject)))
                {
                    if (go.activeInHierarchy)
                    {
                        result.Add(go);
                    }
                    continue;
                }
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.ComponentList)
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
