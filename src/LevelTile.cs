/*
 * Shows one level's tile in the level grid, choosing its look from LevelManager: locked (dim
 * number), unlocked without crowns (bright number), or unlocked with crowns (small number, crowns,
 * rendered thumbnail and a blink at three crowns). The level that is current also gets a pulsing
 * border. Initialize must run once before Populate, because Populate renders thumbnails into the
 * texture Initialize creates. Populate resets through SetToLockedState first, AnimateAfterUnlock
 * plays the unlock reveal, and a click loads the tile's level and switches the UI to gameplay.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class LevelTile : MonoBehaviour
{
    [SerializeField] private BlinkImage background;
    [SerializeField] private Image border;
    [SerializeField] private Blink blink;
    [SerializeField] private Text bigNumber;
    [SerializeField] private Text smallNumber;
    [SerializeField] private RawImage previewImage;

    [SerializeField] private CrownsPanel crownsPanel;

    [SerializeField, Space] private Sprite emptyBorderSprite;
    [SerializeField] private Sprite filledBorderSprite;

    [SerializeField] private AnimationCurve borderCurve;
    [SerializeField] private float borderAnimationPeriod = 1.5f;

    [SerializeField] private AnimationCurve sizeAnimationCurve;

    private Button button;
    private UnityAction onButtonClickedHandler;

    private float timePassed = 0f;
    private int assignedLevelId;

    private bool initialized;

    /// <summary>
    /// Fetches the Button from the background object on first use and caches it. It also sets
    /// onButtonClickedHandler on every read, so the handler is non-null once this property has been
    /// read at least once.
    /// </summary>
    private Button Button
    {
        get
        {
            if (button == null)
            {
                button = background.GetComponent<Button>();
            }

            onButtonClickedHandler = OnButtonClicked;
            return button;
        }
    }

    /// <summary>
    /// Alpha separates the states: active background 0.66 against inactive 0.33, and white text
    /// against a dark grey at 0.8.
    /// </summary>
    private static class Colors
    {
        public readonly static Color ActiveBackgroundColor = new Color(1,1,1, 0.66f );
        public readonly static Color InactiveBackgroundColor = new Color(0.45f, 0.45f, 0.45f, 0.33f);

        public readonly static Color ActiveTextColor = Color.white;
        public readonly static Color InactiveTextColor = new Color(0.25f, 0.25f, 0.25f, 0.8f);
    }

    /// <summary>
    /// Runs once; repeat calls return at once, so the render texture is created a single time per
    /// tile.
    /// </summary>
    public void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        // Fix for black flickering - need to create this texture once as it changes width and height dynamically
        previewImage.texture = new RenderTexture(196, 248, 0, RenderTextureFormat.ARGB32);
    }

    /// <summary>
    /// Level ids are zero-based and the shown number is id + 1, so id 0 reads "1".
    /// </summary>
    public void Populate(int levelId)
    {
        int levelsCount = LevelManager.LevelsCount;
        bool isUnlocked = LevelManager.IsLevelUnlocked(levelId);
        int currentLevelId = LevelManager.Instance.CurrentLevelId;

        assignedLevelId = levelId;
        // Listeners are cleared before the early return, so a tile hidden for an id past the count
        // cannot still load its old level.
        Button.onClick.RemoveAllListeners();

        // Ids at or beyond the level count hide the tile; for example, with 20 levels, id 20 is
        // hidden.
        if (levelId >= levelsCount)
        {
            gameObject.SetActive(false);

            return;
        }

        // Resetting every element first means the branches below only switch on what they need; a
        // tile hidden for an earlier id past the count is shown again.
        gameObject.SetActive(true);
        SetToLockedState(levelId);

        // A locked tile gets no click listener, so tapping it does nothing.
        if (!isUnlocked)
        {
            background.sprite = emptyBorderSprite;
            background.color = Colors.InactiveBackgroundColor;
            bigNumber.gameObject.SetActive(true);
            bigNumber.color = Colors.InactiveTextColor;
            bigNumber.text = (levelId + 1).ToString();

            return;
        }

        background.sprite = filledBorderSprite;
        background.color = Colors.ActiveBackgroundColor;
        Button.onClick.AddListener(onButtonClickedHandler);

        int crownsAmount = LevelManager.Instance.GetCrownsForLevel(levelId);
        // Any crowns replace the big number with the small one plus a thumbnail; only exactly 3
        // crowns turn on the blink and select the glowing thumbnail.
        if (crownsAmount > 0)
        {
            smallNumber.gameObject.SetActive(true);
            smallNumber.color = Colors.ActiveTextColor;
            smallNumber.text = (levelId + 1).ToString();

            crownsPanel.ShowCrowns(crownsAmount);
            blink.gameObject.SetActive(crownsAmount == 3);

            // Stops any border tweens left from an earlier Populate on this tile.
            LeanTween.cancel(border.gameObject);

            if (crownsAmount == 3)
            {
                // Draws into the RenderTexture made in Initialize; the cast yields null if some
                // other texture type is assigned there.
                LevelManager.Instance.GetGlowingThumbnail(levelId, previewImage.texture as RenderTexture);
            }
            else
            {
                LevelManager.Instance.GetDefaultThumbnail(levelId, previewImage.texture as RenderTexture);
            }

            previewImage.gameObject.SetActive(true);
        }
        else
        {
            bigNumber.gameObject.SetActive(true);
            bigNumber.color = Colors.ActiveTextColor;
            bigNumber.text = (levelId + 1).ToString();
        }

        // Only the current level pulses. The border shrinks from scale 1 to 0.6 while its alpha
        // follows borderCurve from 0 to 0.5, both over borderAnimationPeriod and repeating
        // forever.
        if (levelId == currentLevelId)
        {
            border.gameObject.SetActive(true);

            border.color = Color.white;
            border.transform.localScale = Vector3.one;

            // Cancelling before adding the endless tweens keeps them from stacking when the tile
            // is populated again.
            LeanTween.cancel(border.gameObject);

            LeanTween.scale(border.gameObject, Vector3.one * 0.6f, borderAnimationPeriod).setEaseInQuad().setRepeat(-1);
            LeanTween.value(border.gameObject, (color) =>
            {
                border.color = color;
            }, new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0.5f), borderAnimationPeriod).setEase(borderCurve).setRepeat(-1);
        }
    }

    /// <summary>
    /// Reads the `button` field and onButtonClickedHandler directly, so Populate or
    /// SetToLockedState must have read the Button property first.
    /// </summary>
    public void AnimateAfterUnlock(Action callback = null)
    {
        bigNumber.text = (assignedLevelId + 1).ToString();

        // The number starts at 0.7 scale and grows back to 1 over animationTime, a random value
        // from 1 to 1.5 seconds.
        bigNumber.transform.localScale = Vector3.one * 0.7f;

        float animationTime = UnityEngine.Random.Range(1f, 1.5f);

        // Input is locked only for ids 0, 9, 18 and so on. Only the callback branch below unlocks
        // it again.
        if (assignedLevelId % 9 == 0)
        {
            GameManager.LockInput();
        }

        // The tile's scale follows sizeAnimationCurve over a second random draw, so its length can
        // differ from the number's animation.
        LeanTween.value(gameObject, (float p) =>
        {
            transform.localScale = Vector3.one * sizeAnimationCurve.Evaluate(p);
        }, 0, 1, UnityEngine.Random.Range(1f, 1.5f));


        LeanTween.scale(bigNumber.gameObject, Vector3.one, animationTime).setEaseOutQuad();

        // The number starts as fully transparent inactive grey, so it fades in from nothing.
        Color bigNumberColor = Colors.InactiveTextColor;
        bigNumberColor.a = 0;
        bigNumber.color = bigNumberColor;

        bigNumber.gameObject.SetActive(true);

        // With a callback, the tile becomes clickable, and its background and number fade to the
        // active colours over 1 second. After that the current-level pulse starts, input unlocks
        // and the callback runs.
        if (callback != null)
        {
            button.onClick.AddListener(onButtonClickedHandler);

            LeanTween.value(background.gameObject, (color) =>
            {
                background.color = color;
            }, Colors.InactiveBackgroundColor, Colors.ActiveBackgroundColor, 1f);


            LeanTween.colorText(bigNumber.GetComponent<RectTransform>(), Colors.ActiveTextColor, 1f)
            .setEaseOutQuad()
            .setOnComplete(() =>
            {
                border.gameObject.SetActive(true);

                border.color = Color.white;
                border.transform.localScale = Vector3.one;

                LeanTween.cancel(border.gameObject);

                LeanTween.scale(border.gameObject, Vector3.one * 0.6f, borderAnimationPeriod).setEaseInQuad().setRepeat(-1);
                LeanTween.value(border.gameObject, (color) =>
                {
                    border.color = color;
                }, new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 0.5f), borderAnimationPeriod).setEase(borderCurve).setRepeat(-1);

                GameManager.UnlockInput();

                callback();
            });

            return;
        }

        // Without a callback, the number only fades in to inactive grey and the tile stays
        // unclickable.
        LeanTween.colorText(bigNumber.GetComponent<RectTransform>(), Colors.InactiveTextColor, animationTime).setEaseOutQuad();
    }

    /// <summary>
    /// Clears listeners and hides every optional element, so later code only has to switch on what
    /// a state needs.
    /// </summary>
    public void SetToLockedState(int levelId)
    {
        assignedLevelId = levelId;

        Button.onClick.RemoveAllListeners();

        background.sprite = emptyBorderSprite;
        background.color = Colors.InactiveBackgroundColor;
        border.gameObject.SetActive(false);
        blink.gameObject.SetActive(false);
        bigNumber.gameObject.SetActive(false);
        bigNumber.color = Colors.InactiveTextColor;
        smallNumber.gameObject.SetActive(false);
        previewImage.gameObject.SetActive(false);

        crownsPanel.Hide();
    }

    /// <summary>
    /// Clicks are ignored while GameManager has input locked.
    /// </summary>
    private void OnButtonClicked()
    {
        if (GameManager.InputLocked)
        {
            return;
        }

        LevelManager.LoadLevel(assignedLevelId, false, true);
        UiManager.Instance.SwitchState(UiManager.UiState.Gameplay);
    }
}
