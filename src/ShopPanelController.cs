/*
 * Shop panel that slides in and out, sells real-money packs, offers a rewarded video capped per
 * day, and applies the results of both. Show refreshes the ad button and the chapter buttons
 * before activating. Each pack button buys the one-time pack first and its consumable variant once
 * the pack is owned; InAppResult then reacts per key and saves. A finished video grants a brick or
 * a hint powerup, alternating on today's view count, and flies an icon to the persistent panel's
 * button while input is locked.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanelController : MonoBehaviour, IShowable
{

    /// <summary>
    /// Store item keys that InAppResult also matches as switch cases.
    /// </summary>
    public const string DeluxePackKey = "deluxePack";
    public const string HintPackKey = "hintPack";
    public const string FullGameKey = "fullGame";

    /// <summary>
    /// Repeat-purchase variants, sold in place of the base pack once Core.Store reports that pack
    /// as purchased.
    /// </summary>
    private const string DeluxeConsumablePackKey = "deluxePack_consumable";
    private const string HintConsumablePackKey = "hintPack_consumable";

    [SerializeField]
    private GameObject adButtonParent;

    [SerializeField]
    private Image adButtonRewardImage;

    [SerializeField]
    private Sprite brickSprite;

    [SerializeField]
    private Sprite hintSprite;

    [SerializeField]
    private Button chaptersLeftPanel;

    [SerializeField]
    private Button chaptersRightPanel;

    [SerializeField]
    private Image animatedSprite;

    public void Show(UiManager.Direction direction, Action callback = null)
    {
        Tracking.TrackEvent(Tracking.EventType.EnterShop);

        // Both refreshes run before activation, so the panel slides in showing the current ad and
        // chapter state.
        UpdateVideoAdButton();
        UpdateChaptersPanel();

        gameObject.SetActive(true);
        UiManager.SlidePanelIn(GetComponent<RectTransform>(), direction, callback);
    }

    public void Hide(UiManager.Direction direction, Action callback = null)
    {
        UiManager.SlidePanelOut(GetComponent<RectTransform>(), direction, callback);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    private void UpdateVideoAdButton()
    {
        // If no video is ready for the "default" placement, the button is hidden before the daily
        // cap is checked.
        if (!Core.Adverts.Videos.IsAvailable("default"))
        {
            adButtonParent.SetActive(false);
            return;
        }

        var max = AdsManager.VideosAvailablePerDay;
        var current = AdsManager.VideosSeenToday;

        // Daily cap reached: for example, with 3 allowed and 3 seen, the button is hidden.
        if (current >= max)
        {
            adButtonParent.SetActive(false);
            return;
        }

        adButtonParent.SetActive(true);
        // The reward alternates with the number of views so far today: 0, 2 and 4 show a brick,
        // and 1 and 3 show a hint. InAppAdResult uses the same parity, so the icon matches the
        // grant.
        adButtonRewardImage.sprite = current % 2 == 0
            ? brickSprite
            : hintSprite;
    }

    private void UpdateChaptersPanel()
    {
        // Once paid chapters are unlocked, both chapter buttons stop being interactive.
        var unlocked = LevelManager.PaidChaptersUnlocked;
        chaptersLeftPanel.interactable = !unlocked;
        chaptersRightPanel.interactable = !unlocked;
    }

    // In-app purchase logic
    [UsedImplicitly]
    public void InAppPackButtonClicked()
    {
        // After the deluxe pack is owned, the same button buys its consumable variant instead.
        if (Core.Store.IsItemPurchased(DeluxePackKey))
        {
            Core.Store.TryItemPurchaseForRealMoney(DeluxeConsumablePackKey, InAppResult);
        }
        else
        {
            Core.Store.TryItemPurchaseForRealMoney(DeluxePackKey, InAppResult);
        }
    }

    [UsedImplicitly]
    public void InAppLevelsButtonClicked()
    {
        // Returns without buying the full game if paid chapters are already unlocked.
        if (LevelManager.PaidChaptersUnlocked)
        {
            return;
        }

        Core.Store.TryItemPurchaseForRealMoney(FullGameKey, InAppResult);
    }

    [UsedImplicitly]
    public void InAppPowerupsButtonClicked()
    {
        if (Core.Store.IsItemPurchased(HintPackKey))
        {
            Core.Store.TryItemPurchaseForRealMoney(HintConsumablePackKey, InAppResult);
        }
        else
        {
            Core.Store.TryItemPurchaseForRealMoney(HintPackKey, InAppResult);
        }
    }

    [UsedImplicitly]
    public void InAppAdButtonClicked()
    {
        // Input stays locked until InAppAdResult runs, and that method unlocks it for every
        // playback result.
        GameManager.LockInput();
        Core.Adverts.Videos.Show("default", InAppAdResult);

        Core.Adverts.Videos.IsAvailable("default");
    }

    

    private void InAppResult(string key, bool success)
    {
        // A failed purchase returns before anything is saved.
        if (!success)
        {
            return;
        }



        // Only DeluxePackKey and FullGameKey unlock paid chapters. All four pack keys play the
        // boost sound and refresh the brick and hint icons.
        switch (key)
        {
            case DeluxePackKey:
                Core.Audio.Play("boostGrow");
                LevelManager.Instance.UnlockPaidChapters();
                UiManager.Instance.ReinitializeLevelDots();
                UpdateChaptersPanel();
                UiManager.Instance.UpdateBrickIcon();
                UiManager.Instance.UpdateHintIcon();
                break;
            case HintPackKey:
                Core.Audio.Play("boostGrow");
                UiManager.Instance.UpdateBrickIcon();
                UiManager.Instance.UpdateHintIcon();
                break;
            case FullGameKey:
                LevelManager.Instance.UnlockPaidChapters();
                UiManager.Instance.ReinitializeLevelDots();
                UpdateChaptersPanel();
                break;
            case DeluxeConsumablePackKey:
                Core.Audio.Play("boostGrow");
                UiManager.Instance.UpdateBrickIcon();
                UiManager.Instance.UpdateHintIcon();
                break;
            case HintConsumablePackKey:
                Core.Audio.Play("boostGrow");
                UiManager.Instance.UpdateBrickIcon();
                UiManager.Instance.UpdateHintIcon();
                break;
        }
        // Any successful key is saved at once, including a key that matches no case.
        DataManager.SaveImmediately();
    }

    private void InAppAdResult(string key, Valtanix.Advertisements.VideoPlaybackResult result)
    {
        if (result == Valtanix.Advertisements.VideoPlaybackResult.Finished)
        {
            // The count is read before RegisterRewardVideo so the parity matches the sprite the
            // button was showing. With 0 seen, a brick is granted, and then the button switches to
            // the hint sprite.
            var current = AdsManager.VideosSeenToday;
            AdsManager.RegisterRewardVideo();
            UpdateVideoAdButton();

            Tracking.TrackEvent(Tracking.EventType.ClickRewardVideo);

            Core.Audio.Play("boostGrow");

            if (current % 2 == 0)
            {
                GameManager.Instance.AddBrickPowerups(1);
                AnimateVideoReward(true);
            }
            else
            {
                GameManager.Instance.AddHintPowerups(1);
                AnimateVideoReward(false);
            }
        }

        // This runs for every playback result and releases the input lock taken in
        // InAppAdButtonClicked.
        DataManager.SaveImmediately();
        GameManager.UnlockInput();
    }

    [UsedImplicitly]
    public void CloseButtonClicked()
    {
        UiManager.Instance.SwitchState(UiManager.PreviousState);
    }

    private void AnimateVideoReward(bool isBrick)
    {
        // Input is locked for the 0.7 second flight and released in the completion callback.
        GameManager.LockInput();

        var startPos = adButtonRewardImage.transform.position;
        Vector3 targetPos;
        if (isBrick)
        {
            targetPos = UiManager.Instance.persistentPanel.BrickButtonPosition;
            animatedSprite.sprite = brickSprite;
        }
        else
        {
            targetPos = UiManager.Instance.persistentPanel.HintButtonPosition;
            animatedSprite.sprite = hintSprite;
        }

        animatedSprite.gameObject.SetActive(true);
        animatedSprite.transform.localScale = Vector3.one;
        animatedSprite.transform.position = startPos;

        // Tweens a value from 0 to 1 over 0.7 seconds with ease-in-quad. This moves the sprite
        // from the ad button to the target and shrinks it to half size.
        LeanTween
            .value(animatedSprite.gameObject, p =>
            {
                animatedSprite.transform.position = Vector3.Lerp(startPos, targetPos, p);
                animatedSprite.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 0.5f, p);
            }, 0f, 1f, 0.7f)
            .setEaseInQuad()
            .setOnComplete(() =>
            {
                // The counter icon is refreshed only when the sprite arrives, after InAppAdResult
                // has already added the powerup.
                animatedSprite.gameObject.SetActive(false);
                if (isBrick)
                {
                    UiManager.Instance.UpdateBrickIcon();
                }
                else
                {
                    UiManager.Instance.UpdateHintIcon();
                }
                GameManager.UnlockInput();
            });
    }
}
