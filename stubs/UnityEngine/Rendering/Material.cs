// Stand-in for the Unity engine (headless, no renderer): shaders, materials as property bags, textures without
// pixels, and draw calls (Graphics, GL, Gizmos) that draw nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0 }
}

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>Headless: every name gives a shader of that name (the same one each time).</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a name it has no shader for; this stub never returns null.
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.props);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => props[name] = value;
        /// <summary>An unset colour reads white (the usual shader default).</summary>
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) => props[name] = (float)value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        /// <summary>
        /// SetPass sets no render state and always succeeds; Unity activates the pass for drawing.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        static Texture2D white;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public enum RenderTextureFormat { ARGB32 = 0, R8 = 16 }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32)
        {
            this.width = width; this.height = height;
        }
        /// <summary>
        /// Each call makes a new texture; Unity hands back textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.ARGB32)
            => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
        public void DiscardContents() { }
        public void Release() { }
    }

    public partial class Sprite : Object
    {
        /// <summary>
        /// With no setter this is always null, unlike Unity, which gives the sprite's texture.
        /// </summary>
        public Texture2D texture { get; }
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static partial class GL
    {
        public const int LINES = 1, QUADS = 7;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
    }

    public static partial class Gizmos
    {
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}
