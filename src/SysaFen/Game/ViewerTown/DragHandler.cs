/*
 * Moves every listed RectTransform together while the pointer drags this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SysaFen.Game.ViewerTown
{
    public class DragHandler : MonoBehaviour,
                                IDragHandler,
                                IBeginDragHandler
    {
        [SerializeField]
        private RectTransform[] toDrag;

        private Vector2 position = Vector2.zero;

        public void OnBeginDrag(PointerEventData eventData)
        {
            position = eventData.position;
        }

        /// <summary>
        /// Only the movement since the previous drag event is applied, and then the stored position
        /// moves forward. A pointer moved 5 and then 3 pixels shifts the rects 8 in total.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            Vector2 delta = eventData.position - position;

            foreach (var drag in toDrag)
            {
                drag.position += new Vector3(delta.x, delta.y, 0);
            }

            position = eventData.position;
        }
    }
}
