using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>
	/// Variant with no overlay child: the recolored vertices go back into its own vertex stream, so
	/// the image itself carries the shine data. Blue holds slopeSmoothing instead of the vertical
	/// position.
	/// </summary>
	public class OnlyBlinkImage : Image
	{
		[Range(0f, 360f)]
		[SerializeField]
		private float blinkDirection;

		[SerializeField]
		private float blinkWidth = 0.2f;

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
				if (Math.Abs(value - slopeSmoothing) >= 0.001f)
				{
					// Kept within 0.01 to 1, matching the inspector Range.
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
			// The mesh is created once and reused across rebuilds.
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
			toFill.FillMesh(BlinkMesh);
			Vector2 directionMapBounds = GetDirectionMapBounds();
			Color[] colors = BlinkMesh.colors;
			Vector3[] vertices = BlinkMesh.vertices;
			for (int i = 0; i < colors.Length; i++)
			{
				Color value = MapDirection(vertices[i], directionMapBounds);
				value.a = colors[i].a;
				colors[i] = value;
			}
			BlinkMesh.colors = colors;
			Vector2[] uv = BlinkMesh.uv;
			int[] triangles = BlinkMesh.triangles;
			// FillMesh only copied the vertices out, so toFill still has the original colors. It
			// is rebuilt from the recolored arrays, and uv must match the vertex count.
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

		private Vector2 GetDirectionMapBounds()
		{
			Rect pixelAdjustedRect = GetPixelAdjustedRect();
			Vector4 vector = new Vector4(pixelAdjustedRect.x, pixelAdjustedRect.y, pixelAdjustedRect.x + pixelAdjustedRect.width, pixelAdjustedRect.y + pixelAdjustedRect.height);
			float num = blinkDirection * ((float)Math.PI / 180f);
			Vector2 vector2 = new Vector2(Mathf.Cos(num), Mathf.Sin(num));
			float a = Vector2.Dot(new Vector2(vector.x, vector.y), vector2);
			float b = Vector2.Dot(new Vector2(vector.x, vector.w), vector2);
			float num2 = Vector2.Dot(new Vector2(vector.z, vector.w), vector2);
			Vector2 vector3 = new Vector2(vector.z, vector.y);
			Vector4 vector4 = new Vector4(a, b, num2, Vector2.Dot(vector3, vector2));
			float num3 = Mathf.Min(vector4.x, Mathf.Min(vector4.y, Mathf.Min(vector4.z, vector4.w)));
			float num4 = Mathf.Max(vector4.x, Mathf.Max(vector4.y, Mathf.Max(vector4.z, vector4.w)));
			// Only the projected span is returned, since no vertical position is encoded.
			return new Vector2(num3, num4);
		}

		private Color MapDirection(Vector2 position, Vector2 axisMinMax)
		{
			float num = blinkDirection * ((float)Math.PI / 180f);
			Vector2 vector = new Vector2(Mathf.Cos(num), Mathf.Sin(num));
			float num2 = Vector2.Dot(position, vector);
			num2 -= axisMinMax.x;
			float num3 = axisMinMax.y - axisMinMax.x;
			// Red becomes 0 at the first corner the direction reaches and 1 at the last.
			num2 /= num3;
			// Same width rule as BlinkImage: without scaling, the width is per 100 units of span.
			float g = scaleBlinkWithSize ? blinkWidth : (blinkWidth / num3 * 100f);
			return new Color(num2, g, slopeSmoothing);
		}
	}
}
