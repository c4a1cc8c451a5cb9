using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the gradient backdrop: fades colour sets, swaps background objects while dark, and shifts
/// with device tilt.
/// </summary>
public class Background : MonoBehaviour
{
    #region Public Enums

    /// <summary>
    /// Types of backgrounds that can be used
    /// </summary>
    public enum BackgroundType
    {
        Flat, Blocks, Hex
    }

    #endregion

    #region Serialized Fields
    [SerializeField]
    private GameObject flatBackground;

    [SerializeField] 
    private GameObject blocksBackground;

    [SerializeField] 
    private Material animatedBackgroundMaterial;

    [SerializeField]
    private Material staticBackgroundMaterial;

    #endregion

    #region Public Properties
    /// <summary>
    /// Material used for animated background
    /// </summary>
    public Material AnimatedMaterial
    {
        get
        {
            // The copy is created on first access, so the asset on disk stays as it is during
            // play.
            if (animatedMaterialCopy == null)
            {
                //Doing this so we can preserve the current material on disk and modify only
                //material used in the current session.
                animatedMaterialCopy = new Material(animatedBackgroundMaterial);
            }

            return animatedMaterialCopy;
        }
    }

    /// <summary>
    /// Material used for static background
    /// </summary>
    public Material StaticMaterial
    {
        get
        {
            if (staticMaterialCopy == null)
            {
                //Doing this so we can preserve the current material on disk and modify only
                //material used in the current session.
                staticMaterialCopy = new Material(staticBackgroundMaterial);
            }

            return staticMaterialCopy;
        }
    }

    public Vector3 CurrentOffset
    {
        get { return backgroundOffset; }
    }

    #endregion

    #region Private Fields
    private Material animatedMaterialCopy;
    private Material staticMaterialCopy;
    private Material[] materials;
    private Level.BackgroundParameters newParams;
    private Level.BackgroundParameters oldParams;
    private Level.BackgroundParameters tempParams;
    private bool firstSample = true;
    private Vector3 gyroLast;
    private Vector3 gyroThis;
    private Vector3 backgroundOffset;
    private bool notSet;
    private bool detached;

    //Last level background detaching fields
    private Transform originalParent;
    private Vector3 originalPosition;
    private Quaternion originalRotation;
    private List<GameObject> clonedBackgrounds;

    #endregion

    #region Initialization
    /// <summary>
    /// Initializes background instance
    /// </summary>
    public void Initialize()
    {
        if (tempParams == null)
        {
            tempParams = new Level.BackgroundParameters();
        }

        if (oldParams == null)
        {
            oldParams = new Level.BackgroundParameters();
        }

        // Both materials receive every colour update, so flat and block backgrounds stay in step.
        materials = new Material[2];
        materials[0] = AnimatedMaterial;
        materials[1] = StaticMaterial;

        var flatRenderers = flatBackground.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < flatRenderers.Length; i++)
        {
            flatRenderers[i].sharedMaterial = StaticMaterial;
        }

        var blockRenderers = blocksBackground.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < blockRenderers.Length; i++)
        {
            blockRenderers[i].sharedMaterial = AnimatedMaterial;
        }

        notSet = true;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Will set the background with specified parameters
    /// </summary>
    public void SetBackground(Level.BackgroundParameters parameters, float percentTime = 1f)
    {
        newParams = parameters;
        // The first call after Initialize ignores percentTime and switches at once.
        if (notSet)
        {
            //We want an instant transition at first background setup
            notSet = false;
            percentTime = 0f;
        }

        // Stopping the running transition avoids two coroutines writing tempParams at the same
        // time.
        StopAllCoroutines();
        StartCoroutine(BackgroundTransition(percentTime));
    }

    /// <summary>
    /// Will set object based on background type chose deactivating the rest of them
    /// </summary>
    public void SetBackgroundObject(BackgroundType type)
    {
        flatBackground.gameObject.SetActive(type == BackgroundType.Flat);
        blocksBackground.gameObject.SetActive(type == BackgroundType.Blocks || type == BackgroundType.Hex);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Updates materials used for coloring the background
    /// </summary>
    private void UpdateMaterials(Level.BackgroundParameters parameters)
    {
        for (int i = 0; i < materials.Length; i++)
        {
            var mat = materials[i];
            mat.SetColor("_Color", parameters.middleColor);
            mat.SetColor("_GradTop", parameters.topColor);
            mat.SetColor("_GradBot", parameters.bottomColor);
            mat.SetFloat("_GradTopSize", Mathf.Clamp(parameters.topGradientSize, .0001f, .5f));
            mat.SetFloat("_GradBotSize", Mathf.Clamp(parameters.bottomGradientSize, .0001f, .5f));
            mat.SetFloat("_LightStrength", parameters.lightStrength);
        }
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Coroutine for background transitioning between different background parameters
    /// Hos the transition will be screwed depends on the <paramref name="percentTime"/>
    /// </summary>
    private IEnumerator BackgroundTransition(float percentTime = 1f)
    {
        float ct = 0;
        // A full transition takes 2.5 seconds; percentTime 0.4 gives 1 second and starts the light
        // curve at 0.6.
        float duration = percentTime * 2.5f;
        bool bgSwapped = false;

        oldParams.Copy(tempParams);

        while (ct < duration)
        {
            ct += Time.deltaTime;

            var localTransitionProgress = Mathf.Clamp01(ct / duration);
            // Progress starts at 1 - percentTime, so a short transition picks up partway into the
            // light-out/light-in curve.
            var globalTransitionProgress = Mathf.Clamp01(1 - percentTime + ct / duration);

            //We are setting the light to zero for longer time giving more time to set background objects in the time the background is completely dark
            if (globalTransitionProgress < .4f)
            {
                // Light fades to zero from 0 to 0.4, stays dark from 0.4 to 0.6 and returns by 1;
                // at 0.8 it is half of the new strength.
                tempParams.lightStrength = oldParams.lightStrength * (.4f - globalTransitionProgress) / .4f; 
            }
            else if(globalTransitionProgress > .6f)
            {
                tempParams.lightStrength = newParams.lightStrength * (.4f + globalTransitionProgress - 1) / .4f;
            }
            else
            {
                tempParams.lightStrength = 0f;
            }

            //When the complete transition has happened, we need to change the type of background
            //Example: you want to swap from unsupported flat to blocks, you need to deactivate the flat
            //background and activate the blocks one
            if (bgSwapped == false && globalTransitionProgress >= .5f)
            {
                SetBackgroundObject(newParams.type);
                bgSwapped = true;
            }

            //If global transition is above 50% change one type to another, and we need to change the type of background
            //Example: you want to swap from unsupported flat to blocks, you need to deactivate the flat
            //background and activate the blocks one
            tempParams.type = globalTransitionProgress >= .5f ? newParams.type : oldParams.type;

            tempParams.middleColor = Color.Lerp(oldParams.middleColor, newParams.middleColor, localTransitionProgress);
            tempParams.topColor = Color.Lerp(oldParams.topColor, newParams.topColor, localTransitionProgress);
            tempParams.bottomColor = Color.Lerp(oldParams.bottomColor, newParams.bottomColor, localTransitionProgress);
            tempParams.topGradientSize = Mathf.Lerp(oldParams.topGradientSize, newParams.topGradientSize, localTransitionProgress);
            tempParams.bottomGradientSize = Mathf.Lerp(oldParams.bottomGradientSize, newParams.bottomGradientSize, localTransitionProgress);

            UpdateMaterials(tempParams);

            yield return null;
        }

        // A zero duration never enters the loop, so the swap still has to happen here.
        if (!bgSwapped)
        {
            SetBackgroundObject(newParams.type);
        }

        //Trying to make sure that there will be no remaning in transition done
        tempParams.Copy(newParams);
        UpdateMaterials(newParams);
    }

    #endregion

    #region Update

    void Update()
    {
        if (detached)
        {
            return;
        }

        if (!SystemInfo.supportsGyroscope)
        {
            return;
        }

        var ga = Input.gyro.attitude;
        gyroThis = ga * Vector3.forward;

        if (firstSample)
        {
            firstSample = false;
            gyroLast = gyroThis;

            return;
        }

        // Only tilt across the screen plane counts; the change between frames moves the backdrop,
        // not the absolute attitude.
        var diff = Vector3.ProjectOnPlane(gyroLast - gyroThis, Vector3.forward);
        gyroLast = gyroThis;

        const float multiplier = 20f;
        var target = new Vector3(backgroundOffset.x + diff.x*multiplier,
             backgroundOffset.y + diff.y*multiplier, 0);
        // Smoothing by 0.1 per frame and clamping to plus or minus 1 on each axis keep the shift
        // small; z is always zero.
        target = Vector3.Lerp(backgroundOffset, target, .1f);
        target = new Vector3(Mathf.Clamp(target.x, -1, 1), Mathf.Clamp(target.y, -1, 1));

        backgroundOffset = target;

        // The position is rebuilt each frame from a fixed base, so offsets never add up.
        transform.localPosition = new Vector3(0, 0, 999f);
        transform.Translate(backgroundOffset, Space.World);
    }

    #endregion

    #region Last Level Background
    /// <summary>
    /// Prepares the background for the last level:
    /// * Detatch background and move it sufficiently away from action
    /// * clone the blocks background twice above it to fill the gap
    /// between background and blocks
    /// </summary>
    public void PrepareForLastLevel()
    {
        // Calling this twice first restores the saved state, so originalParent never ends up
        // recording a detached state.
        if (detached)
        {
            ResetAfterLastLevel();
        }

        detached = true;
        originalParent = transform.parent;
        originalPosition = transform.localPosition;
        originalRotation = transform.localRotation;

        var worldPosition = transform.position;
        var worldRotation = transform.rotation;
        var localScale = transform.localScale;
        // World position, rotation and scale are reapplied after unparenting so the backdrop stays
        // where it was.
        transform.parent = null;
        transform.position = worldPosition;
        transform.rotation = worldRotation;
        transform.localScale = localScale;

        transform.Translate(Vector3.back*100f, Space.World);

        if (clonedBackgrounds == null)
        {
            clonedBackgrounds = new List<GameObject>();
        }
        else
        {
            clonedBackgrounds.Clear();
        }

        for (int i = 0; i < 2; i++)
        {
            var clone = Instantiate(blocksBackground);
            clone.transform.parent = transform;
            clone.transform.position = blocksBackground.transform.position;
            clone.transform.rotation = blocksBackground.transform.rotation;
            clone.transform.localScale = blocksBackground.transform.localScale;

            // Each clone goes 23.3 further up, at 23.3 and 46.6, and 1 further along z.
            clone.transform.Translate(new Vector3(0, 23.3f*(i + 1), 1f), Space.World);

            clonedBackgrounds.Add(clone);
        }
    }

    public void ResetAfterLastLevel()
    {
        if (!detached)
        {
            return;
        }

        detached = false;
        transform.parent = originalParent;
        transform.localPosition = originalPosition;
        transform.localRotation = originalRotation;

        foreach (var clonedBackground in clonedBackgrounds)
        {
            // Deactivated first because Destroy only takes effect at the end of the frame.
            clonedBackground.SetActive(false);
            Destroy(clonedBackground);
        }
    }

    #endregion
}
