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
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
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
        public static Camera current => main;
        public static Camera[] allCameras => Ativas().ToArray();
        public static int allCamerasCount => Ativas().Count();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new(0f, 0f, 1f, 1f);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect => new(0f, 0f, pixelWidth, pixelHeight);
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
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            if (orthographic)
                return transform.TransformPoint(new Vector3((position.x - pixelWidth / 2f) * orthographicSize * 2f / pixelHeight, (position.y - pixelHeight / 2f) * orthographicSize * 2f / pixelHeight, position.z));
            float f = pixelHeight / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return transform.TransformPoint(new Vector3((position.x - pixelWidth / 2f) * position.z / f, (position.y - pixelHeight / 2f) * position.z / f, position.z));
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origem = transform.position;
            Vector3 p = ScreenToWorldPoint(new Vector3(pos.x, pos.y, 1f));
            return new Ray(origem, p - origem);
        }
        public void Render() { }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_porNome = new();
        private static readonly Dictionary<string, int> s_ids = new();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_porNome.TryGetValue(name, out Shader s) || !Vivo(s)) s_porNome[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
        internal static string NomeDe(int id) => s_ids.FirstOrDefault(p => p.Value == id).Key ?? "#" + id;
        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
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
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public string[] shaderKeywords { get => m_palavras.ToArray(); set => m_palavras = new HashSet<string>(value ?? Array.Empty<string>()); }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public int passCount => 1;

        private T Ler<T>(string n, T padrao) => m_props.TryGetValue(n, out object v) && v is T t ? t : padrao;
        public bool HasProperty(string name) => m_props.ContainsKey(name) || (shader != null && name is "_Color" or "_MainTex" or "_EmissionColor" or "_TintColor");
        public bool HasProperty(int nameID) => HasProperty(Shader.NomeDe(nameID));
        public bool HasColor(string name) => HasProperty(name);
        public bool HasFloat(string name) => HasProperty(name);
        public bool HasTexture(string name) => HasProperty(name);
        public void SetColor(string name, Color value) => m_props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NomeDe(nameID), value);
        public Color GetColor(string name) => Ler(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
        public Color GetColor(int nameID) => GetColor(Shader.NomeDe(nameID));
        public void SetFloat(string name, float value) => m_props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NomeDe(nameID), value);
        public float GetFloat(string name) => Ler(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.NomeDe(nameID));
        public void SetInt(string name, int value) => m_props[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.NomeDe(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public int GetInteger(string name) => GetInt(name);
        public void SetVector(string name, Vector4 value) => m_props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NomeDe(nameID), value);
        public Vector4 GetVector(string name) => Ler(name, Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(Shader.NomeDe(nameID));
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NomeDe(nameID), value);
        public Texture GetTexture(string name) => Ler<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.NomeDe(nameID));
        public void SetTextureOffset(string name, Vector2 value) => m_props[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Ler(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_props[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Ler(name + "_ST_scale", Vector2.one);
        public string[] GetTexturePropertyNames() => m_props.Where(p => p.Value is Texture).Select(p => p.Key).ToArray();
        public void EnableKeyword(string keyword) => m_palavras.Add(keyword);
        public void DisableKeyword(string keyword) => m_palavras.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_palavras.Contains(keyword);
        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var p in mat.m_props) m_props[p.Key] = p.Value;
        }
        public void SetOverrideTag(string tag, string val) => m_props["tag:" + tag] = val;
        public string GetTag(string tag, bool searchFallbacks) => Ler<string>("tag:" + tag, "");
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed partial class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_props = new();
        public bool isEmpty => m_props.Count == 0;
        public void Clear() => m_props.Clear();
        private T Ler<T>(string n, T padrao) => m_props.TryGetValue(n, out object v) && v is T t ? t : padrao;
        public void SetColor(string name, Color value) => m_props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NomeDe(nameID), value);
        public Color GetColor(string name) => Ler(name, new Color(0f, 0f, 0f, 0f));
        public Color GetColor(int nameID) => GetColor(Shader.NomeDe(nameID));
        public void SetFloat(string name, float value) => m_props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NomeDe(nameID), value);
        public float GetFloat(string name) => Ler(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.NomeDe(nameID));
        public void SetVector(string name, Vector4 value) => m_props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NomeDe(nameID), value);
        public Vector4 GetVector(string name) => Ler(name, Vector4.zero);
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NomeDe(nameID), value);
        public Texture GetTexture(string name) => Ler<Texture>(name, null);
        public bool HasProperty(string name) => m_props.ContainsKey(name);
        public bool HasColor(string name) => m_props.TryGetValue(name, out object v) && v is Color;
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
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public int mipmapCount => 1;
        public Vector2 texelSize => new(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f);
    }

    public partial class Texture2D : Texture
    {
        private Color32[] m_pixels = Array.Empty<Color32>();

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Redimensionar(width, height);
        }

        public TextureFormat format { get; private set; }
        public bool isReadable => true;
        public static Texture2D whiteTexture { get; } = Preenchida(Color.white, "UnityWhite");
        public static Texture2D blackTexture { get; } = Preenchida(Color.black, "UnityBlack");
        public static Texture2D grayTexture { get; } = Preenchida(Color.gray, "UnityGrey");
        private static Texture2D Preenchida(Color c, string nome)
        {
            Texture2D t = new(4, 4) { name = nome };
            t.SetPixels32(Enumerable.Repeat((Color32)c, 16).ToArray());
            return t;
        }

        private void Redimensionar(int w, int h)
        {
            base.width = Math.Max(0, w);
            base.height = Math.Max(0, h);
            m_pixels = new Color32[base.width * base.height];
        }

        public bool Reinitialize(int width, int height) { Redimensionar(width, height); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; Redimensionar(width, height); return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        private int Indice(int x, int y)
        {
            x = wrapMode == TextureWrapMode.Repeat ? ((x % width) + width) % width : Mathf.Clamp(x, 0, width - 1);
            y = wrapMode == TextureWrapMode.Repeat ? ((y % height) + height) % height : Mathf.Clamp(y, 0, height - 1);
            return y * width + x;
        }
        public void SetPixel(int x, int y, Color color) { if (width > 0 && height > 0) m_pixels[Indice(x, y)] = color; }
        public Color GetPixel(int x, int y) => width > 0 && height > 0 ? m_pixels[Indice(x, y)] : Color.clear;
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height));
        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_pixels.Length); i++) m_pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color[] GetPixels() => m_pixels.Select(c => (Color)c).ToArray();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_pixels.Length); i++) m_pixels[i] = colors[i]; }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public byte[] GetRawTextureData() => m_pixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < m_pixels.Length && i * 4 + 3 < data.Length; i++)
                m_pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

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
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.Carregar(data);
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            // A minimal header that LoadImage reads back (size only).
            byte[] b = new byte[33];
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
            Array.Copy(sig, b, sig.Length);
            b[16] = (byte)(tex.width >> 24); b[17] = (byte)(tex.width >> 16); b[18] = (byte)(tex.width >> 8); b[19] = (byte)tex.width;
            b[20] = (byte)(tex.height >> 24); b[21] = (byte)(tex.height >> 16); b[22] = (byte)(tex.height >> 8); b[23] = (byte)tex.height;
            return b;
        }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public static RenderTexture active { get; set; }
        public bool IsCreated() => m_criada;
        private bool m_criada;
        public bool Create() { m_criada = true; return true; }
        public void Release() => m_criada = false;
        public void DiscardContents() { }
        public static RenderTexture GetTemporary(int width, int height) => new(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void CopyTexture(Texture src, Texture dst) { }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public bool packed => false;
        public Vector2[] uv => new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => new() { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
            => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border);
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed partial class Mesh : Object
    {
        private Vector3[] m_vertices = Array.Empty<Vector3>();
        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector4[] tangents { get; set; } = Array.Empty<Vector4>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Vector2[] uv2 { get; set; } = Array.Empty<Vector2>();
        public Color[] colors { get => colors32.Select(c => (Color)c).ToArray(); set => colors32 = (value ?? Array.Empty<Color>()).Select(c => (Color32)c).ToArray(); }
        public Color32[] colors32 { get; set; } = Array.Empty<Color32>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Bounds bounds { get; set; }
        public int vertexCount => m_vertices.Length;
        public int subMeshCount { get; set; } = 1;
        public bool isReadable => true;
        public Rendering.IndexFormat indexFormat { get; set; }

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_vertices = Array.Empty<Vector3>();
            normals = Array.Empty<Vector3>();
            tangents = Array.Empty<Vector4>();
            uv = Array.Empty<Vector2>();
            uv2 = Array.Empty<Vector2>();
            colors32 = Array.Empty<Color32>();
            triangles = Array.Empty<int>();
            bounds = default;
        }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_vertices); }
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(Color32[] inColors) => colors32 = inColors;
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; else uv2 = uvs; }
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVs(channel, uvs.Select(v => (Vector2)v).ToList());
        public void SetTriangles(int[] triangles, int submesh) => this.triangles = triangles;
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => this.triangles = triangles;
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => this.triangles = triangles.ToArray();
        public int[] GetTriangles(int submesh) => triangles;
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => triangles = indices;
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => triangles = indices.ToArray();
        public int[] GetIndices(int submesh) => triangles;
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            Bounds b = new(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals() => normals = Enumerable.Repeat(Vector3.up, m_vertices.Length).ToArray();
        public void RecalculateTangents() => tangents = Enumerable.Repeat(new Vector4(1f, 0f, 0f, 1f), m_vertices.Length).ToArray();
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }
    }

    public sealed partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !m_propria) { sharedMesh = (Mesh)Instantiate(sharedMesh); m_propria = true; }
                else if (sharedMesh == null) { sharedMesh = new Mesh(); m_propria = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; m_propria = true; }
        }
        private bool m_propria;
    }

    public partial class Renderer : Component
    {
        private Material[] m_materiais = Array.Empty<Material>();
        private bool m_instanciados;
        private MaterialPropertyBlock m_bloco;
        private bool m_enabled = true;

        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isVisible => m_enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public uint renderingLayerMask { get; set; } = 1;
        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Vector3 c = transform.position;
                if (f != null && f.sharedMesh != null)
                {
                    Bounds l = f.sharedMesh.bounds;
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
        public Material material
        {
            get { Instanciar(); return m_materiais.Length > 0 ? m_materiais[0] : null; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { Instanciar(); return (Material[])m_materiais.Clone(); }
            set => sharedMaterials = value;
        }
        private void Instanciar()
        {
            if (m_instanciados) return;
            m_instanciados = true;
            for (int i = 0; i < m_materiais.Length; i++)
                if (m_materiais[i] != null)
                {
                    Material m = new(m_materiais[i]);
                    m.name = m_materiais[i].name + " (Instance)";
                    m_materiais[i] = m;
                }
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_materiais); }
        public void GetMaterials(List<Material> m) { Instanciar(); m.Clear(); m.AddRange(m_materiais); }
        public bool HasPropertyBlock() => m_bloco != null && !m_bloco.isEmpty;
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopiarDe(m_bloco);
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => GetPropertyBlock(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_bloco = properties?.Copia();
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
    }

    public partial class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }
        public void BakeMesh(Mesh mesh) { mesh.Clear(); if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; } }
        public float GetBlendShapeWeight(int index) => 0f;
        public void SetBlendShapeWeight(int index, float value) { }
    }

    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }
    public enum LineAlignment { View = 0, Local = 1, TransformZ = 1 }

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
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public bool generateLightingData { get; set; }
        public float shadowBias { get; set; }

        public void SetPosition(int index, Vector3 position) => m_pontos[index] = position;
        public Vector3 GetPosition(int index) => m_pontos[index];
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < Math.Min(positions.Length, m_pontos.Length); i++) m_pontos[i] = positions[i];
        }
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_pontos.Length);
            Array.Copy(m_pontos, positions, n);
            return n;
        }
        public void Simplify(float tolerance) { }
    }

    public partial class TrailRenderer : Renderer
    {
        private readonly List<Vector3> m_pontos = new();

        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool autodestruct { get; set; }
        public bool emitting { get; set; } = true;
        public float startWidth { get => widthCurve.Evaluate(0f) * widthMultiplier; set => widthCurve = new AnimationCurve(new Keyframe(0f, value), new Keyframe(1f, endWidth)); }
        public float endWidth { get => widthCurve.Evaluate(1f) * widthMultiplier; set { float s = widthCurve.Evaluate(0f); widthCurve = new AnimationCurve(new Keyframe(0f, s), new Keyframe(1f, value)); } }
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public Color startColor { get => colorGradient.Evaluate(0f); set => colorGradient = Gradient.DeDuas(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => colorGradient = Gradient.DeDuas(startColor, value); }
        public Gradient colorGradient { get; set; } = Gradient.DeDuas(Color.white, Color.white);
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public bool generateLightingData { get; set; }
        public int positionCount => m_pontos.Count;
        public void Clear() => m_pontos.Clear();
        public void AddPosition(Vector3 position) => m_pontos.Add(position);
        public Vector3 GetPosition(int index) => m_pontos[index];
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
        public Texture cookie { get; set; }
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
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
                c = m_cores[0].color;
                if (time >= m_cores[^1].time) c = m_cores[^1].color;
                else
                    for (int i = 0; i < m_cores.Length - 1; i++)
                        if (time >= m_cores[i].time && time <= m_cores[i + 1].time)
                        {
                            float d = m_cores[i + 1].time - m_cores[i].time;
                            float t = d > 0f ? (time - m_cores[i].time) / d : 0f;
                            c = mode == GradientMode.Fixed ? m_cores[i + 1].color : Color.Lerp(m_cores[i].color, m_cores[i + 1].color, t);
                            break;
                        }
            }
            float a = 1f;
            if (m_alfas.Length > 0)
            {
                a = m_alfas[0].alpha;
                if (time >= m_alfas[^1].time) a = m_alfas[^1].alpha;
                else
                    for (int i = 0; i < m_alfas.Length - 1; i++)
                        if (time >= m_alfas[i].time && time <= m_alfas[i + 1].time)
                        {
                            float d = m_alfas[i + 1].time - m_alfas[i].time;
                            float t = d > 0f ? (time - m_alfas[i].time) / d : 0f;
                            a = mode == GradientMode.Fixed ? m_alfas[i + 1].alpha : Mathf.Lerp(m_alfas[i].alpha, m_alfas[i + 1].alpha, t);
                            break;
                        }
            }
            c.a = a;
            return c;
        }

        public bool Equals(Gradient other) => other is not null && m_cores.SequenceEqual(other.m_cores) && m_alfas.SequenceEqual(other.m_alfas) && mode == other.mode;
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(m_cores.Length, m_alfas.Length, mode);
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public partial struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public float inWeight { get; set; }
        public float outWeight { get; set; }
        public Keyframe(float time, float value) : this() { this.time = time; this.value = value; }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this() { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight) : this(time, value, inTangent, outTangent) { this.inWeight = inWeight; this.outWeight = outWeight; }
    }

    [Serializable]
    public partial class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> m_chaves = new();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_chaves = (keys ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToList(); }

        public Keyframe[] keys { get => m_chaves.ToArray(); set => m_chaves = (value ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToList(); }
        public int length => m_chaves.Count;
        public Keyframe this[int index] => m_chaves[index];
        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            m_chaves.Add(key);
            m_chaves = m_chaves.OrderBy(k => k.time).ToList();
            return m_chaves.IndexOf(key);
        }
        public void RemoveKey(int index) => m_chaves.RemoveAt(index);
        public int MoveKey(int index, Keyframe key) { m_chaves.RemoveAt(index); return AddKey(key); }
        public void SmoothTangents(int index, float weight) { }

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
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));

        public bool Equals(AnimationCurve other) => other is not null && m_chaves.SequenceEqual(other.m_chaves);
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_chaves.Count;
    }

    public enum LODFadeMode { None = 0, CrossFade = 1, SpeedTree = 2 }

    public partial struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; fadeTransitionWidth = 0f; }
    }

    public partial class LODGroup : Component
    {
        private LOD[] m_lods = Array.Empty<LOD>();
        public bool enabled { get; set; } = true;
        public int lodCount => m_lods.Length;
        public LODFadeMode fadeMode { get; set; }
        public float size { get; set; } = 1f;
        public Vector3 localReferencePoint { get; set; }
        public LOD[] GetLODs() => (LOD[])m_lods.Clone();
        public void SetLODs(LOD[] lods) => m_lods = (LOD[])(lods ?? Array.Empty<LOD>()).Clone();
        public void RecalculateBounds() { }
        public void ForceLOD(int index) { }
    }

    public partial class QualitySettings
    {
        public static int pixelLightCount { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static int GetQualityLevel() => 0;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
