/*
 * Drives the in-game panel. Show and Hide slide the panel through UiManager, and they also show or
 * hide the level's blocks and the restart button. The rating popup keeps one pending callback,
 * which either of its buttons runs once and then clears. Initialize is guarded, so the move
 * counter is set up at most once.
 */
using JetBrains.Annotations;
using UnityEngine;

public class GameplayPanelController : MonoBehaviour, IShowable
{
    public MoveCounter moveCounter;

    [SerializeField] private UiElement restartButton;
    [SerializeField] private GameObject rateMePopup;

    public bool RateMePopupVisible => rateMePopup.activeInHierarchy;

    private System.Action onRateMeClicked;
    private bool initialized;

    public void Show(UiManager.Direction direction, System.Action callback = null)
    {
        gameObject.SetActive(true);
        LevelManager.Instance.ShowBlocks();
        UiManager.SlidePanelIn(GetComponent<RectTransform>(), direction, callback);
        restartButton.Show();
    }

    public void Hide(UiManager.Direction direction, System.Action callback = null)
    {
        restartButton.Hide();
        LevelManager.Instance.HideBlocks();
        UiManager.SlidePanelOut(GetComponent<RectTransform>(), direction, callback);
    }

    public void ShowRateMePopup(System.Action onClick = null)
    {
        // Each call replaces any callback still pending from an earlier popup; passing null leaves
        // both buttons with nothing to run.
        onRateMeClicked = onClick;
        rateMePopup.gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public void Initialize()
    {
        if (initialized)
            return;

        initialized = true;

        moveCounter.Initialize();
    }

    public void TriggerCrownEffect()
    {
        moveCounter.HideInstantly();
    }

    [UsedImplicitly]
    public void RestartLevelButtonClicked()
    {
        // Restart clicks are dropped while GameManager reports input as locked.
        if(GameManager.InputLocked)
            return;

        moveCounter.Hide();
        LevelManager.ReloadLevel();
    }

    [UsedImplicitly]
    public void RateMeAcceptButtonClicked()
    {
        // The rated flag is written and saved at once, before the rating page is opened.
        DataManager.SetBool(DataManager.DataKey.HasUserRatedApp, true);
        DataManager.SaveImmediately();
        rateMePopup.gameObject.SetActive(false);
        Core.Plugins.Social.Rating.OpenRatePage();

        if (onRateMeClicked != null)
        {
            onRateMeClicked();
            // Cleared after the call so a second click on the popup cannot run it again.
            onRateMeClicked = null;
        }
    }

    [UsedImplicitly]
    public void RateMeCancelButtonClicked()
    {
        rateMePopup.gameObject.SetActive(false);

        if (onRateMeClicked != null)
        {
            onRateMeClicked();
            onRateMeClicked = null;
        }
    }
}
