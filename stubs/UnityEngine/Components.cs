// Stand-in for the Unity engine's components and assets (UnityEngine): rendering, sound, particles and animation only
// hold their values (no renderer here); colliders and Physics do real ray, box and sphere tests against MeshColliders
// (their triangles), BoxColliders, CapsuleColliders and SphereColliders. Written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Find always gives a new shader carrying the requested name, even for a name no shader
        /// has; Unity's Shader.Find gives null when it finds no shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        public Material() { }
        /// <summary>
        /// The copy takes only name, colour, main texture and shader, so mainTextureOffset and the
        /// offsets set by name start empty, while Unity's copy constructor copies every property.
        /// </summary>
        public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; shader = source.shader; }
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public void SetTextureOffset(string name, Vector2 offset) => _offsets[name] = offset;
        public Vector2 GetTextureOffset(string name) => _offsets.TryGetValue(name, out var o) ? o : Vector2.zero;
        /// <summary>
        /// Only "_Color" is kept here (as color), and SetFloat keeps nothing, so values set under
        /// other names are dropped; Unity stores each named property of the material.
        /// </summary>
        public void SetColor(string name, Color c) { if (name == "_Color") color = c; }
        public void SetFloat(string name, float v) { }
    }

    public enum TextureFormat { RGBA32, RGB24, ARGB32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A picture held as pixels.</summary>
    public class Texture2D : Texture
    {
        Color[] _pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; _pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge pixel; Unity clamps or
        /// repeats them according to wrapMode, which this stub ignores.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] c) => _pixels = (Color[])c.Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>The pixels as bytes (r, g, b, a per pixel after a width/height header); no real PNG encoder here.</summary>
        public byte[] EncodeToPNG()
        {
            var bytes = new List<byte>(BitConverter.GetBytes(width).Concat(BitConverter.GetBytes(height)));
            foreach (var c in _pixels) bytes.AddRange(new[] { (byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255) });
            return bytes.ToArray();
        }
        /// <summary>Reads back what EncodeToPNG wrote.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8) return false;
            width = BitConverter.ToInt32(data, 0);
            height = BitConverter.ToInt32(data, 4);
            _pixels = new Color[width * height];
            for (int i = 0; i < _pixels.Length && 8 + i * 4 + 3 < data.Length; i++)
                _pixels[i] = new Color(data[8 + i * 4] / 255f, data[9 + i * 4] / 255f, data[10 + i * 4] / 255f, data[11 + i * 4] / 255f);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    /// <summary>Triangles with vertices, uvs and colours; bounds follow the vertices.</summary>
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Bounds? _bounds;
        public Vector3[] vertices { get => _vertices; set { _vertices = value ?? new Vector3[0]; _bounds = null; } }
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; }
        public Color[] colors { get; set; } = new Color[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public int vertexCount => _vertices.Length;
        public Bounds bounds
        {
            get
            {
                if (_bounds == null)
                {
                    if (_vertices.Length == 0) _bounds = new Bounds(Vector3.zero, Vector3.zero);
                    else
                    {
                        Vector3 min = _vertices[0], max = _vertices[0];
                        foreach (var v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
                        _bounds = new Bounds((min + max) * 0.5f, max - min);
                    }
                }
                return _bounds.Value;
            }
        }
        /// <summary>
        /// Clear leaves tangents and uv2 as they were, while Unity's Mesh.Clear drops all vertex
        /// data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; normals = new Vector3[0]; }
        public void RecalculateBounds() => _bounds = null;
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                var f = Vector3.Cross(_vertices[triangles[i + 1]] - _vertices[triangles[i]], _vertices[triangles[i + 2]] - _vertices[triangles[i]]);
                n[triangles[i]] += f; n[triangles[i + 1]] += f; n[triangles[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        public void Optimize() { }
        public void MarkDynamic() { }
        protected internal override Object CloneAsset()
        {
            var m = (Mesh)base.CloneAsset();
            m.vertices = (Vector3[])_vertices.Clone();
            m.triangles = (int[])triangles.Clone();
            return m;
        }
    }

    /// <summary>Its mesh is made its own (a copy of the shared one, or new) on first use, as each renderer draws its own.</summary>
    public class MeshFilter : Component
    {
        Mesh _mesh;
        [NonSerialized] bool _ownsMesh;
        public Mesh mesh
        {
            get
            {
                if (!_ownsMesh) { _mesh = _mesh == null ? new Mesh() : (Mesh)_mesh.CloneAsset(); _ownsMesh = true; }
                return _mesh;
            }
            set { _mesh = value; _ownsMesh = true; }
        }
        public Mesh sharedMesh { get => _mesh; set { _mesh = value; _ownsMesh = false; } }
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>The renderer's material; a default one when none was set.</summary>
        public Material material { get => _materials.FirstOrDefault() ?? (material = new Material()); set => _materials = new[] { value }; }
        /// <summary>
        /// sharedMaterial is the very same object as material, with no copy made; in Unity, reading
        /// material gives the renderer its own copy of the shared material.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => _materials; set => _materials = value ?? new Material[0]; }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public bool receiveShadows { get; set; }
        /// <summary>
        /// bounds is always a 1×1×1 box at the transform's position, whatever the mesh; Unity's
        /// Renderer.bounds encloses the rendered mesh in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        readonly Dictionary<int, Vector3> _points = new Dictionary<int, Vector3>();
        public int positionCount { get; set; } = 2;
        public void SetPosition(int i, Vector3 p) => _points[i] = p;
        public Vector3 GetPosition(int i) => _points.TryGetValue(i, out var p) ? p : Vector3.zero;
        public Color startColor { get; set; }
        public Color endColor { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Engine.Live.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float fieldOfView { get; set; } = 60;
        public float farClipPlane { get; set; } = 1000;
        public Color backgroundColor { get; set; }

        /// <summary>The ray from the camera through a screen point.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (p.x / pixelWidth * 2 - 1) * t * pixelWidth / pixelHeight, y = (p.y / pixelHeight * 2 - 1) * t;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
    }

    public enum LightType { Directional, Point, Spot }
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10;
        public LightType type { get; set; }
    }
    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1;
        public Color color { get; set; } = Color.white;
    }
    public class Skybox : Behaviour { public Material material { get; set; } }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1;
    }

    /// <summary>Holds what it was told to play; nothing is heard.</summary>
    public class AudioSource : Behaviour
    {
        bool _playing;
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool playOnAwake { get; set; }
        public bool isPlaying => _playing;
        /// <summary>Every clip played, in order, for whoever listens (the host's show).</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();
        /// <summary>
        /// isPlaying stays true after Play until Stop or Pause, however long the clip; in Unity it
        /// turns false when a clip that does not loop has ended.
        /// </summary>
        public void Play() { _playing = clip != null; if (clip != null) Played.Add(clip); }
        public void Stop() => _playing = false;
        public void Pause() => _playing = false;
        public void PlayOneShot(AudioClip c) { if (c != null) Played.Add(c); }
        public void PlayOneShot(AudioClip c, float volume) => PlayOneShot(c);
    }

    /// <summary>Holds its settings and whether it plays; no particles are drawn.</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem s) { _system = s; }
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
            public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value; }
            public bool loop { get => _system._loop; set => _system._loop = value; }
        }
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color c) { color = c; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float c) { constant = c; }
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
        }
        internal MinMaxGradient _startColor;
        internal MinMaxCurve _startLifetime;
        internal bool _loop;
        public MainModule main => new MainModule(this);
        public bool isPlaying { get; private set; }
        public Color startColor { get => _startColor.color; set => _startColor = value; }
        public float startLifetime { get => _startLifetime.constant; set => _startLifetime = value; }
        public bool loop { get => _loop; set => _loop = value; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }
        public void Emit(int count) { }
    }

    /// <summary>Keeps its parameters; the host's prefab data can say which bool sends which animation event.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        /// <summary>Animation events of the art: when a bool is set to a value, a method of the object's scripts is called.</summary>
        public List<(string parameter, bool value, string method)> Events = new List<(string, bool, string)>();
        public void SetBool(string name, bool value)
        {
            _parameters[name] = value;
            foreach (var e in Events.Where(e => e.parameter == name && e.value == value).ToList())
                foreach (var b in gameObject.GetComponents<MonoBehaviour>()) Engine.Call(b, e.method);
        }
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && (bool)v;
        public void SetTrigger(string name) => _parameters[name] = true;
        public void ResetTrigger(string name) => _parameters.Remove(name);
        public void SetInteger(string name, int v) => _parameters[name] = v;
        public int GetInteger(string name) => _parameters.TryGetValue(name, out var v) ? (int)v : 0;
        public void SetFloat(string name, float v) => _parameters[name] = v;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out var v) ? (float)v : 0;
        /// <summary>The state last played.</summary>
        public string State { get; private set; }
        public void Play(string state) => State = state;
        public void Play(string state, int layer, float normalizedTime) => State = state;
        public float speed { get; set; } = 1;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        /// <summary>
        /// velocity and useGravity are only held: nothing moves the object, while Unity's physics
        /// moves a non-kinematic body by its velocity and by gravity.
        /// </summary>
        public Vector3 velocity { get; set; }
    }
}
