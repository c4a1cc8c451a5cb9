/*
 * Runs the chapter-select screen. Two grid pages alternate as the visible page and the incoming
 * one, chosen by panelSwapFlag: a switch fills the hidden page, slides both, then flips the flag.
 * Chapters hold nine levels each, and pages above 4 sit behind a paywall until paid chapters are
 * unlocked. A locked chapter shows an unlock panel that spends crowns, which leads to a reward
 * popup whose dismissal animates the tiles. Swipes in Update drag the active page and then either
 * finish the switch or recenter it. Animations lock input until their callbacks unlock it.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class LevelsPanelController : MonoBehaviour, IShowable
{
    [SerializeField] private Text crownsText;
    [SerializeField] private LevelsGridController[] gridPanels;

    [SerializeField] private Image leftArrow;
    [SerializeField] private Image rightArrow;

    [SerializeField] private UiElement settingsButton;
    [SerializeField] private UiElement settingsPanel;

    public DotsController dotsController;

    [SerializeField] private Image muteButtonImage;
    [SerializeField] private Image gpgsButtonImage;

    [SerializeField] private Image settingsButtonImage;

    [SerializeField] private GameObject gdprButton;

    public LevelsGridController ActivePanel
    {
        // ActivePanel and InactivePanel always name different entries of the two-element array;
        // flipping panelSwapFlag swaps their roles without moving any object.
        get { return gridPanels[panelSwapFlag ? 1 : 0]; }
    }

    public LevelsGridController InactivePanel
    {
        get { return gridPanels[panelSwapFlag ? 0 : 1]; }
    }

    public int PanelsCount
    {
        // Rounds up so a partial last chapter still gets a page, e.g. 100 levels give 12 pages.
        get { return Mathf.CeilToInt(LevelManager.LevelsCount / 9.0f); }
    }

    public bool RewardPopupVisible { get; private set; }

    /// <summary>
    /// -1 means no page shown yet for currentPanelId, and no requested page for panelToShow, which
    /// Show consumes and resets.
    /// </summary>
    private int currentPanelId = -1;
    private int panelToShow = -1;

    private const float InactiveMenuButtonAlpha = 0.5f;

    private bool initialized;

    private bool panelSwapFlag;

    private bool gpgsLoginInProgress;

    public void Initialize()
    {
        if (initialized)
            return;

        initialized = true;

        dotsController.Initialize();

        if (gridPanels.Length != 2)
            throw new System.Exception("Two grid panels with levels have to be attached to LevelsPanelController!");

        for (int i = 0; i < gridPanels.Length; i++)
            gridPanels[i].Initialize();

        // Page 0 starts as the active one, matching panelSwapFlag = false below.
        gridPanels[0].gameObject.SetActive(true);
        gridPanels[1].gameObject.SetActive(false);

        panelSwapFlag = false;

        // All three login outcomes route to UpdateGpgsButton, which also clears
        // gpgsLoginInProgress.
        Core.Plugins.GameServices.LoginSuccess += UpdateGpgsButton;
        Core.Plugins.GameServices.LoginFail += UpdateGpgsButton;
        Core.Plugins.GameServices.LoggedOut += UpdateGpgsButton;

        UpdateButtonColor(muteButtonImage, !GameManager.IsGameMuted);
        UpdateGpgsButton();
    }

    [UsedImplicitly]
    public void LeftArrowClicked()
    {
        if (GameManager.InputLocked)
            return;

        int newPanelId = currentPanelId - 1;

        // The left arrow stops at page 0.
        if (newPanelId < 0)
            return;

        ShowPanel(newPanelId);
    }

    [UsedImplicitly]
    public void RightArrowClicked()
    {
        if (GameManager.InputLocked)
            return;

        int newPanelId = currentPanelId + 1;

        // The right arrow stops at PanelsCount - 1; ShowPanel can still redirect to the paywall
        // page.
        if (newPanelId >= PanelsCount)
            return;

        ShowPanel(newPanelId);
    }

    [UsedImplicitly]
    public void SettingsButtonClicked()
    {
        if (GameManager.InputLocked)
            return;

        GameManager.LockInput();

        // Input stays locked until the settings panel's show or hide animation calls back; the
        // settings button is dimmed while the panel is open.
        if (settingsPanel.IsVisible)
        {
            settingsPanel.Hide(callback: GameManager.UnlockInput);
            UpdateButtonColor(settingsButtonImage, true);
        }
        else
        {
            settingsPanel.Show(callback: GameManager.UnlockInput);
            UpdateButtonColor(settingsButtonImage, false);
        }
    }

    [UsedImplicitly]
    public void ToggleSoundClicked()
    {
        if (GameManager.InputLocked)
            return;

        GameManager.Instance.ToggleMute();
        UpdateButtonColor(muteButtonImage, !GameManager.IsGameMuted);
    }

    [UsedImplicitly]
    public void GpgsButtonClicked()
    {
        if (GameManager.InputLocked)
            return;

        // Further taps are ignored until one of the GameServices events calls UpdateGpgsButton and
        // clears the flag.
        if (gpgsLoginInProgress)
            return;

        gpgsLoginInProgress = true;

        if (Core.Plugins.GameServices.IsLoggedIn())
            Core.Plugins.GameServices.LogOut();
        else
            Core.Plugins.GameServices.LogIn();
    }

    [UsedImplicitly]
    public void GdprButtonClicked()
    {
        if (GameManager.InputLocked)
            return;

        ConsentManager.Instance.ShowConsent();
    }

    private void UpdateButtonColor(Image buttonImage, bool isActive)
    {
        var c = buttonImage.color;
        // Active buttons are fully opaque; inactive ones drop to 0.5 alpha.
        c.a = isActive ? 1.0f : InactiveMenuButtonAlpha;
        buttonImage.color = c;
    }

    private void UpdateGpgsButton()
    {
        gpgsLoginInProgress = false;
        UpdateButtonColor(gpgsButtonImage, Core.Plugins.GameServices.IsLoggedIn());
    }

    public void SetPanelToShow(int panelId)
    {
        panelToShow = panelId;
    }

    public void Show(UiManager.Direction direction, System.Action callback = null)
    {
        crownsText.text = GameManager.CrownsAmount.ToString();

        gameObject.SetActive(true);

        settingsButton.Show();
        gdprButton.SetActive(ConsentManager.Instance.IsUE());
        UpdateButtonColor(muteButtonImage, !GameManager.IsGameMuted);

        // Without a requested page, the page holding the current level is shown; both paths are
        // instant because the whole screen slides in.
        if (panelToShow == -1)
            ShowPanelWithLevel(LevelManager.Instance.CurrentLevelId, true);
        else
            ShowPanel(panelToShow, true);

        System.Action cb;

        // The unlock tutorial is queued only when opening on chapter 1 while it is locked and at
        // least 15 crowns are owned. It runs after the slide-in and before the caller's callback.
        // This check must stay above the reset of panelToShow.
        if (!LevelManager.IsChapterUnlocked(1) && panelToShow == 1 && GameManager.CrownsAmount >= 15)
        {
            // Captured so the tutorial targets the page shown now, even if a later switch flips
            // panelSwapFlag before the slide ends.
            var activePanel = ActivePanel;

            cb = () =>
            {
                activePanel.unlockPanel.TryShowTutorial();
                if(callback != null)
                    callback();
            };
        }
        else
            cb = callback;

        panelToShow = -1;

        UiManager.SlidePanelIn(GetComponent<RectTransform>(), direction, cb);
    }

    public void Hide(UiManager.Direction direction, System.Action callback = null)
    {
        settingsButton.Hide();
        settingsPanel.Hide();
        UpdateButtonColor(settingsButtonImage, true);
        UiManager.SlidePanelOut(GetComponent<RectTransform>(), direction, callback);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public void ShowPanel(int panelId, bool instant = false)
    {
        // An open reward popup is dismissed first, and the requested switch is retried from its
        // callback once RewardPopupVisible is false.
        if(RewardPopupVisible)
        {
            AcceptReward(() => ShowPanel(panelId, instant));
            return;
        }

        // Without paid chapters, any page above 4 is forced to 5, the paywall page, with no right
        // arrow (e.g. requesting 8 shows 5). Otherwise page 11 is the last one without a right
        // arrow.
        bool blockDoorsOpened = !LevelManager.PaidChaptersUnlocked && panelId > 4;

        if(blockDoorsOpened)
        {
            rightArrow.gameObject.SetActive(false);
            panelId = 5;
        }
        else
            rightArrow.gameObject.SetActive((panelId == 11) ? false : true);

        leftArrow.gameObject.SetActive((panelId == 0) ? false : true);

        // Re-showing the current page repopulates it in place without sliding.
        if(currentPanelId == panelId)
            instant = true;

        dotsController.UpdateDots(panelId);

        int prevPanelId = currentPanelId;
        currentPanelId = panelId;

        // Instant updates refill the visible page; animated ones prepare the hidden page that
        // slides in.
        var levelPanel = instant ? ActivePanel : InactivePanel;

        // On the paywall page the tiles are filled as locked and hidden, and the paywall is
        // displayed, so the visibility step below keeps the unlock panel hidden.
        if(blockDoorsOpened)
        {
            levelPanel.PopulateLocked(panelId);
            levelPanel.HideTiles();
            levelPanel.unlockPanel.Populate(panelId);
            levelPanel.DisplayPayWall();
        }
        else if(LevelManager.IsChapterUnlocked(panelId))
        {
            levelPanel.ShowTiles();
            levelPanel.Populate(panelId);
        }
        else
        {
            levelPanel.PopulateLocked(panelId);
            levelPanel.HideTiles();
            levelPanel.unlockPanel.Populate(panelId);
        }

        levelPanel.ResolveUnlockPanelVisibility();

        if (instant)
            return;

        GameManager.LockInput();

        // A higher page slides the pages left and a lower one right, e.g. 3 → 4 uses Left.
        var direction = (panelId > prevPanelId) ? UiManager.Direction.Left : UiManager.Direction.Right;

        // The old page deactivates itself when its slide-out finishes.
        ActivePanel.Hide(direction, ActivePanel.Disable);
        var inactivePanel = InactivePanel;
        inactivePanel.Show(direction, () =>
        {
            // Input stays locked from above until the incoming page has fully slid in.
            inactivePanel.unlockPanel.TryShowTutorial();
            GameManager.UnlockInput();
        });

        // The flip comes after both tweens are started, so ActivePanel and InactivePanel above
        // still refer to the old pair.
        panelSwapFlag = !panelSwapFlag;
    }

    public void ShowPayWall()
    {
        // Goes through ShowPanel, which shows page 5 as the paywall only while paid chapters are
        // locked.
        ShowPanel(5);
    }

    [UsedImplicitly]
    public void UnlockPanelClicked()
    {
        // Without enough crowns, or on a chapter already unlocked (a repeated tap during the
        // animation), the tap does nothing; the chapter is unlocked and two brick and one hint
        // power-ups granted right away, before any animation.
        int crownsCost = LevelManager.Instance.CrownsRequiredForChapter(ActivePanel.PanelId);
        int availableCrowns = GameManager.CrownsAmount;

        if(availableCrowns < crownsCost || LevelManager.IsChapterUnlocked(ActivePanel.PanelId))
            return;

        LevelManager.UnlockChapter(ActivePanel.PanelId);

        GameManager.LockInput();

        GameManager.Instance.AddBrickPowerups(2);
        GameManager.Instance.AddHintPowerups(1);

        // RewardPopupVisible turns true only when the unlock animation ends, and input unlocks
        // once the popup has appeared.
        ActivePanel.unlockPanel.AnimateUnlock(() =>
        {
            RewardPopupVisible = true;

            ActivePanel.unlockPanel.AnimatePopupShow(GameManager.UnlockInput);
        });
    }

    [UsedImplicitly]
    public void UnlockPayWallClicked()
    {
        // The purchase outcome arrives later in UnlockPayWallResult.
        Core.Store.TryItemPurchaseForRealMoney("fullGame", UnlockPayWallResult);
    }

    [UsedImplicitly]
    public void AcceptRewardClicked()
    {
        AcceptReward(() =>
        {
            // Loads the chapter's first level, e.g. chapter 3 starts at level 27.
            LevelManager.LoadLevel(ActivePanel.PanelId * 9, false, true);
            UiManager.Instance.SwitchState(UiManager.UiState.Gameplay);
        });
    }

    /// <summary>
    /// Clears RewardPopupVisible at once so swipes and ShowPanel stop deferring. It then hides the
    /// popup, reveals and animates the tiles, and runs the callback before unlocking input.
    /// </summary>
    public void AcceptReward(System.Action callback = null)
    {
        GameManager.LockInput();
        RewardPopupVisible = false;

        ActivePanel.ShowTiles();

        ActivePanel.unlockPanel.AnimatePopupHide(false, () =>
        {
            ActivePanel.AnimateTilesUnlock(() =>
            {
                if(callback != null)
                    callback();
                GameManager.UnlockInput();
            });
        });
    }

    [UsedImplicitly]
    public void AdRewardClicked()
    {
        GameManager.LockInput();

        // The playback outcome arrives in AdRewardResult.
        Core.Adverts.Videos.Show("default", AdRewardResult);
        Core.Adverts.Videos.IsAvailable("default");
    }

    private void AdRewardResult(string variant, Valtanix.Advertisements.VideoPlaybackResult result)
    {
        // A finished video grants two brick and one hint power-ups and hides the popup with true
        // rather than false. Any other outcome dismisses it the plain way; both paths then load
        // the chapter's first level.
        if (result == Valtanix.Advertisements.VideoPlaybackResult.Finished)
        {
            Tracking.TrackEvent(Tracking.EventType.ClickRewardVideo);

            GameManager.Instance.AddBrickPowerups(2);
            GameManager.Instance.AddHintPowerups(1);

            GameManager.LockInput();
            RewardPopupVisible = false;

            ActivePanel.ShowTiles();

            ActivePanel.unlockPanel.AnimatePopupHide(true, () =>
            {
                ActivePanel.AnimateTilesUnlock(() =>
                {
                    LevelManager.LoadLevel(ActivePanel.PanelId * 9, false, true);
                    UiManager.Instance.SwitchState(UiManager.UiState.Gameplay);
                    GameManager.UnlockInput();
                });
            });
        }
        else
            AcceptReward(() =>
            {
                LevelManager.LoadLevel(ActivePanel.PanelId * 9, false, true);
                UiManager.Instance.SwitchState(UiManager.UiState.Gameplay);
            });

        GameManager.UnlockInput();
    }

    private void UnlockPayWallResult(string key, bool success)
    {
        // An unsuccessful result changes nothing.
        if(!success)
            return;

        DataManager.SaveImmediately();

        GameManager.LockInput();

        // After paid chapters unlock, the dots are rebuilt and set to the current page, and the
        // right arrow the paywall page had hidden reappears.
        LevelManager.Instance.UnlockPaidChapters();
        dotsController.Reinitialize();
        dotsController.UpdateDots(currentPanelId);

        rightArrow.gameObject.SetActive(true);

        // The paywall animates away first, then the unlock panel's lock animation runs, and input
        // unlocks when it ends.
        ActivePanel.payWallPanel.AnimateUnlock(() =>
        {
            ActivePanel.unlockPanel.AnimateLock(GameManager.UnlockInput);
        });
    }

    public void ShowPanelWithLevel(int levelId, bool instant = false)
    {
        // Out-of-range ids are logged and ignored; otherwise the page is levelId / 9, e.g. level
        // 20 is on page 2.
        if (levelId < 0 || levelId >= LevelManager.LevelsCount)
        {
            Debug.LogError("Invalid level requested for panel switch (requested: " + levelId + " count: " + LevelManager.LevelsCount + ").");
            return;
        }

        int panelId = levelId / 9;
        ShowPanel(panelId, instant);
    }

    #region Swipes

    /// <summary>
    /// Swipe state in canvas units. startPos is where the press began, lastFramePos is the previous
    /// frame's x, and speed is the last frame's movement as a fraction of canvas width.
    /// </summary>
    private float startPos;
    private float lastFramePos;

    private float speed;

    private bool touchStarted;

    private void Update()
    {
        if (RewardPopupVisible)
            return;

        if (ActivePanel.unlockPanel.TutorialVisible)
            return;

        // A drag in progress holds the input lock itself, so it must keep being processed while
        // locked.
        if(GameManager.InputLocked && !touchStarted)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            lastFramePos = startPos = ScreenToRt(Input.mousePosition.x);
        }
        else if(Input.GetMouseButton(0))
        {
            var pos = ScreenToRt(Input.mousePosition.x);
            var diff = pos - startPos;

            if (!touchStarted)
            {
                // Movement under 0.05 canvas units does not start a drag; past it, the drag takes
                // the input lock.
                if (Mathf.Abs(diff) < 0.05f)
                    return;

                touchStarted = true;
                GameManager.LockInput();
            }

            speed = (pos - lastFramePos) / UiManager.CanvasWidth;
            var newPos = ActivePanel.RectTransform.anchoredPosition;
            // The page's x is set to the raw offset from the press point.
            newPos.x = diff;

            ActivePanel.RectTransform.anchoredPosition = newPos;

            lastFramePos = pos;
        }
        else if(Input.GetMouseButtonUp(0))
        {
            // A switch needs a direction that CanSwitchPanel allows and a last-frame speed above
            // 0.02. Negative speed (dragging left) goes to the next page, and speed 0.1 gives a
            // 0.9 s finishing slide.
            if (CanSwitchPanel(speed) && Mathf.Abs(speed) > 0.02f)
            {
                var direction = (speed > 0) ? UiManager.Direction.Right : UiManager.Direction.Left;
                ActivePanel.FinishHide(direction, 1.0f - Mathf.Abs(speed));
                // FinishHide runs before ShowPanel so that the old page's Hide sees
                // finalizingMovement and skips its own slide.
                ShowPanel(ActivePanel.PanelId + ((speed < 0.0f) ? 1 : -1));
            }
            else
                ActivePanel.Center();

            speed = 0.0f;
        }
        else
        {
            // The first frame with no button held ends the drag and releases its input lock.
            GameManager.UnlockInput();
            touchStarted = false;
        }
    }

    private float ScreenToRt(float screenPos)
    {
        // Converts screen pixels to canvas units, e.g. half the screen width maps to half of
        // CanvasWidth.
        return (screenPos / Screen.width) * UiManager.CanvasWidth;
    }

    private bool CanSwitchPanel(float panelSpeed)
    {
        // Page 0 only allows moving forward (negative speed), page 11 only back, and the paywall
        // range (above 4 without paid chapters) only back.
        if (ActivePanel.PanelId == 0)
            return panelSpeed < 0.0f;
        
        if (ActivePanel.PanelId == 11)
            return panelSpeed > 0.0f;
        
        bool blockDoorsOpened = !LevelManager.PaidChaptersUnlocked && ActivePanel.PanelId > 4;

        if(blockDoorsOpened)
            return panelSpeed > 0.0f;

        return true;
    }

    #endregion
}
