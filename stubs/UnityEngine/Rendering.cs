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
        public Material(Shader shader) { }

        public Material(Material source)
        {
            color = source.color;
            renderQueue = source.renderQueue;
            name = source.name;
        }

        public Color color { get; set; } = Color.white;

        public int renderQueue { get; set; } = 2000;

        public void SetTexture(string name, Texture value) { }
    }

    public class Renderer : Component
    {
        [NonSerialized] private Material[] _materials;
        [NonSerialized] private bool _ownCopies;
        [NonSerialized] private bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        /// <summary>This renderer's own copy of its first material.</summary>
        public Material material
        {
            get { return materials[0]; }
            set
            {
                _materials = new[] { value };
                _ownCopies = false;
            }
        }

        /// <summary>This renderer's own copies of its materials, made on the first read after they are set.</summary>
        public Material[] materials
        {
            get
            {
                if (_materials == null)
                {
                    _materials = new[] { new Material((Shader)null) };
                    _ownCopies = true;
                }
                if (!_ownCopies)
                {
                    for (int i = 0; i < _materials.Length; i++)
                        if (_materials[i] != null) _materials[i] = new Material(_materials[i]);
                    _ownCopies = true;
                }
                return _materials;
            }
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        /// <summary>A unit box around the object, scaled with it.</summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>Nothing is emitted; the values the scripts read are fixed.</summary>
    public class ParticleSystem : Component
    {
        public struct ShapeModule
        {
            public float radius { get { return 1f; } }
        }

        public float startLifetime { get { return 5f; } }

        public ShapeModule shape { get { return new ShapeModule(); } }

        public void Play() { }
    }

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
