// Stand-in for UnityEngine's Mesh and MeshFilter (Unity is not available here): named mesh holders.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        /// <summary>The filter this instance was made for by <see cref="MeshFilter.mesh"/>.</summary>
        internal MeshFilter InstanceOwner;

        public Mesh()
        {
            name = "";
        }
    }

    /// <summary>Holds the mesh; like Unity, reading <see cref="mesh"/> gives this filter its own copy.</summary>
    public class MeshFilter : Component
    {
        private Mesh shared;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (shared == null || shared.InstanceOwner != this)
                {
                    var copy = new Mesh();
                    copy.name = (shared != null ? shared.name : "") + " Instance";
                    copy.InstanceOwner = this;
                    shared = copy;
                }
                return shared;
            }
            set
            {
                shared = value;
                if (value != null)
                {
                    value.InstanceOwner = this;
                }
            }
        }
    }
}
