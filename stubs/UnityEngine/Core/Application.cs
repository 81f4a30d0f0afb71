// Stand-in for UnityEngine.Application (Unity is not available here): paths under the working directory, play state, Quit.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>StreamingAssets under the working directory.</summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(Environment.CurrentDirectory, "StreamingAssets"); }
        }

        /// <summary>$STANDIN_PERSISTENT_DATA_PATH, else PersistentData under the working directory (created).</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.CurrentDirectory, "PersistentData");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>Asks the real-time loop (Engine.RunRealtime) to stop; it then raises OnApplicationQuit.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit()");
            Engine.RequestQuit();
        }

    }
}
