/*
 * One page of the levels grid. It holds nine reusable tiles, fills them for one chapter as
 * playable or locked, and slides itself with LeanTween relative to its starting anchored position.
 * Initialize must run first: it captures RectTransform and basePos and creates the tiles that
 * every other method uses. The unlock panel appears only when the chapter is locked and the
 * paywall is not displayed, and each Populate call resets the paywall. A swipe can hand off to
 * FinishHide, whose flag makes a later Hide skip its own slide.
 */
using UnityEngine;

public class LevelsGridController : MonoBehaviour, IShowable
{
    [SerializeField] private GameObject levelTilePrefab;
    [SerializeField] private Transform tilesParent;

    public UnlockPanelController unlockPanel;
    public PayWallController payWallPanel;

    public RectTransform RectTransform { get; private set; }
    public int PanelId { get; private set; }

    private Vector2 basePos;

    private LevelTile[] levelTiles;

    private bool payWallVisible;

    private bool initialized;

    public void Initialize()
    {
        if (initialized)
            return;

        initialized = true;

        RectTransform = GetComponent<RectTransform>();
        basePos = RectTransform.anchoredPosition;

        // Fixed at nine tiles, matching the nine levels per chapter used by Populate and by the
        // panelId * 9 arithmetic in LevelsPanelController.
        levelTiles = new LevelTile[9];

        for (int i = 0; i < 9; i++)
        {
            var tile = Instantiate(levelTilePrefab, tilesParent).GetComponent<LevelTile>();
            tile.Initialize();

            levelTiles[i] = tile;
        }
    }

    public void Populate(int panelId)
    {
        PanelId = panelId;
        // Example: panel 2 covers levels 18 to 26.
        int firstLevelId = panelId * 9;

        payWallVisible = false;
        payWallPanel.Hide();

        for(int i = 0; i < 9; i++)
            levelTiles[i].Populate(firstLevelId + i);
    }

    public void PopulateLocked(int panelId)
    {
        PanelId = panelId;
        int firstLevelId = panelId * 9;

        payWallVisible = false;
        payWallPanel.Hide();

        for(int i = 0; i < 9; i++)
            levelTiles[i].SetToLockedState(firstLevelId + i);
    }

    public void AnimateTilesUnlock(System.Action callback = null)
    {
        for(int i = 0; i < levelTiles.Length; i++)
            levelTiles[i].AnimateAfterUnlock(i == 0 ? callback : null);
    }

    public void ShowTiles()
    {
        tilesParent.gameObject.SetActive(true);
    }

    public void HideTiles()
    {
        tilesParent.gameObject.SetActive(false);
    }

    public void ResolveUnlockPanelVisibility()
    {
        // Reads payWallVisible, so it reflects whichever of Populate/PopulateLocked (which clear
        // it) or DisplayPayWall (which sets it) ran last.
        unlockPanel.gameObject.SetActive(!LevelManager.IsChapterUnlocked(PanelId) && !payWallVisible);
    }

    public void DisplayPayWall()
    {
        payWallVisible = true;
        payWallPanel.Show();
    }

    public void Show(UiManager.Direction direction, System.Action callback = null)
    {
        gameObject.SetActive(true);
        ResolveUnlockPanelVisibility();

        // The panel starts one offset away, on the side opposite the slide direction, and tweens
        // to basePos over 1 second.
        RectTransform.anchoredPosition = basePos + UiManager.DirectionToVector(UiManager.ReverseDirection(direction));

        var tween = LeanTween.move(RectTransform, basePos, 1.0f).setEaseInOutCubic();

        if(callback != null)
            tween.setOnComplete(callback);
    }

    public void Hide(UiManager.Direction direction, System.Action callback = null)
    {
        unlockPanel.StartHide();

        // While FinishHide's tween is still running the page is already leaving, and restarting
        // from basePos would snap it back.
        if(finalizingMovement)
            return;

        // Snaps to basePos first so the slide always starts from the rest position, even after a
        // partial drag.
        RectTransform.anchoredPosition = basePos;
        Vector2 targetPos = basePos + UiManager.DirectionToVector(direction);

        var tween = LeanTween.move(RectTransform, targetPos, 1.0f).setEaseInOutCubic();

        if(callback != null)
            tween.setOnComplete(callback);
    }

    private bool finalizingMovement;

    public void FinishHide(UiManager.Direction direction, float time)
    {
        finalizingMovement = true;
        Vector2 targetPos = basePos + UiManager.DirectionToVector(direction);

        // Duration comes from the caller; the levels panel passes 1 − |speed|, so faster swipes
        // finish sooner.
        LeanTween.move(RectTransform, targetPos, time).setEaseOutCubic().setOnComplete(() => finalizingMovement = false);
    }

    public void Freeze()
    {
        // A cancelled FinishHide never completes, so its flag is cleared here.
        finalizingMovement = false;
        LeanTween.cancel(RectTransform);
    }

    public void Center(float time = 0.5f)
    {
        // Used to snap the page back after a drag that did not switch pages.
        LeanTween.move(RectTransform, basePos, time).setEaseOutCubic();
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
