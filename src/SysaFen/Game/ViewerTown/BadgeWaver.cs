/*
 * Levels the badge by the character's wave count, one level each above 2, 10 and 25. For example,
 * 3 waves give level 1 and 3 of 10. Past 25 the bar maximum equals the count, so the bar is full.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class BadgeWaver : BadgeBase
    {
        public override void Evaluate(CharacterManager viewer)
        {
            int waves = viewer.Statistics.Waves;

            int level = 0;
            int levelMaxCount = 2;

            if (waves > 2)
            {
                level++;
                levelMaxCount = 10;
            }


            if (waves > 10)
            {
                level++;
                levelMaxCount = 25;
            }


            if (waves > 25)
            {
                level++;
                levelMaxCount = waves;
            }

            SetBadgeLevel(level);
            SetBadgeProgressbar(waves, levelMaxCount);
        }
    }
}
