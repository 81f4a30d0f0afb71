// Stand-in for UnityEngine.Video's VideoPlayer and VideoClip (Unity is not available here): holds the clip and whether it plays; nothing is shown.
namespace UnityEngine.Video
{
    /// <summary>Made by <see cref="UnityEngine.StandIn.Assets.CreateVideoClip"/>.</summary>
    public sealed class VideoClip : Object
    {
        internal VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }

        /// <summary>Seconds.</summary>
        public double length { get; private set; }
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }

        /// <summary>True from Play (with a clip) until Stop or until the player is disabled.</summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
