/*
 * Bobs a UI element up and down around the anchored position it had when enabled. It follows a
 * sine wave with one cycle every cycleTime seconds, and OnDisable puts it back where it started.
 */
using UnityEngine;

public class ArrowEffect : MonoBehaviour {
	[SerializeField] private float cycleTime = 2.0f;
	[SerializeField] private float amplitude = 0.1f;

	private Vector3 basePos;
	private Vector3 minPos;
	private Vector3 maxPos;

	private RectTransform rt;
	private float timePassed;

	private void OnEnable() {
		rt = GetComponent<RectTransform>();
		timePassed = 0;
		basePos = rt.anchoredPosition;
		minPos = basePos + Vector3.down * (0.5f * amplitude);
		maxPos = basePos + Vector3.up * (0.5f * amplitude);
	}

	private void OnDisable() {
		rt.anchoredPosition = basePos;
	}

	void Update() {
		timePassed += Time.deltaTime;
		if (timePassed > cycleTime) {
			timePassed -= cycleTime;
		}
		float value = timePassed / cycleTime;
		// The lerp factor runs 0 to 1: a quarter cycle gives 1 (top), three quarters gives 0
		// (bottom), and amplitude is the full travel.
		rt.anchoredPosition = Vector3.Lerp(minPos, maxPos, 0.5f + 0.5f * Mathf.Sin(value * 2 * Mathf.PI));
	}
}
