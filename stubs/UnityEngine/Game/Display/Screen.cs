// Stand-in for UnityEngine's Screen and Resolution (Unity is not available here): a 1920x1080 window whose size and mode the code may change.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private static readonly Resolution[] Supported =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; } = true;

        /// <summary>The resolutions the (stand-in) display supports, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get { return (Resolution[])Supported.Clone(); }
        }

        public static Resolution currentResolution
        {
            // The window size at a fixed 60 Hz; windowed Unity gives the desktop's resolution.
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Applies at once, unlike Unity, which switches when the frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void ResetState()
        {
            SetResolution(1920, 1080, true);
        }
    }
}
