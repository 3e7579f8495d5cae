// Stand-in for UnityEngine (the Unity engine): rendering data holders that draw nothing. Camera,
// Shader, Material, MaterialPropertyBlock, textures, Sprite, Mesh, renderers, LineRenderer,
// TrailRenderer, Light, Gradient, AnimationCurve, Graphics, ImageConversion, LODGroup,
// UnityEngine.Rendering enums. They store what is set and return it when read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public partial class Camera : Behaviour
    {
        private static readonly List<Camera> s_cameras = new();

        public Camera() { s_cameras.Add(this); }

        private static IEnumerable<Camera> Ativas() { s_cameras.RemoveAll(c => c.m_destruido); return s_cameras.Where(c => c.gameObject != null && c.isActiveAndEnabled); }
        public static Camera main => Ativas().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Ativas().ToArray();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new(0f, 0f, 1f, 1f);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        /// <summary>
        /// The pixel size here ignores rect and always uses the whole target texture or screen,
        /// whereas Unity scales it by the camera's viewport rect.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>Copies the other camera's settings and its transform's placement.</summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographicSize = other.orthographicSize; orthographic = other.orthographic; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture; rect = other.rect; allowHDR = other.allowHDR; allowMSAA = other.allowMSAA;
            useOcclusionCulling = other.useOcclusionCulling; renderingPath = other.renderingPath; depthTextureMode = other.depthTextureMode;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = transform.InverseTransformPoint(position);
            if (orthographic)
                return new Vector3(pixelWidth / 2f + l.x / orthographicSize * pixelHeight / 2f, pixelHeight / 2f + l.y / orthographicSize * pixelHeight / 2f, l.z);
            float f = pixelHeight / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float z = Mathf.Abs(l.z) < 1E-6f ? 1E-6f : l.z;
            return new Vector3(pixelWidth / 2f + l.x * f / z, pixelHeight / 2f + l.y * f / z, l.z);
        }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_porNome = new();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any non-empty name produces a shader in this stub, so Find never reports a missing
            // shader, unlike Unity, which returns null when no shader with that name exists.
            if (!s_porNome.TryGetValue(name, out Shader s) || !Vivo(s)) s_porNome[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        [NonSerialized] internal Dictionary<string, object> m_props = new();
        private HashSet<string> m_palavras = new();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_props = new Dictionary<string, object>(source.m_props);
            m_palavras = new HashSet<string>(source.m_palavras);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        private T Ler<T>(string n, T padrao) => m_props.TryGetValue(n, out object v) && v is T t ? t : padrao;
        /// <summary>
        /// The answer here depends on the shader only being non-null: four fixed names always
        /// count, and other names count only once set. Unity instead checks the properties the
        /// shader actually declares.
        /// </summary>
        public bool HasProperty(string name) => m_props.ContainsKey(name) || (shader != null && name is "_Color" or "_MainTex" or "_EmissionColor" or "_TintColor");
        public void SetColor(string name, Color value) => m_props[name] = value;
        public Color GetColor(string name) => Ler(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
        public void SetFloat(string name, float value) => m_props[name] = value;
        public float GetFloat(string name) => Ler(name, 0f);
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public Texture GetTexture(string name) => Ler<Texture>(name, null);
    }

    public sealed partial class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_props = new();
        public void SetColor(string name, Color value) => m_props[name] = value;
        internal MaterialPropertyBlock Copia()
        {
            MaterialPropertyBlock b = new();
            foreach (var p in m_props) b.m_props[p.Key] = p.Value;
            return b;
        }
        internal void CopiarDe(MaterialPropertyBlock o)
        {
            m_props.Clear();
            if (o != null) foreach (var p in o.m_props) m_props[p.Key] = p.Value;
        }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        private Color32[] m_pixels = Array.Empty<Color32>();

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Redimensionar(width, height);
        }

        public TextureFormat format { get; private set; }

        private void Redimensionar(int w, int h)
        {
            base.width = Math.Max(0, w);
            base.height = Math.Max(0, h);
            m_pixels = new Color32[base.width * base.height];
        }

        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_pixels.Length); i++) m_pixels[i] = colors[i]; }
        public Color[] GetPixels() => m_pixels.Select(c => (Color)c).ToArray();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_pixels.Length); i++) m_pixels[i] = colors[i]; }
        /// <summary>
        /// Apply does nothing in this stub, while Unity uploads the pixel data to the GPU here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// ReadPixels is empty, so the texture keeps its current pixels. Unity copies them from the
        /// active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        internal bool Carregar(byte[] data)
        {
            // Reads the size from a PNG or JPEG header; the pixels stay blank (nothing is drawn).
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                Redimensionar(w, h);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte m = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        Redimensionar((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public static partial class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Carregar(data);
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// A new texture is made on every call and ReleaseTemporary ignores its argument. Unity
        /// pools temporary render textures and reuses them after release.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static partial class Graphics
    {
        /// <summary>
        /// Nothing is copied or drawn here, unlike Unity, which renders the source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => new() { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
    }

    public sealed partial class Mesh : Object
    {
        private Vector3[] m_vertices = Array.Empty<Vector3>();
        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Color[] colors { get => colors32.Select(c => (Color)c).ToArray(); set => colors32 = (value ?? Array.Empty<Color>()).Select(c => (Color32)c).ToArray(); }
        public Color32[] colors32 { get; set; } = Array.Empty<Color32>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Bounds bounds { get; set; }
        public int subMeshCount { get; set; } = 1;

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// The submesh argument is ignored, and the list replaces the one triangles array. Unity
        /// sets the indices of the given submesh only.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            Bounds b = new(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class Renderer : Component
    {
        private Material[] m_materiais = Array.Empty<Material>();
        private bool m_instanciados;
        private MaterialPropertyBlock m_bloco;
        private bool m_enabled = true;

        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Vector3 c = transform.position;
                if (f != null && f.sharedMesh != null)
                {
                    Bounds l = f.sharedMesh.bounds;
                    // Only the center goes through the full transform. The size is scaled per axis
                    // by lossyScale and never grows for rotation, whereas Unity returns a
                    // world-space box that encloses the rotated mesh bounds.
                    return new Bounds(transform.TransformPoint(l.center), Vector3.Scale(l.size, transform.lossyScale));
                }
                return new Bounds(c, Vector3.zero);
            }
        }
        public Bounds localBounds { get; set; }

        public Material sharedMaterial
        {
            get => m_materiais.Length > 0 ? m_materiais[0] : null;
            set { if (m_materiais.Length == 0) m_materiais = new Material[1]; else m_materiais = (Material[])m_materiais.Clone(); m_materiais[0] = value; m_instanciados = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_materiais.Clone();
            set { m_materiais = (Material[])(value ?? Array.Empty<Material>()).Clone(); m_instanciados = false; }
        }
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopiarDe(m_bloco);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_bloco = properties?.Copia();
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] m_pontos = new Vector3[2];

        public int positionCount
        {
            get => m_pontos.Length;
            set { Vector3[] n = new Vector3[Math.Max(0, value)]; Array.Copy(m_pontos, n, Math.Min(n.Length, m_pontos.Length)); m_pontos = n; }
        }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get => widthCurve.Evaluate(0f) * widthMultiplier; set => widthCurve = new AnimationCurve(new Keyframe(0f, value), new Keyframe(1f, endWidth)) { }; }
        public float endWidth { get => widthCurve.Evaluate(1f) * widthMultiplier; set { float s = widthCurve.Evaluate(0f); widthCurve = new AnimationCurve(new Keyframe(0f, s), new Keyframe(1f, value)); } }
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public Color startColor { get => colorGradient.Evaluate(0f); set => colorGradient = Gradient.DeDuas(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => colorGradient = Gradient.DeDuas(startColor, value); }
        public Gradient colorGradient { get; set; } = Gradient.DeDuas(Color.white, Color.white);
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }

        public void SetPosition(int index, Vector3 position) => m_pontos[index] = position;
    }

    public partial class TrailRenderer : Renderer
    {
        private readonly List<Vector3> m_pontos = new();

        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public Color startColor { get => colorGradient.Evaluate(0f); set => colorGradient = Gradient.DeDuas(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => colorGradient = Gradient.DeDuas(startColor, value); }
        public Gradient colorGradient { get; set; } = Gradient.DeDuas(Color.white, Color.white);
        public int numCapVertices { get; set; }
        /// <summary>
        /// No points are ever recorded, so this stays 0 even while emitting, unlike Unity, where
        /// the trail gains points as the object moves.
        /// </summary>
        public int positionCount => m_pontos.Count;
        public void Clear() => m_pontos.Clear();
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public enum GradientMode { Blend = 0, Fixed = 1, PerceptualBlend = 2 }

    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public partial class Gradient : IEquatable<Gradient>
    {
        private GradientColorKey[] m_cores = { new(Color.white, 0f), new(Color.white, 1f) };
        private GradientAlphaKey[] m_alfas = { new(1f, 0f), new(1f, 1f) };

        public Gradient() { }

        internal static Gradient DeDuas(Color a, Color b)
        {
            Gradient g = new();
            g.SetKeys(new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) }, new[] { new GradientAlphaKey(a.a, 0f), new GradientAlphaKey(b.a, 1f) });
            return g;
        }

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_cores.Clone(); set => m_cores = Ordenar(value); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_alfas.Clone(); set => m_alfas = Ordenar(value); }
        public GradientMode mode { get; set; }

        private static GradientColorKey[] Ordenar(GradientColorKey[] k) => (k ?? Array.Empty<GradientColorKey>()).OrderBy(x => x.time).ToArray();
        private static GradientAlphaKey[] Ordenar(GradientAlphaKey[] k) => (k ?? Array.Empty<GradientAlphaKey>()).OrderBy(x => x.time).ToArray();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_cores = Ordenar(colorKeys);
            m_alfas = Ordenar(alphaKeys);
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_cores.Length > 0)
            {
                var (i, t) = Trecho(m_cores.Length, k => m_cores[k].time, time);
                c = Color.Lerp(m_cores[i].color, m_cores[Math.Min(i + 1, m_cores.Length - 1)].color, t);
            }
            if (m_alfas.Length > 0)
            {
                var (i, t) = Trecho(m_alfas.Length, k => m_alfas[k].time, time);
                c.a = Mathf.Lerp(m_alfas[i].alpha, m_alfas[Math.Min(i + 1, m_alfas.Length - 1)].alpha, t);
            }
            else c.a = 1f;
            return c;
        }

        // The key i where time lies between key i and i + 1, and how far along (Fixed jumps to
        // the later key); before the first key t is 0, after the last the last key counts alone.
        private (int i, float t) Trecho(int quantos, Func<int, float> tempo, float time)
        {
            if (time >= tempo(quantos - 1)) return (quantos - 1, 0f);
            for (int i = 0; i < quantos - 1; i++)
                if (time >= tempo(i) && time <= tempo(i + 1))
                {
                    float d = tempo(i + 1) - tempo(i);
                    return (i, mode == GradientMode.Fixed ? 1f : d > 0f ? (time - tempo(i)) / d : 0f);
                }
            return (0, 0f);
        }

        public bool Equals(Gradient other) => other is not null && m_cores.SequenceEqual(other.m_cores) && m_alfas.SequenceEqual(other.m_alfas) && mode == other.mode;
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(m_cores.Length, m_alfas.Length, mode);
    }

    public partial struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this() { this.time = time; this.value = value; }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this() { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public partial class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> m_chaves = new();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_chaves = (keys ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToList(); }

        public float Evaluate(float time)
        {
            if (m_chaves.Count == 0) return 0f;
            if (m_chaves.Count == 1 || time <= m_chaves[0].time) return m_chaves[0].value;
            if (time >= m_chaves[^1].time) return m_chaves[^1].value;
            for (int i = 0; i < m_chaves.Count - 1; i++)
            {
                Keyframe a = m_chaves[i], b = m_chaves[i + 1];
                if (time < a.time || time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                // Cubic Hermite between the keys with their tangents.
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return m_chaves[^1].value;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tg = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tg), new Keyframe(timeEnd, valueEnd, tg, 0f));
        }

        public bool Equals(AnimationCurve other) => other is not null && m_chaves.SequenceEqual(other.m_chaves);
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_chaves.Count;
    }

    public partial struct LOD
    {
        public Renderer[] renderers;
    }

    public partial class LODGroup : Component
    {
        private LOD[] m_lods = Array.Empty<LOD>();
        /// <summary>
        /// No member fills m_lods, so this always returns an empty array, whereas Unity returns the
        /// LODs set on the group.
        /// </summary>
        public LOD[] GetLODs() => (LOD[])m_lods.Clone();
    }
}

namespace UnityEngine.Rendering
{
}
