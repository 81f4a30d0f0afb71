// Stand-in for UnityEngine's Gizmos (Unity is not available here): editor drawing, nothing to draw here.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
