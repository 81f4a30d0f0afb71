using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Mixer;
using Microsoft.Mixer.StandIn;
using SysaFen.Core;
using SysaFen.Core.Config;
using SysaFen.Core.Settings;
using SysaFen.Core.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The core, the engine and the registries are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SysaFen.Tests
{
    /// <summary>
    /// One test's world: a fresh working directory (with an empty config folder), a reset engine and
    /// Mixer service, empty registries and every production URL mapped to a closed local port.
    /// Dispose destroys the core and puts everything back.
    /// </summary>
    internal sealed class CoreSandbox : IDisposable
    {
        private const string ClosedHttp = "http://127.0.0.1:1";
        private const string ClosedWs = "ws://127.0.0.1:1";

        private readonly string previousDir;
        private readonly string previousRoutes = Environment.GetEnvironmentVariable("STANDIN_ROUTES");
        private readonly bool previousEcho = Engine.EchoLogs;
        private GameObject assets;

        public string Dir { get; }

        public CoreSandbox()
        {
            var routes = new[]
            {
                "https://api.analytics-service.example=" + ClosedHttp,
                "https://api.twitch.tv=" + ClosedHttp,
                "https://mixer.com=" + ClosedHttp,
                "https://api.gamebackend.example=" + ClosedHttp,
                "wss://irc-ws.chat.twitch.tv:443=" + ClosedWs,
                "wss://test.ebs.relay.example=" + ClosedWs,
            };
            Environment.SetEnvironmentVariable("STANDIN_ROUTES", string.Join(",", routes));
            Engine.EchoLogs = false;
            CleanCore();
            Engine.Reset();
            MixerService.Reset();

            previousDir = Environment.CurrentDirectory;
            Dir = Path.Combine(Path.GetTempPath(), "sysafen-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "config"));
            Environment.CurrentDirectory = Dir;
        }

        public void Dispose()
        {
            if (MelraVia.IsInitialized)
            {
                var destroy = MelraVia.Destroy();
                Engine.RunUntil(() => destroy.IsCompleted, 5f);
            }
            Engine.Reset();
            MixerService.Reset();
            CleanCore();
            Environment.CurrentDirectory = previousDir;
            Environment.SetEnvironmentVariable("STANDIN_ROUTES", previousRoutes);
            Engine.EchoLogs = previousEcho;
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Empties the config cache and settings and clears what a failed test may have left in MelraVia.</summary>
        private static void CleanCore()
        {
            ForgetConfigs();
            SettingsRegistry.Instance.RemoveSettings<ModuleSettings>();
            foreach (var flag in new[] { "IsConstructed", "IsInitialized", "IsInitializing" })
            {
                typeof(MelraVia).GetProperty(flag).SetValue(null, false);
            }
            SetStatic(typeof(MelraVia), "OnInitialized", (OnInitializedDelegate)delegate { });
            SetStatic(typeof(MelraVia), "OnDestroyed", (OnDestroyedDelegate)delegate { });
        }

        /// <summary>Empties ConfigRegistry's cache, so the next GetConfig reads the file again.</summary>
        public static void ForgetConfigs()
        {
            var configs = (System.Collections.IDictionary)typeof(ConfigRegistry)
                .GetField("configs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ConfigRegistry.Instance);
            configs.Clear();
        }

        public static ModuleSettings Settings(string version = "1.0", bool interactive = false, bool initializeOnAwake = true)
        {
            var settings = ScriptableObject.CreateInstance<ModuleSettings>();
            settings.GameVersion = version;
            settings.GameName = "Town";
            settings.DisableInteractiveModule = !interactive;
            settings.InitializeOnAwake = initializeOnAwake;
            return settings;
        }

        public void WriteConfig(string fileName, string json)
        {
            File.WriteAllText(Path.Combine(Dir, "config", fileName), json);
        }

        /// <summary>A scene object: built inactive so serialized fields are set before Awake, as in a loaded scene.</summary>
        public static GameObject SceneObject(string name, Action<GameObject> setup)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            setup(go);
            go.SetActive(true);
            return go;
        }

        /// <summary>A prefab: kept under an inactive holder, so it never wakes; Instantiate makes live copies.</summary>
        public GameObject Prefab(string name, Transform parent = null)
        {
            if (assets == null)
            {
                assets = new GameObject("Assets");
                assets.SetActive(false);
            }
            var go = new GameObject(name);
            go.transform.SetParent(parent ?? assets.transform);
            return go;
        }

        /// <summary>Sets a serialized field (private ones of base classes too), as the scene file would.</summary>
        public static void SetField(object target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
        }

        public static T GetField<T>(object target, string field)
        {
            return (T)Field(target, field).GetValue(target);
        }

        private static FieldInfo Field(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        private static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }

        /// <summary>
        /// The scene a game has: settings registered by SettingsRegistryHelper, then MelraViaInit with the core
        /// prefab (MelraViaUnity + UnityEngineHelper). Steps until the core is initialized when it starts on Awake.
        /// </summary>
        public GameObject StartCore(ModuleSettings settings, GameObject versionPrefab = null)
        {
            SceneObject("Settings", go => go.AddComponent<SettingsRegistryHelper>().moduleSettings = settings);
            var corePrefab = Prefab("MelraViaCore");
            var unity = corePrefab.AddComponent<MelraViaUnity>();
            SetField(unity, "versionPrefab", versionPrefab);
            SceneObject("Init", go => SetField(go.AddComponent<MelraViaInit>(), "MelraViaPrefab", corePrefab));
            if (settings.InitializeOnAwake)
            {
                Assert.True(Engine.RunUntil(() => MelraVia.IsInitialized, 10f), "core did not initialize");
            }
            return UnityEngine.Object.FindObjectOfType<MelraViaUnity>().gameObject;
        }

        /// <summary>
        /// A Mixer game: platform mixer in main.json, the interactive module on, the Mixer helper in the scene;
        /// steps until the service reports interactivity enabled.
        /// </summary>
        public GameObject StartMixerCore(bool initializeOnAwake = true)
        {
            WriteConfig("main.json", "{\"Platform\": \"mixer\"}");
            SceneObject("MixerHelper", go => MixerService.Install(go.AddComponent<MixerInteractiveMelraViaHelper>()));
            var core = StartCore(Settings(interactive: true, initializeOnAwake: initializeOnAwake));
            if (initializeOnAwake)
            {
                WaitInteractive();
            }
            return core;
        }

        public static void WaitInteractive()
        {
            Assert.True(Engine.RunUntil(() => MixerService.State == InteractivityState.InteractivityEnabled, 5f), "not interactive");
        }

        /// <summary>The participant presses each button in turn; each press reaches the game on the next frames.</summary>
        public static void Press(InteractiveParticipant participant, params string[] controlIds)
        {
            foreach (var id in controlIds)
            {
                Assert.True(MixerService.PressButton(participant, id), "press refused: " + id);
                Engine.StepFrames(2);
            }
        }

        public static bool Logged(LogType type, string part)
        {
            return Engine.LogMessages.Any(m => m.Key == type && m.Value.Contains(part));
        }
    }
}
