namespace Microsoft.Mixer
{
    /// <summary>
    /// This struct allows up to determine when participants are joining and leaving
    /// </summary>
    internal struct _InternalParticipantTrackingState
    {
        /// <summary>
        /// The three fields form a shifting window: a new participant starts in nextParticpant
        /// while the other two start null.
        /// </summary>
        internal InteractiveParticipant previousParticpant;
        internal InteractiveParticipant particpant;
        internal InteractiveParticipant nextParticpant;

        /// <summary>
        /// Only next is set, so a freshly created state has no current or previous participant yet.
        /// </summary>
        public _InternalParticipantTrackingState(InteractiveParticipant newParticipant)
        {
            this.nextParticpant = newParticipant;
            this.particpant = null;
            this.previousParticpant = null;
        }
    }
}
