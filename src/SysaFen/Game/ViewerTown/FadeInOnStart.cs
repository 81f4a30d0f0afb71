/*
 * Fades the SFX and Music mixer channels up from silence at scene start. Once AudioManager is
 * initialized, it reads each channel's linear volume and sets both mixer parameters to silence. It
 * then starts the ramp once the game reports it is initialized. Only mixer parameters are written,
 * so AudioManager's stored and saved volumes stay untouched.
 */
using System.Collections;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class FadeInOnStart : MonoBehaviour
    {
        [SerializeField]
        float fadeDuration = 2f;

        private float SFXVolStart;
        private float AMBVolStart;

        void Start()
        {
            if(AudioManager.Instance.Initialized)
            {
                GetSFXVol();
            }
            else
            {
                AudioManager.Instance.OnInitialized += GetSFXVol;
            }
        }

        void GetSFXVol()
        {
            SFXVolStart = AudioManager.Instance.GetVolume(GameStatics.Audio.Volume.SFX);
            AMBVolStart = AudioManager.Instance.GetVolume(GameStatics.Audio.Volume.Music);
            AudioManager.Instance.Mixer.SetFloat(GameStatics.Audio.Volume.SFX, AudioManager.LinearToDecibel(0));
            AudioManager.Instance.Mixer.SetFloat(GameStatics.Audio.Volume.Music, AudioManager.LinearToDecibel(0));

            if (Game.Instance.IsInitialized)
            {
                FadeIn();
            }
            else
            {
                Game.Instance.Initialized += FadeIn;
            }
        }

        /// <summary>
        /// Unsubscribes first so the fade starts only once.
        /// </summary>
        void FadeIn()
        {
            Game.Instance.Initialized -= FadeIn;
            StartCoroutine(HandleFadeIn());
        }

        /// <summary>
        /// The shared level rises by fixedDeltaTime/fadeDuration each step. With SFX at 0.8, Music
        /// at 0.5 and a 2 s fade, it rises 0.01 per 0.02 s step: Music holds at 0.5 after 1 s, and
        /// SFX reaches 0.8 after 1.6 s.
        /// </summary>
        IEnumerator HandleFadeIn()
        {
            float volume = 0f;
            // Each channel goes up to its own start level; the fade runs until the higher one is
            // reached.
            while (volume < Mathf.Max(SFXVolStart, AMBVolStart))
            {
                yield return new WaitForFixedUpdate();
                volume = Mathf.Clamp(volume + Time.fixedDeltaTime / fadeDuration, 0, Mathf.Max(SFXVolStart, AMBVolStart));
                AudioManager.Instance.Mixer.SetFloat(GameStatics.Audio.Volume.SFX, AudioManager.LinearToDecibel(Mathf.Min(volume, SFXVolStart)));
                AudioManager.Instance.Mixer.SetFloat(GameStatics.Audio.Volume.Music, AudioManager.LinearToDecibel(Mathf.Min(volume, AMBVolStart)));
            }
        }

    }
}
