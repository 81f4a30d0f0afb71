// Stand-in for UnityEngine.ScriptableObject (Unity is not available here): data objects made with CreateInstance.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>Creates the instance and runs its Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created: not a concrete ScriptableObject type");
                return null;
            }
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            Messages.Send(instance, "Awake");
            Messages.Send(instance, "OnEnable");
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
