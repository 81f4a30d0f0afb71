/*
 * Grows the street to both sides of its heading, left and right, and marks those sides open; its
 * own Extend never grows forward.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class TCross : StreetPart
    {
        public override void Extend()
        {
            InitNewPart((partInfo.direction + 3) % 4);
            InitNewPart((partInfo.direction + 1) % 4);

            endings[(partInfo.direction + 3) % 4] = true;
            endings[(partInfo.direction + 1) % 4] = true;
        }
    }
}
