// Stand-in driver (no Unity counterpart): makes the sounds the game plays observable, since nothing is heard here.
using System;

namespace UnityEngine.StandIn
{
    public static class Speakers
    {
        /// <summary>Raised on every AudioSource.Play (oneShot false) and PlayOneShot (oneShot true).</summary>
        public static event Action<AudioSource, AudioClip, bool> Played;

        internal static void Report(AudioSource source, AudioClip clip, bool oneShot)
        {
            var handler = Played;
            if (handler != null)
            {
                handler(source, clip, oneShot);
            }
        }
    }
}
