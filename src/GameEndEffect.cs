/*
 * Fades a full-screen white RawImage in or out on a canvas. BlendIn and BlendOut enable the
 * component, activate the canvas, set the starting alpha and reset the timer; Update then moves
 * alpha linearly to the target, over 7 seconds in and 2 seconds out, and disables the component
 * when done.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameEndEffect : MonoBehaviour
{
    const float FadeInDuration = 7f;
    const float FadeOutDuration = 2f;

    [SerializeField] private GameObject canvas;

    private RawImage overlayImage;

    private Camera mainCamera;

    private float timePassed;
    private bool isPlaying = false;
    private bool fadeIn = false;

    public void BlendIn()
    {
        if (!this.enabled)
        {
            this.enabled = true;
        }

        if (overlayImage == null)
        {
            overlayImage = GetComponent<RawImage>();
        }

        if (mainCamera == null)
        {
            mainCamera = GameManager.Instance.MainCamera;
        }

        this.canvas.SetActive(true);
        overlayImage.texture = Texture2D.whiteTexture;
        // The white texture is tinted by this color, so alpha alone decides how much of the screen
        // turns white.
        overlayImage.color = new Color(1f, 1f, 1f, 0f);

        timePassed = 0f;
        isPlaying = true;

        fadeIn = true;
    }

    public void BlendOut()
    {
        if (!this.enabled)
        {
            this.enabled = true;
        }

        if (overlayImage == null)
        {
            overlayImage = GetComponent<RawImage>();
        }

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        this.canvas.SetActive(true);
        overlayImage.texture = Texture2D.whiteTexture;
        overlayImage.color = new Color(1f, 1f, 1f, 1f);

        timePassed = 0f;
        isPlaying = true;

        fadeIn = false;
    }
    
    private void Update()
    {
        if (!isPlaying)
        {
            return;
        }

        timePassed += Time.deltaTime;

        float timeToUse;

        if (fadeIn)
        {
            // Example: 3.5 seconds into a fade-in, 3.5 / 7 = 0.5 gives alpha 0.5; Clamp01 holds
            // the factor at 1 once time passes the duration.
            timeToUse = Mathf.Clamp01(timePassed / FadeInDuration);
            overlayImage.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), timeToUse);
        }
        else
        {
            timeToUse = Mathf.Clamp01(timePassed / FadeOutDuration);
            overlayImage.color = Color.Lerp(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), timeToUse);
        }

        if (timeToUse >= 1f)
        {
            this.enabled = false;
            isPlaying = false;

            // A finished fade-in leaves the canvas active and fully white; only a finished
            // fade-out hides it.
            if (!fadeIn)
            {
                this.canvas.SetActive(false);
            }
        }
    }
}
