/*
 * Plays the assigned jump clip once on the assigned AudioSource when Jump is called.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class JumpSound : MonoBehaviour
    {
        [SerializeField]
        AudioClip jumpsfx;
        [SerializeField]
        AudioSource source;
        
        public void Jump()
        {
            source?.PlayOneShot(jumpsfx);
        }
    }
}
