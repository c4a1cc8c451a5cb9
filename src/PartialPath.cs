/*
 * Shows a path mesh taken from a MeshBuilder and animates its material color in one of two modes.
 * The looping mode pulses between full and 40% alpha without end, and the one-shot mode fades out
 * once and then hides the path. Both modes stay fully transparent for the first delay seconds, and
 * the path is hidden whenever LevelManager raises OnLevelLoadStart.
 */
using UnityEngine;

public class PartialPath : MonoBehaviour
{
	[SerializeField]
	private float duration = 2.5f;
	[SerializeField]
	private float delay = 1.2f;
	[SerializeField]
	private Color pathColor;
	private Color transparentColor;
	private Color semiTransparentColor;
	private MeshRenderer meshRenderer;
	private Mesh mesh;
	private Material material;
	
	private float timePassed;
	private bool shouldShow;
	private bool showOnce;

	private void Start()
	{
		var mf = GetComponent<MeshFilter>();
		if (mf.sharedMesh == null) mf.sharedMesh = new Mesh();
		mesh = mf.sharedMesh;

		meshRenderer = GetComponent<MeshRenderer>();
		meshRenderer.enabled = false;
		// A copy of the material is made so that changing its color affects only this renderer.
		meshRenderer.sharedMaterial = new Material(meshRenderer.sharedMaterial);
		material = meshRenderer.sharedMaterial;
		
		semiTransparentColor = pathColor;
		semiTransparentColor.a = 0.4f;
		transparentColor = pathColor;
		transparentColor.a = 0.0f;

		LevelManager.Instance.OnLevelLoadStart += Hide;
	}

	public void Hide()
	{
		if (!shouldShow) return;
		shouldShow = false;
		material.color = semiTransparentColor;
		meshRenderer.enabled = false;
	}
	
	public void UpdateAndShowPath(MeshBuilder mb)
	{
		mb.PopulateMesh(mesh);
		timePassed = 0;
		shouldShow = true;
		showOnce = false;
		material.color = transparentColor;
		meshRenderer.enabled = true;
	}
	
	public void UpdateAndShowPathOnce(MeshBuilder mb)
	{
		mb.PopulateMesh(mesh);
		timePassed = 0;
		shouldShow = true;
		showOnce = true;
		material.color = transparentColor;
		meshRenderer.enabled = true;
	}

	private void Update()
	{
		if (!shouldShow) return;
		
		timePassed += Time.deltaTime;
		if (timePassed < delay) return;

		if (!showOnce)
		{
			// Triangle wave over each duration period, then smoothed. With duration 2.5 and delay
			// 1.2, at 1.825 s t is 0.25, which gives 0.5, so the color is halfway to the 40%
			// version.
			var t = Mathf.Clamp01((timePassed - delay) % duration / duration);
			var l = Mathf.SmoothStep(0f, 1f, t < 0.5f ? 2f * t : 2f - 2f * t);
			material.color = Color.Lerp(pathColor, semiTransparentColor, l);
		}
		else
		{
			// The fade takes half the duration after delay, and the path then stays transparent
			// until duration + delay, when Hide disables the renderer.
			if (timePassed > duration + delay)
			{
				Hide();
				return;
			}
			var showDuration = 0.5f * duration;
			var u = Mathf.Clamp01((timePassed - delay) / showDuration);
			var l = Mathf.SmoothStep(0f, 1f, u);
			material.color = Color.Lerp(pathColor, transparentColor, l);
		}
	}
}
