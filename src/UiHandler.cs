/*
 * Drives the in-game navigation menu. ToggleNavButtons swaps between the single menu button and
 * the menu elements through UiElement show and hide transitions, and a move started in GameManager
 * closes the menu. The level, restart and mute buttons place a TouchMarker at the button's world
 * position and forward the click to LevelManager or GameManager. The mute and level-button alpha
 * and the crown are set directly on their objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slides the nav menu elements in and out behind a single menu button. buttonLockCount counts the
/// transitions still in flight.
/// </summary>
public class UiHandler : MonoBehaviour
{
	private static UiHandler _instance;
	// Prevent player from from spam clicking menu buttons - this property is true when at least one button is blocked
	private bool ButtonsLocked => buttonLockCount > 0;
	[Space,Header("UI Elements"),SerializeField]
	private RectTransform uiParent;
	[SerializeField]
	private List<UiElement> menuElements;
	[SerializeField]
	private UiElement menuButton;
	[SerializeField]
	private Text levelLabel;
	[SerializeField]
	private RectTransform buttonPrev;
	[SerializeField]
	private RectTransform buttonNext;
	[SerializeField]
	private RectTransform buttonMute;
	[SerializeField]
	private RectTransform buttonRestart;
	[SerializeField]
	private Text movesCounter;
	[SerializeField]
	private GameObject crown;
	[Header("Variables"), SerializeField]
	private float buttonAnimationTime = 0.5f;

	/// <summary>
	/// Raised once per menu transition and lowered by the completion callback that ends it, and
	/// ToggleNavButtons ignores clicks while it is above zero.
	/// </summary>
	private int buttonLockCount;
	/// <summary>
	/// The target state, flipped as soon as a show or hide starts rather than when the animation
	/// ends.
	/// </summary>
	private bool menuVisible;
	
	#region Initialization
	
	// References
	private Camera mainCamera;
	
	// State variables
	private int movesDone;
	private bool initialized;

	private Image nextLevelImage;
	private Image prevLevelImage;
	
	// Event handlers/listeners
	private System.Action onMoveStartedHandler;
	private void Start() { Initialize(); }
	/// <summary>
	/// Runs before Start on first enable and again on every re-enable, so the mute alpha reflects
	/// changes made while the object was inactive.
	/// </summary>
	private void OnEnable() { UpdateMuteButton(); }
	private void Initialize()
	{
		// Keeps the OnMoveStarted subscription from being added twice.
		if (initialized) return;
		initialized = true;
		
		mainCamera = GameManager.Instance.MainCamera;
		nextLevelImage = buttonNext.transform.GetChild(0).GetComponent<Image>();
		prevLevelImage = buttonPrev.transform.GetChild(0).GetComponent<Image>();
		movesCounter.gameObject.SetActive(false);
		
		onMoveStartedHandler = HandleOnMoveStarted;
		GameManager.Instance.OnMoveStarted += onMoveStartedHandler;
		
		UpdateMuteButton();
		// The menu starts closed, so only the menu button is shown.
		menuButton.Show(buttonAnimationTime, null, UiElement.InterruptTransitionPolicy.SaveProgress,
						UiElement.InterruptCallbackPolicy.CallImmediately);
	}
	
	#endregion
	
	#region Event handlers

	private void HandleOnMoveStarted()
	{
		HideMenu();
	}
	#endregion

	#region Button locking
	private void LockButtons()
	{
		buttonLockCount++;
	}
	
	private void UnlockButtons()
	{
		buttonLockCount--;
	}
	#endregion
	
	private void ShowMenu()
	{
		if (menuVisible) return;
		menuVisible = true;
		
		// Cancel last transition
		if (menuElements[0].IsTransitioning || menuButton.IsTransitioning) UnlockButtons();
		LockButtons();
		
		// If the buttons are animating in we can just reverse the animation without hiding/showing the menu button
		if (menuElements[0].IsTransitioning)
		{
			for (int i = 0; i < menuElements.Count; i++)
			{
				// Only element 0 carries UnlockButtons, so one transition releases exactly one
				// lock however many elements there are.
				menuElements[i].Show(buttonAnimationTime, i == 0 ? (System.Action) UnlockButtons : null,
									 UiElement.InterruptTransitionPolicy.SaveProgress,
									 UiElement.InterruptCallbackPolicy.Cancel);
			}
		}
		else menuButton.Hide(buttonAnimationTime, () =>
		{
			// Elements start showing only after the menu button has finished hiding, so on this
			// path the two never animate at the same time.
			for (int i = 0; i < menuElements.Count; i++)
				menuElements[i].Show(buttonAnimationTime, i == 0 ? (System.Action) UnlockButtons : null,
									 UiElement.InterruptTransitionPolicy.SaveProgress,
									 UiElement.InterruptCallbackPolicy.CallImmediately);
		}, UiElement.InterruptTransitionPolicy.SaveProgress, UiElement.InterruptCallbackPolicy.Cancel);
	}

	private void HideMenu()
	{
		if (!menuVisible) return;
		menuVisible = false;
		
		// Cancel last transition
		if (menuElements[0].IsTransitioning || menuButton.IsTransitioning) UnlockButtons();
		LockButtons();
		
		// If menu button is animating we can just reverse the animation
		if (menuButton.IsTransitioning)
		{
			menuButton.Show(buttonAnimationTime, UnlockButtons, UiElement.InterruptTransitionPolicy.SaveProgress,
							UiElement.InterruptCallbackPolicy.Cancel);
		}
		else for (int i = 0; i < menuElements.Count; i++)
		{
			// Hiding chains the other way: element 0's completion shows the menu button, and the
			// button's completion releases the lock.
			menuElements[i].Hide(buttonAnimationTime, i == 0
									 ? () => menuButton.Show(buttonAnimationTime, UnlockButtons,
															 UiElement.InterruptTransitionPolicy.SaveProgress,
															 UiElement.InterruptCallbackPolicy.CallImmediately)
									 : (System.Action) null, UiElement.InterruptTransitionPolicy.SaveProgress,
								 UiElement.InterruptCallbackPolicy.Cancel);
		}
	}

	public void LoadNextLevelClicked()
	{
		TouchMarker.Show(UiToWorldPos(buttonNext.transform.position));
		LevelManager.LoadNextLevel(false);
	}

	public void LoadPreviousLevelClicked()
	{
		TouchMarker.Show(UiToWorldPos(buttonPrev.transform.position));
		LevelManager.LoadPreviousLevel(false);
	}

	public void RestartLevelClicked()
	{
		TouchMarker.Show(UiToWorldPos(buttonRestart.transform.position));
		LevelManager.ReloadLevel();
	}

	public void ToggleSoundClicked()
	{
		TouchMarker.Show(UiToWorldPos(buttonMute.transform.position));
		GameManager.Instance.ToggleMute();
		UpdateMuteButton();
	}

	private void UpdateMuteButton()
	{
		var img = buttonMute.transform.GetChild(0).GetComponent<Image>();
		var color = img.color;
		// Half alpha marks the muted state.
		color.a = GameManager.IsGameMuted ? 0.5f : 1f;
		img.color = color;
	}
	
	public void UpdateLevelButtons(bool lockPrev, bool lockNext, bool showCrown)
	{
		var prevColor = prevLevelImage.color;
		var nextColor = nextLevelImage.color;

		// Only the alpha changes here, and the click handlers do not read lockPrev or lockNext.
		prevColor.a = lockPrev ? 0.5f : 1f;
		nextColor.a = lockNext ? 0.5f : 1f;

		prevLevelImage.color = prevColor;
		nextLevelImage.color = nextColor;

		crown.SetActive(showCrown);
	}

	public void ToggleNavButtons()
	{
		// Also blocked while GameManager holds input, e.g. during a UI state switch, while
		// HideMenu triggered by a move start does not pass through this check.
		if (ButtonsLocked || GameManager.InputLocked) return;
		
		if (menuVisible) HideMenu();
		else
		{
			// Only opening the menu places a touch marker.
			TouchMarker.Show(UiToWorldPos(menuButton.transform.position));
			ShowMenu();
		}
	}
	
	private Vector3 UiToWorldPos(Vector3 uiPos)
	{
		// ScreenToWorldPoint uses z as the distance in front of the camera, so the marker lands
		// 1.5 units away, and the button's transform position is treated as a screen position.
		uiPos.z = 1.5f;
		return mainCamera.ScreenToWorldPoint(uiPos);
	}
}
