// Stand-in for UnityEngine's AudioClip (Unity is not available here): a named clip of a given length; no samples are kept.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        /// <summary>Seconds: samples / frequency.</summary>
        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>Makes a clip of <paramref name="lengthSamples"/> samples per channel at <paramref name="frequency"/> Hz.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }
}
