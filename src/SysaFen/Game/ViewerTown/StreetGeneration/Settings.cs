/*
 * Holds the street prefabs and the generation delay in one scene-wide singleton, hands prefabs to
 * the generator either at weighted random or by kind, and tears down the built city kept in
 * StreetGrid. The instance is found on first access or registered in Awake, whichever happens
 * first.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown.StreetGeneration
{
    public class Settings : MonoBehaviour
    {

        /// <summary>
        /// Public and serialized, so the inspector value replaces the 0.1 default.
        /// </summary>
        [SerializeField] public float generationDelay = 0.1f;

        #region Prefab Variables

        [SerializeField] StreetPart straight;

        [SerializeField] StreetPart leftCurve;

        [SerializeField] StreetPart rightCurve;

        [SerializeField] StreetPart tCross;

        [SerializeField] StreetPart cross;
        [SerializeField] StreetPart startCross;

        [SerializeField] StreetPart startStraight;

        [SerializeField] public int startDirection = 0;
        #endregion

        #region Singleton 

        private static Settings _instance;

        public static Settings Instance
        {
            get
            {
                // Unity's overloaded null check also matches a destroyed Settings, so the scene
                // search runs again after the old one is gone.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<Settings>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance != this)
            {
                if (_instance == null)
                {
                    _instance = this;
                }
                else
                {
                    Debug.LogWarning("MORE THAN ONE INSTANCES OF PARTLIST");
                    // Removes only this duplicate Settings component; its GameObject and other
                    // components stay in the scene.
                    Destroy(this);
                }
            }
        }

        #endregion

        public void DestroyCity()
        {
            // Building stays blocked while pieces are removed and is allowed again once the grid
            // is empty. Destroy waits for the end of the frame, so each part is deactivated at
            // once: its Update and pending extend must not build into the emptied grid.
            StreetGrid.IsBuildingAllowed = false;
            foreach (var i in StreetGrid.partGrid)
            {
                i.Value.gameObject.SetActive(false);
                Destroy(i.Value.gameObject);
            }
            // Cleared after the loop, because changing the dictionary inside the foreach would
            // throw.
            StreetGrid.partGrid.Clear();
            StreetGrid.IsBuildingAllowed = true;
        }


        public StreetPart GetRandomPart()
        {
            StreetPart res = null;

            // The integer overload excludes the upper bound, so rolls are 0 to 13: straight 6/14,
            // each curve 3/14, T-cross and cross 1/14 each; a roll of 7 gives leftCurve, and the
            // default branch is never reached.
            switch (Random.Range(0, 14))
            {
                case < 6:
                    res = straight;
                    break;
                case < 9:
                    res = leftCurve;
                    break;
                case < 12:
                    res = rightCurve;
                    break;
                case 12:
                    res = tCross;
                    break;
                case 13:
                    res = cross;
                    break;
                default:
                    res = straight;
                    break;
            }

            return res;
        }

        public Mesh GetCrossMesh()
        {
            // Takes the first MeshFilter on the cross prefab or its children; sharedMesh is the
            // mesh asset itself, so editing it changes every user.
            return cross.GetComponentInChildren<MeshFilter>().sharedMesh;
        }

        public StreetPart GetInitStraight()
        {
            return startStraight;
        }

        public StreetPart GetInitPart()
        {
            return startCross;
        }

        public StreetPart GetTCrossPrefab()
        {
            return tCross;
        }

        internal StreetPart GetRightCurvePrefab()
        {
            return rightCurve;
        }

        internal StreetPart GetStraightPrefab()
        {
            return straight;
        }

        internal StreetPart GetLeftCurvePrefab()
        {
            return leftCurve;
        }
    }
}
