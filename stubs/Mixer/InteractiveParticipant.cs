// Stand-in for the Mixer interactive SDK's InteractiveParticipant (the Mixer service is not reachable here): a viewer connected to the session.
namespace Microsoft.Mixer
{
    public class InteractiveParticipant
    {
        private InteractiveGroup group;

        public string UserName { get; private set; }

        public uint UserID { get; private set; }

        public InteractiveParticipantState State { get; internal set; }

        /// <summary>
        /// The group decides which scene the participant sees. Setting it moves the participant on the service;
        /// a group that is not registered (or null) is refused with an error, as the service would.
        /// </summary>
        public InteractiveGroup Group
        {
            get { return group; }
            set { InteractivityManager.SingletonInstance.MoveParticipant(this, value); }
        }

        internal InteractiveParticipant(string userName, uint userID, InteractiveGroup group)
        {
            UserName = userName;
            UserID = userID;
            State = InteractiveParticipantState.Joined;
            this.group = group;
        }

        internal void SetGroupInternal(InteractiveGroup newGroup)
        {
            group = newGroup;
        }

        public override string ToString()
        {
            return $"{UserName} ({UserID})";
        }
    }
}
