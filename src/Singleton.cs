/*
 * Gives a MonoBehaviour type T one shared instance. Instance returns the cached object, or
 * searches the scene if none is set. Awake keeps the first instance and removes later duplicates.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour
    where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }

            return _instance;
        }
    }

    protected virtual void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }

        else if (_instance != this)
        {
            Debug.LogWarning("More instances of " + typeof(T) + " in scene!");
            // Destroys only this component, not its GameObject.
            Destroy(this);
        }
    }
}
