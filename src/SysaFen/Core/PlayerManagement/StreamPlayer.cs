/*
 * Represents one chat user and fans that user's chat and commands out to per-player events and
 * listeners. PlayerManager creates it and feeds it messages through the internal handler methods,
 * and Poke reports activity back to the manager. Avatar and roles are fetched once from the stream
 * API and cached, while user info is requested on every call. Each lookup has a Task form that
 * throws when the player is disposed and a callback form that returns false instead. After Dispose
 * the player drops its listeners and its manager reference, and its public methods log a warning
 * and do nothing.
 */
using SysaFen.Core.Commands;
using SysaFen.Core.StreamAPIUtil;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace SysaFen.Core.PlayerManagement
{
    public class StreamPlayer : IStreamPlayer
    {
        /// <summary>
        /// Events start as empty delegates, so the internal handlers can raise them without null
        /// checks until Dispose clears them.
        /// </summary>
        public event ChatMessageHandler OnChatMessage = new ChatMessageHandler((chatter, message) => { });
        public event ArrowCommandHandler OnArrowCommand = new ArrowCommandHandler((chatter, command) => { });
        public event CompassCommandHandler OnCompassCommand = new CompassCommandHandler((chatter, command) => { });
        public event CoordinateCommandHandler OnCoordinateCommand = new CoordinateCommandHandler((chatter, command) => { });
        /// <summary>
        /// Listeners for commands from generic parsers, keyed by parser type; each value is a
        /// combined multicast delegate or null.
        /// </summary>
        private Dictionary<Type, CommandHandler> commandEventDict = new Dictionary<Type, CommandHandler>();

        /// <summary>
        /// Set by PlayerManager after the first OnNewPlayer, so later re-activation does not
        /// announce the player again.
        /// </summary>
        internal bool gotAnnounced = false;
        private bool isDisposed = false;

        /// <summary>
        /// Filled on the first non-null fetch; a null result leaves the field null, so the next
        /// call fetches again.
        /// </summary>
        private WebRequestTextureResponse avatar;
        private IList<string> roles;
        private string group;

        private PlayerManager playerManager;
        private IEngineHelper engineHelper;

        public string NickName { get; private set; }
        public float LastActivity { get; private set; }

        public StreamPlayer(string nickName, PlayerManager playerManager, IEngineHelper engineHelper)
        {
            this.playerManager = playerManager;
            this.engineHelper = engineHelper;

            NickName = nickName;
            // Negative infinity marks a player that was never poked; such a player is not in the
            // active set, so Update never measures it.
            LastActivity = float.NegativeInfinity;
        }

        public void Poke()
        {
            if (CheckDisposed())
            {
                return;
            }

            // LastActivity must be set before PokePlayer adds the player to the active set;
            // otherwise a first-time player would carry negative infinity and the next Update
            // would drop it at once.
            LastActivity = engineHelper.Time;
            playerManager.PokePlayer(this);
            MelraVia.Analytics.LogInteraction(this);
        }

        public Task<UserInfo> GetUserInfo()
        {
            if (CheckDisposed())
            {
                throw new StalePlayerException("You are trying to access an invalid or disposed player");
            }

            // Nothing is cached here; every call goes to the stream API, and the Twitch backend
            // keeps its own per-nickname cache.
            return MelraVia.StreamAPI.GetUserInfo(NickName);
        }

        public bool GetUserInfo(UserInfoCallback callback)
        {
            // The async void method would hand a StalePlayerException to the synchronization
            // context instead of the caller, so a disposed player is checked here.
            if (CheckDisposed())
            {
                return false;
            }

            try
            {
                GetUserInfoToCallback(NickName, callback);
            }
            catch (StalePlayerException)
            {
                return false;
            }

            return true;
        }

        private async void GetUserInfoToCallback(string nickName, UserInfoCallback callback)
        {
            var userInfo = await GetUserInfo();
            callback(this, userInfo);
        }

        public async Task<WebRequestTextureResponse> GetAvatarRaw()
        {
            if (CheckDisposed())
            {
                throw new StalePlayerException("You are trying to access an invalid or disposed player");
            }


            // StreamAPIManager already substitutes the fallback avatar, so a null here means no
            // avatar could be obtained at all or no backend exists.
            if (avatar == null)
            {
                avatar = await MelraVia.StreamAPI.GetAvatarRaw(NickName);
            }
            return avatar;
        }

        public bool GetAvatarRaw(AvatarCallback callback)
        {
            if (CheckDisposed())
            {
                return false;
            }

            try
            {
                GetAvatarToCallback(callback);
            }
            catch (StalePlayerException)
            {
                return false;
            }

            return true;
        }

        private async void GetAvatarToCallback(AvatarCallback callback)
        {
            var avatar = await GetAvatarRaw();
            callback(this, avatar);
        }

        public async Task<IList<string>> GetRoles()
        {
            if (CheckDisposed())
            {
                throw new StalePlayerException("You are trying to access an invalid or disposed player");
            }

            // A null list, as returned without a backend, is not cached; an empty list is cached
            // and stops further lookups.
            if (roles == null)
            {
                roles = await MelraVia.StreamAPI.GetRoles(NickName);
            }

            return roles;
        }

        public bool GetRoles(RolesCallback callback)
        {
            if (CheckDisposed())
            {
                return false;
            }

            try
            {
                GetRolesToCallback(callback);
            }
            catch (StalePlayerException)
            {
                return false;
            }

            return true;
        }

        private async void GetRolesToCallback(RolesCallback callback)
        {
            var roles = await GetRoles();
            callback(this, roles);
        }

        public string Group
        {
            get
            {
                // The disposed check only logs here; the getter still returns the stored or
                // default group.
                CheckDisposed();

                if (group == null)
                {
                    //return "default" group
                    group = "default";
                }

                return group;
            }
            set
            {
                if (CheckDisposed())
                {
                    return;
                }

                // The group goes to the interactive service when one exists and is stored locally
                // in every case, so the getter reflects it either way.
                if (MelraVia.Interactive != null)
                {
                    MelraVia.Interactive.AssignGroup(NickName, value);
                }

                group = value;
            }
        }

        public void RegisterCommandListener<T>(CommandHandler listener) where T : AbstractCommandParser
        {
            if (CheckDisposed())
            {
                return;
            }

            CommandHandler handler = null;
            // TryGetValue leaves handler null for an unknown type, and null + listener yields just
            // the listener, so the first registration needs no special case.
            commandEventDict.TryGetValue(typeof(T), out handler);
            commandEventDict[typeof(T)] = handler + listener;
        }

        public void UnregisterCommandListener<T>(CommandHandler listener) where T : AbstractCommandParser
        {
            if (CheckDisposed())
            {
                return;
            }

            CommandHandler handler = null;
            commandEventDict.TryGetValue(typeof(T), out handler);
            // Removing the last listener stores null for the type, which CommandHandler treats as
            // no listeners; removing a listener that was never added leaves the delegate
            // unchanged.
            commandEventDict[typeof(T)] = handler - listener;
        }

        internal void ChatHandler(string message)
        {
            OnChatMessage(this, message);
        }

        internal void CommandHandler(ICommand command, Type type)
        {
            CommandHandler handler = null;
            commandEventDict.TryGetValue(type, out handler);
            // Only parser types with at least one registered listener are dispatched; commands of
            // other types are ignored.
            if (handler != null)
            {
                commandEventDict[type](this, command);
            }
        }

        internal void ArrowCommandHandler(ArrowCommand command)
        {
            OnArrowCommand(this, command);
        }

        internal void CompassCommandHandler(CompassCommand command)
        {
            OnCompassCommand(this, command);
        }

        internal void CoordinateCommandHandler(CoordinateCommand command)
        {
            OnCoordinateCommand(this, command);
        }

        internal void Dispose()
        {
            // Nulling the events, the dictionary and the manager releases everything this player
            // referenced; isDisposed then makes the public calls bail out.
            OnChatMessage = null;
            OnArrowCommand = null;
            OnCompassCommand = null;
            OnCoordinateCommand = null;
            commandEventDict = null;
            playerManager = null;
            isDisposed = true;
        }

        /// <summary>
        /// Returns true and logs a warning when disposed, leaving each caller to return, return
        /// false or throw.
        /// </summary>
        private bool CheckDisposed()
        {
            if (isDisposed)
            {
                engineHelper.LogWarning("[StreamPlayer] You are trying to access an invalid or disposed player");
                return true;
            }

            return false;
        }
    }
}
