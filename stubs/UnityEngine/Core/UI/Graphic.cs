// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity is not available here): base of the UI visuals (Text, Image ...).
// Both are partial so other stand-in folders can add the members their types need.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
