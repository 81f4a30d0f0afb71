// Stand-in for UnityEngine.Time (Unity is not available here): the clocks of the stand-in player loop.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Scaled time at the start of this frame (the fixed time inside FixedUpdate).</summary>
        public static float time
        {
            get { return Engine.InFixedStep ? (float)Engine.FixedTime : (float)Engine.ScaledTime; }
        }

        /// <summary>Scaled frame time (the fixed step inside FixedUpdate).</summary>
        public static float deltaTime
        {
            get { return Engine.InFixedStep ? fixedDeltaTime : Engine.DeltaTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float unscaledTime
        {
            get { return (float)Engine.UnscaledTime; }
        }

        public static float timeScale { get; set; } = 1f;

    }
}
