// Stand-in for the Mixer interactive SDK's InteractiveScene (the Mixer service is not reachable here): a scene of the project and its controls.
using System.Collections.Generic;

namespace Microsoft.Mixer
{
    public class InteractiveScene
    {
        internal readonly List<InteractiveButtonControl> buttons = new List<InteractiveButtonControl>();
        internal readonly List<string> mouseControls = new List<string>();

        public string SceneID { get; private set; }

        public IList<InteractiveButtonControl> Buttons
        {
            get { return buttons.AsReadOnly(); }
        }

        internal InteractiveScene(string sceneID)
        {
            SceneID = sceneID;
        }

        internal bool HasButton(string controlID)
        {
            return buttons.Exists(b => b.ControlID == controlID);
        }

        public override string ToString()
        {
            return SceneID;
        }
    }
}
