using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// One block of the town on the district grid, holding the plots laid out in its prefab.
    /// </summary>
    public class District : MonoBehaviour
    {
        public Int2 Cell { get; private set; }
        public DevelopablePlot[] Plots { get; private set; } = new DevelopablePlot[0];

        /// <summary>
        /// Puts the district on its grid cell: the cell times the district's scale, so a cell is
        /// one district wide.
        /// </summary>
        public void Initialize(Int2 cell)
        {
            Cell = cell;
            transform.position = Vector3.Scale(cell.ToVector3XZ(), transform.lossyScale);
            Plots = GetComponentsInChildren<DevelopablePlot>(true);
        }

        /// <summary>
        /// The district on the neighbouring cell, or null when that cell is empty.
        /// </summary>
        public District GetNeighbourInDirection(Int2 direction)
        {
            return DistrictManager.Instance.GetDistrict(Cell + direction);
        }
    }
}
