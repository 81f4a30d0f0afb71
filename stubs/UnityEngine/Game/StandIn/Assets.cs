// Stand-in driver (no Unity counterpart): makes the assets a scene would hold but the code cannot create (mixers, video clips).
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace UnityEngine.StandIn
{
    public static class Assets
    {
        /// <summary>A mixer exposing the given parameters (name to value, e.g. "MasterVolume" to 0 dB).</summary>
        public static AudioMixer CreateAudioMixer(string name, IDictionary<string, float> exposedParameters)
        {
            return new AudioMixer(name, exposedParameters ?? new Dictionary<string, float>());
        }

        /// <summary>A video clip of <paramref name="length"/> seconds.</summary>
        public static VideoClip CreateVideoClip(string name, double length)
        {
            return new VideoClip(name, length);
        }
    }
}
