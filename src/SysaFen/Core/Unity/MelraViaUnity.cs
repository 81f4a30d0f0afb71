/*
 * Unity component that starts the core when its object awakes. It either fully initializes the
 * core or only constructs it, depending on ModuleSettings.InitializeOnAwake. The first instance
 * claims a static slot, and later instances log an error and do nothing. On initialization it tags
 * error reporting, keeps its object across scene loads, and removes that object when the core is
 * destroyed.
 */
using System.Threading.Tasks;
using SysaFen.Core.Settings;
using UnityEngine;

namespace SysaFen.Core.Unity
{
    [RequireComponent(typeof(UnityEngineHelper))]
    public class MelraViaUnity : MonoBehaviour
    {
        [SerializeField] GameObject versionPrefab;

        /// <summary>
        /// Only the instance held here runs the teardown in OnDestroy.
        /// </summary>
        static MelraViaUnity instance;

        async void Awake()
        {
            if (instance != null)
            {
                Debug.LogError("Multiple MelraVia GameObjects found - this should not happen and will skrew with everything!");
                return;
            }

            instance = this;

            Debug.Log($"awake {this.GetInstanceID()}");

            // When auto-initialization is off, only Construct runs, so modules exist but are not
            // started until Initialize is called.
            if (MelraVia.SettingsRegistry.GetSettings<ModuleSettings>().InitializeOnAwake)
            {
                await Initialize();
                Debug.Log("auto init done");
            }
            else
            {
                MelraVia.Construct(GetComponent<UnityEngineHelper>());
                Debug.Log("core constructed");
            }
        }

        public async Task Initialize()
        {
            if (MelraVia.IsInitializing || MelraVia.IsInitialized)
            {
                Debug.LogWarning("MelraVia already initialized");
                return;
            }

            // Override persistent settings
            ModuleSettings settings = MelraVia.SettingsRegistry.GetSettings<ModuleSettings>();
            // Tags error reports with the core and game versions read from the settings.
            SharpRaven.RavenErrorLogger.Instance.SetTag("core_version", MelraVia.MELRAVIA_VERSION);
            SharpRaven.RavenErrorLogger.Instance.SetTag("game_version", settings.GameVersion);
            SharpRaven.RavenErrorLogger.Instance.SetTag("game_name", settings.GameName);

            // Marked persistent before the await, so a scene change during initialization does not
            // destroy the object.
            DontDestroyOnLoad(gameObject);

            await MelraVia.Initialize(GetComponent<UnityEngineHelper>());

            // Subscribed only after initialization succeeds. MelraVia.Destroy resets OnDestroyed,
            // so this handler runs at most once per lifecycle.
            MelraVia.OnDestroyed += () =>
            {
                Debug.Log("maondestroy");

                Destroy(gameObject);

                if (SharpRaven.RavenErrorLogger.HasInstance())
                {
                    Destroy(SharpRaven.RavenErrorLogger.Instance.gameObject);
                }
            };

            if (settings.ShowVersion && versionPrefab)
            {
                Transform t = Instantiate(versionPrefab).transform;
                // Parenting the version display to this object means it survives scene loads and
                // is destroyed along with it.
                t.parent = transform;
            }
        }

        /// <summary>
        /// Destroying the owning object while the core is initialized tears the core down; during
        /// initialization it only logs. Either way the slot is cleared so a new instance can take
        /// over.
        /// </summary>
        async void OnDestroy()
        {
            if (instance == this)
            {
                if (MelraVia.IsInitialized)
                {
                    Debug.Log("madestroy");
                    await MelraVia.Destroy();
                }
                else if (MelraVia.IsInitializing)
                {
                    Debug.LogError("Attempting to destroy MelraVia while initializing");
                }

                instance = null;
            }
        }
    }
}
