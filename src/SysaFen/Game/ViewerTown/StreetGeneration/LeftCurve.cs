/*
 * Grows the street one cell to the left of its heading and marks that side open.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class LeftCurve : StreetPart
    {
        public override void Extend()
        {
            InitNewPart((partInfo.direction + 3) % 4);
            endings[(partInfo.direction + 3) % 4] = true;
        }
    }
}
