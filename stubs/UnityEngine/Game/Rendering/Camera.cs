// Stand-in for UnityEngine's Camera (Unity is not available here): a perspective camera that projects screen points into rays; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> Enabled = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// The first enabled camera tagged "MainCamera"; when none is tagged, the first enabled camera
        /// (cameras count in the order they were enabled).
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var camera in Enabled)
                {
                    if (camera == null || !camera.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    if (first == null)
                    {
                        first = camera;
                    }
                }
                return first;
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

        private void OnEnable()
        {
            if (!Enabled.Exists(c => ReferenceEquals(c, this)))
            {
                Enabled.Add(this);
            }
        }

        private void OnDisable()
        {
            Enabled.RemoveAll(c => ReferenceEquals(c, this));
        }
    }
}
