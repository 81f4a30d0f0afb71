using UnityEngine;

namespace SysaFen.Core.Unity
{
    /// <summary>
    /// Manages initialization in Unity when the game starts. If the core has already been initialized it will
    /// NOT load the prefab.
    /// </summary>
    public class MelraViaInit : MonoBehaviour
    {
        [SerializeField] GameObject MelraViaPrefab;

        /// <summary>
        /// Skips creating the prefab when the core is already running, so reloading a scene with
        /// this object does not make a second core.
        /// </summary>
        void Awake()
        {
            if (MelraVia.IsInitialized || MelraVia.IsInitializing)
                return;

            var o = Instantiate(MelraViaPrefab);
            o.name = "MelraVia";
        }
    }
}
