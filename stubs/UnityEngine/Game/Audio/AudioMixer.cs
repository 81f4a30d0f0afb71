// Stand-in for UnityEngine.Audio's AudioMixer (Unity is not available here): keeps the values of its exposed parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// Made by <see cref="UnityEngine.StandIn.Assets.CreateAudioMixer"/> with its exposed parameters.
    /// Like Unity, GetFloat/SetFloat answer false for a name that is not exposed.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        internal AudioMixer(string name, IDictionary<string, float> exposedParameters)
        {
            this.name = name;
            foreach (var pair in exposedParameters)
            {
                exposed[pair.Key] = pair.Value;
            }
        }

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name))
            {
                return false;
            }
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return exposed.TryGetValue(name, out value);
        }
    }
}
