/*
 * Animates a start marker on its parent block: after each level load it repeats a short pause,
 * then a hop along the start checkpoint's normal with a random quarter-turn rotation, while a
 * shadow fades and grows. StartSequence schedules Rotate, and the rotation tween's completion
 * calls StartSequence again. DoLand ends the loop, at once during the pause or after easing back
 * to rest, after which HasLanded is true.
 */
using System;
using System.Linq;
using UnityEngine;

public class StartPoint : MonoBehaviour {

	#region FIELDS

	private const float CycleTime = 1.2f;
	private const float DelayTime = 0.2f;
	private const float LandTime = 0.2f;

	[SerializeField]
	private Transform shadowTransform;

	[SerializeField]
	private SpriteRenderer shadow;

	[SerializeField]
	private Transform glowTransform;

	private Transform parentTransform;
	private Block parentBlock;

	private Color colorHigh;
	private Color colorLow;

	private IntVec3 direction;
	private Action onLevelLoaded;
	private Action onSequenceCompleted;
	private Action onDelayCompleted;
	private Action<Color> onColorUpdated;

	private Quaternion billboardRotation;
	private Vector3 basePosition;
	private Vector3 baseShadowScale;

	private IntVec3 targetRotation;

	private bool shouldLand;
	private bool isWaiting;
	private float animationStartTimestamp;

	private int delayDescrId;
	private int[] animDescrIds;

	#endregion


	#region PROPERTIES

	public bool HasLanded { get; private set; }

	#endregion



	#region METHODS

	void Start() {
		animDescrIds = new int[4];
		onLevelLoaded = HandleOnLevelLoaded;
		onSequenceCompleted += StartSequence;
		onColorUpdated += UpdateShadowColor;
		onDelayCompleted += Rotate;
		LevelManager.Instance.OnLevelLoadFinished += onLevelLoaded;

		billboardRotation = GameManager.Instance.MainCamera.transform.rotation;
		basePosition = transform.localPosition;
		// The shadow's resting scale, which it returns to on landing.
		baseShadowScale = shadow.transform.localScale;
	}

	void OnDestroy() {
		LeanTween.cancel(gameObject);
		LeanTween.cancel(shadow.gameObject);
		LeanTween.cancel(delayDescrId);
		if (LevelManager.Instance != null) {
			LevelManager.Instance.OnLevelLoadFinished -= onLevelLoaded;
		}
	}

	private void HandleOnLevelLoaded() {
		parentBlock = GetComponentInParent<Block>();
		parentTransform = parentBlock.transform;

		// Alpha 0.3 applies while raised and 0.7 at rest, so the shadow fades as the marker rises.
		colorHigh = LevelManager.BlockColor * 0.4f;
		colorHigh.a = 0.3f;
		colorLow = colorHigh;
		colorLow.a = 0.7f;
		shadow.color = colorLow;

		direction = parentBlock.Checkpoints.FirstOrDefault(x => x.id == 0).normal;

		shadowTransform.parent = parentTransform;
		shadowTransform.position = parentTransform.position + (Vector3) direction * 0.502f;

		StartSequence();
	}

	public void DoLand() {
		// During the pause nothing is moving, so cancelling the pending call is enough to land.
		if (isWaiting) {
			isWaiting = false;
			LeanTween.cancel(delayDescrId);
			HasLanded = true;
			return;
		}

		// Mid-cycle the running tweens are cut and everything eases to rest in LandTime; the
		// completion callback runs StartSequence, which sees shouldLand and sets HasLanded.
		shouldLand = true;

		for (int i = 0; i < animDescrIds.Length; i++) {
			LeanTween.cancel(animDescrIds[i]);
		}

		// Past half the cycle it settles on the rolled rotation, else on zero: 0.7 s gives 0.58
		// and keeps targetRotation, 0.3 s gives 0.25.
		float rotInterpolant = (Time.timeSinceLevelLoad - animationStartTimestamp) / CycleTime;
		Vector3 restingTargetRotation = rotInterpolant > 0.5f ? (Vector3) targetRotation : Vector3.zero;

		LeanTween.moveLocal(gameObject, basePosition, LandTime).setEaseOutQuad();
		LeanTween.value(shadow.gameObject, onColorUpdated, shadow.color, colorLow, LandTime).setEaseOutQuad();
		LeanTween.scale(shadow.gameObject, baseShadowScale, LandTime).setEaseOutQuad();
		LeanTween.rotateLocal(gameObject, restingTargetRotation, LandTime).setEaseOutQuad()
			.setOnComplete(onSequenceCompleted);
	}

	private void StartSequence() {
		if (HasLanded) {
			return;
		}
		if (shouldLand) {
			HasLanded = true;
			return;
		}

		isWaiting = true;
		delayDescrId = LeanTween.delayedCall(DelayTime, onDelayCompleted).id;
	}

	private void Rotate() {
		isWaiting = false;
		if (transform == null) {
			// the sequence has been interrupted by destruction of the object
			return;
		}
		transform.localRotation = Quaternion.identity;
		animationStartTimestamp = Time.timeSinceLevelLoad;

		targetRotation = RollRotation();

		// Each ping-pong tween runs 0.6 s out and 0.6 s back, matching CycleTime; only the
		// rotation tween starts the next cycle.
		animDescrIds[0] = LeanTween.moveLocal(gameObject, transform.localPosition + (Vector3) direction * 0.6f, 0.6f)
			.setLoopPingPong(1).setEaseInOutQuad().id;
		animDescrIds[1] = LeanTween.value(shadow.gameObject, onColorUpdated, colorLow, colorHigh, 0.6f)
			.setLoopPingPong(1).setEaseInOutQuad().id;
		animDescrIds[2] = LeanTween.scale(shadow.gameObject, Vector3.one * 1.1f, 0.6f)
			.setLoopPingPong(1).setEaseInOutQuad().id;
		animDescrIds[3] = LeanTween.rotateLocal(gameObject, (Vector3) targetRotation, CycleTime).setEaseInOutQuad()
			.setOnComplete(onSequenceCompleted).id;
	}

	private IntVec3 RollRotation() {
		IntVec3 rotation = new IntVec3();
		// Integer Random.Range excludes its upper bound, so one or two axes turn. With two, one
		// axis is skipped: rejecting axis 1 with rolls 90 and -90 gives (90, 0, -90).
		int axisCount = UnityEngine.Random.Range(1, 3);

		if (axisCount == 1) {
			int degree = UnityEngine.Random.Range(0, 2) == 0 ? 90 : -90;
			int axis = UnityEngine.Random.Range(0, 3);
			rotation[axis] = degree;
		} else {
			int firstRotDeg = UnityEngine.Random.Range(0, 2) == 0 ? 90 : -90;
			int secondRotDeg = UnityEngine.Random.Range(0, 2) == 0 ? 90 : -90;
			int rejectedAxis = UnityEngine.Random.Range(0, 3);
			int tracker = 0;
			for (int i = 0; i < 3; i++) {
				if (i == rejectedAxis) {
					continue;
				}
				rotation[i] = tracker == 0 ? firstRotDeg : secondRotDeg;
				tracker++;
			}
		}
		return rotation;
	}

	private void UpdateShadowColor(Color color) {
		shadow.color = color;
	}

	private void LateUpdate() {
		// The glow keeps a fixed world offset from the marker and the camera rotation captured in
		// Start.
		glowTransform.position = transform.position - new Vector3(100f, 100f, -100f);
		glowTransform.rotation = billboardRotation;
	}

	#endregion

}
