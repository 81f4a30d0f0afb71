// Stand-in for UnityEngine's Camera (Unity is not available here): a perspective camera that projects screen points into rays; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// The first enabled camera tagged "MainCamera"; when none is tagged, the first enabled camera.
        /// A camera is an engine component, so it counts from its creation, before any script's Awake.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        /// <summary>
        /// The ray from the near plane through a screen point (pixels, origin bottom left), by the
        /// camera's position, orientation and vertical field of view.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float w = pixelWidth;
            float h = pixelHeight;
            float ndcX = position.x / w * 2f - 1f;
            float ndcY = position.y / h * 2f - 1f;
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var t = transform;
            Vector3 through = t.forward + t.right * (ndcX * tanHalf * w / h) + t.up * (ndcY * tanHalf);
            return new Ray(t.position + through * nearClipPlane, through);
        }
    }
}
