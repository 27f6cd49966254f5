// Stand-in for UnityEngine's renderers, materials, shaders, textures, sprites, render settings and gizmos (headless: state is kept, nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The width, height and depth are ignored here, while Unity's RenderTexture keeps them as
        /// its width, height and depth.
        /// </summary>
        public RenderTexture(int _width, int _height, int _depth)
        {
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }
    }

    /// <summary>A shader known by name; every name is found, as no shader is compiled here.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        private Shader()
        {
        }

        /// <summary>
        /// Unity's Shader.Find gives null for a shader it doesn't have, while here each new name
        /// creates and caches a shader.
        /// </summary>
        public static Shader Find(string _name)
        {
            if (!shaders.TryGetValue(_name, out Shader s))
            {
                s = new Shader();
                s.name = _name;
                shaders[_name] = s;
            }
            return s;
        }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string _name)
        {
            if (!ids.TryGetValue(_name, out int id))
            {
                id = ids.Count + 1;
                ids[_name] = id;
            }
            return id;
        }
    }

    /// <summary>A material's settings: shader, float properties, keywords and texture offsets.</summary>
    public class Material : Object
    {
        [SerializeField] private Shader shaderRef;
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        /// <summary>
        /// Unity's Material has a public constructor that takes a Shader, while this stub offers
        /// only the copy constructor below.
        /// </summary>
        private Material()
        {
        }

        /// <summary>A copy of the source's shader and properties.</summary>
        public Material(Material _source)
        {
            name = _source.name;
            shaderRef = _source.shaderRef;
            floats = new Dictionary<int, float>(_source.floats);
            keywords = new HashSet<string>(_source.keywords);
            offsets = new Dictionary<string, Vector2>(_source.offsets);
        }

        public Shader shader { get { return shaderRef; } set { shaderRef = value; } }

        public Vector2 mainTextureOffset
        {
            get { return offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; }
            set { offsets["_MainTex"] = value; }
        }

        /// <summary>
        /// Only the int-id overload exists here, while Unity also has one that takes the property
        /// name as a string.
        /// </summary>
        public void SetFloat(int _nameID, float _value)
        {
            floats[_nameID] = _value;
        }

        public void SetTextureOffset(string _name, Vector2 _offset)
        {
            offsets[_name] = _offset;
        }

        public void EnableKeyword(string _keyword)
        {
            keywords.Add(_keyword);
        }

        public void DisableKeyword(string _keyword)
        {
            keywords.Remove(_keyword);
        }
    }

    /// <summary>Holds a shared material; reading material gives this renderer its own copy once, as in the engine.</summary>
    public class Renderer : Component
    {
        [SerializeField] private Material shared;
        private bool ownCopy;

        public Material sharedMaterial { get { return shared; } set { shared = value; ownCopy = false; } }

        public Material material
        {
            get
            {
                if (!ownCopy && shared != null)
                {
                    shared = new Material(shared);
                    ownCopy = true;
                }
                return shared;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private float startWidth = 1f;
        private float endWidth = 1f;
        private Color startColor = Color.white;
        private Color endColor = Color.white;

        /// <summary>
        /// The widths and colors are stored but nothing here reads them back, while Unity's
        /// LineRenderer also has startWidth, endWidth, startColor and endColor properties.
        /// </summary>
        public void SetWidth(float _start, float _end)
        {
            startWidth = _start;
            endWidth = _end;
        }

        public void SetColors(Color _start, Color _end)
        {
            startColor = _start;
            endColor = _end;
        }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] private float trailTime = 5f;

        public float time { get { return trailTime; } set { trailTime = value; } }
    }

    /// <summary>
    /// Unity's FogMode also has Exponential = 2, which this stub leaves out.
    /// </summary>
    public enum FogMode
    {
        Linear = 1,
        ExponentialSquared = 3
    }

    /// <summary>The scene's lighting and fog settings (kept, not rendered).</summary>
    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    /// <summary>Editor drawing aids; nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 _from, Vector3 _to)
        {
        }
    }

    /// <summary>Alpha and input flags of a UI group.</summary>
    public sealed class CanvasGroup : Component
    {
        [SerializeField] private float groupAlpha = 1f;
        [SerializeField] private bool interactableFlag = true;
        [SerializeField] private bool blocksRaycastsFlag = true;

        public float alpha { get { return groupAlpha; } set { groupAlpha = System.Math.Clamp(value, 0f, 1f); } }

        public bool interactable { get { return interactableFlag; } set { interactableFlag = value; } }

        public bool blocksRaycasts { get { return blocksRaycastsFlag; } set { blocksRaycastsFlag = value; } }
    }
}
