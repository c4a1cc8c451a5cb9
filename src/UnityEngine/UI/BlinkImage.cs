/*
 * An Image whose geometry is copied into BlinkMesh, with each vertex color's RGB replaced by data
 * for a blink shader and its alpha kept. Red holds the vertex position along the blink direction,
 * normalized across the rect. Green holds the band width, and blue holds the height normalized
 * across the rect. The image's own vertices stay unchanged; a Blink child, created in Awake if
 * missing, draws the recolored mesh. OnMeshChanged is raised after every rebuild, and destroying
 * the image also destroys the mesh and the child. The setters dirty vertices only on real changes,
 * so each edit triggers one rebuild.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class BlinkImage : Image
	{
		[Range(0f, 360f)]
		[SerializeField]
		private float blinkDirection;

		[SerializeField]
		private float blinkWidth = 0.2f;

		[SerializeField]
		private bool scaleBlinkWithSize = true;

		[SerializeField]
		private static Material _blinkMaterial;

		public Mesh BlinkMesh { get; private set; }

		/// <summary>
		/// One material built from the "Custom/UI/BlinkImage" shader on first use, shared by every
		/// instance and by Blink children without their own material.
		/// </summary>
		public static Material BlinkMaterial
		{
			get
			{
				if (_blinkMaterial == null)
				{
					_blinkMaterial = new Material(Shader.Find("Custom/UI/BlinkImage"));
				}
                return _blinkMaterial;
            }
		}

		[UsedImplicitly]
		public float BlinkDirection
		{
			get => blinkDirection;
			set
			{
				// Changes under 0.001 are ignored; the stored value is clamped to 0–360 degrees,
				// while BlinkWidth below is not clamped.
				if (Math.Abs(value - blinkDirection) >= 0.001f)
				{
					blinkDirection = Mathf.Clamp(value, 0f, 360f);
					SetVerticesDirty();
				}
			}
		}

		[UsedImplicitly]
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

		[UsedImplicitly]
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

		public event UnityAction OnMeshChanged;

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
			Blink blink = GetComponentInChildren<Blink>();
			if (blink != null)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(blink.gameObject);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(blink.gameObject);
				}
			}
		}

		public Blink AddBlinkChild()
		{
			// An existing active child is returned after logging, so repeated calls never add a
			// second one.
			Blink blink = GetComponentInChildren<Blink>();
			if (blink != null)
			{
				Debug.LogError("Blink already found in children!");
				return blink;
			}
			GameObject blinkObject = new GameObject("Blink");
			blinkObject.transform.parent = base.transform;
			blinkObject.transform.localPosition = Vector3.zero;
			blinkObject.transform.localScale = Vector3.one;
			blink = blinkObject.AddComponent<Blink>();
			// The texture is captured now and the resize is only flagged, so it happens in the
			// child's next Update.
			blink.SetMaterialDirty();
			blink.SetDirty();
			return blink;
		}

		protected override void Awake()
		{
			base.Awake();
			// Passing true also counts an inactive Blink child, so none is added next to it.
			Blink blink = GetComponentInChildren<Blink>(true);
			if (blink == null)
			{
				AddBlinkChild();
			}
			if (BlinkMesh == null)
			{
				BlinkMesh = new Mesh();
			}
			UpdateMaterial();
		}

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			base.OnPopulateMesh(toFill);
			// Only BlinkMesh gets the encoded colors; toFill keeps the plain Image vertices.
			toFill.FillMesh(BlinkMesh);
			Vector4 directionMapBounds = GetDirectionMapBounds();
			Color[] colors = BlinkMesh.colors;
			Vector3[] vertices = BlinkMesh.vertices;
			for (int i = 0; i < colors.Length; i++)
			{
				Color color = MapDirection(vertices[i], directionMapBounds);
				color.a = colors[i].a;
				colors[i] = color;
			}
			BlinkMesh.colors = colors;
			if (this.OnMeshChanged != null)
			{
				this.OnMeshChanged();
			}
		}

		/// <summary>
		/// Projects the four rect corners onto the blink direction and returns (min, max, bottom,
		/// top). Example: rect x −50, y −25, 100×50 at 0° gives dir (1,0) and projections −50, −50,
		/// 50, 50, so the result is (−50, 50, −25, 25).
		/// </summary>
		private Vector4 GetDirectionMapBounds()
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
			return new Vector4(min, max, bounds.y, bounds.w);
		}

		/// <summary>
		/// Continuing the example, vertex (0,10) gives along = (0+50)/100 = 0.5 and y = (10+25)/50
		/// = 0.7. A zero-size rect makes the divisors zero.
		/// </summary>
		private Color MapDirection(Vector2 position, Vector4 axisMinMax)
		{
			float angle = blinkDirection * Mathf.Deg2Rad;
			Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
			float along = Vector2.Dot(position, dir);
			along -= axisMinMax.x;
			float span = axisMinMax.y - axisMinMax.x;
			along /= span;
			float y = (position.y - axisMinMax.z) / (axisMinMax.w - axisMinMax.z);
			// Unscaled, the width is divided by the span: 0.2 with a span of 200 gives 0.1, so the
			// band keeps one size in rect units.
			float width = scaleBlinkWithSize ? blinkWidth : (blinkWidth / span * 100f);
			return new Color(along, width, y);
		}
	}
}
