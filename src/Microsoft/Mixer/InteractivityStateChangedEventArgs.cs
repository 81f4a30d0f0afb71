namespace Microsoft.Mixer
{
    /// <summary>
    /// All Interactivity state change events will raise this EventArgs
    /// </summary>
    public class InteractivityStateChangedEventArgs : InteractiveEventArgs
    {
        /// <summary>
        /// The current InteractiveStateType
        /// </summary>
        public InteractivityState State { get; private set; }

        /// <summary>
        /// Internal so only the SDK raises these events; State never changes after construction.
        /// </summary>
        internal InteractivityStateChangedEventArgs(InteractiveEventType type, InteractivityState state)
            : base(type)
        {
            State = state;
        }
    }
}
