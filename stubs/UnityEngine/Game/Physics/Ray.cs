// Stand-in for UnityEngine's Ray and RaycastHit (Unity is not available here): a ray and what a raycast hit.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 rayOrigin;
        private Vector3 rayDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            rayOrigin = origin;
            rayDirection = direction.normalized;
        }

        public Vector3 origin
        {
            get { return rayOrigin; }
            set { rayOrigin = value; }
        }

        /// <summary>Always of length 1.</summary>
        public Vector3 direction
        {
            get { return rayDirection; }
            set { rayDirection = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return rayOrigin + rayDirection * distance;
        }

        public override string ToString()
        {
            return "Origin: " + rayOrigin + ", Dir: " + rayDirection;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider { get; internal set; }

        /// <summary>
        /// In this stub this is always the hit collider's transform, unlike Unity, which gives the
        /// attached Rigidbody's transform when there is one.
        /// </summary>
        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }
}
