// Stand-in for UnityEngine's Input (Unity is not available here): keyboard and mouse state fed by UnityEngine.StandIn.Devices.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Fed keys and buttons take effect at the start of the next frame: a key going down is "down"
    /// (GetKeyDown) for that one frame, then held (GetKey) until it goes up, which is "up" (GetKeyUp)
    /// for one frame. Mouse buttons are the keys Mouse0..Mouse6. Mouse movement and scrolling fed
    /// before a frame are that frame's "Mouse X"/"Mouse Y"/"Mouse ScrollWheel" axes, in the fed units;
    /// "Horizontal"/"Vertical" are -1, 0 or 1 from A/D, left/right and S/W, down/up (no smoothing).
    /// </summary>
    public static class Input
    {
        private static readonly object Sync = new object();
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        private static readonly List<(KeyCode key, bool down, bool pressOnly)> Pending = new List<(KeyCode, bool, bool)>();
        private static readonly List<KeyCode> ReleaseNextFrame = new List<KeyCode>();
        private static Vector3 position;
        private static float pendingX, pendingY, pendingScroll;
        private static float frameX, frameY, frameScroll;

        static Input()
        {
            Engine.FrameStarted += OnFrameStarted;
            Engine.FrameEnded += OnFrameEnded;
        }

        public static Vector3 mousePosition
        {
            get
            {
                lock (Sync)
                {
                    return position;
                }
            }
        }

        public static bool GetKey(KeyCode key)
        {
            lock (Sync)
            {
                return Held.Contains(key);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (Sync)
            {
                return Down.Contains(key);
            }
        }

        public static bool GetKeyUp(KeyCode key)
        {
            lock (Sync)
            {
                return Up.Contains(key);
            }
        }

        /// <summary>Unity's key names: "a", "1", "space", "left shift", "up", "mouse 0", "f1" ...</summary>
        public static bool GetKey(string name)
        {
            return GetKey(KeyFromName(name));
        }

        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(KeyFromName(name));
        }

        public static bool GetKeyUp(string name)
        {
            return GetKeyUp(KeyFromName(name));
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            // Returns the raw value with no smoothing; Unity's GetAxis eases keyboard axes toward
            // their target by the axis gravity and sensitivity.
            return GetAxisRaw(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            lock (Sync)
            {
                switch (axisName)
                {
                    case "Horizontal":
                        return Direction(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                    case "Vertical":
                        return Direction(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                    case "Mouse X":
                        return frameX;
                    case "Mouse Y":
                        return frameY;
                    case "Mouse ScrollWheel":
                        return frameScroll;
                    default:
                        throw new ArgumentException("Input Axis " + axisName + " is not setup.");
                }
            }
        }

        private static float Direction(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt)
        {
            float value = 0f;
            if (Held.Contains(plus) || Held.Contains(plusAlt))
            {
                value += 1f;
            }
            if (Held.Contains(minus) || Held.Contains(minusAlt))
            {
                value -= 1f;
            }
            return value;
        }

        private static KeyCode KeyFromName(string name)
        {
            string n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z')
            {
                return KeyCode.A + (n[0] - 'a');
            }
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9')
            {
                return KeyCode.Alpha0 + (n[0] - '0');
            }
            if (n.StartsWith("mouse ") && n.Length == 7 && n[6] >= '0' && n[6] <= '6')
            {
                return KeyCode.Mouse0 + (n[6] - '0');
            }
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "enter": return KeyCode.KeypadEnter;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
            }
            KeyCode key;
            // Falls back to any KeyCode member name with spaces removed and case ignored, and to
            // numeric strings as KeyCode values, so a name like "leftshift" resolves here where
            // Unity throws for an unknown key name.
            if (Enum.TryParse(n.Replace(" ", ""), true, out key))
            {
                return key;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // ---- fed by UnityEngine.StandIn.Devices ----

        internal static void Feed(KeyCode key, bool down, bool pressOnly)
        {
            lock (Sync)
            {
                Pending.Add((key, down, pressOnly));
            }
        }

        internal static void SetPosition(Vector3 value)
        {
            lock (Sync)
            {
                position = value;
            }
        }

        internal static void FeedMotion(float dx, float dy)
        {
            lock (Sync)
            {
                pendingX += dx;
                pendingY += dy;
                position = new Vector3(position.x + dx, position.y + dy, position.z);
            }
        }

        internal static void FeedScroll(float delta)
        {
            lock (Sync)
            {
                pendingScroll += delta;
            }
        }

        internal static void ResetState()
        {
            lock (Sync)
            {
                Held.Clear();
                Down.Clear();
                Up.Clear();
                Pending.Clear();
                ReleaseNextFrame.Clear();
                position = Vector3.zero;
                pendingX = pendingY = pendingScroll = 0f;
                frameX = frameY = frameScroll = 0f;
            }
        }

        private static void OnFrameStarted()
        {
            lock (Sync)
            {
                Down.Clear();
                Up.Clear();
                foreach (var key in ReleaseNextFrame)
                {
                    if (Held.Remove(key))
                    {
                        Up.Add(key);
                    }
                }
                ReleaseNextFrame.Clear();
                foreach (var e in Pending)
                {
                    if (e.down && Held.Add(e.key))
                    {
                        Down.Add(e.key);
                    }
                    else if (!e.down && Held.Remove(e.key))
                    {
                        Up.Add(e.key);
                    }
                    if (e.down && e.pressOnly)
                    {
                        ReleaseNextFrame.Add(e.key);
                    }
                }
                Pending.Clear();
                frameX = pendingX;
                frameY = pendingY;
                frameScroll = pendingScroll;
                pendingX = pendingY = pendingScroll = 0f;
            }
        }

        private static void OnFrameEnded()
        {
            lock (Sync)
            {
                Down.Clear();
                Up.Clear();
                frameX = frameY = frameScroll = 0f;
            }
        }
    }
}
