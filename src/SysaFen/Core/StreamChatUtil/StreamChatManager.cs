/*
 * Module that picks the chat client for the configured platform and gives the rest of the program
 * one entry point to it. Initialize reads MainConfig, creates and connects a MixerChat or
 * TwitchChat, and keeps it as the current handler. Sends and raw handler registrations are
 * forwarded to that handler, and they log a warning while no handler exists. Incoming messages
 * flow back through NewChatMessage to OnChatMessage subscribers. They are called from the client's
 * Update, which this class's Update drives.
 */
using System;
using SysaFen.Core.Config;
using System.Threading.Tasks;

namespace SysaFen.Core.StreamChatUtil {
	public class StreamChatManager : Module, IStreamChat, IUpdateable {
		public bool IsInitialized { get; private set; }
		public MainConfig.Platform CurrentPlatform { get; private set; }
		private AbstractStreamChat currentChatHandler;


        /// <summary>
        /// Starts as a no-op so NewChatMessage can invoke it without a null check.
        /// </summary>
        public event ChatMessageHandler OnChatMessage = (a,b) => { };

        public StreamChatManager(IEngineHelper engineHelper) : base(engineHelper) {
			
		}

		/// <summary>
		/// Returns true once it has run, whatever Connect reported. A platform value with no case
		/// leaves no handler, so later sends and registrations only log warnings.
		/// </summary>
		internal async override Task<bool> Initialize() {
			if (this.IsInitialized) {
				this.engineHelper.LogError("[StreamChat] already initialized");
				return false;
			}
			var mainConfig = MelraVia.ConfigRegistry.GetConfig<MainConfig>();
			this.CurrentPlatform = mainConfig.CurrentPlatform;

			switch (mainConfig.CurrentPlatform) {

				case MainConfig.Platform.Mixer:
					// The Mixer handler is assigned before its connect is awaited, so calls made
					// during the connect already reach it; the client refuses sends until it is
					// connected.
					MixerChat mixerChat = new MixerChat(this, engineHelper);
					this.currentChatHandler = mixerChat;
					await mixerChat.Connect();
					break;
				case MainConfig.Platform.Twitch:
					var twitchChat = new TwitchChat(this, engineHelper);
					// For Twitch, the handler is assigned only once the socket opened or closed, so
					// calls made before then log "not ready".
					await twitchChat.Connect();
					this.currentChatHandler = twitchChat;
					break;
			}
			this.IsInitialized = true;
			return true;
		}

		/// <summary>
		/// Only drops subscribers; the chat handler and its connection stay as they are.
		/// </summary>
		internal override Task<bool> Reinitialize() {
			// clear all registered delegate handlers
			this.OnChatMessage = (a,b) => { };
			return Task.FromResult(true);
		}

		/// <summary>
		/// Disconnects first, then detaches the client from this manager and drops it. Does nothing
		/// when no handler exists.
		/// </summary>
		internal async override Task<bool> Destroy() {
			if (this.currentChatHandler != null) {
				await this.currentChatHandler.Disconnect();
				this.currentChatHandler.Dispose();
				this.currentChatHandler = null;
			}
			return true;
		}

        /// <summary>
        /// Called from the client's Update, so subscribers run on the thread that calls this
        /// class's Update.
        /// </summary>
        internal void NewChatMessage(string nickName, string message) {
            this.OnChatMessage(nickName, message);
        }

        // you probably should not use SendChatMessage while iterating over OnChatMessage callbacks.
	    public bool SendChatMessage(string message) {
            if (this.currentChatHandler == null) {
                engineHelper.LogWarning("[StreamChat] Chathandler not ready yet for sending a message.");
                return false;
            }
            return this.currentChatHandler.SendChatMessage(message);
        }

        // Try to avoid using RawMessages. Use only when needed, because of possible
        // performance impacts on some platforms.
        public void RegisterRawMessageHandler(ChatRawMessageHandler handler) {
            if (this.currentChatHandler != null) {
                this.currentChatHandler.RegisterRawMessageHandler(handler);
            }
            else {
                this.engineHelper.LogWarning("[StreamChat] Chathandler not ready yet for RawMessageHandler registration");
            }
        }

        public void UnregisterRawMessageHandler(ChatRawMessageHandler handler) {
            if (this.currentChatHandler != null) {
                this.currentChatHandler.UnregisterRawMessageHandler(handler);
            }
            else {
                this.engineHelper.LogWarning("[StreamChat] Chathandler not ready yet for RawMessageHandler unregistration");
            }
        }

        public void Update(float elapsed) {
			if (currentChatHandler != null) {
				this.currentChatHandler.Update(elapsed);
			}
		}
	}
}
