// Stand-in for the Unity engine: shaders, materials and the scene parts that hold them
// (renderers, colliders, lights, particle systems). Not a renderer: values are only kept.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

        internal Shader(string name)
        {
            this.name = name;
        }

        /// <summary>The one live shader of that name.</summary>
        public static Shader Find(string name)
        {
            // A shader is made for any name; Unity's Shader.Find returns null for a shader it
            // cannot find.
            if (!Loaded.TryGetValue(name, out var shader) || shader == null)
                Loaded[name] = shader = new Shader(name);
            return shader;
        }
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors;
        readonly Dictionary<string, float> _floats;
        readonly Dictionary<string, int> _ints;
        readonly Dictionary<string, Texture> _textures;
        readonly HashSet<string> _keywords;
        readonly Dictionary<string, string> _tags;

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            _colors = new Dictionary<string, Color>();
            _floats = new Dictionary<string, float>();
            _ints = new Dictionary<string, int>();
            _textures = new Dictionary<string, Texture>();
            _keywords = new HashSet<string>();
            _tags = new Dictionary<string, string>();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _ints = new Dictionary<string, int>(source._ints);
            _textures = new Dictionary<string, Texture>(source._textures);
            _keywords = new HashSet<string>(source._keywords);
            _tags = new Dictionary<string, string>(source._tags);
        }

        public void SetColor(string property, Color value) => _colors[property] = value;
        public Color GetColor(string property) => _colors.TryGetValue(property, out var c) ? c : default;
        public void SetFloat(string property, float value) => _floats[property] = value;
        public float GetFloat(string property) => _floats.TryGetValue(property, out var f) ? f : 0f;
        public void SetInt(string property, int value) => _ints[property] = value;
        public void SetTexture(string property, Texture value) => _textures[property] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public void SetOverrideTag(string tag, string value) => _tags[tag] = value;
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public void SetFloat(string property, float value) => _floats[property] = value;
        public void SetColor(string property, Color value) => _colors[property] = value;
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        /// <summary>A copy of the renderer's array, as in Unity.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                var copy = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
                copy[0] = value;
                _materials = copy;
            }
        }

        MaterialPropertyBlock _block;

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block = properties;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        MinMaxGradient _startColor = new MinMaxGradient(Color.white, Color.white);

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true)
        {
            // Nothing here ever sets isPlaying back to false; in Unity it turns false when
            // playback is stopped or a non-looping system finishes.
            isPlaying = true;
            if (!withChildren) return;
            foreach (var child in GetComponentsInChildren<ParticleSystem>(true))
                child.isPlaying = true;
        }

        public struct MainModule
        {
            readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }
        }
    }
}
