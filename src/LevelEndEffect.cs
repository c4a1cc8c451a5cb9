/*
 * Plays a three-phase level-end effect after StartBlend: raising the path and crown materials,
 * holding, then fading a glow overlay. Update advances one phase each time its duration elapses,
 * and Phase exposes the current one.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelEndEffect : MonoBehaviour
{
    /// <summary>
    /// With the default durations this is 1.5 + 0.2 + 1 = 2.7 seconds.
    /// </summary>
    public float Duration => durations[0] + durations[1] + durations[2];
    public int Phase => pass;

    [SerializeField] private GameObject canvas;
    [SerializeField] private AnimationCurve blinkCurve;
    [SerializeField] private float[] durations = {1.5f, .2f, 1f};

    private RawImage overlayImage;
    private Camera mainCamera;
    private float timePassed;
    private int pass;

    /// <summary>
    /// Components are cached on first call; each call restarts the effect from phase 0 with a fully
    /// opaque overlay.
    /// </summary>
    public void StartBlend(RenderTexture glowTexture)
    {
        if (overlayImage == null) overlayImage = GetComponent<RawImage>();
        if (mainCamera == null) mainCamera = GameManager.Instance.MainCamera;
        mainCamera.backgroundColor = Color.black;
        overlayImage.texture = glowTexture;
        overlayImage.color = new Color(1, 1, 1, 1);
        canvas.SetActive(true);
        timePassed = 0;
        pass = 0;
    }

    public void Update()
    {
        if (timePassed < durations[pass])
        {
            timePassed += Time.deltaTime;
            float progress = Mathf.Clamp01(timePassed / durations[pass]);
            switch (pass)
            {
                case 0:
                    // Mathf.Lerp clamps t, so with 1.7 × progress the push reaches 0.52 at
                    // progress ≈ 0.59, about 0.88 s into the default 1.5 s.
                    LevelManager.PathEffectMaterial.SetFloat("_VertPush", Mathf.Lerp(-.05f, .52f, 1.7f * progress));
                    LevelManager.CrownEffectMaterial.SetFloat("_VertPush", Mathf.Lerp(-.1f, .52f, 1.7f * progress));
                    break;
                case 1:
                    break;
                case 2:
                    overlayImage.color = Color.Lerp(new Color(1, 1, 1, 1), new Color(1, 1, 1, 0), progress);
                    break;
                default:
                    canvas.SetActive(false);
                    break;
            }
        }
        else
        {
            // Phase transitions take a frame of their own: the overlay is made opaque before the
            // fade, and the canvas is hidden after it.
            if (pass == 1) overlayImage.color = new Color(1, 1, 1, 1);
            if (pass == 2) canvas.SetActive(false);
            timePassed = 0;
            pass++;
        }
    }
}
