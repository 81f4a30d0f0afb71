/*
 * Gives an enum-keyed dictionary of audio clips a form Unity can serialize. It mirrors the
 * dictionary into parallel key and value lists before serialization and rebuilds it from them
 * afterward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Audio;
using System;
using UnityEngine.SceneManagement;

namespace SysaFen.Game.ViewerTown
{
    [Serializable]
    public class AudioClipList<T> : ISerializationCallbackReceiver where T : Enum
    {
        public List<T> _keys = new List<T>();
        public List<AudioClip> _values = new List<AudioClip>();

        public Dictionary<T, AudioClip> sounds = new Dictionary<T, AudioClip>();

        public void OnBeforeSerialize()
        {
            _keys.Clear();
            _values.Clear();

            foreach (KeyValuePair<T, AudioClip> kvp in sounds)
            {
                _keys.Add(kvp.Key);
                _values.Add(kvp.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            sounds = new Dictionary<T, AudioClip>();

            // Pairs stop at the shorter list, so an extra key or clip is dropped. Each key must
            // appear once, since Dictionary.Add throws on a repeat.
            for (int i = 0; i != Math.Min(_keys.Count, _values.Count); i++)
                sounds.Add(_keys[i], _values[i]);
        }
        /// <summary>
        /// Returns false with a null clip when the type has no entry.
        /// </summary>
        internal bool GetSound(T type, out AudioClip audioClip)
        {
            if (sounds.TryGetValue(type, out audioClip))
            {
                return true;
            }
            audioClip = null;
            return false;
        }
    }
}
