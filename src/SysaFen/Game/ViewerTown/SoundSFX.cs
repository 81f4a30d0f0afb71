/*
 * Plays the chosen effect through AudioManager's shared SFX source when Play is called.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class SoundSFX : MonoBehaviour
    {
        public Sound.SFX sound = Sound.SFX.ButtonClick;

        public void Play()
        {
            AudioManager.Instance.Play(sound);
        }
    }
}
