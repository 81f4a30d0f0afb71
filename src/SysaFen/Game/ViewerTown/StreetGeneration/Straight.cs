/*
 * Grows the street one cell further along its heading and marks that side open.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class Straight : StreetPart
    {
        public override void Extend()
        {
            InitNewPart(partInfo.direction);
            endings[partInfo.direction] = true;
        }
    }
}
