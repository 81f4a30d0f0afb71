// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI (not available here): hold their text; changes are raised as Engine.TextChanged.
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";

        /// <summary>Setting a different text raises UnityEngine.StandIn.Engine.TextChanged.</summary>
        public virtual string text
        {
            get { return m_text; }
            set
            {
                string newText = value ?? "";
                if (newText == m_text)
                {
                    return;
                }
                m_text = newText;
                Engine.RaiseTextChanged(this, newText);
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
