// Stand-in for the Unity engine (headless, no renderer): meshes as vertex data, mesh filters and renderers
// that hold materials and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Mesh : Object
    {
        Vector3[] vertices_ = new Vector3[0], normals_ = new Vector3[0];
        Vector2[] uv_ = new Vector2[0];
        Color[] colors_ = new Color[0];
        int[] triangles_ = new int[0];

        public int vertexCount => vertices_.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])vertices_.Clone();
            set
            {
                foreach (var i in triangles_)
                    if (i >= value.Length) { Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array."); return; }
                vertices_ = (Vector3[])value.Clone();
            }
        }
        public Vector3[] normals { get => (Vector3[])normals_.Clone(); set => normals_ = Check(value, "normals") ?? normals_; }
        public Vector2[] uv { get => (Vector2[])uv_.Clone(); set => uv_ = Check(value, "uv") ?? uv_; }
        public Color[] colors { get => (Color[])colors_.Clone(); set => colors_ = Check(value, "colors") ?? colors_; }
        public int[] triangles => (int[])triangles_.Clone();

        /// <summary>Per-vertex arrays must be empty (clears the channel) or match the vertex count.</summary>
        T[] Check<T>(T[] a, string what)
        {
            if (a == null || a.Length == 0) return new T[0];
            if (a.Length == vertices_.Length) return (T[])a.Clone();
            Debug.LogError($"Mesh.{what} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return null;
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        /// <summary>
        /// Channels other than 0 are dropped; Unity keeps up to eight UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        /// <summary>
        /// The submesh index is ignored and every call replaces the single triangle list; Unity
        /// keeps one list per submesh.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh)
        {
            if (tris.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            foreach (var i in tris)
                if (i < 0 || i >= vertices_.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
            triangles_ = (int[])tris.Clone();
        }

        public void Clear()
        {
            vertices_ = new Vector3[0]; normals_ = new Vector3[0]; uv_ = new Vector2[0]; colors_ = new Color[0]; triangles_ = new int[0];
        }

        /// <summary>
        /// Bounds are never computed here; Unity's RecalculateBounds fits them to the vertices.
        /// </summary>
        public void RecalculateBounds() { }

        /// <summary>Built-in primitive meshes for GameObject.CreatePrimitive: a unit cube (24 vertices) and a
        /// cylinder of radius 0.5 and height 2, both centred on the origin, outward faces wound clockwise.</summary>
        public static Mesh Primitive(PrimitiveType type)
        {
            var vs = new List<Vector3>(); var ns = new List<Vector3>(); var uvs = new List<Vector2>(); var ts = new List<int>();
            void Quad(int a, int b, int c, int d) { ts.AddRange(new[] { a, b, c, a, c, d }); }
            if (type == PrimitiveType.Cube)
            {
                foreach (var n in new[] { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1) })
                {
                    var u = new Vector3(n.y, n.z, n.x); var w = Vector3.Cross(n, u); int o = vs.Count;
                    vs.Add((n - u - w) * 0.5f); vs.Add((n + u - w) * 0.5f); vs.Add((n + u + w) * 0.5f); vs.Add((n - u + w) * 0.5f);
                    for (int k = 0; k < 4; k++) ns.Add(n);
                    uvs.Add(new Vector2(0, 0)); uvs.Add(new Vector2(1, 0)); uvs.Add(new Vector2(1, 1)); uvs.Add(new Vector2(0, 1));
                    Quad(o, o + 1, o + 2, o + 3);
                }
            }
            else if (type == PrimitiveType.Cylinder)
            {
                const int seg = 20;
                for (int i = 0; i <= seg; i++)
                {
                    float a = 2f * (float)Math.PI * i / seg, c = (float)Math.Cos(a), s = (float)Math.Sin(a);
                    vs.Add(new Vector3(c * 0.5f, -1f, s * 0.5f)); vs.Add(new Vector3(c * 0.5f, 1f, s * 0.5f));
                    ns.Add(new Vector3(c, 0, s)); ns.Add(new Vector3(c, 0, s));
                    uvs.Add(new Vector2((float)i / seg, 0)); uvs.Add(new Vector2((float)i / seg, 1));
                    if (i < seg) Quad(2 * i, 2 * i + 1, 2 * i + 3, 2 * i + 2);
                }
                foreach (var y in new[] { 1f, -1f })
                {
                    int centre = vs.Count;
                    vs.Add(new Vector3(0, y, 0)); ns.Add(new Vector3(0, y, 0)); uvs.Add(new Vector2(0.5f, 0.5f));
                    for (int i = 0; i < seg; i++)
                    {
                        float a = 2f * (float)Math.PI * i / seg, c = (float)Math.Cos(a), s = (float)Math.Sin(a);
                        vs.Add(new Vector3(c * 0.5f, y, s * 0.5f)); ns.Add(new Vector3(0, y, 0)); uvs.Add(new Vector2(0.5f + c * 0.5f, 0.5f + s * 0.5f));
                        int p = centre + 1 + i, q = centre + 1 + (i + 1) % seg;
                        if (y > 0) ts.AddRange(new[] { centre, q, p }); else ts.AddRange(new[] { centre, p, q });
                    }
                }
            }
            else throw new NotSupportedException("Headless primitives: Cube and Cylinder only.");
            var m = new Mesh { name = type.ToString() };
            m.SetVertices(vs); m.SetNormals(ns); m.SetUVs(0, uvs); m.SetTriangles(ts, 0); m.RecalculateBounds();
            return m;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public partial class Renderer : Component
    {
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] Material instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Material; set { m_Material = value; instanced = null; } }
        /// <summary>As the engine: reading gives this renderer's own copy of the shared material, made once.</summary>
        public Material material
        {
            get
            {
                if (m_Material != null && !ReferenceEquals(instanced, m_Material))
                {
                    instanced = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_Material = instanced;
                }
                return m_Material;
            }
            set => sharedMaterial = value;
        }
    }

    public partial class MeshRenderer : Renderer { }

    public sealed partial class SpriteRenderer : Renderer
    {
        [SerializeField] private Color m_Color = Color.white;
        public Color color { get => m_Color; set => m_Color = value; }
    }
}
