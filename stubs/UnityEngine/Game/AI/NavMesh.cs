// Stand-in for UnityEngine.AI's NavMesh, NavMeshHit and NavMeshPath (Unity is not available here): the whole world counts as walkable.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }

        public float distance { get; set; }

        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] Points = new Vector3[0];

        /// <summary>The path's points from its start to its end (a copy).</summary>
        public Vector3[] corners
        {
            get { return (Vector3[])Points.Clone(); }
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>There is no baked mesh here: every point is on it, so the answer is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
            return true;
        }
    }
}
