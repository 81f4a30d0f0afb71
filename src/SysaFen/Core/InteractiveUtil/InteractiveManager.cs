/*
 * Keeps the interactive handlers for the configured streaming platform, sends each control call
 * out to them, and raises OnInteraction when they report viewer input. Initialize reads the
 * platform from the main config, connects one handler, replays the stored custom name and mode
 * into it, and then drains group calls that arrived earlier. Before initialization, AddGroup,
 * AssignGroup and SetSceneForGroup calls are queued. Mode changes are only stored, and cooldown or
 * progress calls reach no handler because the list is still empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SysaFen.Core.Config;

namespace SysaFen.Core.InteractiveUtil
{
    public class InteractiveManager : Module, IUpdateable, IInteractive
    {
        public bool IsInitialized { get; private set; } = false;

        public MainConfig.Platform CurrentPlatform { get; private set; }

        /// <summary>
        /// Holds at most one handler after Initialize. A platform other than Mixer or Twitch leaves
        /// the list empty, so every forwarding method then does nothing.
        /// </summary>
        private List<AbstractInteractiveHandler> interactiveHandlers = new List<AbstractInteractiveHandler>();

        private InteractiveMode currentMode;
        private string currentCustomMode;
        /// <summary>
        /// Calls made before Initialize are replayed there grouped by type: all AddGroup calls
        /// first, then AssignGroup, then SetSceneForGroup. A group therefore exists before users or
        /// scenes are attached to it, but the order between types is not kept.
        /// </summary>
        private Queue<AssignGroupArgs> assignGroupQueue = new Queue<AssignGroupArgs>();
        private Queue<SetGroupSceneArgs> setGroupSceneQueue = new Queue<SetGroupSceneArgs>();
        private Queue<string> addGroupQueue = new Queue<string>();

        struct AssignGroupArgs
        {
            public string userName, groupName;
        }

        struct SetGroupSceneArgs
        {
            public string groupName, sceneId;
        }

        public event InteractiveHandler OnInteraction = delegate { };

        public InteractiveManager(IEngineHelper engineHelper) : base(engineHelper) { }

        internal override async Task<bool> Initialize()
        {
            // A second call returns false without connecting again.
            if (IsInitialized)
            {
                return false;
            }
            var config = MelraVia.ConfigRegistry.GetConfig<MainConfig>();
            this.CurrentPlatform = config.CurrentPlatform;

            switch (this.CurrentPlatform)
            {
                case MainConfig.Platform.Mixer:
                    var mixerInteractive = new MixerInteractiveHandler(this, this.engineHelper);
                    await mixerInteractive.Connect();
                    // The custom name is set before the mode so that a stored Custom mode can find
                    // its scene when it is applied.
                    mixerInteractive.SetCustomInteractiveMode(this.currentCustomMode);
                    mixerInteractive.SetInteractiveMode(this.currentMode);
                    interactiveHandlers.Add(mixerInteractive);
                    break;
                case MainConfig.Platform.Twitch:
                    var twitchInteractive = new TwitchInteractive(this, this.engineHelper);
                    await twitchInteractive.Connect();
                    twitchInteractive.SetCustomInteractiveMode(this.currentCustomMode);
                    twitchInteractive.SetInteractiveMode(this.currentMode);
                    interactiveHandlers.Add(twitchInteractive);
                    break;
            }
            // This is set before draining so the replayed calls forward to the handler. Otherwise
            // they would only enqueue themselves again and the loops would never end.
            this.IsInitialized = true;

            //late calls
            while (this.addGroupQueue.Count > 0)
            {
                this.AddGroup(this.addGroupQueue.Dequeue());
            }
            while (this.assignGroupQueue.Count > 0)
            {
                var args = this.assignGroupQueue.Dequeue();
                this.AssignGroup(args.userName, args.groupName);
            }
            while (this.setGroupSceneQueue.Count > 0)
            {
                var args = this.setGroupSceneQueue.Dequeue();
                this.SetSceneForGroup(args.groupName, args.sceneId);
            }

            return true;
        }

        internal override Task<bool> Reinitialize()
        {
            // Replaces the event with an empty delegate, which drops every subscriber. Handlers
            // and queues are left as they are.
            this.OnInteraction = delegate { };
            return Task.FromResult(true);
        }

        internal override async Task<bool> Destroy()
        {
            // Each handler is disconnected and then disposed in list order, and the list is then
            // replaced with an empty one.
            foreach (var h in interactiveHandlers)
            {
                await h.Disconnect();
                h.Dispose();
            }
            interactiveHandlers = new List<AbstractInteractiveHandler>();
            return true;
        }

        public void Update(float elapsed)
        {
            foreach (var h in interactiveHandlers)
            {
                h.Update(elapsed);
            }
        }

        internal void NewInteraction(string nickName, string message)
        {
            // OnInteraction starts as an empty delegate and is reset to one, so raising it needs
            // no null check even with no subscribers.
            this.OnInteraction(nickName, message);
        }

        public void SetInteractionMode(InteractiveMode mode)
        {
            this.currentMode = mode;
            foreach (var h in interactiveHandlers)
            {
                // The stored custom name goes with every mode change, so each handler has the
                // current name before the mode is applied.
                h.SetCustomInteractiveMode(this.currentCustomMode);
                h.SetInteractiveMode(mode);
            }
        }

        public void SetCustomInteractionMode(string customMode)
        {
            this.currentCustomMode = customMode;
            // Stores the name first so SetInteractionMode sends it. For example,
            // SetCustomInteractionMode("boss") passes "boss" and then Custom to each handler.
            this.SetInteractionMode(InteractiveMode.Custom);
        }

        public void TriggerCooldown(string controlId, float cooldown)
        {
            foreach (var h in interactiveHandlers)
            {
                h.TriggerCooldown(controlId, cooldown);
            }
        }

        public void SetProgress(string controlId, float progress)
        {
            foreach (var h in interactiveHandlers)
            {
                h.SetProgress(controlId, progress);
            }
        }


        public void AddGroup(string groupName)
        {
            if (!this.IsInitialized)
            {
                this.addGroupQueue.Enqueue(groupName);
                return;
            }

            foreach (var h in interactiveHandlers)
            {
                h.AddGroup(groupName);
            }
        }

        public void AssignGroup(string userName, string groupName)
        {
            if (!this.IsInitialized)
            {
                this.assignGroupQueue.Enqueue(new AssignGroupArgs
                {
                    userName = userName,
                    groupName = groupName
                });
                return;
            }

            foreach (var h in interactiveHandlers)
            {
                h.AssignGroup(userName, groupName);
            }
        }

        public void SetSceneForGroup(string groupName, string sceneId)
        {
            if (!this.IsInitialized)
            {
                this.setGroupSceneQueue.Enqueue(new SetGroupSceneArgs
                {
                    groupName = groupName,
                    sceneId = sceneId
                });
                return;
            }

            foreach (var h in interactiveHandlers)
            {
                h.SetSceneForGroup(groupName, sceneId);
            }
        }
    }
}
