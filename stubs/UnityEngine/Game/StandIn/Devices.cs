// Stand-in driver (no Unity counterpart): feeds keyboard, mouse and pointer events, as a player would, for tests and the host.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Keys and mouse buttons fed here take effect at the start of the next frame (see Input).
    /// Pointer events (Click, PointerEnter/Exit, Drag) are delivered at once, like Unity's event
    /// system: to the first object from the target up its parents that has a handler, on every
    /// enabled component of that object implementing it; inactive targets get nothing. Pointer events
    /// run on the calling thread: call them on the engine's loop thread (the one stepping frames).
    /// </summary>
    public static class Devices
    {
        private const float DoubleClickTime = 0.3f;
        private static GameObject lastClicked;
        private static float lastClickTime;
        private static int clickCount;

        /// <summary>Down in the next frame, up in the frame after.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.Feed(key, true, true);
        }

        /// <summary>Down in the next frame, held until <see cref="ReleaseKey"/>.</summary>
        public static void HoldKey(KeyCode key)
        {
            Input.Feed(key, true, false);
        }

        public static void ReleaseKey(KeyCode key)
        {
            Input.Feed(key, false, false);
        }

        /// <summary>Button 0 left, 1 right, 2 middle: goes down or up in the next frame.</summary>
        public static void MouseButton(int button, bool down)
        {
            Input.Feed(KeyCode.Mouse0 + button, down, false);
        }

        /// <summary>Screen pixels, origin bottom left (Input.mousePosition).</summary>
        public static void SetMousePosition(Vector3 position)
        {
            Input.SetPosition(position);
        }

        /// <summary>Moves the pointer; the next frame's "Mouse X"/"Mouse Y" axes are the summed deltas.</summary>
        public static void MoveMouse(float dx, float dy)
        {
            Input.FeedMotion(dx, dy);
        }

        /// <summary>The next frame's "Mouse ScrollWheel" axis (Unity gives 0.1 per notch).</summary>
        public static void Scroll(float delta)
        {
            Input.FeedScroll(delta);
        }

        /// <summary>
        /// Forgets all fed input (held keys, pointer position, pending motion) and restores the
        /// screen (1920x1080, full screen), quality level and cursor to their defaults.
        /// </summary>
        public static void Reset()
        {
            Input.ResetState();
            Screen.ResetState();
            QualitySettings.ResetState();
            Cursor.ResetState();
            lastClicked = null;
            clickCount = 0;
        }

        /// <summary>
        /// Left click at the pointer's position: pointer down, up, then click (a Button invokes onClick,
        /// a Toggle flips). Clicks on the same object within 0.3 s count up clickCount.
        /// Returns whether any handler got the click.
        /// </summary>
        public static bool Click(GameObject target)
        {
            if (!Reachable(target))
            {
                return false;
            }
            float now = Time.unscaledTime;
            clickCount = ReferenceEquals(lastClicked, target) && now - lastClickTime < DoubleClickTime ? clickCount + 1 : 1;
            lastClicked = target;
            lastClickTime = now;
            var data = NewData();
            data.clickCount = clickCount;
            Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data), false);
            Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data), false);
            return Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data), false);
        }

        /// <summary>The pointer enters the object: every object from it up its parents gets OnPointerEnter.</summary>
        public static void PointerEnter(GameObject target)
        {
            if (Reachable(target))
            {
                var data = NewData();
                Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(data), true);
            }
        }

        public static void PointerExit(GameObject target)
        {
            if (Reachable(target))
            {
                var data = NewData();
                Execute<IPointerExitHandler>(target, h => h.OnPointerExit(data), true);
            }
        }

        /// <summary>
        /// Drags from the pointer's position by <paramref name="delta"/> pixels: pointer down, begin drag
        /// (at the start position), one drag step to the end position, end drag, pointer up (no click).
        /// The pointer stays at the end position.
        /// </summary>
        public static void Drag(GameObject target, Vector2 delta)
        {
            if (!Reachable(target))
            {
                return;
            }
            var data = NewData();
            Vector2 start = data.position;
            Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data), false);
            Execute<IBeginDragHandler>(target, h => h.OnBeginDrag(data), false);
            data.position = start + delta;
            data.delta = delta;
            Input.SetPosition(new Vector3(data.position.x, data.position.y, 0f));
            Execute<IDragHandler>(target, h => h.OnDrag(data), false);
            Execute<IEndDragHandler>(target, h => h.OnEndDrag(data), false);
            Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data), false);
        }

        private static bool Reachable(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        private static PointerEventData NewData()
        {
            Vector3 p = Input.mousePosition;
            return new PointerEventData(EventSystem.current)
            {
                position = new Vector2(p.x, p.y),
                pressPosition = new Vector2(p.x, p.y),
                button = PointerEventData.InputButton.Left,
                clickCount = 1
            };
        }

        /// <summary>
        /// Runs the handler on the enabled components of the target, or of its nearest parent that has one
        /// (<paramref name="allLevels"/>: of the target and every parent). Exceptions are logged.
        /// </summary>
        private static bool Execute<T>(GameObject target, Action<T> handler, bool allLevels) where T : class, IEventSystemHandler
        {
            bool handled = false;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var receivers = new List<T>();
                foreach (var component in t.gameObject.GetComponents<Component>())
                {
                    var receiver = component as T;
                    var behaviour = component as Behaviour;
                    if (receiver != null && (behaviour == null || behaviour.isActiveAndEnabled))
                    {
                        receivers.Add(receiver);
                    }
                }
                foreach (var receiver in receivers)
                {
                    try
                    {
                        handler(receiver);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                handled |= receivers.Count > 0;
                if (handled && !allLevels)
                {
                    break;
                }
            }
            return handled;
        }
    }
}
