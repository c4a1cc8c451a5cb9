/*
 * Runs the persistent button bar: shop, menu, and the brick and hint powerups. Initialize
 * subscribes UpdateIconVisibility to level-load start and InternalUpdateSprites to level-load
 * finish. UpdateIcons switches between the gameplay layout and the menu layout; usesGameplayIcons
 * records which one is showing, and forceWhiteIcons makes owned but unusable powerups appear
 * white. Each click handler ignores input while it is locked, flashes its highlight and then uses
 * a powerup or switches UI state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using JetBrains.Annotations;

public class PersistentPanelController : MonoBehaviour
{
    private const float ButtonHighlightTime = 0.5f;

    [SerializeField] private Image shopButton;
    [SerializeField] private Image menuButtonImage;

    [SerializeField] private Image brickButtonImage;
    [SerializeField] private Image hintButtonImage;

    [SerializeField] private Sprite tiledMenuSprite;
    [SerializeField] private Sprite fullMenuSprite;
    [SerializeField] private Sprite brickUseSprite;
    [SerializeField] private Sprite brickBuySprite;
    [SerializeField] private Sprite hintUseSprite;
    [SerializeField] private Sprite hintBuySprite;

    [SerializeField] private Image brickHighlight;
    [SerializeField] private Image hintHighlight;
    [SerializeField] private Image menuHighlight;
    [SerializeField] private Image shopHighlight;

    [SerializeField] private Text brickAmount;
    [SerializeField] private Text hintAmount;

    /// <summary>
    /// A delegate kept in a field so the same handler serves the event subscription, the delayed
    /// call and direct calls.
    /// </summary>
    private Action internalUpdateSpritesHandler;

    public Vector3 HintButtonPosition => hintButtonImage.transform.position;
    public Vector3 BrickButtonPosition => brickButtonImage.transform.position;

    /// <summary>
    /// The shop button's own position, read once in Initialize before UpdateIcons can move it into
    /// a powerup slot.
    /// </summary>
    private Vector3 shopButtonBasePos;

    private bool initialized;
    private bool usesGameplayIcons = true;
    private bool forceWhiteIcons;

    /// <summary>
    /// Alpha 0.33 is below the 0.5 threshold the brick and hint click handlers check, so an icon in
    /// this colour ignores clicks.
    /// </summary>
    private readonly Color inactivePowerupColor = new Color(1f, 1f, 1f, 0.33f);

    public void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        internalUpdateSpritesHandler = InternalUpdateSprites;

        LevelManager.Instance.OnLevelLoadStart += UpdateIconVisibility;
        LevelManager.Instance.OnLevelLoadFinished += internalUpdateSpritesHandler;

        brickAmount.text = GameManager.BrickPowerupsAmount.ToString();
        hintAmount.text = GameManager.HintPowerupsAmount.ToString();

        shopButtonBasePos = shopButton.transform.parent.GetComponent<RectTransform>().anchoredPosition;

        UpdateIconVisibility();
        InternalUpdateSprites();
    }

    [UsedImplicitly]
    public void ShopButtonClicked()
    {
        if (GameManager.InputLocked)
        {
            return;
        }

        shopHighlight.gameObject.SetActive(true);

        LeanTween.cancel(shopHighlight.gameObject);
        LeanTween.value(shopHighlight.gameObject, (color) => shopHighlight.color = color, Color.white, new Color(1, 1, 1, 0), ButtonHighlightTime).setOnComplete(() =>
        {
            shopHighlight.gameObject.SetActive(false);
        });

        UiManager.Instance.SwitchState(UiManager.UiState.Shop);
    }

    [UsedImplicitly]
    public void BrickButtonClicked()
    {
        // An icon faded below half alpha counts as disabled. During gameplay the click uses a
        // brick; in any other state it opens the shop.
        if (GameManager.InputLocked || brickButtonImage.color.a < 0.5f)
        {
            return;
        }

        BlinkBrickButton();

        if (UiManager.CurrentState == UiManager.UiState.Gameplay)
        {
            GameManager.Instance.UseBrickPowerup();
        }
        else
        {
            UiManager.Instance.SwitchState(UiManager.UiState.Shop);
        }
    }

    [UsedImplicitly]
    public void HintButtonClicked()
    {
        if (GameManager.InputLocked || hintButtonImage.color.a < 0.5f)
        {
            return;
        }

        BlinkHintButton();

        if (UiManager.CurrentState == UiManager.UiState.Gameplay)
        {
            GameManager.Instance.UseHintPowerup();
        }
        else
        {
            UiManager.Instance.SwitchState(UiManager.UiState.Shop);
        }
    }

    [UsedImplicitly]
    public void MenuButtonClicked()
    {
        if (GameManager.InputLocked)
        {
            return;
        }

        BlinkMenuButton();

        // Toggles the menu: from gameplay to level select, and from any other state back to
        // gameplay.
        UiManager.Instance.SwitchState(UiManager.CurrentState == UiManager.UiState.Gameplay ? UiManager.UiState.LevelSelect : UiManager.UiState.Gameplay);
    }

    /// <summary>
    /// Each Blink method flashes a highlight from white to transparent over 0.5 s and then hides
    /// it; cancelling first restarts a flash that is still running.
    /// </summary>
    private void BlinkMenuButton()
    {
        menuHighlight.gameObject.SetActive(true);

        LeanTween.cancel(menuHighlight.gameObject);
        LeanTween.value(menuHighlight.gameObject, (color) => menuHighlight.color = color, Color.white, new Color(1, 1, 1, 0), ButtonHighlightTime).setOnComplete(() =>
        {
            menuHighlight.gameObject.SetActive(false);
        });
    }

    private void BlinkBrickButton()
    {
        brickHighlight.gameObject.SetActive(true);

        LeanTween.cancel(brickHighlight.gameObject);
        LeanTween.value(brickHighlight.gameObject, (color) => brickHighlight.color = color, Color.white, new Color(1, 1, 1, 0), ButtonHighlightTime).setOnComplete(() =>
        {
            brickHighlight.gameObject.SetActive(false);
        });
    }

    private void BlinkHintButton()
    {
        hintHighlight.gameObject.SetActive(true);

        LeanTween.cancel(hintHighlight.gameObject);
        LeanTween.value(hintHighlight.gameObject, (color) => hintHighlight.color = color, Color.white, new Color(1, 1, 1, 0), ButtonHighlightTime).setOnComplete(() =>
        {
            hintHighlight.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Returns early when the requested layout is already showing, which also skips the sprite
    /// refresh at the end and leaves forceWhiteIcons cleared.
    /// </summary>
    public void UpdateIcons(UiManager.UiState newState)
    {
        forceWhiteIcons = false;

        if (newState == UiManager.UiState.Gameplay)
        {
            // Entering gameplay fades the shop button out over 0.5 s, then deactivates its parent.
            if (usesGameplayIcons) return;

            LeanTween.cancel(shopButton.gameObject);
            LeanTween.value(shopButton.gameObject, (a) => shopButton.color = new Color(1f, 1f, 1f, a), 1, 0, 0.5f).setOnComplete(() =>
            {
                shopButton.transform.parent.gameObject.SetActive(false);
            });

            menuButtonImage.sprite = tiledMenuSprite;
            usesGameplayIcons = true;
        }
        else
        {
            if (!usesGameplayIcons) return;

            var currentLevelIndex = LevelManager.Instance.CurrentLevelId;

            var shopButtonRt = shopHighlight.transform.parent.GetComponent<RectTransform>();

            // The shop takes the slot of a powerup that is not shown yet: the hint slot below
            // level id 6, the brick slot for ids 6–7, and its own position from id 8.
            if (currentLevelIndex < 6)
            {
                shopButtonRt.anchoredPosition = hintHighlight.transform.parent.GetComponent<RectTransform>().anchoredPosition;
            }
            else if (currentLevelIndex < 8)
            {
                shopButtonRt.anchoredPosition = brickHighlight.transform.parent.GetComponent<RectTransform>().anchoredPosition;
            }
            else
            {
                shopButtonRt.anchoredPosition = shopButtonBasePos;
            }

            shopButton.transform.parent.gameObject.SetActive(true);
            shopButton.color = new Color(1f, 1f, 1f, 0);

            LeanTween.cancel(shopButton.gameObject);
            LeanTween.value(shopButton.gameObject, (a) => shopButton.color = new Color(1f, 1f, 1f, a), 0, 1, 0.5f);

            menuButtonImage.sprite = fullMenuSprite;
            usesGameplayIcons = false;
        }

        // Level select refreshes the sprites after 1 s. Other states refresh at once with forced
        // white, so an owned but unusable powerup in gameplay shows white rather than at 0.33
        // alpha.
        if (newState == UiManager.UiState.LevelSelect)
        {
            LeanTween.delayedCall(1f, internalUpdateSpritesHandler);
        }
        else
        {
            forceWhiteIcons = true;
            internalUpdateSpritesHandler();
        }
    }

    /// <summary>
    /// Clears forced white, so the brick icon shows its real usable state, then flashes it.
    /// </summary>
    public void UpdateBrickIcon()
    {
        forceWhiteIcons = false;
        InternalUpdateSprites();
        BlinkBrickButton();
    }

    public void UpdateHintIcon()
    {
        forceWhiteIcons = false;
        InternalUpdateSprites();
        BlinkHintButton();
    }

    /// <summary>
    /// Hiding the count forces the use sprite; showing it again lets InternalUpdateSprites choose
    /// the sprite from the current counts.
    /// </summary>
    public void ToggleBrickText(bool state = true)
    {
        brickAmount.gameObject.SetActive(state);

        if (!state)
        {
            brickButtonImage.sprite = brickUseSprite;
        }
        else
        {
            InternalUpdateSprites();
        }
    }

    public void ToggleHintText(bool state = true)
    {
        hintAmount.gameObject.SetActive(state);

        if (!state)
        {
            hintButtonImage.sprite = hintUseSprite;
        }
        else
        {
            InternalUpdateSprites();
        }
    }

    /// <summary>
    /// The hint button appears from level id 6 and the brick button from id 8. Both start in the
    /// inactive colour until InternalUpdateSprites recolours them when the load finishes.
    /// </summary>
    private void UpdateIconVisibility()
    {
        int currentLevelId = LevelManager.Instance.CurrentLevelId;

        if (currentLevelId >= 6)
        {
            hintButtonImage.transform.parent.gameObject.SetActive(true);
            hintAmount.color = hintButtonImage.color = inactivePowerupColor;
        }
        else
        {
            hintButtonImage.transform.parent.gameObject.SetActive(false);
        }

        if (currentLevelId >= 8)
        {
            brickButtonImage.transform.parent.gameObject.SetActive(true);
            brickAmount.color = brickButtonImage.color = inactivePowerupColor;
        }
        else
        {
            brickButtonImage.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// In gameplay, a count of 0 shows the buy sprite and any other count shows the use sprite.
    /// Usable powerups are white. An unusable one is white only when its count is 0 or
    /// forceWhiteIcons is set; otherwise it gets the inactive colour. For example, 3 bricks while
    /// block destroy is unusable gives the use sprite at 0.33 alpha, so clicks are ignored.
    /// </summary>
    private void InternalUpdateSprites()
    {
        brickAmount.text = GameManager.BrickPowerupsAmount.ToString();
        hintAmount.text = GameManager.HintPowerupsAmount.ToString();

        if (usesGameplayIcons)
        {
            int brickPowerupsAmount = GameManager.BrickPowerupsAmount;
            int hintPowerupsAmount = GameManager.HintPowerupsAmount;

            if (GameManager.IsBlockDestroyUsable)
            {
                brickButtonImage.sprite = brickPowerupsAmount == 0 ? brickBuySprite : brickUseSprite;
                brickAmount.color = brickButtonImage.color = Color.white;
            }
            else
            {
                brickButtonImage.sprite = brickPowerupsAmount == 0 ? brickBuySprite : brickUseSprite;
                brickAmount.color = brickButtonImage.color = brickPowerupsAmount == 0 || forceWhiteIcons ? Color.white : inactivePowerupColor;
            }

            if (GameManager.IsHintUsable)
            {
                hintButtonImage.sprite = hintPowerupsAmount == 0 ? hintBuySprite : hintUseSprite;
                hintAmount.color = hintButtonImage.color = Color.white;
            }
            else
            {
                hintButtonImage.sprite = hintPowerupsAmount == 0 ? hintBuySprite : hintUseSprite;
                hintAmount.color = hintButtonImage.color = hintPowerupsAmount == 0 || forceWhiteIcons ? Color.white : inactivePowerupColor;
            }
        }
        else
        {
            // Outside gameplay both buttons show buy sprites in white, so they stay clickable and
            // lead to the shop.
            brickButtonImage.sprite = brickBuySprite;
            hintButtonImage.sprite = hintBuySprite;
            brickAmount.color = brickButtonImage.color = Color.white;
            hintAmount.color = hintButtonImage.color = Color.white;
        }
    }
}
