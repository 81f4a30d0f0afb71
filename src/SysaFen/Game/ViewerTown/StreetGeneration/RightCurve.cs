/*
 * Grows the street one cell to the right of its heading, (direction + 1) % 4, and marks that side
 * open.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class RightCurve : StreetPart
    {
        public override void Extend()
        {
            InitNewPart((partInfo.direction + 1) % 4);
            endings[(partInfo.direction + 1) % 4] = true;
        }
    }
}
