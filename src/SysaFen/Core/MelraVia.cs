/*
 * Static hub that owns one instance of each core module and drives their lifecycle. Construct
 * creates the modules and records which ones take per-frame updates, Initialize starts them in
 * dependency order and hooks the engine's update event, SoftReset reinitializes them in place, and
 * Destroy tears them down and clears every reference so the cycle can start again. Other code
 * reaches the modules through the interface-typed static properties, which are null until
 * Construct has run. Interactive can also stay null when the settings disable it. The engine
 * helper given to Construct is shared by every module and by the hub's own logging.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SharpRaven;
using SysaFen.Core.Ads;
using SysaFen.Core.Analytics;
using SysaFen.Core.Commands;
using SysaFen.Core.Config;
using SysaFen.Core.GamePhaseUtil;
using SysaFen.Core.InteractiveUtil;
using SysaFen.Core.Loyalty;
using SysaFen.Core.PlayerManagement;
using SysaFen.Core.Settings;
using SysaFen.Core.StreamAPIUtil;
using SysaFen.Core.StreamChatUtil;

namespace SysaFen.Core
{
    public class MelraVia
    {
        public const string MELRAVIA_VERSION = "1.5.1";

        /// <summary>
        /// Set by Construct and cleared by Destroy; OnUpdate checks it for null before logging.
        /// </summary>
        private static IEngineHelper engineHelper;

        /// <summary>
        /// Copied from ModuleSettings in Construct; SetVersionPostfix can extend it afterwards.
        /// </summary>
        public static string GAME_VERSION { get; private set; }
        public static string GAME_NAME { get; private set; }

        // Private because it shouldn't be set from the outside
        private static StreamChatManager streamChat;
        private static StreamAPIManager streamAPI;
        private static InteractiveManager interactive;
        private static PlayerManager playerManager;
        private static GamePhaseManager gamePhaseManager;
        private static CommandManager commandManager;
        private static AnalyticsManager analytics;
        private static LoyaltyManager loyalty;
        private static AdsManager ads;

        // Public because these are accessed a lot
        public static IEngineHelper EngineHelper
        {
            get { return engineHelper; }
        }

        public static IStreamChat StreamChat
        {
            get { return streamChat; }
        }

        public static IStreamAPI StreamAPI
        {
            get { return streamAPI; }
        }

        public static IInteractive Interactive
        {
            get { return interactive; }
        }

        public static IPlayerManager PlayerManager
        {
            get { return playerManager; }
        }

        public static IGamePhaseManager GamePhaseManager
        {
            get { return gamePhaseManager; }
        }

        public static ICommandManager CommandManager
        {
            get { return commandManager; }
        }

        public static IAnalyticsManager Analytics
        {
            get { return analytics; }
        }

        public static ILoyalty Loyalty
        {
            get { return loyalty; }
        }

        public static IAdsManager Ads
        {
            get { return ads; }
        }

        public static IConfigRegistry ConfigRegistry
        {
            get { return Config.ConfigRegistry.Instance; }
        }

        public static ISettingsRegistry SettingsRegistry
        {
            get { return Settings.SettingsRegistry.Instance; }
        }

        /// <summary>
        /// The three flags form the lifecycle: IsConstructed after Construct, IsInitializing while
        /// Initialize awaits its modules, and IsInitialized once every module has started. Destroy
        /// resets IsConstructed and IsInitialized.
        /// </summary>
        public static bool IsConstructed { get; private set; } = false;
        public static bool IsInitialized { get; private set; } = false;
        public static bool IsInitializing { get; private set; } = false;

        /// <summary>
        /// Every constructed module, used by SoftReset and Destroy; updateModules is the subset
        /// that receives per-frame Update calls.
        /// </summary>
        static List<Module> allModules;
        static List<IUpdateable> updateModules;

        /// <summary>
        /// Both events start with an empty delegate so they can be invoked without a null check;
        /// Destroy puts them back to this state.
        /// </summary>
        public static event OnInitializedDelegate OnInitialized = delegate { };
        public static event OnDestroyedDelegate OnDestroyed = delegate { };

        /// <summary>
        /// Returns false and changes nothing if the core is already constructed. Otherwise it
        /// stores the helper first, because the settings lookup and every module constructor depend
        /// on it.
        /// </summary>
        public static bool Construct(IEngineHelper helper)
        {
            if (IsConstructed)
            {
                helper.LogWarning("[MelraViaCore] core already constructed");
                return false;
            }

            helper.Log("[MelraViaCore] constructing core");

            engineHelper = helper;

            ModuleSettings settings = SettingsRegistry.GetSettings<ModuleSettings>();
            GAME_VERSION = settings.GameVersion;
            GAME_NAME = settings.GameName;

            allModules = new List<Module>();

            updateModules = new List<IUpdateable>();

            streamChat = new StreamChatManager(engineHelper);
            allModules.Add(streamChat);
            updateModules.Add(streamChat);

            // The settings default to disabling this module, so Interactive is null and is left
            // out of the update list unless that flag is cleared.
            if (!settings.DisableInteractiveModule)
            {
                interactive = new InteractiveManager(engineHelper);
                allModules.Add(interactive);
                updateModules.Add(interactive);
            }

            streamAPI = new StreamAPIManager(engineHelper);
            allModules.Add(streamAPI);

            gamePhaseManager = new GamePhaseManager(engineHelper);
            allModules.Add(gamePhaseManager);

            commandManager = new CommandManager(engineHelper);
            allModules.Add(commandManager);

            // The player manager is handed the command manager, which is why Initialize starts the
            // command manager before the player manager.
            playerManager = new PlayerManager(engineHelper, commandManager);
            allModules.Add(playerManager);
            updateModules.Add(playerManager);

            analytics = new AnalyticsManager(engineHelper);
            allModules.Add(analytics);
            // These two objects are built around the analytics manager but no reference to them is
            // kept here.
            new AnalyticsFileWriter(analytics);
            new AnalyticsApiReporter(analytics, engineHelper);

            loyalty = new LoyaltyManager(engineHelper);
            allModules.Add(loyalty);

            ads = new AdsManager(engineHelper);
            allModules.Add(ads);

            IsConstructed = true;

            return true;
        }

        /// <summary>
        /// Returns false if initialization has finished or is already in progress; constructs the
        /// core first if needed. Modules start in stages. Chat, Interactive (when present) and the
        /// stream API start in parallel. The command manager starts next, then the game phase and
        /// player managers in parallel, and finally analytics, loyalty and ads one after another.
        /// OnInitialized fires only after the last stage.
        /// </summary>
        public static async Task<bool> Initialize(IEngineHelper helper)
        {
            if (IsInitialized || IsInitializing)
            {
                helper.LogWarning("[MelraViaCore] core already initialized");

                return false;
            }

            IsInitializing = true;

            if (!IsConstructed)
            {
                Construct(helper);
            }

            helper.Log("[MelraViaCore] initializing core");

            // The update hook is attached before any module finishes starting, so Update calls can
            // reach modules that are still initializing.
            helper.OnUpdate += OnUpdate;

            // Initialize
            List<Task<bool>> tasks = new List<Task<bool>>();

            tasks.Add(streamChat.Initialize());

            if(interactive != null)
                tasks.Add(interactive.Initialize());

            tasks.Add(streamAPI.Initialize());

            await Task.WhenAll(tasks);

            await commandManager.Initialize();

            tasks = new List<Task<bool>>();

            tasks.Add(gamePhaseManager.Initialize());
            tasks.Add(playerManager.Initialize());

            await Task.WhenAll(tasks);

            await analytics.Initialize();
            await loyalty.Initialize();
            await ads.Initialize();

            IsInitialized = true;
            IsInitializing = false;

            // Done Initializing
            OnInitialized();

            return true;
        }

        /// <summary>
        /// Receives whatever value the engine helper passes as elapsed. Each module's exception is
        /// caught and logged separately, so one failing module does not stop the rest of the list
        /// from updating in that frame.
        /// </summary>
        static void OnUpdate(float elapsed)
        {
            foreach (var module in updateModules)
            {
                try
                {
                    module.Update(elapsed);
                }
                catch (System.Exception e)
                {
                    if (engineHelper != null)
                        engineHelper.LogError(e);
                }
            }
        }

        /// <summary>
        /// Calls Reinitialize on all modules in parallel without touching the lifecycle flags. It
        /// relies on allModules, which exists only after Construct.
        /// </summary>
        public static async Task<bool> SoftReset()
        {
            List<Task<bool>> tasks = new List<Task<bool>>();
            foreach (var m in allModules)
            {
                tasks.Add(m.Reinitialize());
            }

            await Task.WhenAll(tasks);

            return true;
        }

        /// <summary>
        /// Returns false unless fully initialized. IsInitialized is cleared before the first await,
        /// so a second call made while modules are still being destroyed returns false.
        /// </summary>
        public static async Task<bool> Destroy()
        {
            if (!IsInitialized)
                return false;

            IsInitialized = false;

            engineHelper.Log("[MelraViaCore] destroying core");

            // Destroy
            List<Task<bool>> tasks = new List<Task<bool>>();
            foreach (var m in allModules)
            {
                tasks.Add(m.Destroy());
            }

            await Task.WhenAll(tasks);

            engineHelper.OnUpdate -= OnUpdate;

            // Clear references
            streamChat = null;
            streamAPI = null;
            interactive = null;
            playerManager = null;
            gamePhaseManager = null;
            commandManager = null;
            analytics = null;
            loyalty = null;
            ads = null;
            engineHelper = null;
            IsConstructed = false;

            // Notify
            var destroyListeners = OnDestroyed;

            OnInitialized = delegate { };
            OnDestroyed = delegate { };

            destroyListeners();

            return true;
        }

        /// <summary>
        /// Appends with a dash, e.g. "1.0" and "beta" give "1.0-beta"; every call appends again, so
        /// a second call gives "1.0-beta-beta".
        /// </summary>
        public static void SetVersionPostfix(string postfix)
        {
            GAME_VERSION = GAME_VERSION + "-" + postfix;
        }
    }
}
