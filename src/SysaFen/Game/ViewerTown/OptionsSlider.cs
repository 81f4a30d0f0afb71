using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// The behavior of a components value can be set in the options panel.
    /// </summary>
    public class OptionsSlider : MonoBehaviour
    {
        /// <summary>
        /// The channel name the value is stored in
        /// </summary>
        public string ChannelName { get; set; }

        /// <summary>
        /// This event is called whenever the value changes
        /// </summary>
        public event System.Action<string, float> OnValueChanged = (a, b) => { };

        [SerializeField]
        private TextMeshProUGUI valueLabel;

        private Slider slider;

        private void Awake()
        {
            // Awake can run before any other member, so the slider is resolved here too and never
            // left unset for callers.
            LoadReferences();
        }

        private void OnEnable()
        {
            // OnEnable can fire before Awake has resolved the slider in some activation orders, so
            // the lookup is repeated before subscribing.
            LoadReferences();
            slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        private void OnDisable()
        {
            slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }

        /// <summary>
        /// Set the value the slider displays.
        /// </summary>
        /// <param name="value"></param>
        public void LoadValue(float value)
        {
            LoadReferences();
            slider.value = value;
            // The label shows the value as a whole percentage, truncated rather than rounded:
            // 0.456 shows "45".
            valueLabel?.SetText(((int)(value * 100)).ToString());
        }

        /// <summary>
        /// The value the slider currently holds.
        /// </summary>
        /// <returns></returns>
        public float GetValue()
        {
            return slider.value;
        }

        /// <summary>
        /// Resolves the child slider once and caches it. Every entry point calls this, so the first
        /// caller wins regardless of Unity's call order.
        /// </summary>
        private void LoadReferences()
        {
            if (slider == null)
            {
                slider = GetComponentInChildren<Slider>();
            }
        }

        private void OnSliderValueChanged(float value)
        {
            valueLabel?.SetText(((int)(value * 100)).ToString());
            // Subscribers get the channel name with the value, so one handler can serve several
            // sliders.
            OnValueChanged(ChannelName, value);
        }
    }
}
