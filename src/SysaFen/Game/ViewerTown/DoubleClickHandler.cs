/*
 * Raises OnDoubleClick when a click follows the previous click within threshold seconds of game
 * time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace SysaFen.Game.ViewerTown
{
    public class DoubleClickHandler : MonoBehaviour,
                                      IPointerClickHandler
    {
        [SerializeField]
        private float threshold = 0.2f;
        public UnityEvent OnDoubleClick;

        private float lastClick;

        /// <summary>
        /// Every click becomes the new reference time, so three quick clicks fire the event twice.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            var thistime = Time.time;
            if (thistime - lastClick < threshold)
            {
                OnDoubleClick?.Invoke();
            }
            lastClick = thistime;
        }
    }
}
