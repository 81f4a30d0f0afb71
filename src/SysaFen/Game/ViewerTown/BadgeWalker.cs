/*
 * Levels the badge by the character's destination count, one level each above 2, 10 and 25. The
 * bar measures toward the next step: 0 destinations give level 0 and 0 of 2, and 12 give level 2
 * and 12 of 25.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class BadgeWalker : BadgeBase
    {
        public override void Evaluate(CharacterManager viewer)
        {
            int destinations = viewer.Statistics.Destinations;

            int level = 0;
            int levelMaxCount = 2;

            if (destinations > 2)
            {
                level++;
                levelMaxCount = 10;
            }

            if (destinations > 10)
            {
                level++;
                levelMaxCount = 25;
            }

            if (destinations > 25)
            {
                level++;
                levelMaxCount = destinations;
            }

            SetBadgeLevel(level);
            SetBadgeProgressbar(destinations, levelMaxCount);
        }
    }
}
