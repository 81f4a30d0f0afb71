/*
 * Keyboard and mouse input for the street scene: Space destroys the city through Settings and
 * builds the start part again with Init.Initialize, and a left click on a street part attaches one
 * straight part in the first free neighbouring grid cell. Cells, world positions and facing follow
 * the same scheme as Init, at 5 world units per cell with a direction index that StreetPart
 * converts to a vector.
 */
using SysaFen.Game.ViewerTown;
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    /// <summary>
    /// Helper class that allows to generate new straight parts.
    /// </summary>
    public class MouseExtender : MonoBehaviour
    {
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Settings.Instance.DestroyCity();
                Init.Initialize();
            }

            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                {
                    // GetComponentInParent lets a hit on any child collider of a part resolve to
                    // the part itself.
                    StreetPart part = hit.transform.GetComponentInParent<StreetPart>();
                    if (part != null)
                    {
                        int xPos = part.partInfo.xPos;
                        int yPos = part.partInfo.yPos;
                        bool found = false;
                        int direction = 0;

                        // Neighbours are tried in a fixed order: up (y+1, direction 0), right
                        // (x+1, 1), down (y-1, 2), left (x-1, 3). The first empty cell wins, and a
                        // part whose four neighbours are all filled gets nothing.
                        if (StreetGrid.GetGridPos((xPos, yPos + 1)) == null)
                        {
                            yPos++;
                            direction = 0;
                            found = true;
                        }
                        else if (StreetGrid.GetGridPos((xPos + 1, yPos)) == null)
                        {
                            xPos++;
                            direction = 1;
                            found = true;
                        }
                        else if (StreetGrid.GetGridPos((xPos, yPos - 1)) == null)
                        {
                            yPos--;
                            direction = 2;
                            found = true;
                        }
                        else if (StreetGrid.GetGridPos((xPos - 1, yPos)) == null)
                        {
                            xPos--;
                            direction = 3;
                            found = true;
                        }

                        if (found)
                        {
                            StreetPart.PartInfo temp;
                            temp.xPos = xPos;
                            temp.yPos = yPos;
                            temp.direction = direction;

                            StreetPart newPart = Instantiate(Settings.Instance.GetInitStraight()).GetComponent<StreetPart>();
                            newPart.Initialize(temp);
                            // Cell coordinates become world positions at 5 units per cell, so cell
                            // (2,-1) lands at (10, 0, -5).
                            newPart.transform.position = new Vector3(temp.xPos * 5f, 0, temp.yPos * 5f);
                            newPart.transform.forward = StreetPart.ConvertDirectionToVector(direction);
                            StreetGrid.AddToGrid((temp.xPos, temp.yPos), newPart);
                        }


                    }
                }
            }

        }
    }   
}
