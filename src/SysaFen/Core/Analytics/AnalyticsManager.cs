/*
 * Tracks one game session at a time and reports its start and end through events that other
 * analytics consumers subscribe to. Game-phase and player events from MelraVia drive it: a game
 * start resets the counters and seeds the player set, active-player notices add to that set, and
 * LogInteraction bumps the interaction count. Start and end both ask the stream API for the
 * current viewer count and raise their event from that callback. Raw events are passed straight
 * through.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SysaFen.Core.Analytics
{
    public class AnalyticsManager : Module, IAnalyticsReporter, IAnalyticsManager
    {
        private int viewersAtStart;
        private int viewersAtEnd;
        private int interactionsInCurrentSession;
        private DateTimeOffset startTimestamp;
        /// <summary>
        /// A set, so a player reported active several times, or already present at game start,
        /// counts once toward playerCount.
        /// </summary>
        private HashSet<PlayerManagement.IStreamPlayer> playersInCurrentSession = new HashSet<PlayerManagement.IStreamPlayer>();
        /// <summary>
        /// The empty delegate initializers let these events be raised with no subscribers and no
        /// null check.
        /// </summary>
        public event ReportGameStart ReportGameStart = delegate { };
        public event ReportGameEnd ReportGameEnd = delegate { };
        public event ReportRawEvent ReportRawEvent = delegate { };

        public AnalyticsManager(IEngineHelper engineHelper) : base(engineHelper)
        {
        }

        internal override Task<bool> Initialize()
        {
            RegisterEvents();
            return Task.FromResult(true);
        }

        internal override Task<bool> Destroy()
        {
            MelraVia.GamePhaseManager.OnGameStart -= GameControl_OnGameStart;
            MelraVia.GamePhaseManager.OnGameEnd -= GameControl_OnGameEnd;
            MelraVia.PlayerManager.OnActivePlayer -= PlayerManager_OnActivePlayer;

            ReportGameStart = null;
            ReportGameEnd = null;

            return Task.FromResult(true);
        }

        internal override Task<bool> Reinitialize()
        {
            RegisterEvents();
            return Task.FromResult(true);
        }

        private void RegisterEvents()
        {
            // Removing before adding keeps exactly one subscription each when Reinitialize runs
            // after Initialize; removing a handler that is not attached does nothing.
            MelraVia.GamePhaseManager.OnGameStart -= GameControl_OnGameStart;
            MelraVia.GamePhaseManager.OnGameEnd -= GameControl_OnGameEnd;
            MelraVia.PlayerManager.OnActivePlayer -= PlayerManager_OnActivePlayer;
            MelraVia.GamePhaseManager.OnGameStart += GameControl_OnGameStart;
            MelraVia.GamePhaseManager.OnGameEnd += GameControl_OnGameEnd;
            MelraVia.PlayerManager.OnActivePlayer += PlayerManager_OnActivePlayer;
        }

        private void PlayerManager_OnActivePlayer(PlayerManagement.IStreamPlayer player)
        {
            playersInCurrentSession.Add(player);
        }

        private void GameControl_OnGameStart()
        {
            interactionsInCurrentSession = 0;
            playersInCurrentSession.Clear();
            // Players present when the game starts are counted even if they never trigger
            // OnActivePlayer afterward.
            playersInCurrentSession.UnionWith(MelraVia.PlayerManager.GetCurrentPlayers());
            startTimestamp = DateTimeOffset.Now;
            MelraVia.StreamAPI.GetCurrentViewers(count =>
            {
                viewersAtStart = count;
                // The start event fires only once the viewer count arrives, and it carries the
                // timestamp taken before the request.
                ReportGameStart(startTimestamp, viewersAtStart);
            });
        }

        private void GameControl_OnGameEnd()
        {
            // Values are copied into locals before the asynchronous viewer request. A game start
            // arriving before the callback resets these fields, but it cannot change what this end
            // report carries.
            int playerCount = playersInCurrentSession.Count;
            int totalInteractions = interactionsInCurrentSession;
            int viewersAtLastStart = viewersAtStart;
            DateTimeOffset gameStartTimestamp = startTimestamp;
            DateTimeOffset endTimestamp = DateTimeOffset.Now;
            MelraVia.StreamAPI.GetCurrentViewers(count =>
            {
                viewersAtEnd = count;

                ReportGameEnd(gameStartTimestamp,
                    endTimestamp,
                    viewersAtLastStart,
                    viewersAtEnd,
                    playerCount,
                    totalInteractions);
            });
        }

        public void LogInteraction(PlayerManagement.IStreamPlayer player)
        {
            // Counts every call toward totalInteractions, repeats by the same player included.
            interactionsInCurrentSession++;
        }

        public void SendRawAnalytic(string eventName, JObject payload)
        {
            ReportRawEvent(eventName, payload);
        }
    }
}
