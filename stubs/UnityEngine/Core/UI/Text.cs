// Stand-in for UnityEngine.UI.Text (Unity is not available here): holds its text; changes are raised as Engine.TextChanged.
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        /// <summary>Setting a different text raises UnityEngine.StandIn.Engine.TextChanged.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (newText == m_Text)
                {
                    return;
                }
                m_Text = newText;
                Engine.RaiseTextChanged(this, newText);
            }
        }

    }
}
