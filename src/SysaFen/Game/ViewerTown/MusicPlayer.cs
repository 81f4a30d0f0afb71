/*
 * Plays music tracks looked up through AudioManager on this object's AudioSource. Once
 * AudioManager is initialized it starts startSound, looping if loop is set.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class MusicPlayer : MonoBehaviour
    {
        [SerializeField]
        Sound.Music startSound = Sound.Music.Track01;
        [SerializeField]
        bool loop = true;
        AudioSource musicSource;

        Sound.Music currentSound;

        private void Awake()
        {
            musicSource = GetComponent<AudioSource>();
            if (AudioManager.Instance.Initialized)
            {
                LoadInitTrack();
            }
            else
            {
                AudioManager.Instance.OnInitialized += LoadInitTrack;
            }
        }

        void LoadInitTrack()
        {
            AudioManager.Instance.OnInitialized -= LoadInitTrack;
            currentSound = startSound;
            Play(currentSound, loop);
        }

        /// <summary>
        /// Replaces whatever is playing. If the lookup fails, the current track keeps going. If the
        /// lookup succeeds with a null clip, playback stops and nothing starts. Unlike the start
        /// track, loop defaults to false here.
        /// </summary>
        public void Play(Sound.Music sound, bool loop = false)
        {
            if(AudioManager.Instance.GetMusic(sound, out AudioClip music))
            {
                if(musicSource != null)
                {
                    if (musicSource.isPlaying)
                    {
                        musicSource.Stop();
                    }
                    if (music != null)
                    {
                        musicSource.loop = loop;
                        musicSource.clip = music;
                        musicSource.Play();
                    }
                }               
            }                
        }
    }
}
