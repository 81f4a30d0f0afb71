/*
 * Connects the Microsoft Mixer interactive SDK to the manager. Connect creates the SDK instance,
 * subscribes to its button, mouse and interactivity-state events, and starts interactivity;
 * Disconnect unsubscribes, stops, disposes and destroys it. Pressed buttons and mouse clicks
 * become NewInteraction calls, each with a control id string. Group and group-scene calls that
 * arrive while interactivity is off are queued and replayed when the state turns enabled, after
 * the current scene is applied. The mode and the custom name are kept so SetScene can choose the
 * scene whenever interactivity or the mode changes.
 */
using Microsoft.Mixer;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SysaFen.Core.InteractiveUtil
{

    public class MixerInteractiveHandler : AbstractInteractiveHandler
    {

        /// <summary>
        /// Records whether the SDK last reported InteractivityEnabled. It decides whether scene
        /// changes apply and whether group calls run now or wait in a queue.
        /// </summary>
        private bool isInteractive = false;
        private InteractiveMode currentInteractiveMode;
        private string currentCustomInteractiveMode;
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

        public MixerInteractiveHandler(InteractiveManager manager, IEngineHelper engineHelper) : base(manager, engineHelper)
        {

        }

        internal override Task<bool> Connect()
        {
            // The SDK instance is created first. Disconnect tears down in the reverse order and
            // destroys it last.
            MixerInteractiveMelraViaHelper.Instance.CreateMixerInteractive();
            MixerInteractive.OnInteractiveButtonEvent += this.ButtonEventHandler;
            MixerInteractive.OnInteractiveMouseButtonEvent += this.MouseEventHandler;
            MixerInteractive.OnInteractivityStateChanged += this.InteractivityStateChangedHandler;
            // Connect reports success without waiting for interactivity. Work that needs
            // interactivity waits for InteractivityStateChangedHandler.
            MixerInteractive.GoInteractive();
            return Task.FromResult(true);
        }

        internal override Task<bool> Disconnect()
        {
            MixerInteractive.OnInteractiveButtonEvent -= this.ButtonEventHandler;
            MixerInteractive.OnInteractiveMouseButtonEvent -= this.MouseEventHandler;
            MixerInteractive.OnInteractivityStateChanged -= this.InteractivityStateChangedHandler;
            MixerInteractive.StopInteractive();
            MixerInteractive.Dispose();
            MixerInteractiveMelraViaHelper.Instance.DestroyMixerInteractive();
            return Task.FromResult(true);
        }

        internal override void Update(float elapsed)
        {

        }

        private void InteractivityStateChangedHandler(object sender, InteractivityStateChangedEventArgs e)
        {
            // Acts only when the state changes from off to on. Repeated enabled events, or a
            // change to any other state, leave the queues untouched.
            var lastState = this.isInteractive;
            this.isInteractive = e.State == InteractivityState.InteractivityEnabled;

            if (!lastState && this.isInteractive)
            {
                // The scene is applied first, then the queues in the same type order the manager
                // uses, so groups are created before users and scenes refer to them. The replayed
                // calls run directly because isInteractive is already true.
                this.SetScene();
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
            }
        }

        private void ButtonEventHandler(object sender, InteractiveButtonEventArgs e)
        {
            if (e.IsPressed)
            {
                // Reports the id of the pressed control as the message. Releases are ignored.
                NewInteraction(e.Participant.UserName, e.ControlID);
            }
        }

        private void MouseEventHandler(object sender, InteractiveMouseButtonEventArgs e)
        {
            //Limited to ControlID being a string in MelraVia
            if (e.IsPressed)
            {
                // Encodes the click position as a control id: each coordinate is multiplied by
                // 10000, formatted to at least four digits, and the result is prefixed with s. For
                // example, x 0.25 and y 0.5 give "s2500,5000", and an x of 0.05 gives "0500".
                var controlId = $"s{e.Position.x * 10000:0000},{e.Position.y * 10000:0000}";

                NewInteraction(e.Participant.UserName, controlId);
            }

        }

        public override void TriggerCooldown(string controlId, float cooldown)
        {
            // Converts seconds to milliseconds, so 1.5 becomes 1500. Convert.ToInt32 rounds to the
            // nearest value, so 0.0004 becomes 0.
            MixerInteractive.TriggerCooldown(controlId, System.Convert.ToInt32(cooldown * 1000.0f));
        }

        public override void SetProgress(string controlId, float progress)
        {
            var control = MixerInteractive.Button(controlId);
            control.SetProgress(progress);
        }

        public override void AssignGroup(string userName, string groupName)
        {
            if (!this.isInteractive)
            {
                this.assignGroupQueue.Enqueue(new AssignGroupArgs
                {
                    userName = userName,
                    groupName = groupName
                });
                return;
            }

            // A missing group logs a warning and assigns nothing. The participant search stops at
            // the first matching user name.
            var group = MixerInteractive.GetGroup(groupName);
            if (group == null)
            {
                engineHelper.LogWarning($"[MixerInteractive] group \"{groupName}\" not found");
                return;
            }

            var found = false;
            foreach (var p in MixerInteractive.Participants)
            {
                if (p.UserName == userName)
                {
                    p.Group = group;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                engineHelper.LogWarning($"[MixerInteractive] user \"{userName}\" not found");
            }

        }

        public override void AddGroup(string groupName)
        {
            if (!this.isInteractive)
            {
                this.addGroupQueue.Enqueue(groupName);
                return;
            }

            // Constructing the InteractiveGroup is the whole action; this handler keeps no
            // reference to it.
            new InteractiveGroup(groupName);
        }

        public override void SetInteractiveMode(InteractiveMode mode)
        {
            this.currentInteractiveMode = mode;
            // Applies at once when interactive. Otherwise the stored mode is used when the enabled
            // state arrives.
            this.SetScene();
        }

        public override void SetCustomInteractiveMode(string customMode)
        {
            // Only stores the name. It takes effect at the next SetInteractiveMode call or when
            // the enabled state arrives.
            this.currentCustomInteractiveMode = customMode;
        }

        public override void SetSceneForGroup(string groupName, string sceneId)
        {
            if (!this.isInteractive)
            {
                this.setGroupSceneQueue.Enqueue(new SetGroupSceneArgs
                {
                    groupName = groupName,
                    sceneId = sceneId
                });
                return;
            }

            //update mode in case of change
            this.currentInteractiveMode = InteractiveMode.Custom;
            if (MixerInteractive.GetScene(sceneId) == null)
            {
                engineHelper.LogWarning($"[MixerInteractive] scene \"{ sceneId}\" doesn't exist!");
                return;
            }

            var group = MixerInteractive.GetGroup(groupName);
            if (group == null)
            {
                engineHelper.LogWarning($"[MixerInteractive] group \"{groupName}\" not found");
                return;
            }

            group.SetScene(sceneId);
        }

        private void SetScene()
        {
            // Without interactivity nothing happens. InteractivityStateChangedHandler applies the
            // stored mode later.
            if (this.isInteractive)
            {
                switch (this.currentInteractiveMode)
                {
                    case InteractiveMode.Default:
                        MixerInteractive.SetCurrentScene("default");
                        break;
                    case InteractiveMode.Coordinates:
                        MixerInteractive.SetCurrentScene("coordinates");
                        break;
                    case InteractiveMode.Arrow:
                        MixerInteractive.SetCurrentScene("arrow");
                        break;
                    case InteractiveMode.Compass:
                        MixerInteractive.SetCurrentScene("compass");
                        break;
                    case InteractiveMode.Custom:
                        // Custom mode needs a stored name that exists as a scene. Otherwise a
                        // warning is logged and the current scene stays as it was.
                        if (string.IsNullOrEmpty(this.currentCustomInteractiveMode))
                        {
                            engineHelper.LogWarning("[MixerInteractive] no custom interactive mode set");
                            return;
                        }
                        var scene = MixerInteractive.GetScene(this.currentCustomInteractiveMode);
                        if (scene == null)
                        {
                            engineHelper.LogWarning($"[MixerInteractive] scene \"{this.currentCustomInteractiveMode}\" doesn't exist!");
                            return;
                        }
                        MixerInteractive.SetCurrentScene(scene.SceneID);
                        break;
                }
            }
        }

    }

}
