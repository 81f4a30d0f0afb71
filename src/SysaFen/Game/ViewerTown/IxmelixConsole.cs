/*
 * When G is pressed, spawns a cube at the center of the district grid's bounds from
 * DistrictManager, sized by the length of their diagonal; nothing keeps the cube, so each press
 * adds another.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class IxmelixConsole : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.G))
            {
                var gridDimensions = DistrictManager.Instance.GetGridDimensions();

                Int2 min = gridDimensions.min;
                Int2 max = gridDimensions.max;

                District firstDistrict = DistrictManager.Instance.GetFirstDistrict();

                // The bounds grow by one cell on every side, so min (0,0) and max (3,3) become
                // (-1,-1) and (4,4); the first district's world scale turns cells into world
                // units.
                Vector3 minPosition = Vector3.Scale((min - Int2.one).ToVector3XZ(), firstDistrict.transform.lossyScale);
                Vector3 maxPosition = Vector3.Scale((max + Int2.one).ToVector3XZ(), firstDistrict.transform.lossyScale);
                Vector3 center = minPosition + ((maxPosition - minPosition) / 2);
                float scale = (maxPosition - minPosition).magnitude;

                // Center
                var prim = GameObject.CreatePrimitive(PrimitiveType.Cube);
                prim.transform.position = center;
                prim.transform.localScale = Vector3.one * scale;
            }
        }

    }
}
