// Stand-in for UnityEngine.Component (Unity is not available here): belongs to a GameObject, forwards lookups to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject owner;

        // Lifecycle state, kept by the player loop (UnityEngine.StandIn.Engine).
        internal bool Awoken;
        internal bool EnableCalled;
        internal bool Started;
        internal bool StartQueued;

        internal void AttachTo(GameObject go)
        {
            owner = go;
        }

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner != null ? owner.transform : null; }
        }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return owner.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }

    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        /// <summary>Enabling/disabling runs OnEnable/OnDisable when the object is active.</summary>
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (!isDestroyed)
                {
                    UnityEngine.StandIn.Engine.EnabledChanged(this);
                }
            }
        }

        internal void SetEnabledRaw(bool value)
        {
            isEnabled = value;
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && !isDestroyed && gameObject != null && gameObject.activeInHierarchy; }
        }
    }
}
