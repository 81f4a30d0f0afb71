// Stand-in for UnityEngine.SceneManagement (Unity is not available here): a single scene; loading only logs and raises sceneLoaded.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }

        public bool IsValid()
        {
            return true;
        }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "Main", buildIndex = 0 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>No scenes exist here: logs the request and raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Debug.Log("SceneManager.LoadScene(\"" + sceneName + "\"): no scenes in the stand-in engine");
            active = new Scene { name = sceneName, buildIndex = -1 };
            var handlers = sceneLoaded;
            if (handlers != null)
            {
                handlers(active, mode);
            }
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadScene("#" + sceneBuildIndex, mode);
        }
    }
}
