// Stand-in for the Unity engine's UI (headless, no renderer): graphics build their vertex lists at the frame's
// rebuild (Host.BeforeRender) when dirty; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public partial class MissingComponentException : SystemException
    {
        public MissingComponentException(string message) : base(message) { }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        static readonly List<Graphic> enabledGraphics = new List<Graphic>();
        static Material defaultMaterial;
        protected static Texture2D s_WhiteTexture => Texture2D.whiteTexture;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        bool verticesDirty, materialDirty;
        float lastX, lastY, lastW, lastH;
        UnityAction onDirtyMaterial;

        /// <summary>Host helper: the vertex stream of the last rebuild (null before the first).</summary>
        [field: NonSerialized] public Mesh LastMesh { get; private set; }

        public RectTransform rectTransform => transform as RectTransform;
        public virtual Color color { get => m_Color; set { if (m_Color.Equals(value)) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Texture mainTexture => s_WhiteTexture;
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial ??= new Material(Shader.Find("UI/Default"));
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }

        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() => verticesDirty = true;
        public virtual void SetMaterialDirty() { materialDirty = true; onDirtyMaterial?.Invoke(); }
        public void UnregisterDirtyMaterialCallback(UnityAction action) => onDirtyMaterial -= action;
        protected virtual void UpdateMaterial() { }

        /// <summary>
        /// The rect is returned as it is, with no pixel snapping, unlike Unity, which snaps it to
        /// pixels on a pixel-perfect screen-space canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default(Rect);

        protected override void OnEnable() { base.OnEnable(); enabledGraphics.Add(this); SetAllDirty(); }
        protected override void OnDisable() { enabledGraphics.Remove(this); base.OnDisable(); }

        /// <summary>Default mesh: the rect's quad in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddVert(new Vector3(r.x, r.y, 0f), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.x, r.y + r.height, 0f), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.x + r.width, r.y + r.height, 0f), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.x + r.width, r.y, 0f), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        void Rebuild()
        {
            var r = GetPixelAdjustedRect();
            if (r.x != lastX || r.y != lastY || r.width != lastW || r.height != lastH)
            {
                lastX = r.x; lastY = r.y; lastW = r.width; lastH = r.height;
                verticesDirty = true;
            }
            if (verticesDirty)
            {
                verticesDirty = false;
                var vh = new VertexHelper();
                OnPopulateMesh(vh);
                vh.FillMesh(LastMesh ??= new Mesh());
            }
            if (materialDirty) { materialDirty = false; UpdateMaterial(); }
        }

#pragma warning disable CA2255 // the stand-in hooks the host's frame when it loads
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook() => Headless.Host.BeforeRender += RebuildAll;

        // Parents before children, so a child built from its parent's mesh (Blink) sees this frame's.
        static void RebuildAll()
        {
            enabledGraphics.RemoveAll(g => g == null);
            foreach (var g in enabledGraphics.Where(g => g.IsActive()).OrderBy(Depth).ToArray())
            {
                try { g.Rebuild(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static int Depth(Graphic g)
        {
            int d = 0;
            for (var t = g.transform.parent; t != null; t = t.parent) d++;
            return d;
        }
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class VertexHelper
    {
        readonly List<Vector3> positions = new List<Vector3>();
        readonly List<Color> colors = new List<Color>();
        readonly List<Vector2> uvs = new List<Vector2>();
        readonly List<int> indices = new List<int>();

        public void Clear() { positions.Clear(); colors.Clear(); uvs.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color color, Vector2 uv0) { positions.Add(position); colors.Add(color); uvs.Add(uv0); }
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }

        /// <summary>
        /// No vertex limit is checked here. Unity's VertexHelper.FillMesh throws an
        /// ArgumentException once the helper holds 65000 or more vertices.
        /// </summary>
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.SetVertices(positions);
            mesh.SetColors(colors);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(indices, 0);
            mesh.RecalculateBounds();
        }
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public override Texture mainTexture => m_Sprite != null && m_Sprite.texture != null ? m_Sprite.texture : s_WhiteTexture;
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); } }
        public override Texture mainTexture => m_Texture != null ? m_Texture : s_WhiteTexture;
    }

    /// <summary>No fonts headless: the text is kept, no glyph quads are built.</summary>
    public partial class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public virtual string text { get => m_Text; set { value ??= ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
