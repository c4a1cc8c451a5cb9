/*
 * Shows the marker instance that last ran Awake at a world position and hides it once its
 * animation stops.
 */
using UnityEngine;

public class TouchMarker : MonoBehaviour {

	#region FIELDS
		
	private static TouchMarker _instance;

	private new Animation animation;

	#endregion

	#region METHODS
	private void Awake() {
		animation = GetComponent<Animation>();
		_instance = this;
		gameObject.SetActive(false);
	}

	public static void Show(Vector3 worldPos) {
		TouchMarker marker = _instance;
		marker.transform.position = worldPos;
		marker.gameObject.SetActive(true);

		marker.animation.Stop();
		// Rewinding restarts the animation even if it was still playing.
		marker.animation["circle_anim"].time = 0f;
		marker.animation.Play();
	}

	private void Update() {
		if (!animation.isPlaying) {
			gameObject.SetActive(false);
		}
	}
	#endregion
}
