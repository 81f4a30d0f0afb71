/*
 * Adds UI sounds to a Button: a click sound through the button's onClick event and a hover sound
 * through the pointer-enter callback. Each sound is played through AudioManager unless it is set
 * to None.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Plays a click sound effect when button component is clicked
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonSound : MonoBehaviour, IPointerEnterHandler
    {
        Button button;
        public Sound.SFX click = Sound.SFX.ButtonClick;
        public Sound.SFX hover = Sound.SFX.ButtonHover;

        /// <summary>
        /// The listener is added on enable and removed on disable, so toggling the object never
        /// stacks duplicate PlayClick registrations.
        /// </summary>
        void OnEnable()
        {
            if(ButtonAvailable())
                button.onClick.AddListener(PlayClick);
        }

        void OnDisable()
        {
            if (ButtonAvailable())
                button.onClick.RemoveListener(PlayClick);
        }

        void PlayClick()
        {
            if (click != Sound.SFX.None)
                AudioManager.Instance.Play(click);
        }

        /// <summary>
        /// Caches the Button on first use; RequireComponent keeps one on the object.
        /// </summary>
        bool ButtonAvailable()
        {
            if (button == null)
                button = GetComponent<Button>();
            return button != null;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (hover != Sound.SFX.None)
                AudioManager.Instance.Play(hover);
        }
    }
}
