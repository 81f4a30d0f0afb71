/*
 * Plays a left or right footstep clip on one AudioSource; PlayOneShot lets consecutive steps
 * overlap instead of cutting each other off.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class StepSound : MonoBehaviour
    {
        [SerializeField]
        AudioClip left;
        [SerializeField]
        AudioClip right;
        [SerializeField]
        AudioSource source;
        
        public void RightStep()
        {
            source?.PlayOneShot(right);
        }

        public void LeftStep()
        {
            source?.PlayOneShot(left);
        }
    }
}
