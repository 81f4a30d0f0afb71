// Stand-in for UnityEngine's Physics (Unity is not available here): raycasts against box and sphere colliders, and trigger enter/exit messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new Dictionary<(Type, string), MethodInfo>();
        private static (int, long) lastChecked = (-1, -1);

        /// <summary>
        /// The nearest enabled collider on an active object, in a layer of <paramref name="layerMask"/>,
        /// that the ray hits within <paramref name="maxDistance"/> (triggers included, as Unity's default).
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            float best = float.PositiveInfinity;
            foreach (var collider in Collider.Active.ToArray())
            {
                if (collider == null || !collider.isActiveAndEnabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float distance;
                Vector3 normal;
                if (collider.Intersect(ray, maxDistance, out distance, out normal) && distance < best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = collider };
                }
            }
            return found;
        }

        /// <summary>
        /// Runs once per fixed step, before the first Rigidbody of the step moves: overlaps are checked
        /// where everything stood after the previous step.
        /// </summary>
        internal static void BeforeBodyStep()
        {
            var step = (UnityEngine.StandIn.Engine.FrameCount, UnityEngine.StandIn.Engine.FixedStepCount);
            if (step == lastChecked)
            {
                return;
            }
            lastChecked = step;
            CheckTriggers();
        }

        /// <summary>
        /// Trigger pairs: two enabled colliders on active objects whose world boxes overlap, at least one
        /// a trigger and at least one with a Rigidbody (not the same one). Entering and leaving send
        /// OnTriggerEnter/OnTriggerExit(Collider other) to the scripts of both objects.
        /// </summary>
        internal static void CheckTriggers()
        {
            var colliders = new List<Collider>();
            foreach (var c in Collider.Active)
            {
                if (c != null && c.isActiveAndEnabled)
                {
                    colliders.Add(c);
                }
            }
            var bodies = new Rigidbody[colliders.Count];
            var mins = new Vector3[colliders.Count];
            var maxs = new Vector3[colliders.Count];
            for (int i = 0; i < colliders.Count; i++)
            {
                bodies[i] = colliders[i].attachedRigidbody;
                colliders[i].WorldBounds(out mins[i], out maxs[i]);
            }
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (!(colliders[i].isTrigger || colliders[j].isTrigger))
                    {
                        continue;
                    }
                    if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j])
                    {
                        continue;
                    }
                    if (Overlap(mins[i], maxs[i], mins[j], maxs[j]))
                    {
                        var pair = Ordered(colliders[i], colliders[j]);
                        now[(pair.Item1.GetInstanceID(), pair.Item2.GetInstanceID())] = pair;
                    }
                }
            }
            var before = touching;
            touching = now;
            foreach (var entry in now)
            {
                if (!before.ContainsKey(entry.Key))
                {
                    SendPair(entry.Value, "OnTriggerEnter");
                }
            }
            foreach (var entry in before)
            {
                // A pair whose collider went away (disabled, inactive, destroyed) ends silently, as in Unity.
                var pair = entry.Value;
                if (!now.ContainsKey(entry.Key) && pair.Item1 != null && pair.Item1.isActiveAndEnabled && pair.Item2 != null && pair.Item2.isActiveAndEnabled)
                {
                    SendPair(pair, "OnTriggerExit");
                }
            }
        }

        private static bool Overlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB)
        {
            return minA.x <= maxB.x && maxA.x >= minB.x
                && minA.y <= maxB.y && maxA.y >= minB.y
                && minA.z <= maxB.z && maxA.z >= minB.z;
        }

        private static (Collider, Collider) Ordered(Collider a, Collider b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }

        private static void SendPair((Collider, Collider) pair, string message)
        {
            Send(pair.Item1, pair.Item2, message);
            Send(pair.Item2, pair.Item1, message);
        }

        /// <summary>Calls the message on every MonoBehaviour of the collider's object (and of its Rigidbody's object).</summary>
        private static void Send(Collider self, Collider other, string message)
        {
            if (self == null || other == null)
            {
                return;
            }
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                targets.Add(body.gameObject);
            }
            foreach (var go in targets)
            {
                foreach (var behaviour in go.GetComponents<MonoBehaviour>())
                {
                    var method = FindMessage(behaviour.GetType(), message);
                    if (method == null)
                    {
                        continue;
                    }
                    try
                    {
                        method.Invoke(behaviour, new object[] { other });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            MethodInfo found;
            if (MessageCache.TryGetValue((type, message), out found))
            {
                return found;
            }
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                var method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(Collider) }, null);
                found = method;
            }
            MessageCache[(type, message)] = found;
            return found;
        }
    }
}
