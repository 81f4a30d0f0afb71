// Stand-in for UnityEngine's Renderer, MeshRenderer and SkinnedMeshRenderer (Unity is not available here): material holders that can be switched off.
namespace UnityEngine
{
    /// <summary>
    /// Holds its materials. Like Unity, <see cref="material"/> gives this renderer its own copy of the
    /// shared material on first use (also for a clone made by Instantiate), so changing it affects
    /// only this renderer. Derives from Behaviour here to get <c>enabled</c>.
    /// </summary>
    public class Renderer : Behaviour
    {
        private Material shared;
        private Material instance;

        public Material material
        {
            get
            {
                if (instance == null || instance.InstanceOwner != this)
                {
                    instance = shared != null ? new Material(shared) : new Material();
                    instance.name = (shared != null ? shared.name : instance.name) + " (Instance)";
                    instance.InstanceOwner = this;
                    shared = instance;
                }
                return instance;
            }
            set
            {
                shared = value;
                instance = value;
                if (value != null && value.InstanceOwner == null)
                {
                    value.InstanceOwner = this;
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
