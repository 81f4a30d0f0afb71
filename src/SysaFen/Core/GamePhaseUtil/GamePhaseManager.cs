/*
 * Relays game phase changes to subscribers through events. After a game hands back control, it
 * decides whether to soft-reset and restart that game or to destroy the core and call an external
 * loader. A repeat count set by RepeatCurrentGame and a registered loader together choose between
 * the two paths. Control may be returned once per initialization cycle.
 */
using System;
using System.Threading.Tasks;

namespace SysaFen.Core.GamePhaseUtil
{
    public class GamePhaseManager : Module, IGamePhaseManager
    {
        public event Action OnGameInitialize = delegate { };
        public event Action OnGameStart = delegate { };
        public event Action OnGamePause = delegate { };
        public event Action OnGameResume = delegate { };
        public event Action OnGameReset = delegate { };
        public event Action OnGameEnd = delegate { };

        /// <summary>
        /// Stays null until RegisterExternalGameLoader is called. While it is null, ReturnControl
        /// always takes the restart path.
        /// </summary>
        private Action externalGameLoader;

        // Will be set to true after control has been returned. When set, subsequent calls to ReturnControl() will produce an error and get ignored.
        private bool controlWasReturned;

        // To be set to a positive value, if call to RepeatCurrentGame() is made.
        private int repeatForNumberOfRounds;

        public GamePhaseManager(IEngineHelper engineHelper) : base(engineHelper)
        {
        }

        /// <summary>
        /// Only the returned-control flag is cleared here. The repeat count and the registered
        /// loader are kept.
        /// </summary>
        internal override Task<bool> Initialize()
        {
            controlWasReturned = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// The events become null here, so the phase methods below would throw on Invoke until
        /// Reinitialize puts no-op delegates back.
        /// </summary>
        internal override Task<bool> Destroy()
        {
            OnGameInitialize = null;
            OnGameStart = null;
            OnGamePause = null;
            OnGameResume = null;
            OnGameReset = null;
            OnGameEnd = null;

            controlWasReturned = false;

            return Task.FromResult(true);
        }

        /// <summary>
        /// All existing subscribers are dropped and replaced by empty handlers, so listeners must
        /// subscribe again.
        /// </summary>
        internal override Task<bool> Reinitialize()
        {
            OnGameInitialize = delegate { };
            OnGameStart = delegate { };
            OnGamePause = delegate { };
            OnGameResume = delegate { };
            OnGameReset = delegate { };
            OnGameEnd = delegate { };

            controlWasReturned = false;
            
            return Task.FromResult(true);
        }

        /// <summary>
        /// Each phase method synchronously calls every subscriber in subscription order on the
        /// caller's thread.
        /// </summary>
        public void InitializeGame()
        {
            OnGameInitialize.Invoke();
        }

        public void StartGame()
        {
            OnGameStart.Invoke();
        }

        public void PauseGame()
        {
            OnGamePause.Invoke();
        }

        public void ResumeGame()
        {
            OnGameResume.Invoke();
        }

        public void EndGame()
        {
            OnGameEnd.Invoke();
        }

        public void ResetGame()
        {
            OnGameReset.Invoke();
        }

        /// <summary>
        /// Example: after RepeatCurrentGame(2) with a loader registered, the first two returns
        /// restart the game (count 2 to 1, then 1 to 0) and the third destroys the core and runs
        /// the loader. Because this is async void, callers cannot await the reset. The flag is
        /// cleared only by Initialize, Reinitialize or Destroy.
        /// </summary>
        public async void ReturnControl(Action gameRestarter)
        {
            if (controlWasReturned)
            {
                engineHelper.LogError("[GamePhaseManager] Control can not be returned multiple times");
                return;
            }

            controlWasReturned = true;

            // The loader is read into a local once, so the branch chosen and the loader later
            // called both use this value.
            Action gameLoader = externalGameLoader;

            if (repeatForNumberOfRounds > 0 || gameLoader == null)
            {
                engineHelper.Log("[GamePhaseManager] Restart current game");
                // Math.Max keeps the count at zero when the restart path was taken only because no
                // loader is registered.
                repeatForNumberOfRounds = Math.Max(repeatForNumberOfRounds - 1, 0);

                await MelraVia.SoftReset();
                gameRestarter();
            }
            else
            {
                engineHelper.Log("[GamePhaseManager] Destroy core and delegate to external gameLoader");
                await MelraVia.Destroy();
                gameLoader();
            }
        }

        public void RegisterExternalGameLoader(Action loader)
        {
            externalGameLoader = loader;
        }

        /// <summary>
        /// Zero is accepted and cancels any pending repeats. A positive value takes effect on the
        /// next ReturnControl calls.
        /// </summary>
        public void RepeatCurrentGame(int numberOfRounds)
        {
            if (numberOfRounds < 0)
            {
                engineHelper.LogWarning("[GamePhaseManager] numberOfRounds must be positive. Call will be ignored.");
                return;
            }

            repeatForNumberOfRounds = numberOfRounds;

            // The actual restart will happen in ReturnControl()
        }
    }
}
