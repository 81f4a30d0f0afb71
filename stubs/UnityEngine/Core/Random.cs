// Stand-in for UnityEngine.Random (Unity is not available here): seedable pseudo-random numbers.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object Gate = new object();
        private static System.Random rng = new System.Random();

        private static double Next()
        {
            lock (Gate)
            {
                return rng.NextDouble();
            }
        }

        /// <summary>A float in [min, max] (both inclusive, as in Unity).</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return (float)(minInclusive + (maxInclusive - minInclusive) * Next());
        }

        /// <summary>An int in [min, max) ; min when max &lt;= min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            lock (Gate)
            {
                return rng.Next(minInclusive, maxExclusive);
            }
        }

        public static float value
        {
            get { return (float)Next(); }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

    }
}
