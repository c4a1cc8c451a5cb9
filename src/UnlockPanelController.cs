/*
 * Drives a chapter lock panel. Populate fills it for a chapter id from the crown count, Update
 * wiggles the lock on a repeating cycle while the chapter is unlockable, and LeanTween sequences
 * play the unlock, relock and reward popup animations. Initialize runs only from Populate and
 * caches the curves and base positions, so Populate must run before the other animations rely on
 * them. The popup hide flies the chosen brick and hint panels to the persistent panel's buttons.
 * It then restores every parent, position, scale and alpha so the panel can be reused.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockPanelController : MonoBehaviour
{
    [SerializeField] private RectTransform background;
    [SerializeField] private RectTransform lockParent;
    [SerializeField] private RectTransform lockButton;
    [SerializeField] private RectTransform lockBody;
    [SerializeField] private RectTransform lockTop;
    [SerializeField] private Text crownsText;
    [SerializeField] private Image chapterImage;
    [SerializeField] private CanvasGroup chapterBadge;
    [SerializeField] private Image chapterBadgeImage;
    [SerializeField] private RectTransform brickBonusNormalPanel;
    [SerializeField] private RectTransform hintBonusNormalPanel;
    [SerializeField] private RectTransform brickBonusAdPanel;
    [SerializeField] private RectTransform hintBonusAdPanel;
    [SerializeField] private CanvasGroup normalPanelsParent;
    [SerializeField] private CanvasGroup adPanelsParent;
    /// <summary>
    /// Copied from UiManager in Initialize and null until then.
    /// </summary>
    private AnimationCurve lockScaleCurve;
    private AnimationCurve lockShakeCurve;
    [SerializeField] private Sprite[] chapterSprites;

    [Header("Tutorial")]
    [SerializeField] private Animation[] tutorialRewardAnimations = null;
    [SerializeField] private GameObject tutorialOverlay = null;
    /// <summary>
    /// Captured once in Initialize; used to reset the lock top after the unlock animation slides it
    /// up.
    /// </summary>
    private Vector2 lockTopBasePos;
    /// <summary>
    /// Restored as is when the ad group is shown; used with x set to 0 when it is not.
    /// </summary>
    private Vector2 normalRewardPanelBasePos;
    private int assignedId;
    /// <summary>
    /// True when owned crowns cover the chapter's requirement. It turns on the lock button effects
    /// and the Update wiggle, and AnimateUnlock clears it.
    /// </summary>
    private bool unlockable;
    /// <summary>
    /// Set by StartHide; it only silences the wiggle sound, while the wiggle motion continues.
    /// </summary>
    private bool isHiding = false;
    /// <summary>
    /// Keeps the wiggle sound to one play per 1.7 second cycle.
    /// </summary>
    private bool audioPlayedThisLoop = false;
    private bool showTutorial;
    
    
    /// <summary>
    /// Time within the current wiggle cycle: 0 to 1 s is idle, 1 to 1.7 s is shake.
    /// </summary>
    private float timePassed;
    private bool initialized;

    /// <summary>
    /// True only while the panel is active in the hierarchy and TryShowTutorial chose the tutorial
    /// case.
    /// </summary>
    public bool TutorialVisible { get { return gameObject.activeInHierarchy && showTutorial; } }

    /// <summary>
    /// Base positions are read on the first call only, so at that moment they must be the rest
    /// positions, before any tween moves them.
    /// </summary>
    private void Initialize()
    {
        if (initialized) return;
        initialized = true;
        lockScaleCurve = UiManager.Instance.lockScaleCurve;
        lockShakeCurve = UiManager.Instance.lockShakeCurve;
        lockTopBasePos = lockTop.anchoredPosition;
        normalRewardPanelBasePos = normalPanelsParent.GetComponent<RectTransform>().anchoredPosition;
    }

    /// <summary>
    /// panelId indexes chapterSprites and names the chapter for LevelManager. Example: 12 crowns
    /// owned against 15 required shows "12/15" and leaves the chapter locked. Scales, lock top
    /// position, tutorial flag and timer are all reset so a reused panel starts clean.
    /// </summary>
    public void Populate(int panelId)
    {
        Initialize();
        assignedId = panelId;
        int crownsRequired = LevelManager.Instance.CrownsRequiredForChapter(panelId);
        int currentCrowns = GameManager.CrownsAmount;
        chapterImage.sprite = chapterBadgeImage.sprite = chapterSprites[panelId];
        crownsText.text = $"{currentCrowns}/{crownsRequired}";
        isHiding = false;
        unlockable = currentCrowns >= crownsRequired;
        // Update stops rotating the lock body once the chapter is not unlockable, so a tilt left
        // by an earlier wiggle is cleared here.
        if (!unlockable)
        {
            lockBody.transform.rotation = Quaternion.identity;
        }

        lockButton.GetComponent<BlinkImage>().enabled = unlockable;
        lockButton.GetComponentInChildren<Blink>(true).enabled = unlockable;
        lockButton.GetComponent<Button>().enabled = unlockable;
        lockButton.GetComponent<PulseEffect>().enabled = unlockable;
        
        gameObject.SetActive(true);
        lockParent.localScale = Vector3.one;
        chapterImage.transform.localScale = Vector3.one;
        lockTop.anchoredPosition = lockTopBasePos;
        lockParent.gameObject.SetActive(true);
        chapterImage.gameObject.SetActive(true);
        showTutorial = false;
        // Starting the timer at zero gives a one second pause before the first wiggle.
        timePassed = 0.0f;
    }

    public void StartHide()
    {
        isHiding = true;
    }

    public void TryShowTutorial()
    {
        // The tutorial appears only for panel id 1, and only when that chapter is unlockable.
        showTutorial = unlockable && assignedId == 1;
        tutorialOverlay.SetActive(showTutorial);
    }

    /// <summary>
    /// Straightens the lock over 0.2 s. Then, in parallel, the lock top moves 90 units up after a
    /// 0.2 s delay, while the chapter image and lock group each shrink over 0.7 s along
    /// lockScaleCurve. When the lock group finishes, the other two tweens are cancelled and scale,
    /// position and visibility are reset before callback runs.
    /// </summary>
    public void AnimateUnlock(System.Action callback = null)
    {
        gameObject.SetActive(true);
        lockParent.gameObject.SetActive(true);
        chapterImage.gameObject.SetActive(true);
        tutorialOverlay.SetActive(false);
        // Without this, Update would keep overwriting the lock body rotation while the rotate
        // tween runs.
        unlockable = false;
        LeanTween.rotate(lockBody.gameObject, Vector3.zero, 0.2f)
            .setOnComplete(() =>
            {
                LTDescr lockMoveTween = LeanTween.moveLocal(lockTop.gameObject, lockTop.anchoredPosition + Vector2.up * 90.0f, 0.5f).setDelay(0.2f).setEaseOutQuad()
                    .setOnStart(() => Core.Audio.Play("lockUnlock"));
                LTDescr innerScaleTween = LeanTween.scale(chapterImage.GetComponent<RectTransform>(), Vector3.zero, 0.7f).setEase(lockScaleCurve);
                LeanTween.scale(lockParent, Vector3.zero, 0.7f).setEase(lockScaleCurve).setOnComplete(() =>
                {
                    // The move tween also ends near the 0.7 s mark, so cancelling both stops any
                    // late write from undoing the reset below.
                    LeanTween.cancel(lockMoveTween.id);
                    LeanTween.cancel(innerScaleTween.id);
                    lockParent.localScale = Vector3.one;
                    chapterImage.transform.localScale = Vector3.one;
                    lockTop.anchoredPosition = lockTopBasePos;
                    lockParent.gameObject.SetActive(false);
                    chapterImage.gameObject.SetActive(false);

                    if (callback != null)
                    {
                        callback();
                    }
                });
            });

    }
    
    /// <summary>
    /// Grows the lock group and chapter image from zero to full size over one second; only the
    /// image tween carries callback.
    /// </summary>
    public void AnimateLock(System.Action callback = null)
    {
        gameObject.SetActive(true);
        lockParent.gameObject.SetActive(true);
        chapterImage.gameObject.SetActive(true);
        
        lockParent.transform.localScale = Vector3.zero;
        chapterImage.transform.localScale = Vector3.zero;
        LeanTween.scale(lockParent, Vector3.one, 1f).setEaseOutQuad();
        var imageScaleTween = LeanTween.scale(chapterImage.gameObject, Vector3.one, 1f).setEaseOutQuad();
        if (callback != null) imageScaleTween.setOnComplete(callback);
    }

    /// <summary>
    /// Scales in the chapter badge at once and the normal reward group after 0.3 s. When a rewarded
    /// video is available, the ad group follows after 0.6 s. Each group takes 0.3 s and gets a
    /// reward sound and a particle burst at its start. Callback fires when the last group finishes:
    /// at 0.6 s without an ad, at 0.9 s with one.
    /// </summary>
    public void AnimatePopupShow(System.Action callback = null)
    {
        gameObject.SetActive(true);
        bool adAvailable = Core.Adverts.Videos.IsAvailable();

        chapterBadge.gameObject.SetActive(true);
        normalPanelsParent.gameObject.SetActive(true);
        adPanelsParent.gameObject.SetActive(adAvailable);
        // Without the ad group, zeroing x centres the normal group horizontally.
        if(!adAvailable)
        {
            Vector2 adjustedBasePos = normalRewardPanelBasePos;
            adjustedBasePos.x = 0;
            normalPanelsParent.GetComponent<RectTransform>().anchoredPosition = adjustedBasePos;
        }
        else
        {
            normalPanelsParent.GetComponent<RectTransform>().anchoredPosition = normalRewardPanelBasePos;
        }

        chapterBadge.transform.localScale = Vector3.zero;
        normalPanelsParent.transform.localScale = Vector3.zero;
        adPanelsParent.transform.localScale = Vector3.zero;
        ParticleSystem ch = chapterBadge.GetComponentInChildren<ParticleSystem>();
        ParticleSystem np = normalPanelsParent.GetComponentInChildren<ParticleSystem>();
        ParticleSystem ap = adPanelsParent.GetComponentInChildren<ParticleSystem>();
        System.Action fullCallback;
        // In the tutorial case, the overlay and hand animations switch on just before callback,
        // and the second hand clip starts 1.08 s in.
        if(showTutorial)
        {
            fullCallback = () => 
            {
                tutorialOverlay.SetActive(true);
                tutorialRewardAnimations[0].gameObject.SetActive(true);
                if (adAvailable)
                {
                    tutorialRewardAnimations[1].gameObject.SetActive(true);
                    tutorialRewardAnimations[1]["tutorial_hand_ui"].time = 1.08f;
                }
                if (callback != null) callback();
            };
        }
        else
        {
            fullCallback = callback;
        }
        
        LeanTween.scale(chapterBadge.gameObject, Vector3.one, 0.3f).setEaseOutQuad();
        Core.Audio.Play("reward");
        var tweenNormal = LeanTween.scale(normalPanelsParent.gameObject, Vector3.one, 0.3f).setEaseOutQuad().setDelay(0.3f)
            .setOnStart(() => Core.Audio.Play("reward"));
        // Without an ad, the normal group's tween is the last one, so it carries the callback.
        if(!adAvailable && fullCallback != null) tweenNormal.setOnComplete(fullCallback);
        ch.Play();
        LeanTween.delayedCall(normalPanelsParent.gameObject, 0.3f, np.Play);

        if (adAvailable)
        {
            LeanTween.scale(adPanelsParent.gameObject, Vector3.one, 0.3f).setEaseOutQuad().setDelay(0.6f)
                .setOnStart(() => Core.Audio.Play("reward"))
                .setOnComplete(() =>
                {
                    adPanelsParent.GetComponent<PulseEffect>().enabled = true;

                    if (fullCallback != null)
                    {
                        fullCallback();
                    }
                });
            LeanTween.delayedCall(adPanelsParent.gameObject, 0.6f, ap.Play);
        }
    }

    /// <summary>
    /// adVersionUsed picks which brick and hint panels fly to the persistent panel buttons. They
    /// are reparented to this object so their groups' CanvasGroup fade does not reach them, with
    /// original parents and world positions saved for restoring. Timeline: the groups fade over 0.5
    /// s, the brick flies for 0.7 s, and the hint starts 0.2 s later. At 1.0 s the background
    /// shrinks to 0.3 scale over 0.5 s, after which everything is restored.
    /// </summary>
    public void AnimatePopupHide(bool adVersionUsed, System.Action callback = null)
    {
        RectTransform brick;
        RectTransform hint;
        if (adVersionUsed)
        {
            brick = brickBonusAdPanel;
            hint = hintBonusAdPanel;
        }
        else
        {
            brick = brickBonusNormalPanel;
            hint = hintBonusNormalPanel;
        }
        
        Transform brickParent = brick.transform.parent;
        Transform hintParent = hint.transform.parent;
        Vector3 brickBasePos = brick.transform.position;
        Vector3 hintBasePos = hint.transform.position;
        brick.transform.SetParent(transform);
        hint.transform.SetParent(transform);
        adPanelsParent.GetComponent<PulseEffect>().enabled = false;
        // Both entries are indexed here even outside the tutorial, so the array needs at least two
        // elements.
        tutorialRewardAnimations[0].gameObject.SetActive(false);
        tutorialRewardAnimations[1].gameObject.SetActive(false);
        tutorialOverlay.SetActive(false);
        LeanTween.value(gameObject, alpha =>
        {
            chapterBadge.alpha = alpha;
            normalPanelsParent.alpha = alpha;
            adPanelsParent.alpha = alpha;
        }, 1.0f, 0.0f, 0.5f);
        LeanTween.move(brick.gameObject, UiManager.Instance.persistentPanel.BrickButtonPosition, 0.7f).setEaseInQuad();
        LeanTween.move(hint.gameObject, UiManager.Instance.persistentPanel.HintButtonPosition, 0.7f).setDelay(0.2f).setEaseInQuad();
        LeanTween.scale(brick, Vector3.one * 0.5f, 0.7f).setOnComplete(() =>
        {
            Core.Audio.Play("boostGrow");
            UiManager.Instance.persistentPanel.UpdateBrickIcon();
            // Each flown panel is hidden and moved home at once; it becomes visible again only
            // when the background tween completes.
            brick.gameObject.SetActive(false);
            brick.transform.SetParent(brickParent);
            brick.position = brickBasePos;
            brick.localScale = Vector3.one;
        });
        LeanTween.scale(hint, Vector3.one * 0.5f, 0.7f).setDelay(0.2f).setOnComplete(() =>
        {
            Core.Audio.Play("boostGrow");
            UiManager.Instance.persistentPanel.UpdateHintIcon();
            hint.gameObject.SetActive(false);
            hint.transform.SetParent(hintParent);
            hint.position = hintBasePos;
            hint.localScale = Vector3.one;
        });
        LeanTween.scale(background, Vector3.one * 0.3f, 0.5f).setDelay(1.0f).setEaseInQuad().setOnComplete(() =>
        {
            chapterBadge.alpha = 1f;
            normalPanelsParent.alpha = 1f;
            adPanelsParent.alpha = 1f;
            brick.gameObject.SetActive(true);
            hint.gameObject.SetActive(true);
            chapterBadge.gameObject.SetActive(false);
            normalPanelsParent.gameObject.SetActive(false);
            adPanelsParent.gameObject.SetActive(false);
            background.localScale = Vector3.one;
            if (callback != null)
            {
                callback();
            }

            // Deactivation comes after callback, so callback runs while this object is still
            // active.
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Each 1.7 s cycle is idle for the first second, then shakes for 0.7 s with an angle of 10
    /// degrees times lockShakeCurve. Example: timePassed 1.35 gives phase (1.35 − 1) / 0.7 = 0.5,
    /// so z = 10 × curve(0.5).
    /// </summary>
    private void Update()
    {
        if(!unlockable)
        {
            return;
        }

        timePassed += Time.deltaTime;
        if(timePassed < 1.0f)
        {
            return;
        }

        if (!audioPlayedThisLoop && !isHiding)
        {
            Core.Audio.Play("lockWiggle");
            audioPlayedThisLoop = true;
        }

        var shakePhaseTimePassed = Mathf.Clamp01((timePassed - 1.0f) / 0.7f);
        var angles = lockBody.localEulerAngles;
        angles.z = 10.0f * lockShakeCurve.Evaluate(shakePhaseTimePassed);
        lockBody.localEulerAngles = angles;

        if (timePassed > 1.7f)
        {
            audioPlayedThisLoop = false;
            // Subtracting instead of zeroing keeps leftover frame time, so the cycles do not
            // drift.
            timePassed -= 1.7f;
        }
    }
}
