/*
 * Always shows the badge as locked, with an empty progress bar of 0 of 1.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class BadgeBitspender : BadgeBase
    {
        public override void Evaluate(CharacterManager viewer)
        {
            SetBadgeLevel(0);
            SetBadgeProgressbar(0, 1);
        }
    }
}
