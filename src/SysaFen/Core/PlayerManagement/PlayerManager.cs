/*
 * Tracks chat users as StreamPlayer objects and decides which of them count as active. Chat
 * messages come from the stream chat event and commands come from the CommandManager; each is
 * routed to the sender's StreamPlayer, which is created on first contact and kept in playerPool.
 * Commands poke the player, but plain chat does not. A poke moves the player into activePlayers
 * and raises the new/active events, while Update drops players idle past the threshold and raises
 * the inactive event. Reset disposes every pooled player, so Destroy and Reinitialize both start
 * from empty pools.
 */
using SysaFen.Core.Commands;
using SysaFen.Core.StreamAPIUtil;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace SysaFen.Core.PlayerManagement
{
    public class PlayerManager : Module, IUpdateable, IPlayerManager
    {
        /// <summary>
        /// Every player seen since the last Reset, keyed by nickname; only Reset removes entries,
        /// so a returning user gets the same StreamPlayer and keeps its listeners.
        /// </summary>
        private Dictionary<string, StreamPlayer> playerPool = new Dictionary<string, StreamPlayer>();
        /// <summary>
        /// Subset of playerPool poked within the inactivity window; Update removes entries and
        /// PokePlayer adds them back.
        /// </summary>
        private Dictionary<string, StreamPlayer> activePlayers = new Dictionary<string, StreamPlayer>();

        /// <summary>
        /// Seconds of inactivity after which Update drops a player, measured as Update's argument
        /// minus the player's LastActivity.
        /// </summary>
        private float inactivityThreshold = 60f;

        private CommandManager commandManager;

        public PlayerManager(IEngineHelper engineHelper, CommandManager commandManager) : base(engineHelper)
        {
            // May be null; SetupCommandManager then logs an error and wires no command routing,
            // while chat messages still reach players.
            this.commandManager = commandManager;
        }

        internal override Task<bool> Initialize()
        {
            //register to StreamChat messages
            MelraVia.StreamChat.OnChatMessage += MessageHandler;

            SetupCommandManager();

            return Task.FromResult(true);
        }

        internal override Task<bool> Destroy()
        {
            // Players are disposed first, so any handler still holding a StreamPlayer sees an
            // object whose Poke and accessors do nothing.
            Reset();

            MelraVia.StreamChat.OnChatMessage -= MessageHandler;

            // Clearing the events drops external subscribers; raising them afterwards would throw,
            // which is why Reinitialize restores no-op delegates.
            OnNewPlayer = null;
            OnActivePlayer = null;
            OnInactivePlayer = null;
            OnChatMessage = null;

            return Task.FromResult(true);
        }

        internal override Task<bool> Reinitialize()
        {
            Reset();

            // Restores the empty delegates the events start with, so the raise sites in Update,
            // PokePlayer and MessageHandler can invoke them without null checks.
            OnNewPlayer = new NewPlayerHandler(_ => { });
            OnActivePlayer = new ActivePlayerHandler(_ => { });
            OnInactivePlayer = new InactivePlayerHandler(_ => { });
            OnChatMessage = new ChatMessageHandler((chatter, message) => { });

            // Removing before adding leaves exactly one subscription whether or not Destroy ran
            // before.
            MelraVia.StreamChat.OnChatMessage -= MessageHandler;
            MelraVia.StreamChat.OnChatMessage += MessageHandler;

            SetupCommandManager();

            return Task.FromResult(true);
        }

        private void SetupCommandManager()
        {
            if (commandManager == null)
            {
                engineHelper.LogError("[PlayerManager] CommandManager is missing");
                return;
            }

            // Each handler is removed before it is added, so repeated calls from Initialize and
            // Reinitialize never leave duplicate subscriptions.
            commandManager.OnArrowCommand -= ArrowCommandHandler;
            commandManager.OnCompassCommand -= CompassCommandHandler;
            commandManager.OnCoordinateCommand -= CoordinateCommandHandler;
            commandManager.OnNewCommandParser -= OnNewCommandParser;
            commandManager.OnArrowCommand += ArrowCommandHandler;
            commandManager.OnCompassCommand += CompassCommandHandler;
            commandManager.OnCoordinateCommand += CoordinateCommandHandler;


            // Parsers that already exist are replayed through OnNewCommandParser, and the
            // subscription below then catches parsers added later.
            var commandParserTypes = commandManager.GetAllCommandParsers();
            foreach (var type in commandParserTypes)
            {
                OnNewCommandParser(type);
            }
            commandManager.OnNewCommandParser += OnNewCommandParser;
        }


        /// <summary>
        /// Each event starts with an empty delegate, so raising it never hits null while
        /// subscribers come and go.
        /// </summary>
        public event NewPlayerHandler OnNewPlayer = new NewPlayerHandler(_ => { });
        public event ActivePlayerHandler OnActivePlayer = new ActivePlayerHandler(_ => { });
        public event InactivePlayerHandler OnInactivePlayer = new InactivePlayerHandler(_ => { });
        public event ChatMessageHandler OnChatMessage = new ChatMessageHandler((chatter, message) => { });

        /// <summary>
        /// polling every frame of the manager.
        /// 
        /// detects players becoming inactive
        /// </summary>
        /// <param name="elapsed"></param>
        public void Update(float elapsed)
        {
            // Expired entries are collected first and removed afterwards, because a Dictionary
            // cannot be modified while it is being enumerated.
            List<KeyValuePair<string, StreamPlayer>> removeList = new List<KeyValuePair<string, StreamPlayer>>();
            foreach (var keyValue in activePlayers)
            {
                var player = keyValue.Value;
                // Poke sets LastActivity from engineHelper.Time, so the argument is read on that
                // clock; for example, LastActivity 10 and an argument of 75 give 65, which exceeds
                // 60 and marks the player inactive.
                var activityTime = elapsed - player.LastActivity;
                if (activityTime > inactivityThreshold)
                {
                    removeList.Add(keyValue);
                }
            }

            foreach (var playerEntry in removeList)
            {
                activePlayers.Remove(playerEntry.Key);

                // The player stays in playerPool, so a later poke re-adds it and raises
                // OnActivePlayer but not OnNewPlayer.
                OnInactivePlayer(playerEntry.Value);
            }
        }

        /// <summary>
        /// called when a chat message came in
        /// </summary>
        /// <param name="nickName"></param>
        /// <param name="message"></param>
        private void MessageHandler(string nickName, string message)
        {
            // Plain chat uses GetPlayer without Poke, so chatting alone creates the player but
            // never makes it active or refreshes LastActivity.
            var player = GetPlayer(nickName);

            player.ChatHandler(message);

            OnChatMessage(player, message);
        }
        private void ArrowCommandHandler(ArrowCommand command)
        {
            // Commands count as activity: the player is created if needed and poked, then given
            // the command so it can raise its own per-player event.
            var player = GetAndPokePlayer(command.NickName);
            player.ArrowCommandHandler(command);
        }

        private void CompassCommandHandler(CompassCommand command)
        {
            var player = GetAndPokePlayer(command.NickName);
            player.CompassCommandHandler(command);
        }

        private void CoordinateCommandHandler(CoordinateCommand command)
        {
            var player = GetAndPokePlayer(command.NickName);
            player.CoordinateCommandHandler(command);
        }

        private StreamPlayer GetPlayer(string nickName)
        {
            // The dictionary uses the default ordinal string comparer, so nicknames that differ
            // only in case become separate players.
            if (!playerPool.TryGetValue(nickName, out var player))
            {
                player = new StreamPlayer(nickName, this, engineHelper);
                playerPool.Add(nickName, player);
            }

            return player;
        }

        private StreamPlayer GetAndPokePlayer(string nickName)
        {
            StreamPlayer player = GetPlayer(nickName);

            player.Poke();

            return player;
        }

        internal void PokePlayer(StreamPlayer player)
        {
            // Called from StreamPlayer.Poke; for an already active player, Poke has only refreshed
            // LastActivity and no events are raised here.
            if (!activePlayers.ContainsKey(player.NickName))
            {
                activePlayers.Add(player.NickName, player);

                // gotAnnounced survives inactivity, so OnNewPlayer fires once per StreamPlayer
                // while OnActivePlayer fires on every return; for example, a first command raises
                // both, and a command after 60 idle seconds raises only OnActivePlayer.
                if (!player.gotAnnounced)
                {
                    OnNewPlayer(player);
                    player.gotAnnounced = true;
                }

                OnActivePlayer(player);
            }
        }

        public IList<IStreamPlayer> GetCurrentPlayers()
        {
            // Builds a fresh list from activePlayers, so callers can keep or change it without
            // touching the manager; the list is empty when nobody is active.
            var currentPlayers = new List<IStreamPlayer>();
            foreach (var player in activePlayers.Values)
            {
                currentPlayers.Add(player);
            }
            return currentPlayers;
        }

        public void Reset()
        {
            foreach (var player in playerPool.Values)
            {
                player.Dispose();
            }

            // New dictionaries replace the old ones after disposal; no OnInactivePlayer is raised
            // for the players dropped here.
            activePlayers = new Dictionary<string, StreamPlayer>();
            playerPool = new Dictionary<string, StreamPlayer>();

            engineHelper.Log("[PlayerManager] Reset");
        }

        public void SetInteractionMode(InteractiveUtil.InteractiveMode mode)
        {
            // Goes through the static command manager, not the commandManager passed to the
            // constructor.
            MelraVia.CommandManager.SetInteractionMode(mode);
        }

        private void OnNewCommandParser(Type source)
        {
            // These three parsers already reach players through the dedicated arrow, compass and
            // coordinate events, so a generic listener would deliver their commands twice.
            if (source == typeof(ArrowCommandParser) || source == typeof(CompassCommandParser) || source == typeof(CoordinateCommandParser))
            {
                return; //we want to skip these as they have their own handling
            }

            // The captured parser type is passed along, so StreamPlayer can dispatch to the
            // listeners registered for that type.
            commandManager.RegisterCommandListener((command) =>
            {
                var player = GetAndPokePlayer(command.NickName);
                player.CommandHandler(command, source);
            }, source);
        }
    }
}
