/*
 * Draws a copy of the parent BlinkImage's BlinkMesh as a child graphic, using the parent's texture
 * and, unless a material is set, the shared BlinkImage.BlinkMaterial. After SetDirty, the next
 * Update copies the parent's size, and OnPopulateMesh then rebuilds from the parent mesh. It is
 * left out of layout and never receives raycasts.
 */
using System;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[ExecuteInEditMode]
	public class Blink : MaskableGraphic, ILayoutIgnorer
	{
		[NonSerialized]
		private Texture usedTexture;

		private bool needsRebuild;

		private BlinkImage targetGraphic;

		private UnityAction meshChangedHandler;

		private UnityAction parentMaterialDirtyHandler;

		public bool ignoreLayout => true;

		public override bool raycastTarget
		{
			get => false;
			set => Debug.LogError("Blink cannot be raycast target, use parent object instead!");
		}

		/// <summary>
		/// Looks up the BlinkImage on the direct parent once and caches it; it throws
		/// MissingComponentException if there is none, so every member using it needs this object
		/// placed directly under a BlinkImage.
		/// </summary>
		private BlinkImage TargetGraphic
		{
			get
			{
				if (targetGraphic == null)
				{
					targetGraphic = base.rectTransform.parent.GetComponent<BlinkImage>();
					if (targetGraphic == null)
					{
						throw new MissingComponentException("Graphic component not found on parent object.");
					}
				}
				return targetGraphic;
			}
		}

		public override Texture mainTexture
		{
			get
			{
                if (usedTexture == null)
                {
                    return s_WhiteTexture;
                }
                return usedTexture;
            }
		}

		public override Material material
		{
			get
			{
				if (m_Material != null)
				{
					return m_Material;
				}
				return BlinkImage.BlinkMaterial;
			}
			set
			{
				if (!(m_Material == value))
				{
					m_Material = value;
					SetMaterialDirty();
				}
			}
		}

		protected override void OnDisable()
		{
			if (meshChangedHandler != null)
			{
				TargetGraphic.OnMeshChanged -= meshChangedHandler;
				TargetGraphic.UnregisterDirtyMaterialCallback(parentMaterialDirtyHandler);
			}
			base.OnDisable();
		}

		private void Update()
		{
			if (needsRebuild)
			{
				// Runs once per SetDirty request, one frame later: centers the pivot, takes the
				// parent's sizeDelta, then dirties vertices.
				base.rectTransform.pivot = new Vector2(0.5f, 0.5f);
				base.rectTransform.sizeDelta = TargetGraphic.rectTransform.sizeDelta;
				SetVerticesDirty();
				needsRebuild = false;
			}
		}

		public void SetDirty()
		{
			needsRebuild = true;
		}

		public override void SetMaterialDirty()
		{
			// The parent's texture is read before the base call so mainTexture returns it on the
			// rebuild.
			usedTexture = TargetGraphic.mainTexture;
			base.SetMaterialDirty();
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Mesh blinkMesh = TargetGraphic.BlinkMesh;
			Vector3[] vertices = blinkMesh.vertices;
			Color[] colors = blinkMesh.colors;
			Vector2[] uv = blinkMesh.uv;
			int[] triangles = blinkMesh.triangles;
			// Colors and UVs are read at each vertex index and triangles in index triples, so the
			// parent mesh's arrays must line up.
			vh.Clear();
			for (int i = 0; i < vertices.Length; i++)
			{
				vh.AddVert(vertices[i], colors[i], uv[i]);
			}
			for (int j = 0; j < triangles.Length; j += 3)
			{
				vh.AddTriangle(triangles[j], triangles[j + 1], triangles[j + 2]);
			}
		}
	}
}
