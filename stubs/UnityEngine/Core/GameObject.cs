// Stand-in for UnityEngine.GameObject (Unity is not available here): components, activation, hierarchy lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        private bool active = true;
        private Transform cachedTransform;
        private string objectTag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>Creates the object with its Transform; registered in the scene only when asked (clones register later).</summary>
        internal GameObject(string name, bool register)
        {
            this.name = name;
            cachedTransform = new Transform();
            cachedTransform.AttachTo(this);
            ComponentList.Add(cachedTransform);
            if (register)
            {
                Engine.Register(this);
            }
        }

        public Transform transform
        {
            get { return cachedTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored. Unity accepts only layers 0 to 31 and reports an error for any other
        /// value.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return objectTag; }
            // Null or empty becomes Untagged, and any other string is stored as given. Unity
            // throws for a tag that is not defined in the project's tag list, and CompareTag there
            // reports an error for an undefined tag instead of simply returning false.
            set { objectTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag)
        {
            return objectTag == tag;
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!active || isDestroyed)
                {
                    return false;
                }
                var parent = cachedTransform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Activates or deactivates the object; Awake/OnEnable or OnDisable run on the subtree whose state changes.</summary>
        public void SetActive(bool value)
        {
            if (active == value || isDestroyed)
            {
                return;
            }
            bool before = activeInHierarchy;
            active = value;
            bool after = activeInHierarchy;
            if (before != after)
            {
                Engine.HierarchyActivationChanged(this, after);
            }
        }

        /// <summary>Set during cloning only (no messages).</summary>
        internal void SetActiveRaw(bool value)
        {
            active = value;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            int index = ComponentList.IndexOf(cachedTransform);
            ComponentList[index] = replacement;
            cachedTransform = replacement;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a concrete Component type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(cachedTransform))
                {
                    return cachedTransform;
                }
                var replacement = (Transform)Engine.CreateComponentInstance(componentType);
                cachedTransform.MoveStateTo(replacement);
                replacement.AttachTo(this);
                ReplaceTransform(replacement);
                return replacement;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            // No DisallowMultipleComponent check is made, so a second instance is always added.
            // Unity refuses to add a second component of a type marked with that attribute.
            var component = Engine.CreateComponentInstance(componentType);
            component.AttachTo(this);
            ComponentList.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in ComponentList)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return ComponentList.Where(c => !c.isDestroyed && c is T).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return ComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return ComponentsInChildren(type, includeInactive).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            return ComponentsInParent(type, false).FirstOrDefault();
        }

        /// <summary>
        /// Like activeInHierarchy, but a template made by Engine.NewPrefab counts as active, as a prefab asset
        /// answers component lookups in Unity.
        /// </summary>
        private bool ActiveForLookup
        {
            get
            {
                var parent = cachedTransform.parent;
                return active && !isDestroyed && (parent == null || Engine.IsPrefabHolder(parent.gameObject) || parent.gameObject.ActiveForLookup);
            }
        }

        /// <summary>Depth-first, this object first; inactive objects are skipped unless asked for.</summary>
        private IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            CollectInChildren(this, type, includeInactive, result);
            return result;
        }

        private static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> result)
        {
            if (go.isDestroyed || (!includeInactive && !go.ActiveForLookup))
            {
                return;
            }
            foreach (var c in go.ComponentList)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c))
                {
                    result.Add(c);
                }
            }
            foreach (var child in go.transform.Children)
            {
                CollectInChildren(child.gameObject, type, includeInactive, result);
            }
        }

        private IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive)
        {
            var result = new List<Component>();
            for (var t = transform; t != null; t = t.parent)
            {
                var go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy)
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
            return result;
        }

        /// <summary>An object with a MeshFilter, a MeshRenderer and a matching collider (when those stand-in types exist).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // The components are added without a mesh or a material. A Unity primitive comes with
            // its built-in mesh and the default material.
            var go = new GameObject(type.ToString());
            AddIfExists(go, "UnityEngine.MeshFilter");
            AddIfExists(go, "UnityEngine.MeshRenderer");
            switch (type)
            {
                case PrimitiveType.Sphere:
                    AddIfExists(go, "UnityEngine.SphereCollider");
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    if (!AddIfExists(go, "UnityEngine.CapsuleCollider"))
                    {
                        AddIfExists(go, "UnityEngine.BoxCollider");
                    }
                    break;
                // Plane and Quad get a BoxCollider here. Unity gives both of them a MeshCollider.
                default:
                    AddIfExists(go, "UnityEngine.BoxCollider");
                    break;
            }
            return go;
        }

        private static bool AddIfExists(GameObject go, string typeName)
        {
            var type = typeof(GameObject).Assembly.GetType(typeName);
            if (type == null)
            {
                return false;
            }
            go.AddComponent(type);
            return true;
        }
    }
}
