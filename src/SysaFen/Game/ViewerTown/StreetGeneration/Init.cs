using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{

    /// <summary>
    /// Helper class that sets up the street scene as soon as the game starts.
    /// </summary>
    public class Init : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Creates the initial street part.
        /// </summary>
        public static void Initialize()
        {
            int direction = Settings.Instance.startDirection;

            // Create init part and rotate goal if needed
            StreetPart.PartInfo temp;
            // Everything starts at grid cell (0,0) so later parts can be placed relative to it.
            temp.xPos = temp.yPos = 0;
            temp.direction = direction;

            StreetPart part = Instantiate(Settings.Instance.GetInitPart()).GetComponent<StreetPart>();
            part.Initialize(temp);
            // Each grid cell is 5 world units wide. Grid y maps to world Z: cell (2,3) sits at
            // (10, 0, 15).
            part.transform.position = new Vector3(temp.xPos * 5f, 0, temp.yPos * 5f);
            part.transform.forward = StreetPart.ConvertDirectionToVector(direction);
            // The part is registered in the grid, so neighbor lookups see the cell as taken.
            StreetGrid.AddToGrid((temp.xPos, temp.yPos), part);
        }
    }
}
