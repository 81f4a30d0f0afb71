// Stand-in for the Mixer interactive SDK's event args (the Mixer service is not reachable here): base, button and mouse button input.
using System;
using UnityEngine;

namespace Microsoft.Mixer
{
    /// <summary>
    /// Base of every event the SDK raises; only the SDK creates them.
    /// </summary>
    public class InteractiveEventArgs : EventArgs
    {
        public InteractiveEventType Type { get; private set; }

        internal InteractiveEventArgs(InteractiveEventType type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// A participant pressed (IsPressed true, "mousedown") or released (IsPressed false, "mouseup") a button.
    /// </summary>
    public class InteractiveButtonEventArgs : InteractiveEventArgs
    {
        public string ControlID { get; private set; }

        public InteractiveParticipant Participant { get; private set; }

        public bool IsPressed { get; private set; }

        internal InteractiveButtonEventArgs(string controlID, InteractiveParticipant participant, bool isPressed)
            : base(InteractiveEventType.Button)
        {
            ControlID = controlID;
            Participant = participant;
            IsPressed = isPressed;
        }
    }

    /// <summary>
    /// A participant pressed or released the mouse over a screen control; Position is normalized (0..1 on each axis).
    /// </summary>
    public class InteractiveMouseButtonEventArgs : InteractiveEventArgs
    {
        public string ControlID { get; private set; }

        public InteractiveParticipant Participant { get; private set; }

        public bool IsPressed { get; private set; }

        public Vector2 Position { get; private set; }

        internal InteractiveMouseButtonEventArgs(string controlID, InteractiveParticipant participant, bool isPressed, Vector2 position)
            : base(InteractiveEventType.MouseButton)
        {
            ControlID = controlID;
            Participant = participant;
            IsPressed = isPressed;
            Position = position;
        }
    }
}
