/*
 * Controls the UI panels. Initialize sizes the canvas and readies the panels, and SwitchState
 * moves between Gameplay, LevelSelect, Shop and QuitPopup by hiding the current panel and showing
 * the new one in the same vertical direction. While a switch runs, the state is Transitioning and
 * GameManager input stays locked until the new panel's show completes. Static helpers slide a
 * RectTransform one canvas size in or out with LeanTween, and the back button is mapped onto state
 * switches.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UiManager : MonoBehaviour
{
	// Singleton instance.
	private static UiManager _instance;

	// SerializedFields.
	[SerializeField] private ShopPanelController shopPanel;

	[SerializeField] private QuitGameController quitPanel;
	
	public GameplayPanelController gameplayPanel;
	public PersistentPanelController persistentPanel;
	public LevelsPanelController levelsPanel;
	public Camera uiCamera;
	public AnimationCurve lockScaleCurve;
	public AnimationCurve lockShakeCurve;

	// Rect transform reference
	private RectTransform rt;

	// State variables
	private bool initialized;
	private UiState state;
	private UiState previousState;
	private int inputLockCount;
	private IShowable currentPanel;
	
	// Constants
	public const float PanelTransitionTime = 1.0f; // Using float instead of int since its used in mathematical expressions

	// Static properties.
	public static UiManager Instance
	{
		// Found in the scene on first use and cached, and stays null if no UiManager exists.
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<UiManager>();
			}
			return _instance;
		}
	}

	public static UiState CurrentState => Instance.state;

	public static UiState PreviousState => Instance.previousState;
	public static float CanvasWidth { get; private set; }

	public static void SlidePanelOut(RectTransform panel, Direction direction, Action callback = null)
	{
		// Starts at the centre and ends one canvas size away, e.g. Up with a canvas height of 1920
		// ends at (0, 1920), and it needs Initialize to have set rt.
		panel.anchoredPosition = Vector2.zero;
		var target = DirectionToVector(direction);
		var td =LeanTween.move(panel, target, PanelTransitionTime).setEaseInOutQuad();
		if (callback != null) td.setOnComplete(callback);
	}
	
	public static void SlidePanelIn(RectTransform panel, Direction direction, Action callback = null)
	{
		// Starts on the opposite side so incoming and outgoing panels travel the same way: Up
		// enters from below and rises to the centre.
		panel.anchoredPosition = DirectionToVector(ReverseDirection(direction));
		var td = LeanTween.move(panel, Vector2.zero, PanelTransitionTime).setEaseInOutQuad();
		if (callback != null) td.setOnComplete(callback);
	}
	
	public static Direction ReverseDirection(Direction direction)
	{
		switch (direction)
		{
			case Direction.Up: return Direction.Down;
			case Direction.Down: return Direction.Up;
			case Direction.Right: return Direction.Left;
			case Direction.Left: return Direction.Right;
			default: throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
		}
	}

	// Assumes (0, 0) is center of the UI
	public static Vector2 DirectionToVector(Direction direction)
	{
		Vector2 target;
		switch (direction)
		{
			// Height is used for vertical moves and width for horizontal ones, so the panel ends
			// exactly one canvas size away.
			case Direction.Up: target = Vector2.up * Instance.rt.sizeDelta.y; break;
			case Direction.Down: target = Vector2.down * Instance.rt.sizeDelta.y; break;
			case Direction.Right: target = Vector2.right * Instance.rt.sizeDelta.x; break;
			case Direction.Left: target = Vector2.left * Instance.rt.sizeDelta.x; break;
			default: throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
		}
		return target;
	}

	public void Initialize()
	{
		if (initialized) return;
		initialized = true;

		rt = GetComponent<RectTransform>();

		ScaleCanvas();
		state = UiState.Gameplay;
		currentPanel = gameplayPanel;
		// Cached once here and not updated later.
		CanvasWidth = rt.sizeDelta.x;

		persistentPanel.Initialize();
		levelsPanel.Initialize();
		gameplayPanel.Initialize();

		// Panels are initialized before being deactivated, then every child is centred and hidden,
		// and only the gameplay and persistent panels are turned back on.
		for (int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i);
			child.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			child.gameObject.SetActive(false);
		}

		gameplayPanel.gameObject.SetActive(true);
		persistentPanel.gameObject.SetActive(true);
		Core.Adverts.Videos.IsAvailable("default");
	}

	private void ScaleCanvas()
	{
		var h = GameManager.Instance.MainCamera.pixelHeight;
		var w = GameManager.Instance.MainCamera.pixelWidth;
		// Height over width: 2220x1080 gives about 2.06, which is above 16/9 ≈ 1.78, so the scaler
		// matches width only, while at or below 16/9 the configured value stays.
		var ratio = h / (float) w;

		// We need to scale the canvas since our target resolution is 16:9 but sometimes it's 18.5:9 for example
		if (ratio > 16 / 9.0f)
		{
			var scaler = GetComponent<CanvasScaler>();
			scaler.matchWidthOrHeight = 0.0f;
		}
	}

	public void SwitchState(UiState newState)
	{
		// Requests made during a switch are dropped, not queued.
		if (state == UiState.Transitioning)
		{
			Debug.LogWarning("Switching UI state during transition is not supported.");
			return;
		}
		if (newState == state) return;

		if (levelsPanel.RewardPopupVisible)
		{
			// An open reward popup is accepted first, and the same switch is retried from its
			// callback.
			levelsPanel.AcceptReward(() => SwitchState(newState));
			return;
		}
		
		GameManager.LockInput();
		var movementDirection = GetMovementDirection(state, newState);
		
		previousState = state;
		// Transitioning blocks further switches until Callback replaces it when the new panel
		// finishes showing.
		state = UiState.Transitioning;
		
		// We hide the current state
		currentPanel.Hide(movementDirection, currentPanel.Disable);

		// We show the new UI state
		persistentPanel.UpdateIcons(newState);
		// Restores the target state and releases the input lock taken above, and each of the four
		// valid targets passes it to Show.
		void Callback()
		{
			state = newState;
			GameManager.UnlockInput();
		}
		switch (newState)
		{
			case UiState.Gameplay:
				gameplayPanel.Show(movementDirection, Callback);
				currentPanel = gameplayPanel;
				break;
			case UiState.LevelSelect:
				levelsPanel.Show(movementDirection, Callback);
				currentPanel = levelsPanel;
				break;
			case UiState.Shop:
				shopPanel.Show(movementDirection, Callback);
				currentPanel = shopPanel;
				break;
			case UiState.QuitPopup:
				quitPanel.Show(movementDirection, Callback);
				currentPanel = quitPanel;
				break;
			case UiState.Transitioning:
				throw new Exception("Transitioning state is not a valid state switch target!");
			default:
				throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
		}
	}

	public void ShowRateMePopup(Action onRateMeClicked = null)
	{
		// Outside gameplay no popup is shown and the callback runs at once.
		if (state != UiState.Gameplay)
		{
			onRateMeClicked?.Invoke();
			return;
		}
		gameplayPanel.ShowRateMePopup(onRateMeClicked);
	}
	
	public void HandleBackButton()
	{
		if (GameManager.InputLocked) return;
		if (levelsPanel.ActivePanel.unlockPanel.TutorialVisible) return;
		if (gameplayPanel.RateMePopupVisible)
		{
			gameplayPanel.RateMeCancelButtonClicked();
			return;
		}

		// A shop opened from level select returns to level select, other non-gameplay states go
		// back to gameplay, and gameplay opens the quit popup.
		if (previousState == UiState.LevelSelect && state == UiState.Shop)
		{
			SwitchState(UiState.LevelSelect);
			return;
		}
		if (state != UiState.Transitioning && state != UiState.Gameplay)
		{
			SwitchState(UiState.Gameplay);
		}
		// A switch started just above leaves state at Transitioning, and a deferred reward switch
		// leaves it unchanged, so this does not fire in the same call.
		if (state == UiState.Gameplay)
		{
			SwitchState(UiState.QuitPopup);
		}
	}

	public void TriggerCrownEffect()
	{
		gameplayPanel.TriggerCrownEffect();
	}

	
	#region Shortcuts
	// These methods are refs to 'persistentPanel'
	public void UpdateBrickIcon()
	{
		persistentPanel.UpdateBrickIcon();
	}

	public void UpdateHintIcon()
	{
		persistentPanel.UpdateHintIcon();
	}
	#endregion

	public void ReinitializeLevelDots()
	{
		levelsPanel.dotsController.Reinitialize();
	}

	private Direction GetMovementDirection(UiState currentState, UiState newState)
	{
		// Moves to gameplay and moves out of the shop slide panels down, and every other switch
		// slides them up.
		if (newState == UiState.Gameplay) return Direction.Down;
		if (currentState == UiState.Shop) return Direction.Down;
		return Direction.Up;
	}

	public enum Direction { Up, Down, Right, Left }
	public enum UiState { Transitioning, Gameplay, LevelSelect, Shop, QuitPopup }
}
