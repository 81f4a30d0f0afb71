// Stand-in for UnityEngine.Events' UnityEvent (Unity is not available here): persistent calls, then runtime listeners, called in order on Invoke.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Keeps the runtime listeners. Like Unity, Instantiate does not carry runtime listeners over to
    /// the clone: the list is not serialized and is created afresh on first use. The persistent
    /// calls (the scene's wiring, UnityEditor.Events.UnityEventTools) are serialized: the clone gets
    /// them, bound to its own copy where they were bound to an object inside the cloned hierarchy.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;
        [SerializeField] private List<Delegate> persistentCalls = new List<Delegate>();

        private List<Delegate> Listeners
        {
            get
            {
                if (listeners == null)
                {
                    listeners = new List<Delegate>();
                }
                return listeners;
            }
        }

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                Listeners.Add(call);
            }
        }

        internal void AddPersistentCall(Delegate call)
        {
            persistentCalls.Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            Listeners.RemoveAll(d => d.Equals(call));
        }

        protected Delegate[] Snapshot()
        {
            return persistentCalls.Concat(Listeners).ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            foreach (var d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
