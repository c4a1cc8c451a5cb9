/*
 * Shows a paywall with a lock over chapter images and shakes the lock periodically. Show must run
 * before the object updates, because it copies the shake and scale curves from UiManager that
 * Update and AnimateUnlock use. AnimateUnlock first straightens the lock, then shrinks the chapter
 * images and lock while the background scales to one. Finally it calls back, restores all scales
 * for the next Show and deactivates the panel.
 */
using UnityEngine;
using System;

public class PayWallController : MonoBehaviour
{
    [SerializeField] private RectTransform background;
    [SerializeField] private RectTransform[] chapterImages;

    [SerializeField] private RectTransform lockParent;
    [SerializeField] private RectTransform lockBody;

    private AnimationCurve lockScaleCurve;
    private AnimationCurve lockShakeCurve;

    private float timePassed;

    private bool shakeLock = true;

    public void Show()
    {
        gameObject.SetActive(true);

        lockScaleCurve = UiManager.Instance.lockScaleCurve;
        lockShakeCurve = UiManager.Instance.lockShakeCurve;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void AnimateUnlock(Action callback = null)
    {
        // The lock returns to zero rotation in 0.2 s, and only then do the images and lock shrink
        // over 0.7 s.
        LeanTween.rotate(lockBody.gameObject, Vector3.zero, 0.2f).setOnComplete(() =>
        {
            for (int i = 0; i < chapterImages.Length; i++)
            {
                LeanTween.scale(chapterImages[i].GetComponent<RectTransform>(), Vector3.zero, 0.7f).setEaseInQuad();
            }

            LeanTween.scale(lockParent, Vector3.zero, 0.7f).setEase(lockScaleCurve);
        });

        // The background's scale is saved so it can be restored after the tween drives it to one.
        var baseSize = background.localScale;

        // The 0.7 s delay lets the background start growing only after the lock has straightened
        // and started shrinking.
        LeanTween.scale(background.gameObject, Vector3.one, 0.7f).setEaseInOutQuad().setDelay(0.7f).setOnComplete(() =>
        {
            if (callback != null)
            {
                callback();
            }

            for (int i = 0; i < chapterImages.Length; i++)
            {
                chapterImages[i].localScale = Vector3.one;
            }

            lockParent.localScale = Vector3.one;
            background.localScale = baseSize;

            gameObject.SetActive(false);
        });
    }
    
    /// <summary>
    /// The timer only moves while shakeLock is true, as it starts. Each 1.7 s cycle waits 1 s and
    /// shakes for 0.7 s, peaking at 10 degrees times the curve.
    /// </summary>
    private void Update()
    {
        if (shakeLock)
        {
            timePassed += Time.deltaTime;
        }

        if (timePassed < 1)
        {
            return;
        }

        // Maps the 0.7 s shake window to 0–1; for example, timePassed 1.35 gives p = 0.5.
        var p = Mathf.Clamp01((timePassed - 1) / 0.7f);

        var z = 10 * lockShakeCurve.Evaluate(p);
        var euler = lockBody.localEulerAngles;
        euler.z = z;
        lockBody.localEulerAngles = euler;


        // Subtracting 1.7 instead of resetting to zero keeps the overshoot, so the cycle timing
        // does not drift.
        if (timePassed > 1.7f)
        {
            timePassed -= 1.7f;
        }
    }
}
