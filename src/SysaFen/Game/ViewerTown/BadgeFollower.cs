/*
 * A following viewer gets level 1, plus one more level each past 60 and past 120 days since
 * FollowedAt. Non-followers stay at 0. The bar shows the level out of 3, so a follow 90 days old
 * gives 2 of 3.
 */
using System;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class BadgeFollower : BadgeBase
    {
        public override void Evaluate(CharacterManager viewer)
        {
            int level = 0;

            if (viewer.Viewer.IsFollower)
            {
                level = 1;

                var followedTime = viewer.Viewer.FollowedAt;
                if (followedTime.HasValue)
                {
                    TimeSpan followedDayTime = DateTime.Now - followedTime.Value;
                    if (followedDayTime.Days > 60)
                        level++;
                    if (followedDayTime.Days > 120)
                        level++;

                }
            }
            SetBadgeLevel(level);
            SetBadgeProgressbar(level, 3);
        }
    }
}
