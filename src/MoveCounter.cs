/*
 * Shows the moves left for each crown as three sliders that drain one step per move, dimming a
 * crown once its slider is empty. Initialize subscribes Populate to level-load-finished and
 * UpdateCounter to move-started. Populate fades the panel in and refills the sliders from the
 * current level. Hide fades it out, while HideInstantly deactivates it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MoveCounter : MonoBehaviour
{
    public Image[] crowns;

    [SerializeField] private Slider[] sliders;

    [SerializeField] private Text oneCrownAmount;
    [SerializeField] private Text twoCrownsAmount;

    private CanvasGroup canvasGroup;

    private Action onLevelLoadFinishedHandler;
    private Action onMoveStartedHandler;

    private bool isVisible;
    private bool initialized;

    /// <summary>
    /// Guarded so the events are subscribed only once; a second subscription would drain two steps
    /// per move.
    /// </summary>
    public void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        canvasGroup = GetComponent<CanvasGroup>();
        onLevelLoadFinishedHandler = Populate;
        onMoveStartedHandler = UpdateCounter;

        LevelManager.Instance.OnLevelLoadFinished += onLevelLoadFinishedHandler;
        GameManager.Instance.OnMoveStarted += onMoveStartedHandler;
    }

    private void Populate()
    {
        canvasGroup.alpha = 0f;
        gameObject.SetActive(true);

        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (alpha) => canvasGroup.alpha = alpha, 0, 1, 0.5f);

        isVisible = true;

        // Assumes at least three crown images and restores all of them to full white for the new
        // level.
        for (int i = 0; i < 3; i++)
        {
            crowns[i].color = Color.white;
        }

        var level = LevelManager.Instance.CurrentLevel;

        var movesForOneCrown = level.movesForCrown;
        var movesForTwoCrowns = level.movesForTwoCrowns;

        oneCrownAmount.text = movesForOneCrown.ToString();
        twoCrownsAmount.text = movesForTwoCrowns.ToString();

        // Slider maxima come from the level. With movesForCrown 20 and movesForTwoCrowns 12 they
        // are 12, 8 and 12.
        sliders[0].maxValue = movesForTwoCrowns;
        sliders[1].maxValue = movesForOneCrown - movesForTwoCrowns;
        sliders[2].maxValue = movesForTwoCrowns;

        for (int i = 0; i < sliders.Length; i++)
        {
            sliders[i].value = sliders[i].maxValue;
        }
    }

    private void UpdateCounter()
    {
        // Scans from the last slider toward the first and decrements the first one that is not
        // empty by 1, tweened over 0.3 s. Each empty slider passed on the way dims its crown to
        // half alpha, but crown 0 is never dimmed.
        for (int i = sliders.Length - 1; i >= 0; i--)
        {
            if (sliders[i].value > sliders[i].minValue)
            {
                var slider = sliders[i];

                LeanTween.value(sliders[i].gameObject, (value) => slider.value = value, sliders[i].value, sliders[i].value - 1, 0.3f);

                return;
            }

            if (i != 0)
            {
                crowns[i].color = new Color(1f, 1f, 1f, 0.5f);
            }
        }
    }

    public void HideInstantly()
    {
        if (!isVisible) return;
        isVisible = false;
        gameObject.SetActive(false);    
    }

    /// <summary>
    /// Fade time scales with the current alpha, so a panel at alpha 0.6 fades out in 0.3 s and is
    /// then deactivated.
    /// </summary>
    public void Hide()
    {
        if (!isVisible) return;
        isVisible = false;

        var startAlpha = canvasGroup.alpha;
        var time = 0.5f * startAlpha;

        gameObject.SetActive(true);

        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (alpha) => canvasGroup.alpha = alpha, startAlpha, 0, time).setOnComplete(() => gameObject.SetActive(false));
    }
}
