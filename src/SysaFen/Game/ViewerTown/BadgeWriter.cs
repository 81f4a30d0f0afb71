/*
 * Levels the badge by the character's message count, one level each above 2, 10 and 25. For
 * example, 26 messages give level 3, and the bar maximum becomes 26 itself, so the bar shows full.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class BadgeWriter : BadgeBase
    {
        public override void Evaluate(CharacterManager viewer)
        {
            int messages = viewer.Statistics.Messages;

            int level = 0;
            int levelMaxCount = 2;

            if (messages > 2)
            {
                level++;
                levelMaxCount = 10;
            }

            if (messages > 10)
            {
                level++;
                levelMaxCount = 25;
            }

            if (messages > 25)
            {
                level++;
                levelMaxCount = messages;
            }

            SetBadgeLevel(level);
            SetBadgeProgressbar(messages, levelMaxCount);
        }
    }
}
