/*
 * Seeds a street along both directions of its axis, forward and backward, and marks both sides
 * open.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class StartStraight : StreetPart
    {
        public override void Extend()
        {
            InitNewPart(partInfo.direction);
            InitNewPart((partInfo.direction + 2) % 4);

            endings[partInfo.direction] = true;
            endings[(partInfo.direction + 2) % 4] = true;
        }
    }
}
