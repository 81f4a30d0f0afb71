using System.Diagnostics;

using UnityEngine;

#pragma warning disable 0067
/// <summary>
/// This script helps ensure that your stream will maintain interactivity through a melravia back to your gamescreen
/// </summary>
public class MixerInteractiveMelraViaHelper : MonoBehaviour
{
    [SerializeField]
    private GameObject mixerInteractivePrefab;

    private GameObject mixerInteractiveInstance;

    //Static
    private static MixerInteractiveMelraViaHelper instance;
    /// <summary>
    /// Static instance of MelraVia Helper used to ensure only one instance exists
    /// </summary>
    public static MixerInteractiveMelraViaHelper Instance
    {
        get
        {
            if (instance == null)
            {
                UnityEngine.Debug.LogError("[MixerHelper] No instance set");
            }
            return instance;
        }
        private set
        {
            if (instance != null)
            {
                UnityEngine.Debug.LogError("[MixerHelper] Multiple instances found");
            }
            instance = value;
        }
    }

    public void CreateMixerInteractive()
    {
        // Each call makes a new copy and overwrites the reference, so an earlier copy is no longer
        // removed by DestroyMixerInteractive.
        mixerInteractiveInstance = Instantiate(mixerInteractivePrefab);
    }

    public void DestroyMixerInteractive()
    {
        if (mixerInteractiveInstance != null)
        {
            Destroy(mixerInteractiveInstance);
            mixerInteractiveInstance = null;
        }
    }
    #region Unity Methods

    void Awake()
    {
        if (instance == null)
        {
            Instance = this;
        }
        else
        {
            // The duplicate is kept alive; Instance still returns the first one.
            UnityEngine.Debug.LogWarning("[MixerHelper] Multiple instances found");
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the slot, so destroying a duplicate leaves the first
        // one reachable.
        if (instance == this)
        {
            instance = null;
        }
    }

    #endregion
}
