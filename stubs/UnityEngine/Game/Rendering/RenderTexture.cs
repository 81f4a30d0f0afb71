// Stand-in for UnityEngine's RenderTexture (Unity is not available here): a sized texture a camera can render into.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }
    }
}
