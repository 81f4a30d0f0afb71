// Stand-in driver for the Mixer interactive service (not reachable here): tests and the host join viewers and feed their button and mouse input.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Microsoft.Mixer.StandIn
{
    /// <summary>
    /// The service side of the in-process Mixer stand-in. Input is accepted only as the real
    /// service would: interactivity enabled, participant connected, the control shown in the
    /// participant's scene (their group's scene), a button not cooling down. Accepted input is
    /// queued and raised by the SDK on its next tick (the MixerInteractive component's Update).
    /// Standard scenes: "default" (no controls), "arrow" (buttons w a s d x y), "compass" (buttons
    /// 1 2 3 4 6 7 8 9), "coordinates" (screen control "screen"); add others with DefineScene.
    /// </summary>
    public static class MixerService
    {
        private static InteractivityManager Manager
        {
            get { return InteractivityManager.SingletonInstance; }
        }

        /// <summary>The SDK's state as the game last saw it.</summary>
        public static InteractivityState State
        {
            get { return Manager.InteractivityState; }
        }

        /// <summary>Everyone who joined and has not left (also before interactivity is enabled).</summary>
        public static IList<InteractiveParticipant> Participants
        {
            get { return Manager.AllParticipants(); }
        }

        /// <summary>The scene shown to the "default" group (MixerInteractive.SetCurrentScene).</summary>
        public static string CurrentScene
        {
            get { return Manager.CurrentScene; }
        }

        /// <summary>A viewer connects; they start in the "default" group. Joining again with the same id returns the same participant.</summary>
        public static InteractiveParticipant Join(string userName, uint userId)
        {
            return Manager.Join(userName, userId);
        }

        public static void Leave(InteractiveParticipant participant)
        {
            Manager.Leave(participant);
        }

        /// <summary>The connected participant with this user name (case-insensitive), or null.</summary>
        public static InteractiveParticipant FindParticipant(string userName)
        {
            return Manager.FindParticipant(userName);
        }

        /// <summary>The scene the participant sees (their group's scene).</summary>
        public static string SceneOf(InteractiveParticipant participant)
        {
            return participant.Group.SceneID;
        }

        /// <summary>
        /// The participant clicks a button: a press and a release event follow on the SDK's next tick.
        /// Returns false (and logs the reason) when the service refuses the input.
        /// </summary>
        public static bool PressButton(InteractiveParticipant participant, string controlId)
        {
            return Report(Manager.QueueButton(participant, controlId), participant, controlId);
        }

        /// <summary>
        /// The participant clicks a screen control at x, y (normalized 0..1, as the SDK reports
        /// positions); controlId null picks the first screen control of their scene. A mouse down
        /// and a mouse up event follow on the SDK's next tick. Returns false when refused.
        /// </summary>
        public static bool ClickMouse(InteractiveParticipant participant, string controlId, float x, float y)
        {
            return Report(Manager.QueueMouse(participant, controlId, x, y), participant, controlId);
        }

        /// <summary>Adds a scene to the project (or replaces its controls), e.g. for a custom interactive mode.</summary>
        public static void DefineScene(string sceneId, IEnumerable<string> buttonIds, IEnumerable<string> mouseControlIds = null)
        {
            Manager.DefineScene(sceneId, buttonIds, mouseControlIds);
        }

        /// <summary>
        /// A GameObject holding the MixerInteractive component: what the SDK's prefab is. It must be
        /// active (Instantiate keeps the original's active state); while it lives it also ticks the SDK.
        /// </summary>
        public static GameObject CreatePrefab()
        {
            var prefab = new GameObject("MixerInteractive");
            prefab.AddComponent<MixerInteractive>();
            return prefab;
        }

        /// <summary>
        /// Sets the helper's serialized "mixerInteractivePrefab" field, as Unity's inspector would,
        /// to the given prefab or a new one from CreatePrefab. Returns the prefab.
        /// </summary>
        public static GameObject Install(MixerInteractiveMelraViaHelper helper, GameObject prefab = null)
        {
            prefab = prefab ?? CreatePrefab();
            var field = typeof(MixerInteractiveMelraViaHelper).GetField("mixerInteractivePrefab", BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(helper, prefab);
            return prefab;
        }

        /// <summary>Back to a fresh service: standard scenes only, no participants, SDK not initialized, no event subscribers.</summary>
        public static void Reset()
        {
            Manager.ResetService();
            MixerInteractive.ClearHandlers();
        }

        private static bool Report(string refusal, InteractiveParticipant participant, string controlId)
        {
            if (refusal == null)
            {
                return true;
            }
            Debug.LogWarning($"[MixerService] input from \"{participant?.UserName}\" on \"{controlId}\" refused: {refusal}");
            return false;
        }
    }
}
