/*
 * Keeps the camera rig inside a horizontal circle around the district grid. The circle is
 * recomputed whenever DistrictManager reports a new district, and Update pulls the rig back to its
 * edge.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class CameraBoundary : MonoBehaviour
    {
        Vector3 center = Vector3.zero;
        float radius = 20;

        void OnEnable()
        {
            DistrictManager.Instance.OnNewDistrict += UpdateBoundaries;
        }

        void OnDisable()
        {
            if(DistrictManager.Instance != null)
            {
                DistrictManager.Instance.OnNewDistrict -= UpdateBoundaries;
            }
        }

        /// <summary>
        /// Grows the grid bounds by one cell on each side and scales them by the first district's
        /// world scale. The box centre becomes the circle's centre and half its diagonal becomes
        /// the radius.
        /// </summary>
        void UpdateBoundaries()
        {
            var dimensions = DistrictManager.Instance.GetGridDimensions();
            Int2 min = dimensions.min;
            Int2 max = dimensions.max;
            District district = DistrictManager.Instance.GetFirstDistrict();
            Vector3 minWorld = Vector3.Scale((min - Int2.one).ToVector3XZ(), district.transform.lossyScale);
            Vector3 maxWorld = Vector3.Scale((max + Int2.one).ToVector3XZ(), district.transform.lossyScale);

            center = minWorld + (maxWorld - minWorld) / 2f;
            radius = (maxWorld - minWorld).magnitude/2f;
        }

        /// <summary>
        /// Height is ignored when measuring. With the starting centre (0,0,0) and radius 20, a rig
        /// at (30,50,0) is 10 past the edge and moves to (20,50,0).
        /// </summary>
        void Update()
        {
            var position = transform.position;
            position.y = 0;

            var offset = center - position;
            var distance = offset.magnitude - radius;
            if (distance > 0)
            {
                var newPosition = transform.position + offset.normalized * distance;
                transform.position = newPosition;
            }
        }

    }
}
