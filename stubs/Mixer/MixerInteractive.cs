// Stand-in for the Mixer interactive Unity SDK's MixerInteractive (the Mixer service is not reachable here): static API plus the prefab component whose Update ticks the SDK on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Microsoft.Mixer
{
    public delegate void OnInteractiveButtonEventHandler(object sender, InteractiveButtonEventArgs e);

    public delegate void OnInteractiveMouseButtonEventHandler(object sender, InteractiveMouseButtonEventArgs e);

    public delegate void OnInteractivityStateChangedHandler(object sender, InteractivityStateChangedEventArgs e);

    /// <summary>
    /// The static members are the SDK's API. An instance of this component (on the prefab that
    /// MixerInteractiveMelraViaHelper instantiates) ticks the SDK each frame: state changes and
    /// participant input reach the handlers from that Update, never from the feeding thread.
    /// </summary>
    public class MixerInteractive : MonoBehaviour
    {
        /// <summary>The one live component that ticks the SDK; further copies stay idle.</summary>
        private static MixerInteractive ticker;

        public static event OnInteractiveButtonEventHandler OnInteractiveButtonEvent;

        public static event OnInteractiveMouseButtonEventHandler OnInteractiveMouseButtonEvent;

        public static event OnInteractivityStateChangedHandler OnInteractivityStateChanged;

        public static InteractivityState InteractivityState
        {
            get { return InteractivityManager.SingletonInstance.InteractivityState; }
        }

        /// <summary>Participants connected to the session (empty until interactivity is enabled); a snapshot.</summary>
        public static IList<InteractiveParticipant> Participants
        {
            get { return InteractivityManager.SingletonInstance.GetParticipants(); }
        }

        /// <summary>
        /// Starts connecting; the state changes (Initializing, Initialized, InteractivityPending,
        /// InteractivityEnabled) follow one per frame through OnInteractivityStateChanged.
        /// </summary>
        public static void GoInteractive()
        {
            InteractivityManager.SingletonInstance.StartInteractive();
        }

        public static void StopInteractive()
        {
            InteractivityManager.SingletonInstance.StopInteractive();
        }

        /// <summary>Ends the session: state back to NotInitialized, groups and control state dropped.</summary>
        public static void Dispose()
        {
            InteractivityManager.SingletonInstance.Shutdown();
        }

        /// <summary>Disables the button for the given milliseconds.</summary>
        public static void TriggerCooldown(string controlID, int cooldown)
        {
            var button = InteractivityManager.SingletonInstance.GetButton(controlID);
            if (button == null)
            {
                InteractivityManager.SingletonInstance._LogError($"TriggerCooldown: button \"{controlID}\" not found");
                return;
            }
            button.TriggerCooldown(cooldown);
        }

        /// <summary>The button with this id, or null when the project has none (or the SDK is not initialized).</summary>
        public static InteractiveButtonControl Button(string controlID)
        {
            return InteractivityManager.SingletonInstance.GetButton(controlID);
        }

        public static InteractiveGroup GetGroup(string groupID)
        {
            return InteractivityManager.SingletonInstance.GetGroup(groupID);
        }

        public static InteractiveScene GetScene(string sceneID)
        {
            return InteractivityManager.SingletonInstance.GetScene(sceneID);
        }

        /// <summary>Shows the scene to the "default" group.</summary>
        public static void SetCurrentScene(string sceneID)
        {
            InteractivityManager.SingletonInstance.SetCurrentScene(sceneID);
        }

        internal static void RaiseStateChanged(InteractivityStateChangedEventArgs e)
        {
            var handler = OnInteractivityStateChanged;
            if (handler != null)
            {
                SafeRaise(() => handler(InteractivityManager.SingletonInstance, e));
            }
        }

        internal static void RaiseInput(InteractiveEventArgs e)
        {
            if (e is InteractiveButtonEventArgs button)
            {
                var handler = OnInteractiveButtonEvent;
                if (handler != null)
                {
                    SafeRaise(() => handler(InteractivityManager.SingletonInstance, button));
                }
            }
            else if (e is InteractiveMouseButtonEventArgs mouse)
            {
                var handler = OnInteractiveMouseButtonEvent;
                if (handler != null)
                {
                    SafeRaise(() => handler(InteractivityManager.SingletonInstance, mouse));
                }
            }
        }

        /// <summary>Drops every subscriber (used by the stand-in's Reset).</summary>
        internal static void ClearHandlers()
        {
            OnInteractiveButtonEvent = null;
            OnInteractiveMouseButtonEvent = null;
            OnInteractivityStateChanged = null;
        }

        /// <summary>A failing handler is logged and does not hold back the rest of the frame's events.</summary>
        private static void SafeRaise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        void Awake()
        {
            if (ticker == null)
            {
                ticker = this;
            }
        }

        void Update()
        {
            if (ticker == null)
            {
                ticker = this;
            }
            if (ticker == this)
            {
                InteractivityManager.SingletonInstance.DoWork();
            }
        }

        void OnDestroy()
        {
            if (ReferenceEquals(ticker, this))
            {
                ticker = null;
            }
        }
    }
}
