// Stand-in for the Mixer interactive SDK's InteractiveGroup (the Mixer service is not reachable here): a named set of participants sharing a scene.
using System.Collections.Generic;

namespace Microsoft.Mixer
{
    public class InteractiveGroup
    {
        public string GroupID { get; private set; }

        /// <summary>The scene the group's participants see; "default" for a new group.</summary>
        public string SceneID { get; internal set; }

        /// <summary>True while the group exists on the service (creating it while not interactive fails).</summary>
        internal bool Registered { get; set; }

        /// <summary>
        /// Creates the group on the service (only while interactivity is enabled; a duplicate id is refused).
        /// </summary>
        public InteractiveGroup(string groupID)
            : this(groupID, "default")
        {
        }

        private InteractiveGroup(string groupID, string sceneID)
        {
            GroupID = groupID;
            SceneID = sceneID;
            InteractivityManager.SingletonInstance.RegisterGroup(this);
        }

        /// <summary>The SDK's own "default" group, which always exists.</summary>
        internal InteractiveGroup(string groupID, bool sdkOwned)
        {
            GroupID = groupID;
            SceneID = "default";
            Registered = sdkOwned;
        }

        public IList<InteractiveParticipant> Participants
        {
            get { return InteractivityManager.SingletonInstance.ParticipantsOf(this); }
        }

        public void SetScene(string sceneID)
        {
            InteractivityManager.SingletonInstance.SetGroupScene(this, sceneID);
        }

        public override string ToString()
        {
            return $"{GroupID} -> {SceneID}";
        }
    }
}
