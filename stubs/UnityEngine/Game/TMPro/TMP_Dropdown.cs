// Stand-in for TextMesh Pro's TMP_Dropdown (not available here): a list of options and the chosen index; no popup is shown.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Setting value clamps it to the options (0 when there are none) and raises onValueChanged when it
    /// changes, as in TextMesh Pro.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> optionList = new List<OptionData>();
        private int current;

        public List<OptionData> options
        {
            get { return optionList; }
            set { optionList = value ?? new List<OptionData>(); }
        }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get { return current; }
            set
            {
                int clamped = Math.Max(0, Math.Min(value, optionList.Count - 1));
                if (current == clamped)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
