// Stand-in for the Mixer interactive SDK's InteractivityManager (the Mixer service is not reachable here): SDK state machine plus an in-process service (scenes, controls, groups, participants, input).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Microsoft.Mixer
{
    /// <summary>
    /// All state sits behind one lock: the game calls from the main thread, while tests and the
    /// host may feed participants and input from any thread. Events are raised only from DoWork.
    /// </summary>
    public class InteractivityManager
    {
        private static readonly object singletonLock = new object();
        private static InteractivityManager singleton;

        private readonly object sync = new object();
        private InteractivityState state;
        private readonly Queue<InteractivityState> pendingStates = new Queue<InteractivityState>();
        private readonly Queue<InteractiveEventArgs> pendingInput = new Queue<InteractiveEventArgs>();
        private readonly Dictionary<string, InteractiveScene> scenes = new Dictionary<string, InteractiveScene>();
        private readonly Dictionary<string, InteractiveButtonControl> buttons = new Dictionary<string, InteractiveButtonControl>();
        private readonly Dictionary<string, InteractiveGroup> groups = new Dictionary<string, InteractiveGroup>();
        private readonly List<InteractiveParticipant> participants = new List<InteractiveParticipant>();
        private InteractiveGroup defaultGroup;

        public static InteractivityManager SingletonInstance
        {
            get
            {
                lock (singletonLock)
                {
                    return singleton ?? (singleton = new InteractivityManager());
                }
            }
        }

        private InteractivityManager()
        {
            // The constructor fills the project with the fixed scenes set up in ResetService,
            // whereas the real SDK gets the project's scenes and controls from the Mixer service.
            ResetService();
        }

        public InteractivityState InteractivityState
        {
            get { lock (sync) { return state; } }
        }

        internal void _LogError(string message)
        {
            Debug.LogError("[MixerInteractive] " + message);
        }

        // ---- SDK side (called by the game through MixerInteractive and the SDK objects) ----

        internal void StartInteractive()
        {
            lock (sync)
            {
                var target = pendingStates.Count > 0 ? pendingStates.Last() : state;
                switch (target)
                {
                    case InteractivityState.InteractivityEnabled:
                    case InteractivityState.InteractivityPending:
                        return;
                    case InteractivityState.Initialized:
                    case InteractivityState.InteractivityDisabled:
                        break;
                    default:
                        pendingStates.Enqueue(InteractivityState.Initializing);
                        pendingStates.Enqueue(InteractivityState.Initialized);
                        break;
                }
                pendingStates.Enqueue(InteractivityState.InteractivityPending);
                pendingStates.Enqueue(InteractivityState.InteractivityEnabled);
            }
        }

        /// <summary>Input stops at once; the InteractivityDisabled event follows on the next tick.</summary>
        internal void StopInteractive()
        {
            lock (sync)
            {
                if (state < InteractivityState.Initialized && pendingStates.Count == 0)
                {
                    return;
                }
                pendingStates.Clear();
                pendingInput.Clear();
                if (state >= InteractivityState.Initialized)
                {
                    state = InteractivityState.InteractivityDisabled;
                    pendingStates.Enqueue(InteractivityState.InteractivityDisabled);
                }
                else
                {
                    state = InteractivityState.NotInitialized;
                }
            }
        }

        /// <summary>The session ends: groups other than "default" are gone, control state is cleared, no event.</summary>
        internal void Shutdown()
        {
            lock (sync)
            {
                state = InteractivityState.NotInitialized;
                pendingStates.Clear();
                pendingInput.Clear();
                EndSession();
            }
        }

        /// <summary>The SDK's per-frame work: one pending state change, then the queued input.</summary>
        internal void DoWork()
        {
            InteractivityStateChangedEventArgs stateArgs = null;
            List<InteractiveEventArgs> input = null;
            lock (sync)
            {
                if (pendingStates.Count > 0)
                {
                    state = pendingStates.Dequeue();
                    stateArgs = new InteractivityStateChangedEventArgs(InteractiveEventType.InteractivityStateChanged, state);
                }
                if (state == InteractivityState.InteractivityEnabled && pendingInput.Count > 0)
                {
                    input = pendingInput.ToList();
                    pendingInput.Clear();
                }
            }
            if (stateArgs != null)
            {
                MixerInteractive.RaiseStateChanged(stateArgs);
            }
            if (input != null)
            {
                foreach (var e in input)
                {
                    MixerInteractive.RaiseInput(e);
                }
            }
        }

        internal IList<InteractiveParticipant> GetParticipants()
        {
            lock (sync)
            {
                if (state != InteractivityState.InteractivityEnabled)
                {
                    return new List<InteractiveParticipant>();
                }
                return participants.ToList();
            }
        }

        internal IList<InteractiveParticipant> ParticipantsOf(InteractiveGroup group)
        {
            lock (sync)
            {
                return participants.Where(p => p.Group == group).ToList();
            }
        }

        internal InteractiveButtonControl GetButton(string controlID)
        {
            lock (sync)
            {
                InteractiveButtonControl button;
                return IsInitialized() && controlID != null && buttons.TryGetValue(controlID, out button) ? button : null;
            }
        }

        internal InteractiveGroup GetGroup(string groupID)
        {
            lock (sync)
            {
                InteractiveGroup group;
                return IsInitialized() && groupID != null && groups.TryGetValue(groupID, out group) ? group : null;
            }
        }

        internal InteractiveScene GetScene(string sceneID)
        {
            lock (sync)
            {
                InteractiveScene scene;
                return IsInitialized() && sceneID != null && scenes.TryGetValue(sceneID, out scene) ? scene : null;
            }
        }

        /// <summary>Logs an error (as the SDK does) when a change is asked for while interactivity is not enabled.</summary>
        internal bool CheckEnabled(string operation)
        {
            InteractivityState current;
            lock (sync)
            {
                current = state;
            }
            if (current != InteractivityState.InteractivityEnabled)
            {
                _LogError($"{operation}: interactivity is not enabled (state {current})");
                return false;
            }
            return true;
        }

        internal void SetCurrentScene(string sceneID)
        {
            if (!CheckEnabled("SetCurrentScene"))
            {
                return;
            }
            lock (sync)
            {
                if (sceneID == null || !scenes.ContainsKey(sceneID))
                {
                    _LogError($"SetCurrentScene: scene \"{sceneID}\" not found");
                    return;
                }
                defaultGroup.SceneID = sceneID;
            }
        }

        internal void RegisterGroup(InteractiveGroup group)
        {
            if (!CheckEnabled("CreateGroup"))
            {
                return;
            }
            lock (sync)
            {
                if (string.IsNullOrEmpty(group.GroupID) || groups.ContainsKey(group.GroupID))
                {
                    _LogError($"CreateGroup: group \"{group.GroupID}\" already exists or has no id");
                    return;
                }
                if (group.SceneID == null || !scenes.ContainsKey(group.SceneID))
                {
                    _LogError($"CreateGroup: scene \"{group.SceneID}\" not found");
                    return;
                }
                groups.Add(group.GroupID, group);
                group.Registered = true;
            }
        }

        internal void SetGroupScene(InteractiveGroup group, string sceneID)
        {
            if (!CheckEnabled("SetScene"))
            {
                return;
            }
            lock (sync)
            {
                if (!group.Registered)
                {
                    _LogError($"SetScene: group \"{group.GroupID}\" does not exist");
                    return;
                }
                if (sceneID == null || !scenes.ContainsKey(sceneID))
                {
                    _LogError($"SetScene: scene \"{sceneID}\" not found");
                    return;
                }
                group.SceneID = sceneID;
            }
        }

        internal void MoveParticipant(InteractiveParticipant participant, InteractiveGroup group)
        {
            if (!CheckEnabled("SetGroup"))
            {
                return;
            }
            lock (sync)
            {
                if (group == null || !group.Registered)
                {
                    _LogError($"SetGroup: group \"{group?.GroupID}\" does not exist");
                    return;
                }
                if (!participants.Contains(participant))
                {
                    _LogError($"SetGroup: participant \"{participant.UserName}\" is not connected");
                    return;
                }
                participant.SetGroupInternal(group);
            }
        }

        private bool IsInitialized()
        {
            return state >= InteractivityState.Initialized;
        }

        // ---- Service side (driven by Microsoft.Mixer.StandIn.MixerService) ----

        internal InteractiveParticipant Join(string userName, uint userID)
        {
            // Participants are added here by an in-process call, whereas the real SDK learns of
            // joining and leaving participants from messages the Mixer service sends over its
            // connection.
            lock (sync)
            {
                var existing = participants.FirstOrDefault(p => p.UserID == userID);
                if (existing != null)
                {
                    return existing;
                }
                var participant = new InteractiveParticipant(userName, userID, defaultGroup);
                participants.Add(participant);
                return participant;
            }
        }

        internal void Leave(InteractiveParticipant participant)
        {
            lock (sync)
            {
                participant.State = InteractiveParticipantState.Left;
                participants.Remove(participant);
            }
        }

        internal InteractiveParticipant FindParticipant(string userName)
        {
            lock (sync)
            {
                return participants.FirstOrDefault(p => string.Equals(p.UserName, userName, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal IList<InteractiveParticipant> AllParticipants()
        {
            lock (sync)
            {
                return participants.ToList();
            }
        }

        internal string CurrentScene
        {
            get { lock (sync) { return defaultGroup.SceneID; } }
        }

        /// <summary>Queues a press and release of the button; returns null when accepted, else why the service refused it.</summary>
        internal string QueueButton(InteractiveParticipant participant, string controlID)
        {
            // The input is queued here in process and is raised on the next DoWork, whereas the
            // real SDK raises participant input that arrives from the Mixer service.
            lock (sync)
            {
                var scene = CheckInput(participant);
                if (scene == null)
                {
                    return RefusalReason(participant);
                }
                InteractiveButtonControl button;
                if (controlID == null || !scene.HasButton(controlID) || !buttons.TryGetValue(controlID, out button))
                {
                    return $"scene \"{scene.SceneID}\" has no button \"{controlID}\"";
                }
                if (button.CooldownRemaining > 0f)
                {
                    return $"button \"{controlID}\" is cooling down ({button.CooldownRemaining:0.00} s left)";
                }
                pendingInput.Enqueue(new InteractiveButtonEventArgs(controlID, participant, true));
                pendingInput.Enqueue(new InteractiveButtonEventArgs(controlID, participant, false));
                return null;
            }
        }

        /// <summary>Queues a mouse down and up at the normalized position; returns null when accepted, else the reason.</summary>
        internal string QueueMouse(InteractiveParticipant participant, string controlID, float x, float y)
        {
            lock (sync)
            {
                var scene = CheckInput(participant);
                if (scene == null)
                {
                    return RefusalReason(participant);
                }
                if (controlID == null)
                {
                    controlID = scene.mouseControls.FirstOrDefault();
                }
                if (controlID == null || !scene.mouseControls.Contains(controlID))
                {
                    return $"scene \"{scene.SceneID}\" has no screen control \"{controlID}\"";
                }
                if (x < 0f || x > 1f || y < 0f || y > 1f)
                {
                    return $"position {x}, {y} is outside 0..1";
                }
                var position = new Vector2(x, y);
                pendingInput.Enqueue(new InteractiveMouseButtonEventArgs(controlID, participant, true, position));
                pendingInput.Enqueue(new InteractiveMouseButtonEventArgs(controlID, participant, false, position));
                return null;
            }
        }

        /// <summary>Adds a scene to the project or replaces its controls. Buttons are shared by id across scenes.</summary>
        internal void DefineScene(string sceneID, IEnumerable<string> buttonIDs, IEnumerable<string> mouseControlIDs)
        {
            lock (sync)
            {
                var scene = new InteractiveScene(sceneID);
                foreach (var id in buttonIDs ?? Enumerable.Empty<string>())
                {
                    InteractiveButtonControl button;
                    if (!buttons.TryGetValue(id, out button))
                    {
                        button = new InteractiveButtonControl(id);
                        buttons.Add(id, button);
                    }
                    scene.buttons.Add(button);
                }
                scene.mouseControls.AddRange(mouseControlIDs ?? Enumerable.Empty<string>());
                scenes[sceneID] = scene;
            }
        }

        /// <summary>Back to a fresh project: the four standard scenes, no participants, SDK not initialized.</summary>
        internal void ResetService()
        {
            lock (sync)
            {
                state = InteractivityState.NotInitialized;
                pendingStates.Clear();
                pendingInput.Clear();
                scenes.Clear();
                buttons.Clear();
                foreach (var p in participants)
                {
                    p.State = InteractiveParticipantState.Left;
                }
                participants.Clear();
                groups.Clear();
                defaultGroup = null;
                EndSession();
                DefineScene("default", null, null);
                DefineScene("arrow", new[] { "w", "a", "s", "d", "x", "y" }, null);
                DefineScene("compass", new[] { "1", "2", "3", "4", "6", "7", "8", "9" }, null);
                DefineScene("coordinates", null, new[] { "screen" });
            }
        }

        private void EndSession()
        {
            foreach (var g in groups.Values)
            {
                g.Registered = false;
            }
            groups.Clear();
            defaultGroup = new InteractiveGroup("default", true);
            groups.Add(defaultGroup.GroupID, defaultGroup);
            foreach (var p in participants)
            {
                p.SetGroupInternal(defaultGroup);
            }
            foreach (var b in buttons.Values)
            {
                b.ResetState();
            }
        }

        private InteractiveScene CheckInput(InteractiveParticipant participant)
        {
            if (state != InteractivityState.InteractivityEnabled || participant == null
                || participant.State != InteractiveParticipantState.Joined || !participants.Contains(participant))
            {
                return null;
            }
            InteractiveScene scene;
            return scenes.TryGetValue(participant.Group.SceneID, out scene) ? scene : null;
        }

        private string RefusalReason(InteractiveParticipant participant)
        {
            if (state != InteractivityState.InteractivityEnabled)
            {
                return $"interactivity is not enabled (state {state})";
            }
            if (participant == null || !participants.Contains(participant))
            {
                return "participant is not connected";
            }
            if (participant.State != InteractiveParticipantState.Joined)
            {
                return $"participant is {participant.State}";
            }
            return $"participant's scene \"{participant.Group.SceneID}\" does not exist";
        }
    }
}
