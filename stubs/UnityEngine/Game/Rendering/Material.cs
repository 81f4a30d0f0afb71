// Stand-in for UnityEngine's Material (Unity is not available here): a holder of named shader properties.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps colors, textures and texture offsets by property name. The town uses the Universal
    /// Render Pipeline's Lit shader, whose main color is "_BaseColor" and main texture "_BaseMap":
    /// <see cref="color"/> and <see cref="mainTexture"/> read and write those properties.
    /// </summary>
    public class Material : Object
    {
        private const string MainColorProperty = "_BaseColor";
        private const string MainTextureProperty = "_BaseMap";

        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        /// <summary>The renderer this instance was made for by <see cref="Renderer.material"/>.</summary>
        internal Renderer InstanceOwner;

        internal Material()
        {
            name = "Default-Material";
        }

        public Material(Material source)
        {
            name = source.name;
            foreach (var pair in source.colors)
            {
                colors[pair.Key] = pair.Value;
            }
            foreach (var pair in source.textures)
            {
                textures[pair.Key] = pair.Value;
            }
            foreach (var pair in source.offsets)
            {
                offsets[pair.Key] = pair.Value;
            }
        }

        public Color color
        {
            get { return GetColor(MainColorProperty); }
            set { SetColor(MainColorProperty, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureProperty); }
            set { SetTexture(MainTextureProperty, value); }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        /// <summary>The color set under <paramref name="name"/>; white when never set.</summary>
        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : Color.white;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets[name] = value;
        }

    }
}
