/*
 * Levels the badge by the character's click count, one level each above 2, 10 and 25 clicks. The
 * bar fills toward the next threshold: 7 clicks give level 1 and 7 of 10, and 30 clicks give level
 * 3 and a full bar.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class BadgeChosenOne : BadgeBase
    {
        public override void Evaluate(CharacterManager viewer)
        {
            int clickedOnCount = viewer.Statistics.ClickedOn;

            int level = 0;
            int levelMaxCount = 2;

            if (clickedOnCount > 2)
            {
                level++;
                levelMaxCount = 10;
            }

            if (clickedOnCount > 10)
            {
                level++;
                levelMaxCount = 25;
            }

            if (clickedOnCount > 25)
            {
                level++;
                levelMaxCount = clickedOnCount;
            }

            SetBadgeLevel(level);
            SetBadgeProgressbar(clickedOnCount, levelMaxCount);
        }
    }
}
