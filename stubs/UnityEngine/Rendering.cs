// Stand-in for Unity's engine: materials, textures, meshes, renderers and cameras. Nothing is drawn;
// each holds what is set on it, and the camera's projection is real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here. Unity's Shader.Find returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }
        internal override Object CloneAsset() { return new Material(this); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// This is true only for properties set on this material. Unity answers from the properties
        /// its shader declares.
        /// </summary>
        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        T Get<T>(string name) { return properties.TryGetValue(name, out object v) && v is T t ? t : default(T); }
        public Color GetColor(string name) { return properties.ContainsKey(name) ? Get<Color>(name) : Color.white; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { properties[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get<Vector2>(name + "_ST.offset"); }
        public void SetTextureScale(string name, Vector2 value) { properties[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) { return Get<Vector2>(name + "_ST.scale"); }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        void Resize(int w, int h) { width = w; height = h; }
        public void Apply() { }
        // The size comes from the PNG or JPEG header; the pixels are not decoded (nothing is drawn).
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            Resize(w, h);
            return true;
        }
        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped here, while Unity's sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public class Font : Object { }

    public class Renderer : Component
    {
        // As in Unity: reading material(s) gives this renderer its own copy of each material that it did not copy itself,
        // however the material was assigned.
        Material[] shared = new Material[] { new Material((Shader)null) { name = "Default-Material" } };
        readonly List<Material> copies = new List<Material>();
        bool on = true;
        public bool enabled { get { return on; } set { on = value; } }
        public Material material
        {
            get { return materials.Length > 0 ? shared[0] : null; }
            set { shared[0] = value; }
        }
        public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { sharedMaterials = new[] { value }; } }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                    if (shared[i] != null && !copies.Contains(shared[i])) { shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" }; copies.Add(shared[i]); }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = (Material[])value.Clone(); }
        }
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool castShadows { get { return shadowCastingMode != Rendering.ShadowCastingMode.Off; } set { shadowCastingMode = value ? Rendering.ShadowCastingMode.On : Rendering.ShadowCastingMode.Off; } }
        public bool receiveShadows;
        // Whether any camera sees the bounds: in front of the main camera and within its view.
        public bool isVisible
        {
            get
            {
                Camera cam = Camera.main;
                if (cam == null || !enabled) return false;
                Vector3 v = cam.WorldToViewportPoint(bounds.center);
                float margin = bounds.extents.magnitude / Mathf.Max(1e-3f, v.z);
                return v.z > 0f && v.x > -margin && v.x < 1f + margin && v.y > -margin && v.y < 1f + margin;
            }
        }
        // The world bounds of the mesh, from the MeshFilter beside it.
        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Bounds local = f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                return Physics.WorldBounds(transform, local);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        /// <summary>
        /// This is the same mesh as sharedMesh. Unity's mesh getter gives the filter its own copy
        /// of a shared mesh on first read.
        /// </summary>
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These are public arrays, so changing an element changes the mesh at once. Unity's
        /// getters return copies that take effect only when assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public int vertexCount { get { return vertices.Length; } }
        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetNormals(List<Vector3> n) { normals = n.ToArray(); }
        public void SetColors(List<Color> c) { colors = c.ToArray(); }
        public void SetColors(Color[] c) { colors = (Color[])c.Clone(); }
        /// <summary>
        /// One triangle list serves every submesh, and the submesh index is ignored.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) { triangles = (int[])t.Clone(); }
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
        public int[] GetTriangles(int submesh) { return (int[])triangles.Clone(); }
        public void RecalculateTangents() { }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; bounds = new Bounds(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                Vector3 f = Vector3.Cross(b - a, c - a);
                n[triangles[i]] += f; n[triangles[i + 1]] += f; n[triangles[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        internal static Mesh Primitive(PrimitiveType type)
        {
            Mesh m = new Mesh { name = type.ToString() };
            float h = type == PrimitiveType.Plane ? 5f : 0.5f;
            float thick = type == PrimitiveType.Plane || type == PrimitiveType.Quad ? 0f : h;
            // Only two corners are stored, enough for the bounds, where Unity's primitives carry
            // full geometry. The quad here lies flat in the XZ plane, whereas Unity's stands in
            // the XY plane.
            m.vertices = new[] { new Vector3(-h, -thick, -h), new Vector3(h, thick, h) };
            m.RecalculateBounds();
            return m;
        }
    }

    public class TextMesh : Component
    {
        public string text;
        public TextAnchor anchor;
        public Color color = Color.white;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float depth;
        public bool allowHDR = true;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
        public int pixelWidth { get { return Mathf.RoundToInt(rect.width * (targetTexture != null ? targetTexture.width : Screen.width)); } }
        public int pixelHeight { get { return Mathf.RoundToInt(rect.height * (targetTexture != null ? targetTexture.height : Screen.height)); } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        // Screen point: pixels from the bottom left, z the distance along the view direction.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hx, hy;
            if (orthographic) { hy = orthographicSize; hx = hy * aspect; return new Vector3((v.x / hx + 1f) * 0.5f * pixelWidth, (v.y / hy + 1f) * 0.5f * pixelHeight, v.z); }
            hy = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
            hx = hy * aspect;
            if (Mathf.Abs(v.z) < 1e-9f) return new Vector3(0, 0, 0);
            return new Vector3((v.x / hx + 1f) * 0.5f * pixelWidth + rect.x * Screen.width, (v.y / hy + 1f) * 0.5f * pixelHeight + rect.y * Screen.height, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 s = WorldToScreenPoint(p);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }
        public Ray ScreenPointToRay(Vector3 s)
        {
            float nx = (s.x - rect.x * Screen.width) / pixelWidth * 2f - 1f, ny = (s.y - rect.y * Screen.height) / pixelHeight * 2f - 1f;
            if (orthographic)
            {
                Vector3 o = transform.position + transform.rotation * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0f);
                return new Ray(o, transform.forward);
            }
            float ty = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = transform.rotation * new Vector3(nx * ty * aspect, ny * ty, 1f);
            return new Ray(transform.position, dir);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Ray r = ScreenPointToRay(s);
            return r.origin + r.direction * (s.z / Mathf.Max(1e-6f, Vector3.Dot(r.direction, transform.forward)));
        }
        /// <summary>
        /// This does nothing here. In Unity it renders the camera's view at once.
        /// </summary>
        public void Render() { }
    }

    public class Skybox : Behaviour
    {
        public Material material;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class MovieTexture : Texture
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public float startWidth, endWidth;
        public Color startColor, endColor;
        public bool useWorldSpace = true;
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
    }

    // As a non-looping system in Unity: once played, it plays for its duration (Unity's default, 5 s), then stops.
    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float duration = 5f;
        float stopAt = -1f;
        public bool isPlaying { get { return Time.time < stopAt; } }
        public void Play() { stopAt = Time.time + duration; }
        public void Stop() { stopAt = -1f; }
    }
}
