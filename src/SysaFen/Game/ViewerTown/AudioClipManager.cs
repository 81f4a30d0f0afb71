/*
 * Maps enum sound keys to AudioClips set in the inspector, with one list per category: SFX, music,
 * character and building. AudioClipListG copies its serialized rows into a dictionary in
 * Initialize, and lookups read only that dictionary, so Initialize must run before GetSound and
 * again after the list changes. AudioClipManager owns one list per category, initializes them
 * together and sends each typed lookup to the matching list. The empty subclasses at the end close
 * the generic types over concrete enums.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    [System.Serializable]
    public class SoundTypeAudioClipG<T> where T : System.Enum
    {
        public T type;
        public AudioClip clip;
    }

    [System.Serializable]
    public class AudioClipListG<T, X>
        where T : SoundTypeAudioClipG<X>
        where X : System.Enum
    {
        [SerializeField]
        List<T> clips = new List<T>();
        /// <summary>
        /// Built from clips by Initialize and not serialized, so it is empty until Initialize runs.
        /// </summary>
        Dictionary<X, AudioClip> sounds = new Dictionary<X, AudioClip>();

        /// <summary>
        /// Rebuilds the lookup from scratch. The first row for a key wins and later duplicates are
        /// only logged, so with two rows for the same key the upper one is used.
        /// </summary>
        internal void Initialize()
        {
            sounds.Clear();
            foreach (T clip in clips)
            {
                if (!sounds.ContainsKey(clip.type))
                    sounds.Add(clip.type, clip.clip);
                else
                    Debug.LogWarning(string.Format("SoundType {0} declared multiple times!", clip.type));
            }
        }

        /// <summary>
        /// Returns false with a null clip when the key has no entry, which is every key before
        /// Initialize has run.
        /// </summary>
        internal bool GetSound(X type, out AudioClip audioClip)
        {
            if (sounds.TryGetValue(type, out audioClip))
            {
                return true;
            }

            audioClip = null;
            return false;
        }
    }

    [System.Serializable]
    public class AudioClipManager
    {
        [SerializeField]
        AudioClipListSFX sfxClipList = new AudioClipListSFX();
        [SerializeField]
        AudioClipListMusic musicClipList = new AudioClipListMusic();
        [SerializeField]
        AudioClipListCharacter characterClipList = new AudioClipListCharacter();
        [SerializeField]
        AudioClipListBuilding buildingClipList = new AudioClipListBuilding();

        internal void Initialize()
        {
            sfxClipList.Initialize();
            musicClipList.Initialize();
            characterClipList.Initialize();
            buildingClipList.Initialize();
        }

        public bool GetSFX(Sound.SFX sound, out AudioClip audioClip)
        {
            return sfxClipList.GetSound(sound, out audioClip);
        }

        public bool GetMusic(Sound.Music type, out AudioClip audioClip)
        {
            return musicClipList.GetSound(type, out audioClip);
        }

        public bool GetRandomOtherMusic(Sound.Music type, out AudioClip audioClip)
        {
            // Picks any declared Sound.Music value with equal chance and looks it up like
            // GetMusic. Random.Range's int upper bound is exclusive, so the index runs from 0 to
            // Length-1. Returns false when the picked value has no clip.
            System.Array values = System.Enum.GetValues(typeof(Sound.Music));
            Sound.Music randomType = (Sound.Music)values.GetValue(Random.Range(0, values.Length));

            return GetMusic(randomType, out audioClip);
        }

        public bool GetCharacterSound(Sound.Character type, out AudioClip audioClip)
        {
            return characterClipList.GetSound(type, out audioClip);
        }

        public bool GetBuildingSound(Sound.Building sound, out AudioClip audioClip)
        {
            return buildingClipList.GetSound(sound, out audioClip);
        }
    }

    [System.Serializable]
    public class AudioClipMusic : SoundTypeAudioClipG<Sound.Music> { }

    [System.Serializable]
    public class AudioClipListMusic : AudioClipListG<AudioClipMusic, Sound.Music> { }

    [System.Serializable]
    public class AudioClipCharacter : SoundTypeAudioClipG<Sound.Character> { }

    [System.Serializable]
    public class AudioClipListCharacter : AudioClipListG<AudioClipCharacter, Sound.Character> { }

    [System.Serializable]
    public class AudioClipBuilding : SoundTypeAudioClipG<Sound.Building> { }

    [System.Serializable]
    public class AudioClipListBuilding : AudioClipListG<AudioClipBuilding, Sound.Building> { }

    [System.Serializable]
    public class AudioClipSFX : SoundTypeAudioClipG<Sound.SFX> { }

    [System.Serializable]
    public class AudioClipListSFX : AudioClipListG<AudioClipSFX, Sound.SFX> { }
}
