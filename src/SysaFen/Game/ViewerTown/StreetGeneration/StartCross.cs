/*
 * Seeds the network by growing the street on all four sides, including backward at (direction + 2)
 * % 4, which a normal cross leaves to its parent, then marks every side open.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class StartCross : StreetPart
    {
        public override void Extend()
        {
            InitNewPart(partInfo.direction);
            InitNewPart((partInfo.direction + 3) % 4);
            InitNewPart((partInfo.direction + 1) % 4);
            InitNewPart((partInfo.direction + 2) % 4);

            endings[partInfo.direction] = true;
            endings[(partInfo.direction + 1) % 4] = true;
            endings[(partInfo.direction + 3) % 4] = true;
            endings[(partInfo.direction + 2) % 4] = true;
        }
    }
}
