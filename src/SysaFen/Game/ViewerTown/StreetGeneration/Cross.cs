/*
 * Grows the street forward, left and right of its heading through InitNewPart, then marks those
 * three sides open; Initialize has already opened the back.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class Cross : StreetPart
    {
        public override void Extend()
        {
            InitNewPart(partInfo.direction);
            InitNewPart((partInfo.direction + 3) % 4);
            InitNewPart((partInfo.direction + 1) % 4);

            endings[partInfo.direction] = true;
            endings[(partInfo.direction + 1) % 4] = true;
            endings[(partInfo.direction + 3) % 4] = true;
        }
    }
}
