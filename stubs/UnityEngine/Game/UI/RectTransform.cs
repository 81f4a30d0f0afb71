// Stand-in for UnityEngine's RectTransform (Unity is not available here): a Transform with a rectangle size and pivot; no layout is computed.
namespace UnityEngine
{
    /// <summary>
    /// Replaces an object's Transform when added (AddComponent&lt;RectTransform&gt;() or
    /// new GameObject(name, typeof(RectTransform))), keeping its position and hierarchy.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The rectangle in local space: sizeDelta, placed around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
