/*
 * Registers the volume channels an AudioMixer exposes, restores their stored volumes from
 * SaveGame.Settings, and plays or hands out clips looked up through AudioClipManager. Start
 * registers the Master, Music and SFX channels and initializes the clip lists. Only then does it
 * set Initialized and raise OnInitialized, which other components wait on before reading volumes
 * or fetching clips. Volumes are kept and stored as linear gain and are converted to decibels only
 * when written to the mixer. SaveChanges is a separate call that forwards to
 * SaveGame.Settings.SaveChanges.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;

namespace SysaFen.Game.ViewerTown
{
    public class AudioManager : Singleton<AudioManager>
    {  
        /// <summary>
        /// defaultVolume is the mixer's starting value converted to linear gain; currentVolume is
        /// the level last applied.
        /// </summary>
        [Serializable]
        public class ChannelData
        {
            public string channelName = "";
            public float defaultVolume;
            public float currentVolume;
        }

        [SerializeField]
        AudioMixer audioMixer;
        [SerializeField]
        AudioClipManager audioclipManager = new AudioClipManager();
        [SerializeField]
        AudioSource sfxSource = null;
        Dictionary<string, ChannelData> channels = new Dictionary<string, ChannelData>();

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action OnInitialized = () => { };
        public AudioMixer Mixer { get { return audioMixer; } }
        public bool Initialized { get; private set; }

        

        protected void Start()
        {
            AddChannel(GameStatics.Audio.Volume.Master);
            AddChannel(GameStatics.Audio.Volume.Music);
            AddChannel(GameStatics.Audio.Volume.SFX);
            
            audioclipManager.Initialize();

            Initialized = true;
            OnInitialized();
        }

        /// <summary>
        /// Registers a channel only if the mixer exposes a float parameter with exactly that name;
        /// otherwise nothing is added and null is returned. A stored setting overrides the mixer's
        /// value and is pushed back to the mixer. Without a stored setting, the mixer's value
        /// becomes the default and is written to the settings. For a name that is already
        /// registered, it returns the existing entry.
        /// </summary>
        ChannelData AddChannel(string channelName) 
        { 
            if (!channels.ContainsKey(channelName))
            {
                if (audioMixer.GetFloat(channelName, out float defaultVolume))
                {
                    ChannelData channel = new ChannelData
                    {
                        channelName = channelName,
                        defaultVolume = DecibelToLinear(defaultVolume)
                    };

                    if (SaveGame.Settings.Get(channelName, out float savedVolume))
                    {
                        channel.currentVolume = savedVolume;                        
                        audioMixer.SetFloat(channelName, LinearToDecibel(savedVolume));
                    }
                    else
                    {
                        channel.currentVolume = channel.defaultVolume;
                        SaveGame.Settings.Set(channelName, channel.currentVolume);
                    }
                    channels.Add(channelName, channel);
                    return channel;
                }
            }

            channels.TryGetValue(channelName, out ChannelData existingChannel);
            return existingChannel;
        }        

        public void Play(Sound.SFX sound)
        {
            if(audioclipManager.GetSFX(sound, out AudioClip clip))
            {
                sfxSource?.PlayOneShot(clip);
            }
        }

        public void Play(Sound.Building sound)
        {
            if (audioclipManager.GetBuildingSound(sound, out AudioClip clip))
            {
                sfxSource?.PlayOneShot(clip);
            }
        }

        public void Play(Sound.Character sound)
        {
            if (audioclipManager.GetCharacterSound(sound, out AudioClip clip))
            {
                sfxSource?.PlayOneShot(clip);
            }
        }

        public bool GetSFX(Sound.SFX sound, out AudioClip clip)
        {
            return audioclipManager.GetSFX(sound, out clip);
        }

        public bool GetMusic(Sound.Music sound, out AudioClip clip)
        {
            return audioclipManager.GetMusic(sound, out clip);
        }

        public bool GetCharacterSound(Sound.Character sound, out AudioClip clip)
        {
            return audioclipManager.GetCharacterSound(sound, out clip);
        }

        public bool GetOtherRandomMusic(Sound.Music sound, out AudioClip clip)
        {
            return audioclipManager.GetMusic(sound, out clip);
        }

        /// <summary>
        /// An unknown name is registered on demand, and the call does nothing if the mixer has no
        /// such parameter. Volume is linear, so 0.5 reaches the mixer as about -6.02 dB.
        /// </summary>
        public void SetVolume(string channelName, float volume)
        {
            ChannelData channel = null;
            if (!channels.TryGetValue(channelName, out channel))
            {
                channel = AddChannel(channelName);
            }

            if (channel != null)
            {
                channel.currentVolume = volume;
                audioMixer.SetFloat(channelName, LinearToDecibel(volume));
                SaveGame.Settings.Set(channelName, volume);
            }
        }

        /// <summary>
        /// Restores the mixer level captured at registration and returns it. Returns 0 with a
        /// warning when the mixer has no such parameter.
        /// </summary>
        public float ResetVolume(string channelName)
        {
            ChannelData channel = null;
            if (!channels.TryGetValue(channelName, out channel))
            {
                channel = AddChannel(channelName);
            }

            if(channel != null)
            {
                channel.currentVolume = channel.defaultVolume;
                audioMixer.SetFloat(channelName, LinearToDecibel(channel.defaultVolume));
                SaveGame.Settings.Set(channelName, channel.currentVolume);
                return channel.currentVolume;
            }
            
            Debug.LogWarning("Sound channel " + channelName + " does not exist!");
            return 0;
        }

        public float GetVolume(string channelName)
        {
            ChannelData channel = null;
            if (!channels.TryGetValue(channelName, out channel))
            {
                channel = AddChannel(channelName);
            }

            if (channel != null)
            {
                return channel.currentVolume;
            }

            Debug.LogWarning("Sound channel " + channelName + " does not exist!");
            return 0;
        }

        public void SaveChanges()
        {
            SaveGame.Settings.SaveChanges();
        }

        /// <summary>
        /// Computes 20·log10 of the gain, so 1 gives 0 dB and 0.1 gives -20 dB. Exactly 0 maps to
        /// -144 dB instead of the negative infinity Log10 would give.
        /// </summary>
        public static float LinearToDecibel(float linear)
        {
            float dB;

            if (linear != 0)
                dB = 20.0f * Mathf.Log10(linear);
            else
                dB = -144.0f;

            return dB;
        }

        /// <summary>
        /// Inverse of LinearToDecibel: 0 dB gives 1 and -20 dB gives 0.1. -144 dB comes back as
        /// about 6e-8, not exactly 0.
        /// </summary>
        public static float DecibelToLinear(float dB)
        {
            return Mathf.Pow(10.0f, dB / 20.0f);
        }

        /// <summary>
        /// Rebuilds the clip dictionaries when inspector values change in play mode, so edited clip
        /// lists apply without a restart.
        /// </summary>
        private void OnValidate()
        {
            if (Application.isEditor && Application.isPlaying)
            {
                audioclipManager.Initialize();
            }
        }
    }
}
