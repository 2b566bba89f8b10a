// Stand-in for the engine's rendering components: renderers with their materials and world
// bounds, sprites, particles, the old GUIText and gizmos. Nothing is drawn; the values are kept.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            renderQueue = source.renderQueue;
            name = source.name;
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        public int renderQueue { get; set; } = 2000;

        private readonly System.Collections.Generic.Dictionary<string, Texture> _textures = new System.Collections.Generic.Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value) { _textures[name] = value; }

    }

    public class Renderer : Component
    {
        [NonSerialized] private Material[] _materials;
        [NonSerialized] private bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public bool isVisible { get { return _enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return _materials ?? (_materials = new[] { new Material((Shader)null) { name = "Default-Material" } }); }
            set { _materials = value; }
        }

        /// <summary>This renderer's own copy of its first material.</summary>
        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                var shared = sharedMaterials;
                for (int i = 0; i < shared.Length; i++)
                    if (shared[i] != null && !shared[i].name.EndsWith(" (Instance)"))
                        shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                return shared;
            }
            set { sharedMaterials = value; }
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public int sortingOrder { get; set; }

        /// <summary>A unit box around the object, scaled with it.</summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

    }

    public class ParticleSystem : Component
    {
        [NonSerialized] private float _stopAt = -1f;

        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system) { _system = system; }

            public float radius { get { return _system.shapeRadius; } set { _system.shapeRadius = value; } }
        }

        public float shapeRadius = 1f;

        [Obsolete("startLifetime property is deprecated. Use main.startLifetime or main.startLifetimeMultiplier instead.")]
        public float startLifetime { get; set; } = 5f;

        public float duration { get; set; } = 5f;

        public bool loop { get; set; } = true;

        public ShapeModule shape { get { return new ShapeModule(this); } }

        /// <summary>Playing for its duration (and its particles' lifetime) unless it loops.</summary>
        public bool isPlaying { get { return _stopAt >= 0f && (loop || Engine.Time < _stopAt); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren) { _stopAt = Engine.Time + duration + startLifetime; }

        public void Stop() { _stopAt = -1f; }

        public void Stop(bool withChildren) { Stop(); }

        public void Clear() { }

    }

    [Obsolete("GUIText has been removed. Use UI.Text instead.")]
    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";

        public Material material { get; set; } = new Material((Shader)null);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius) { }

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
