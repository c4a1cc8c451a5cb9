/*
 * Runs the puzzle's main loop as a scene singleton, reached through the static Instance property.
 * Initialize must run once at startup: it sizes the camera, subscribes to level-load events,
 * starts session tracking and ads, and prepares the move handlers that RegisterAxisHandle attaches
 * to each axis. A move starts by locking input and pre-checking the path; completion unlocks
 * input, then rebuilds or hides the path mesh and raises OnLevelCompleted when the full path is
 * valid. Each frame, Update handles pan, pinch and tap input, advances the timers, and flushes
 * pending saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GameManager : MonoBehaviour
{
	private const string BrickItemKey = "blockBreak";
	private const string HintItemKey = "hint";

	public static LayerMask RaycastLayerMask
	{
		get
		{
			GameManager instance = Instance;
			// A mask value of 0 marks the mask as not yet built, so it is computed on first use
			// and cached on the instance; if neither layer exists, GetMask returns 0 and the
			// lookup repeats on every call.
			if (instance.raycastLayerMask == 0)
			{
				instance.raycastLayerMask = LayerMask.GetMask("Handles", "Blocks");
			}

			return instance.raycastLayerMask;
		}
	}

	public static LayerMask HandlesLayerMask
	{
		get
		{
			GameManager instance = Instance;
			if (instance.handlesLayerMask == 0)
			{
				instance.handlesLayerMask = LayerMask.GetMask("Handles");
			}

			return instance.handlesLayerMask;
		}
	}

	public static GameManager Instance
	{
		get
		{
			// The Unity null check is also true for a destroyed object, so the scene is searched
			// again after the old instance is gone.
			if (_instance == null)
			{
				_instance = FindObjectOfType<GameManager>();
			}

			return _instance;
		}
	}

	public static int CrownsAmount
	{
		get
		{
			var instance = Instance;
			// -1 marks the amount as not yet loaded from DataManager; the setter keeps the cached
			// field and the stored value in step.
			if (instance.crownsAmount == -1)
			{
				DataManager.TryGetInt(DataManager.DataKey.CrownsAmount, out instance.crownsAmount);
			}

			return instance.crownsAmount;
		}

		set
		{
			Instance.crownsAmount = value;
			DataManager.SetInt(DataManager.DataKey.CrownsAmount, value);
		}
	}

	public static int BrickPowerupsAmount
	{
		get
		{
			return Core.Store.GetItemCount(BrickItemKey);
		}
	}

	public static int HintPowerupsAmount
	{
		get
		{
			return Core.Store.GetItemCount(HintItemKey);
		}
	}

	private static GameManager _instance;

	public event System.Action OnMoveCompleted;
	public event System.Action OnMoveStarted;
	public event System.Action OnLevelCompleted;

	private int crownsAmount = -1;
	private int brickPowerupsAmount = -1;
	private int hintPowerupsAmount = -1;

	[SerializeField]
	private PartialPath partialPath;

	public float OrthoSizeRescale { get; private set; }

	private int lockCounter = 0;
	private int sessionNumber = 0;

	private bool adsDisabled = false;
	private bool retryCountIncreased = false;

	public bool SaveDataDirty { get; set; }

	[SerializeField]
	private Camera mainCamera;

	[SerializeField]
	private GameObject[] crowns;

	private LayerMask raycastLayerMask;
	private LayerMask handlesLayerMask;

	private Action<Axis> onMoveStartedHandler;
	private Action<Axis> onMoveCompletedHandler;
	private Action onLevelLoadStartHandler;
	private Action onLevelLoadFinishedHandler;

	public Camera MainCamera { get { return mainCamera; } }

	public static bool IsGameMuted
	{
		get
		{
			return Core.Audio.IsMuted();
		}
	}

	public static float CameraZoom
	{
		get
		{
			return Instance.MainCamera.orthographicSize / 10;
		}
	}

	public static bool InputLocked
	{
		get
		{
			return Instance.lockCounter > 0;
		}
	}

	public static bool AdsDisabled
	{
		get
		{
			return Instance.adsDisabled;
		}
	}

	public static bool IsPayingUser
	{
		get
		{
			// True when any one of the three listed store items has been purchased.
			return Core.Store.IsItemPurchased("deluxePack") || Core.Store.IsItemPurchased("hintPack") || Core.Store.IsItemPurchased("fullGame");
		}
	}

	public AnimationCurve rotationCurve;
	public AnimationCurve translationCurve;
	public AnimationCurve zoomCurve;

	public static float SessionTime
	{
		get
		{
			return Instance.sessionTime;
		}
	}

	public static float LevelTime
	{
		get
		{
			return Instance.levelTime;
		}
	}

	public static int SessionNumber
	{
		get
		{
			return Instance.sessionNumber;
		}
	}

	/// <summary>
	/// Set once per level in HandleOnLevelLoadFinished and cleared when the powerup is spent, so
	/// each powerup works at most once per level.
	/// </summary>
	public static bool IsBlockDestroyUsable { get; private set; }

	public static bool IsHintUsable { get; private set; }

	public int MovesDone { get; private set; }

	public Quaternion CameraRotationQuaternion { get; private set; }
	public Quaternion InverseCameraRotationQuaternion { get; private set; }

	public static void TriggerPathfinderUpdate()
	{
		Instance.TriggerPathfinderUpdateInternal();
	}

	public static void RegisterAxisHandle(Axis axis)
	{
		// These delegates are assigned in Initialize; a handle registered before that subscribes
		// null, which adds no handler.
		axis.OnMoveCompleted += Instance.onMoveCompletedHandler;
		axis.OnMoveStarted += Instance.onMoveStartedHandler;
	}

	public void Initialize()
	{
		Application.targetFrameRate = 60;

		ScaleCamera();
		RecalculatePixelToWorldRatio();

		onMoveStartedHandler = HandleOnMoveStarted;
		onMoveCompletedHandler = HandleOnMoveCompleted;
		onLevelLoadStartHandler = HandleOnLevelLoadStart;
		onLevelLoadFinishedHandler = HandleOnLevelLoadFinished;
		LevelManager.Instance.OnLevelLoadStart += onLevelLoadStartHandler;
		LevelManager.Instance.OnLevelLoadFinished += onLevelLoadFinishedHandler;

		// Maps world positions into the camera-aligned space that MoveCameraInBounds clamps
		// against; the inverse maps back.
		CameraRotationQuaternion = Quaternion.Euler(-24.096f, 50.769f, -26.567f);
		InverseCameraRotationQuaternion = Quaternion.Inverse(CameraRotationQuaternion);
		// Holds at most 32 overlap hits for TryDoAxisMove; further colliders in the sphere are not
		// seen.
		colliderBuffer = new Collider[32];

		DataManager.TryGetBool(DataManager.DataKey.AdsDisabled, out adsDisabled);

		string sessionEndTimestamp;
		// UpdateTimers writes this timestamp on every frame, so a value found here is left from an
		// earlier run, and its SessionEnd event is sent now.
		if (DataManager.TryGetString(DataManager.DataKey.SessionEndTimestamp, out sessionEndTimestamp))
		{
			// If there's a session end timestamp, session did not ended properly
			Tracking.TrackEvent(Tracking.EventType.SessionEnd);
		}

		DataManager.SetString(DataManager.DataKey.SessionStartTimestamp, DateTime.Now.ToString(CultureInfo.InvariantCulture), true);
		Tracking.TrackEvent(Tracking.EventType.SessionStart);

		int currentSessionNumber = DataManager.GetInt(DataManager.DataKey.SessionNumber);
		DataManager.SetInt(DataManager.DataKey.SessionNumber, currentSessionNumber + 1);
		// Example: a stored count of 4 is written back as 5, and 5 becomes this session's number.
		sessionNumber = currentSessionNumber + 1;

		Pathfinder.ClearCells();

		AdsManager.Initialize();

		UiManager.Instance.Initialize();

		// Must come after UiManager.Initialize, because crown positions are read from the UI's
		// move counter.
		SetCrownsPositions();

		if (Core.Plugins.IsInitialized) {
			TryShowStartAd();
		} else {
			// The handler unsubscribes itself, so the start ad is tried only once.
			Core.Plugins.Initialized += OnPluginManagerInitialized;
		}
	}


	private void OnPluginManagerInitialized()
	{
		Core.Plugins.Initialized -= OnPluginManagerInitialized;

		TryShowStartAd();
	}

	private void TryShowStartAd()
	{
		PluginManager.CacheAdWithVariant("GAMEOVER_AD");
		AdsManager.TryShowInterstitialOnGameStart();
	}

	private void ScaleCamera()
	{
		OrthoSizeRescale = 1f;

		var ratio = (float)MainCamera.pixelHeight / MainCamera.pixelWidth;

		// Only screens taller than 16:9 are rescaled. Example: 1080x2400 gives a ratio of 2.22,
		// and a rescale of 2400/1920 * 1080/1080 = 1.25, so the orthographic size grows by 25% and
		// the full width stays in view; at 1080x1920 the rescale stays 1.
		if (ratio > 1920f / 1080f) {
			OrthoSizeRescale = MainCamera.pixelHeight / 1920f * (1080f / MainCamera.pixelWidth);
			MainCamera.orthographicSize *= OrthoSizeRescale;
		}
	}

	void Update()
	{
		HandleInput();
		UpdateTimers();
		HandleDataSave();
	}

	public void ToggleMute()
	{
		Core.Audio.SetMute(!Core.Audio.IsMuted());
		Core.Data.SaveAll();
	}

	public void ShowCrowns()
	{
		crowns[0].SetActive(true);
		// Fewer moves earn more crowns. Example: with movesForCrown 8, movesForTwoCrowns 5 and 6
		// moves done, crowns 0 and 1 show and crown 2 does not.
		crowns[1].SetActive(MovesDone <= LevelManager.Instance.CurrentLevel.movesForCrown);
		crowns[2].SetActive(MovesDone <= LevelManager.Instance.CurrentLevel.movesForTwoCrowns);
	}

	private void SetCrownsPositions()
	{
		for (int i = 0; i < 3; i++)
		{
			crowns[i].GetComponent<MeshRenderer>().sharedMaterial = LevelManager.CrownEffectMaterial;
			// Each UI crown's position goes through the UI camera to the screen, then back into
			// the main camera's world at depth 1.5, so the 3D crown sits over its UI icon.
			Vector3 screenCoordinates = UiManager.Instance.uiCamera.WorldToScreenPoint(UiManager.Instance.gameplayPanel.moveCounter.crowns[i].transform.position);
			screenCoordinates.z = 1.5f;
			crowns[i].transform.position = mainCamera.ScreenToWorldPoint(screenCoordinates);
			crowns[i].transform.position += Vector3.up * 0.1f;
		}
	}

	public void HideCrowns()
	{
		for (int i = 0; i < 3; i++)
		{
			crowns[i].SetActive(false);
		}
	}

	public void UseBrickPowerup()
	{
		// With none left, the shop opens instead and nothing is consumed.
		if (BrickPowerupsAmount <= 0)
		{
			UiManager.Instance.SwitchState(UiManager.UiState.Shop);
			return;
		}

		if (!IsBlockDestroyUsable) return;

		TryRegisterLevelRetry();
		Tracking.TrackEvent(Tracking.EventType.UseBoostBlock);

		Core.Store.ConsumeItem(BrickItemKey, 1);

		Core.Audio.Play(BrickItemKey);
		LevelManager.Instance.DestroyRemovableBlocks();

		IsBlockDestroyUsable = false;

		// The board changed after the blocks were destroyed, so the path is rechecked at once, and
		// the level may complete here.
		TriggerPathfinderUpdateInternal();
		UiManager.Instance.UpdateBrickIcon();
	}

	public void AddBrickPowerups(int amount = 1)
	{
		Core.Store.AddConsumableItems(BrickItemKey, amount);
	    DataManager.Save();
	}

	public void UseHintPowerup()
	{
		if (HintPowerupsAmount <= 0)
		{
			UiManager.Instance.SwitchState(UiManager.UiState.Shop);
			return;
		}

		if (!IsHintUsable) return;
			
		TryRegisterLevelRetry();
		Tracking.TrackEvent(Tracking.EventType.UseBoostHint);

		Core.Store.ConsumeItem(HintItemKey, 1);

		Core.Audio.Play(HintItemKey);

		LevelManager.Instance.PeekSolution();

		IsHintUsable = false;
		UiManager.Instance.UpdateHintIcon();
	}

	public void AddHintPowerups(int amount = 1)
	{
		Core.Store.AddConsumableItems(HintItemKey, amount);
	    DataManager.Save();
	}

	private void HandleOnMoveStarted(Axis axis)
	{
		// Input stays locked from here until HandleOnMoveCompleted decrements the counter.
		lockCounter++;
		MovesDone++;
		TryRegisterLevelRetry();

		axis.DoMoveImmediately();
		// The pathfinder update runs between DoMoveImmediately and DoMoveBackImmediately, so it
		// reads the axis in the state the first call leaves it; the second call undoes that before
		// listeners run.
		TriggerPartialPathfinderUpdate();
		axis.DoMoveBackImmediately();

		if (OnMoveStarted != null)
		{
			OnMoveStarted();
		}

		// If there's no partial path, hide any of it
		bool isPartial;
		bool isPartialPathValid = Pathfinder.IsPartialPathValid(out isPartial);
		// A partial path shown earlier is hidden while the move plays; FinalizePathfinderUpdate
		// shows it again once the move ends.
		if (!isPartialPathValid || isPartial)
		{
			partialPath.Hide();
		}
	}

	private void HandleOnMoveCompleted(Axis axis)
	{
		lockCounter--;

		if (OnMoveCompleted != null)
		{
			OnMoveCompleted();
		}

		FinalizePathfinderUpdate();
	}

	private void TryRegisterLevelRetry()
	{
		// The flag is cleared on each level load, so the first move or powerup use per level
		// records one attempt and one LevelStart event.
		if (!retryCountIncreased)
		{
			retryCountIncreased = true;
			DataManager.IncreaseLevelAttempts(LevelManager.Instance.CurrentLevelId);

			Tracking.TrackEvent(Tracking.EventType.LevelStart);
		}
	}

	private void TriggerPartialPathfinderUpdate()
	{
		// Cells are cleared before LevelManager refills them, so no cell state carries over from
		// the previous board.
		Pathfinder.ClearCells();
		LevelManager.UpdatePathfinder();
		Pathfinder.IsPathValid(false);
	}

	/// <summary>
	/// Three outcomes: a full path completes the level; a valid partial path rebuilds and shows its
	/// mesh; an invalid path hides it. A valid path that is not partial leaves the display
	/// unchanged.
	/// </summary>
	private void FinalizePathfinderUpdate()
	{
		var meshBuilder = MeshBuilder.Instance;

		// First, check if whole path is valid
		if (Pathfinder.IsPathValid(true))
		{
			Core.Audio.Play("lastMove");
			Pathfinder.BuildCompletePathMesh(meshBuilder);
			partialPath.UpdateAndShowPathOnce(meshBuilder);

			Tracking.TrackEvent(Tracking.EventType.LevelEnd);

			// Notify level completed
			if (OnLevelCompleted != null)
			{
				OnLevelCompleted();
			}
		}
		else
		{
			// Then check if partial path is created
			bool isPartial;
			bool isPartialPathValid = Pathfinder.IsPartialPathValid(out isPartial);
			if (isPartialPathValid && isPartial)
			{
				Pathfinder.BuildPartialPathMesh(meshBuilder);
				partialPath.UpdateAndShowPath(meshBuilder);
			}

			// If not, hide any partial path
			if (!isPartialPathValid)
			{
				partialPath.Hide();
			}
		}
	}

	private void TriggerPathfinderUpdateInternal()
	{
		TriggerPartialPathfinderUpdate();
		FinalizePathfinderUpdate();
	}

	private void HandleOnLevelLoadStart()
	{
	}

	private void HandleOnLevelLoadFinished()
	{
		IsHintUsable = true;
		// Block removal is offered only when the loaded level allows it, while the hint is always
		// reset.
		IsBlockDestroyUsable = LevelManager.CanRemoveBlocks;

		MovesDone = 0;

		levelTime = 0f;

		retryCountIncreased = false;
	}

	public void DebugShowAd()
	{
		AdsManager.TryShowInterstitialOnLevelEnd();
	}

	public void DebugShowVid()
	{
		Debug.Log("== AD Video available: " + Core.Adverts.Videos.IsAvailable("default"));
		Core.Adverts.Videos.Show("default");
	}

	/// <summary>
	/// Recalculates camera bounds from level data and resets zoom.
	/// </summary>
	private void RecalculateCameraSettings()
	{
		cameraSpaceBounds = LevelManager.Instance.CurrentLevelBounds;
		maxZoom = 1f;
	}

	#region Input
	/// <summary>
	/// Locks nest: each LockInput needs its own UnlockInput before input resumes, and
	/// ResetInputLock drops every lock at once.
	/// </summary>
	public static void LockInput()
	{
		Instance.lockCounter++;
	}

	public static void UnlockInput()
	{
		Instance.lockCounter--;
		// The counter is clamped at zero, so an extra unlock cannot leave a negative count.
		if (Instance.lockCounter < 0)
		{
			Instance.lockCounter = 0;
		}
	}

	public static void ResetInputLock()
	{
		Instance.lockCounter = 0;
	}

	private void RecalculatePixelToWorldRatio()
	{
		// The world vector (1,0,1) is sqrt(2) units long, and its screen width in pixels gives
		// world units per pixel; if it spans 100 px, pixelToWorld is about 0.0141.
		Vector3 diff = MainCamera.WorldToScreenPoint(new Vector3(1f, 0f, 1f)) - MainCamera.WorldToScreenPoint(Vector3.zero);
		pixelToWorld = Mathf.Sqrt(2) / diff.x;
	}

	private void MoveCameraInBounds(Vector2 movVec)
	{
		// The position is rotated into camera space so that the bounds clamp acts on
		// screen-aligned axes.
		Vector3 oldPos = (CameraRotationQuaternion * mainCamera.transform.position);

		mainCamera.transform.Translate(movVec, Space.World);

		Vector3 newPos = (CameraRotationQuaternion * mainCamera.transform.position);

		Vector3 newInBounds = Vector3.Max(Vector3.Min(newPos, cameraSpaceBounds.max), cameraSpaceBounds.min);
		// Only the in-plane axes are clamped; depth is restored from before the move so panning
		// never changes it.
		newInBounds.z = oldPos.z;

		mainCamera.transform.position = InverseCameraRotationQuaternion * newInBounds;
	}

	private void TryDoAxisMove(Vector3 screenPoint)
	{
		Ray r = MainCamera.ScreenPointToRay(screenPoint);
		RaycastHit hit;

		// A sphere cast of radius 0.3 catches taps that just miss a thin handle.
		if (Physics.Raycast(r, out hit, 1000f, (int)RaycastLayerMask) ||
			Physics.SphereCast(r, 0.3f, out hit, 1000f, (int)RaycastLayerMask))
		{
			if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Handles"))
			{
				var topParent = hit.transform.GetComponentInParent<AxisContainer>();
				if (topParent.CanBeTriggered(hit.transform))
				{
					TouchMarker.Show(hit.transform.position);
					topParent.Clicked();
				}
			}
			else
			{
				// A tap on a block, not a handle, triggers the nearest triggerable handle within
				// 0.8 units of the hit point, if any.
				int hits = Physics.OverlapSphereNonAlloc(hit.point, 0.8f, colliderBuffer, (int)HandlesLayerMask);
				Collider bestCollider = null;
				float minDistance = float.MaxValue;

				for (int i = 0; i < hits; i++)
				{
					Collider col = colliderBuffer[i];

					AxisContainer topParent = col.GetComponentInParent<AxisContainer>();
					if (topParent.CanBeTriggered(col.transform) &&
						Vector3.Distance(col.transform.position, hit.point) < minDistance)
					{
						bestCollider = col;
						minDistance = Vector3.Distance(col.transform.position, hit.point);
					}
				}

				if (bestCollider != null)
				{
					bestCollider.GetComponentInParent<AxisContainer>().Clicked();
					TouchMarker.Show(bestCollider.transform.position);
				}
			}
		}
	}

	public void ResetInputs()
	{
		Input.ResetInputAxes();
	}
	#endregion Input

	#region Camera
	private float pixelToWorld;
	private Bounds cameraSpaceBounds;
	#endregion Camera

	#region Timers
	private float timeSinceLastSave;
	private float sessionTime;
	private float levelTime;

	private void UpdateTimers()
	{
		// Session time uses unscaled time, so it keeps counting while timeScale is 0; level time
		// uses scaled time and pauses with it.
		sessionTime += Time.unscaledDeltaTime;
		levelTime += Time.deltaTime;
		timeSinceLastSave += Time.unscaledDeltaTime;

		// Subtracting 30 keeps the remainder; for example, 30.02 becomes 0.02, so saves stay on a
		// 30-second rhythm despite frame jitter.
		if (timeSinceLastSave > 30f)
		{
			timeSinceLastSave -= 30f;

			DataManager.SetString(DataManager.DataKey.SessionEndTimestamp, DateTime.Now.ToString(CultureInfo.InvariantCulture), false);
			DataManager.SaveImmediately();
		}
		else
		{
			DataManager.SetString(DataManager.DataKey.SessionEndTimestamp, DateTime.Now.ToString(CultureInfo.InvariantCulture), true);
		}
	}
	#endregion Timers

	#region Data Save
	private void HandleDataSave()
	{
		if (SaveDataDirty)
		{
			// Saving happens at most once per frame, however many times the flag was set since the
			// last frame.
			DataManager.SaveImmediately();
			SaveDataDirty = false;
		}
	}
	#endregion Data Save

	#region InputHandling
	private Collider[] colliderBuffer;

	private float maxZoom = 1f;

	private float touchTotalDistance;

	private float doubleTouchBaseDistance;
	private float doubleTouchBaseZoom;

	private Vector2 previousMousePosition;

	private Vector2 previousVelocityVector;

	private Vector2 touchInertiaVector = Vector2.zero;
	private void HandleInput()
	{
		// Inertia runs before the lock check, so the camera keeps gliding during a move. Each
		// frame scales the vector by 1 - 5 * deltaTime, about 0.917 at 60 fps, until its length
		// drops to 0.01 or below.
		if (touchInertiaVector.sqrMagnitude > 0.0001f)
		{
			MoveCameraInBounds(-touchInertiaVector * Time.deltaTime);
			touchInertiaVector -= touchInertiaVector * 5* Time.deltaTime;
		}

		if (lockCounter > 0) return;

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			UiManager.Instance.HandleBackButton();
		}

		if (Input.touchCount == 1)
		{
			var touch = Input.GetTouch(0);

			// Handle single touch
			switch (touch.phase)
			{
				// If it was pressed down, reset total touch distance
				case TouchPhase.Began:
					touchTotalDistance = 0f;
					break;

				case TouchPhase.Stationary:
				case TouchPhase.Moved:
					// Move camera on the plane parallel to the board
					var deltaPos = touch.deltaPosition * pixelToWorld;
					previousVelocityVector = deltaPos/touch.deltaTime;
					touchTotalDistance += deltaPos.magnitude;

					// Panning and inertia apply only when zoom can exceed 1;
					// RecalculateCameraSettings resets maxZoom to 1.
					if (maxZoom > 1f)
					{
						MoveCameraInBounds(-deltaPos);
					}
					break;

				// When touch is released, or touch is unfocused, handle results of touch
				case TouchPhase.Ended:
				case TouchPhase.Canceled:

					// A touch that travelled under 0.3 world units in total counts as a tap.
					if (touchTotalDistance < 0.3f)
					{
						TryDoAxisMove(touch.position);
					}
					else if (maxZoom > 1f)
					{
						Vector2 velVec = touch.deltaPosition / touch.deltaTime * pixelToWorld;
						// If the final delta is zero, the last Moved-phase velocity is kept as it is.
						float factor = previousVelocityVector.magnitude / velVec.magnitude;

						// The final velocity is raised to at least the last Moved velocity.
						// Example: previous magnitude 4 and final 2 give factor 2, so inertia gets
						// magnitude 4 in the final direction.
						touchInertiaVector = velVec.sqrMagnitude > 0f ? velVec * Mathf.Max(1f,factor) : previousVelocityVector;
					}
					break;
			}
		}
		else if (Input.touchCount == 2)
		{
			var touch0 = Input.GetTouch(0);
			var touch1 = Input.GetTouch(1);

			var newDistance = Vector3.Distance(touch0.position, touch1.position);

			if(touch0.phase == TouchPhase.Began || touch1.phase == TouchPhase.Began)
			{
				doubleTouchBaseDistance = newDistance;
				doubleTouchBaseZoom = MainCamera.orthographicSize;
			}
			else if(touch0.phase == TouchPhase.Moved || touch1.phase == TouchPhase.Moved || touch0.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Ended)
			{
				// Fingers moving apart shrink the size, which zooms in. Example: base distance 200
				// and new distance 100 give factor 2, doubling the base size. The result is
				// clamped between 10 and maxZoom * 10, both times OrthoSizeRescale; at maxZoom 1
				// both bounds are equal, so the size stays fixed.
				float factor = doubleTouchBaseDistance / newDistance;

				MainCamera.orthographicSize = Mathf.Max(10 * OrthoSizeRescale, Mathf.Min(doubleTouchBaseZoom * factor, maxZoom * 10f * OrthoSizeRescale));
			}
		}
	}
	#endregion InputHandling

	public static void ResetView()
	{
		var instance = Instance;
		instance.RecalculateCameraSettings();
		// The camera is placed at a fixed offset and shifted by the level bounds' center, with the
		// base size scaled for tall screens.
		instance.MainCamera.transform.position = new Vector3(350f, 350f, -350f);
		instance.MainCamera.transform.Translate(instance.cameraSpaceBounds.center, Space.World);
		instance.MainCamera.orthographicSize = 10f * instance.OrthoSizeRescale;
	}

	/// <summary>
	/// Eases zoom and position toward the reset view over 0.5 seconds with zoomCurve, using the
	/// current cameraSpaceBounds and maxZoom rather than recalculating them.
	/// </summary>
	public IEnumerator ResetViewCoroutine()
	{
		var ct = 0f;

		var startZoom = MainCamera.orthographicSize;
		var startPos = mainCamera.transform.position;

		var endZoom = maxZoom * 10f * OrthoSizeRescale;
		var endPos = new Vector3(350f, 350f, -350f) + InverseCameraRotationQuaternion * cameraSpaceBounds.center;

		if (Mathf.Abs(startZoom - endZoom) < 0.001f && Vector3.Distance(startPos, endPos) < 0.001f)
		{
			yield break;
		}

		while(ct < 0.5f)
		{
			ct += Time.deltaTime;

			// The ratio is clamped so the last frame evaluates the curve at 1, even when ct
			// overshoots 0.5.
			float p = zoomCurve.Evaluate(Mathf.Clamp01(ct/0.5f));

			mainCamera.orthographicSize = Mathf.Lerp(startZoom, endZoom, p);
			mainCamera.transform.position = Vector3.Lerp(startPos, endPos, p);

			yield return null;
		}
	}
}
