/*
 * Base behaviour for one tile of a street network grown on a square grid, where directions 0 to 3
 * step y+1, x+1, y-1 and x-1, matching world +z, +x, -z and -x. After a delay, or at once on the
 * space key, a part runs its subclass's Extend, which calls InitNewPart for neighbouring cells. An
 * empty cell gets a random new part that later does the same, while an occupied cell is told to
 * Convert. Convert reshapes that tile so it joins the newcomer, and keeps StreetGrid pointing at
 * the replacement.
 */
using System.Collections;
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public abstract class StreetPart : MonoBehaviour
    {
        /// <summary>
        /// Cleared once the part has extended, and forced false on replacements made by Convert so
        /// they never grow on their own.
        /// </summary>
        private bool ShallBuild = true;
        /// <summary>
        /// Indexed by direction, where true means the tile opens toward that side; Convert counts
        /// these to pick a new shape, and replacement parts take over this same array instance.
        /// </summary>
        [HideInInspector]
        public bool[] endings = new bool[4];
        public PartInfo partInfo;

        public struct PartInfo
        {
            public int xPos, yPos;
            public int direction;
        }

        public virtual void Initialize(PartInfo info) 
        {
            partInfo = info;
            // Opens the back side, the one facing the part that spawned this one; for example,
            // heading 1 (+x) opens side 3.
            endings[(info.direction + 2) % 4] = true;
        }

        private void Start()
        {
            // The delayed build is scheduled only if both flags hold when Start runs, but Update
            // can still extend the part later on a key press.
            if (ShallBuild && StreetGrid.IsBuildingAllowed)
                StartCoroutine(BuildCoroutine());
        }

        private void Update()
        {
            // Space extends the part at once instead of waiting; clearing ShallBuild keeps the
            // coroutine from extending it a second time.
            if (ShallBuild && StreetGrid.IsBuildingAllowed)
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    Extend();
                    ShallBuild = false;
                }
        }

        public abstract void Extend();

        protected void InitNewPart(int direction)
        {
            // Steps to the neighbouring cell, for example from (2, 3) with direction 3 to (1, 3);
            // a direction outside 0 to 3 leaves the cell unchanged.
            int tmpXPos = partInfo.xPos;
            int tmpYPos = partInfo.yPos;

            switch (direction)
            {
                case 0:
                    tmpYPos++;
                    break;
                case 1:
                    tmpXPos++;
                    break;
                case 2:
                    tmpYPos--;
                    break;
                case 3:
                    tmpXPos--;
                    break;
            }

            PartInfo newPart = new PartInfo();

            newPart.xPos = tmpXPos;
            newPart.yPos = tmpYPos;
            newPart.direction = direction;

            // An occupied cell is never overwritten; its part is asked to Convert so it gains an
            // opening toward this one.
            var tmpPart = StreetGrid.GetGridPos((newPart.xPos, newPart.yPos));

            if (tmpPart == null)
            {
                // A free cell gets a random prefab placed at 5 world units per cell, so (1, 3)
                // lands at (5, 0, 15), facing the growth direction; Initialize runs before the new
                // part's Start, so its own Extend uses this info.
                var tmp = GameObject.Instantiate(Settings.Instance.GetRandomPart()).GetComponent<StreetPart>();

                tmp.Initialize(newPart);
                tmp.transform.position = new Vector3(newPart.xPos * 5, 0, newPart.yPos * 5);
                tmp.transform.forward = ConvertDirectionToVector(direction);
                StreetGrid.AddToGrid((newPart.xPos, newPart.yPos), tmp);
            }
            else
                tmpPart.Convert(direction);
        }

        /// <summary>
        /// Maps a grid direction to a world axis for facing; any other value logs a warning and
        /// returns Vector3.forward.
        /// </summary>
        public static Vector3 ConvertDirectionToVector(int direction)
        {
            Vector3 retVect = Vector3.forward;

            switch (direction)
            {
                case 0:
                    retVect = Vector3.forward;
                    break;
                case 1:
                    retVect = Vector3.right;
                    break;
                case 2:
                    retVect = Vector3.back;
                    break;
                case 3:
                    retVect = Vector3.left;
                    break;
                default:
                    Debug.LogWarning("This direction is not available, sold out!");
                    break;
            }

            return retVect;
        }

        private IEnumerator BuildCoroutine()
        {
            yield return new WaitForSeconds(Settings.Instance.generationDelay);

            // Checked again after the wait because the space key may already have extended this
            // part.
            if (ShallBuild)
            {
                Extend();
                ShallBuild = false;
            }
        }

        /// <summary>
        /// Reshapes this tile so it also opens toward a part arriving with heading direction,
        /// choosing the new shape by how many sides are already open.
        /// </summary>
        public void Convert(int direction)
        {
            int dirCount = 0;
            for (int i = 0; i < endings.Length; i++)
            {
                if (endings[i])
                    dirCount++;
            }

            if (dirCount == 4)
            {
                return;
            }

            // With three sides open, only the mesh is swapped for a cross and every side opened;
            // this object and its grid entry stay.
            if (dirCount == 3)
            {
                GetComponentInChildren<MeshFilter>().mesh = Settings.Instance.GetCrossMesh();

                for (int i = 0; i < endings.Length; i++)
                {
                    endings[i] = true;
                }

                return;
            }

            if (dirCount == 2)
            {
                // tmp Datas
                PartInfo tmpData = new PartInfo();
                tmpData.xPos = partInfo.xPos;
                tmpData.yPos = partInfo.yPos;
                // Opens the side facing the newcomer, then the first side still closed becomes the
                // T-cross heading; for example, a tile open on 0 and 2 joined from heading 1 opens
                // side 3, leaving side 1, so the T-cross faces +x.
                endings[(direction + 2) % 4] = true;

                int tmpDir = 0;
                for (int i = 0; i < endings.Length; i++)
                {
                    if (endings[i] == false)
                    {
                        tmpDir = i;
                        break;
                    }
                }

                tmpData.direction = tmpDir;

                // The T-cross gets this same endings array, not a copy, and ShallBuild is cleared
                // so it does not grow further.
                StreetPart tmpStreet =
                    GameObject.Instantiate(Settings.Instance.GetTCrossPrefab());
                tmpStreet.Initialize(tmpData);
                tmpStreet.ShallBuild = false;
                tmpStreet.endings = endings;
                tmpStreet.transform.position = new Vector3(tmpData.xPos * 5, 0, tmpData.yPos * 5);
                tmpStreet.transform.forward = ConvertDirectionToVector(tmpData.direction);

                // The old entry must be removed first because AddToGrid refuses an occupied cell.
                StreetGrid.RemoveFromGrid(partInfo.xPos, partInfo.yPos);
                StreetGrid.AddToGrid((partInfo.xPos, partInfo.yPos), tmpStreet);
                Destroy(gameObject);

                return;
            }

            // With one side open, that side, seen from the newcomer's heading, picks the shape: to
            // its right gives a right curve, straight ahead a straight, and to its left a left
            // curve; for example, heading 0 with side 1 open gives a right curve.
            if (dirCount == 1)
            {
                StreetPart tmpNewStreet = null;
                if (endings[(direction + 1) % 4])
                {
                    tmpNewStreet = GameObject.Instantiate(Settings.Instance.GetRightCurvePrefab());
                }
                else if (endings[direction])
                {
                    tmpNewStreet = GameObject.Instantiate(Settings.Instance.GetStraightPrefab());
                }
                else if (endings[(direction + 3) % 4])
                {
                    tmpNewStreet = GameObject.Instantiate(Settings.Instance.GetLeftCurvePrefab());
                }
                else
                {
                    Debug.Log("F**K!");
                }

                // The replacement faces the incoming heading, so its back at (direction + 2) % 4
                // is the side joined to the newcomer.
                endings[(direction + 2) % 4] = true;

                PartInfo tmpData = new PartInfo();
                tmpData.xPos = partInfo.xPos;
                tmpData.yPos = partInfo.yPos;
                tmpData.direction = direction;

                tmpNewStreet.Initialize(tmpData);
                tmpNewStreet.endings = endings;
                tmpNewStreet.ShallBuild = false;
                tmpNewStreet.transform.position = new Vector3(tmpData.xPos * 5, 0, tmpData.yPos * 5);
                tmpNewStreet.transform.forward = ConvertDirectionToVector(tmpData.direction);

                // Removed before adding for the same reason as in the T-cross case, then this
                // object is destroyed.
                StreetGrid.RemoveFromGrid(partInfo.xPos, partInfo.yPos);
                StreetGrid.AddToGrid((partInfo.xPos, partInfo.yPos), tmpNewStreet);

                Destroy(gameObject);
                return;
            }
        }
    }
}
