/*
 * Grades a subscribing viewer from level 1 upward, while non-subscribers stay at 0.
 */
using System;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class BadgeSubscriber : BadgeBase
    {
        public override void Evaluate(CharacterManager viewer)
        {
            int level = 0;

            if (viewer.Viewer.IsSubscriber)
            {
                level = 1;

                // A recognised tier string sets the level from 1 to 4, and an unrecognised one
                // leaves it at 1.
                if (viewer.Viewer.SubscriptionTier != null)
                {
                    switch (viewer.Viewer.SubscriptionTier)
                    {
                        case ("Prime"): level = 1; break;
                        case ("1000"): level = 2; break;
                        case ("2000"): level = 3; break;
                        case ("3000"): level = 4; break;
                    }
                }
                else
                {
                    // Without a tier, the level grows with subscription age: 100 days passes the
                    // 30 and 90 day marks, giving 3.
                    var subTime = viewer.Viewer.SubscribedAt;
                    TimeSpan subDayTime = DateTime.Now - subTime.Value;
                    if (subDayTime.Days > 30)
                        level++;
                    if (subDayTime.Days > 90)
                        level++;
                    if (subDayTime.Days > 120)
                        level++;
                }
            }
            // The colour palette stops at Gold, so level 4 is coloured as level 3 while the bar
            // still reads 4 of 4.
            SetBadgeLevel(Mathf.Min(level, 3));
            SetBadgeProgressbar(level, 4);
        }
    }
}
