// Stand-in for the Unity engine: renderers and materials, which hold their state and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material sharedMaterial;

        /// <summary>As in Unity, reading material gives this renderer its own copy of the shared one.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial == null) sharedMaterial = new Material((Shader)null);
                else if (!ownMaterial) sharedMaterial = new Material(sharedMaterial);
                ownMaterial = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }

        [System.NonSerialized] bool ownMaterial;

    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;

    }

    public class ParticleSystemRenderer : Renderer { }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        [System.NonSerialized] readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }

        public void SetColor(string propertyName, Color value) { if (propertyName == "_Color") color = value; properties[propertyName] = value; }

    }
}
