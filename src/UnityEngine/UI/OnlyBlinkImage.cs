/*
 * An Image that draws the blink itself, with no child. It builds its normal geometry, copies it
 * into BlinkMesh, and recolors each vertex. Red holds the position along the blink direction,
 * normalized across the rect, and green holds the band width. Blue holds slopeSmoothing, and alpha
 * is kept. It then rebuilds toFill from the mesh, so the recolored geometry is what gets rendered.
 * Each setter dirties vertices only when the value really changes.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class OnlyBlinkImage : Image
	{
		[Range(0f, 360f)]
		[SerializeField]
		private float blinkDirection;

		[SerializeField]
		private float blinkWidth = 0.2f;

		/// <summary>
		/// Kept within 0.01–1 by both the inspector range and the setter's clamp; it is written
		/// unchanged into the blue channel.
		/// </summary>
		[Range(0.01f, 1f)]
		[SerializeField]
		private float slopeSmoothing = 1f;

		[SerializeField]
		private bool scaleBlinkWithSize = true;

		public Mesh BlinkMesh { get; private set; }

		public float BlinkDirection
		{
			get => blinkDirection;
			set
			{
				if (Math.Abs(value - blinkDirection) >= 0.001f)
				{
					blinkDirection = Mathf.Clamp(value, 0f, 360f);
					SetVerticesDirty();
				}
			}
		}

		public float BlinkWidth
		{
			get => blinkWidth;
			set
			{
				if (Math.Abs(value - blinkWidth) >= 0.001f)
				{
					blinkWidth = value;
					SetVerticesDirty();
				}
			}
		}

		public float SlopeSmoothing
		{
			get => slopeSmoothing;
			set
			{
				// The 0.001 threshold is tested against the raw value, before clamping.
				if (Math.Abs(value - slopeSmoothing) >= 0.001f)
				{
					slopeSmoothing = Mathf.Clamp(value, 0.01f, 1f);
					SetVerticesDirty();
				}
			}
		}

		public bool ScaleBlinkWithSize
		{
			get => scaleBlinkWithSize;
			set
			{
				if (scaleBlinkWithSize != value)
				{
					scaleBlinkWithSize = value;
					SetVerticesDirty();
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// The mesh is made once and reused by every OnPopulateMesh call.
			if (BlinkMesh == null)
			{
				BlinkMesh = new Mesh();
			}
			UpdateMaterial();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// The mesh made in Awake is released with the image; outside play mode only
			// DestroyImmediate is allowed.
			if (Application.isPlaying)
			{
				UnityEngine.Object.Destroy(BlinkMesh);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(BlinkMesh);
			}
		}

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			base.OnPopulateMesh(toFill);
			// The base Image geometry is copied into BlinkMesh first, so the recoloring works on
			// the mesh's arrays.
			toFill.FillMesh(BlinkMesh);
			Vector2 directionMapBounds = GetDirectionMapBounds();
			Color[] colors = BlinkMesh.colors;
			Vector3[] vertices = BlinkMesh.vertices;
			for (int i = 0; i < colors.Length; i++)
			{
				Color color = MapDirection(vertices[i], directionMapBounds);
				color.a = colors[i].a;
				colors[i] = color;
			}
			BlinkMesh.colors = colors;
			Vector2[] uv = BlinkMesh.uv;
			int[] triangles = BlinkMesh.triangles;
			// toFill is emptied and refilled from the mesh's arrays, replacing the base geometry
			// with the recolored copy. This relies on the colors, uv and vertex arrays all being
			// the same length.
			toFill.Clear();
			for (int j = 0; j < vertices.Length; j++)
			{
				toFill.AddVert(vertices[j], colors[j], uv[j]);
			}
			for (int k = 0; k < triangles.Length; k += 3)
			{
				toFill.AddTriangle(triangles[k], triangles[k + 1], triangles[k + 2]);
			}
		}

		/// <summary>
		/// Returns only the min and max projections of the rect corners onto the blink direction.
		/// At 90° a rect from (−50,−25) to (50,25) projects to −25, 25, 25, −25, giving (−25, 25).
		/// </summary>
		private Vector2 GetDirectionMapBounds()
		{
			Rect pixelAdjustedRect = GetPixelAdjustedRect();
			Vector4 bounds = new Vector4(pixelAdjustedRect.x, pixelAdjustedRect.y, pixelAdjustedRect.x + pixelAdjustedRect.width, pixelAdjustedRect.y + pixelAdjustedRect.height);
			float angle = blinkDirection * Mathf.Deg2Rad;
			Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
			float bottomLeft = Vector2.Dot(new Vector2(bounds.x, bounds.y), dir);
			float topLeft = Vector2.Dot(new Vector2(bounds.x, bounds.w), dir);
			float topRight = Vector2.Dot(new Vector2(bounds.z, bounds.w), dir);
			Vector4 projections = new Vector4(bottomLeft, topLeft, topRight, Vector2.Dot(new Vector2(bounds.z, bounds.y), dir));
			float min = Mathf.Min(projections.x, Mathf.Min(projections.y, Mathf.Min(projections.z, projections.w)));
			float max = Mathf.Max(projections.x, Mathf.Max(projections.y, Mathf.Max(projections.z, projections.w)));
			return new Vector2(min, max);
		}

		/// <summary>
		/// Red is the position normalized between the projection min and max: at 90°, with bounds
		/// (−25, 25), vertex y = 0 gives 0.5.
		/// </summary>
		private Color MapDirection(Vector2 position, Vector2 axisMinMax)
		{
			float angle = blinkDirection * Mathf.Deg2Rad;
			Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
			float along = Vector2.Dot(position, dir);
			along -= axisMinMax.x;
			float span = axisMinMax.y - axisMinMax.x;
			along /= span;
			// Unscaled width is blinkWidth / span × 100, so 0.2 over a span of 50 gives 0.4.
			float g = scaleBlinkWithSize ? blinkWidth : (blinkWidth / span * 100f);
			return new Color(along, g, slopeSmoothing);
		}
	}
}
