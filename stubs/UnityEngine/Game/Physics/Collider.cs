// Stand-in for UnityEngine's Collider, BoxCollider and SphereCollider (Unity is not available here): shapes in world space for raycasts and trigger overlaps.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shape placed by its transform (position, rotation and lossyScale). Enabled colliders on
    /// active objects take part in <see cref="Physics.Raycast(Ray, out RaycastHit, float, int)"/> and
    /// in trigger checks. Derives from Behaviour here to get <c>enabled</c> and the enable messages.
    /// </summary>
    public abstract class Collider : Behaviour
    {
        internal static readonly List<Collider> Active = new List<Collider>();

        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or the nearest parent holding one.</summary>
        public Rigidbody attachedRigidbody
        {
            get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody>() : null; }
        }

        /// <summary>Distance along the ray to the first crossing of the surface (or 0 when starting inside).</summary>
        internal abstract bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal);

        /// <summary>The world-space box around the shape: min and max corners.</summary>
        internal abstract void WorldBounds(out Vector3 min, out Vector3 max);

        private void OnEnable()
        {
            if (!Active.Exists(c => ReferenceEquals(c, this)))
            {
                Active.Add(this);
            }
        }

        private void OnDisable()
        {
            Active.RemoveAll(c => ReferenceEquals(c, this));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var t = transform;
            Vector3 scale = t.lossyScale;
            // Into the box's local frame: p_local = R^-1 (p - position) / scale, with the same ray
            // parameter, so distances stay world distances along the unit world direction.
            Quaternion inverse = Quaternion.Inverse(t.rotation);
            Vector3 o = Div(inverse * (ray.origin - t.position), scale) - center;
            Vector3 d = Div(inverse * ray.direction, scale);
            Vector3 half = size * 0.5f;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int hitAxis = -1;
            float hitSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float ha = axis == 0 ? half.x : axis == 1 ? half.y : half.z;
                if (Mathf.Abs(da) < 1e-9f)
                {
                    if (oa < -ha || oa > ha)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-ha - oa) / da;
                float t2 = (ha - oa) / da;
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    hitAxis = axis;
                    hitSign = sign;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMax < 0f)
            {
                return false;
            }
            distance = Mathf.Max(tMin, 0f);
            if (distance > maxDistance)
            {
                return false;
            }
            if (hitAxis >= 0 && tMin >= 0f)
            {
                var local = new Vector3(hitAxis == 0 ? hitSign : 0f, hitAxis == 1 ? hitSign : 0f, hitAxis == 2 ? hitSign : 0f);
                normal = (t.rotation * Div(local, scale)).normalized;
            }
            else
            {
                normal = -ray.direction;
            }
            return true;
        }

        internal override void WorldBounds(out Vector3 min, out Vector3 max)
        {
            var t = transform;
            Vector3 scale = t.lossyScale;
            min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    center.x + ((i & 1) == 0 ? -0.5f : 0.5f) * size.x,
                    center.y + ((i & 2) == 0 ? -0.5f : 0.5f) * size.y,
                    center.z + ((i & 4) == 0 ? -0.5f : 0.5f) * size.z);
                Vector3 world = t.position + t.rotation * Vector3.Scale(corner, scale);
                min = Vector3.Min(min, world);
                max = Vector3.Max(max, world);
            }
        }

        private static Vector3 Div(Vector3 v, Vector3 s)
        {
            return new Vector3(v.x / NonZero(s.x), v.y / NonZero(s.y), v.z / NonZero(s.z));
        }

        private static float NonZero(float f)
        {
            return Mathf.Abs(f) < 1e-9f ? 1e-9f : f;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public float radius { get; set; } = 0.5f;

        /// <summary>The world center; the radius scales by the largest axis of lossyScale, as in Unity.</summary>
        private void World(out Vector3 worldCenter, out float worldRadius)
        {
            var t = transform;
            Vector3 scale = t.lossyScale;
            worldCenter = t.position + t.rotation * Vector3.Scale(center, scale);
            worldRadius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
        }

        internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c;
            float r;
            World(out c, out r);
            distance = 0f;
            normal = Vector3.zero;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc > 0f && b > 0f)
            {
                return false;
            }
            float disc = b * b - cc;
            if (disc < 0f)
            {
                return false;
            }
            distance = Mathf.Max(-b - Mathf.Sqrt(disc), 0f);
            if (distance > maxDistance)
            {
                return false;
            }
            normal = distance > 0f ? (ray.GetPoint(distance) - c).normalized : -ray.direction;
            return true;
        }

        internal override void WorldBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 c;
            float r;
            World(out c, out r);
            min = c - Vector3.one * r;
            max = c + Vector3.one * r;
        }
    }
}
