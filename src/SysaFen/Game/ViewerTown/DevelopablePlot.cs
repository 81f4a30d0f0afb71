using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// A building lot in a district. Its transform faces the street, so forward points from the
    /// lot to the street in front of it.
    /// </summary>
    public class DevelopablePlot : MonoBehaviour
    {
        [SerializeField]
        private Building buildingPrefab;

        /// <summary>
        /// Null until the plot is developed for a viewer.
        /// </summary>
        public Building Building { get; private set; }

        public bool IsDeveloped => Building != null;

        /// <summary>
        /// Builds the viewer's house on this plot.
        /// </summary>
        public void Develop(Viewer owner)
        {
            Building = Instantiate(buildingPrefab, transform);
            Building.SetOwner(owner);
        }
    }
}
