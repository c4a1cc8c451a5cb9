/*
 * Renders the attached camera off-screen to produce a darkened copy of its view. Start must run
 * first: it caches the camera, looks up shaders by name, creates the materials and allocates the
 * persistent darkImage target at the camera's pixel size. GetDarkImage renders twice into
 * temporary textures, combines them through the darken material into darkImage, releases the
 * temporaries and returns darkImage itself.
 */
using System;
using UnityEngine;

public class ImageEffects : MonoBehaviour
{
    private Camera effectCamera;

    private Shader renderShader;
    private Shader blurShader;
    private Shader darkenShader;
    private Shader pathEffectShader;

    private Material blurMaterial;
    private Material darkenMaterial;

    private RenderTexture darkImage;

    [SerializeField] private float scale = 0.2f;

    // Use this for initialization
    void Start()
    {
        this.effectCamera = GetComponent<Camera>();
        
        this.renderShader = Shader.Find("Custom/Unlit/Vertex Color");
        this.blurShader = Shader.Find("Custom/Postprocessing/Gauss 5x5 Optimized");
        this.darkenShader = Shader.Find("Custom/Postprocessing/Darken Image");
        this.pathEffectShader = Shader.Find("Custom/Unlit/Exploding Outline");

        this.blurMaterial = new Material(this.blurShader);
        this.darkenMaterial = new Material(this.darkenShader);

        // The third argument is the depth buffer bit count; GetDarkImage reuses this one texture,
        // so each call overwrites what an earlier caller received.
        this.darkImage = new RenderTexture(this.effectCamera.pixelWidth, this.effectCamera.pixelHeight, 8);
    }

	public RenderTexture GetBlurredImage()
    {
        Color bgColor = this.effectCamera.backgroundColor;
		this.effectCamera.backgroundColor = Color.black;

        RenderTexture scaledA = RenderTexture.GetTemporary((int)(this.effectCamera.pixelWidth * this.scale), (int)(this.effectCamera.pixelHeight * this.scale), 8);
        RenderTexture scaledB = RenderTexture.GetTemporary((int)(this.effectCamera.pixelWidth * this.scale), (int)(this.effectCamera.pixelHeight * this.scale), 8);

        this.effectCamera.targetTexture = scaledB;
        this.effectCamera.RenderWithShader(this.renderShader, string.Empty);

        Graphics.Blit(scaledB, scaledA, this.blurMaterial);
        scaledB.DiscardContents();
        Graphics.Blit(scaledA, scaledB, this.blurMaterial);
        scaledA.DiscardContents();
        Graphics.Blit(scaledB, scaledA, this.blurMaterial);

        this.effectCamera.backgroundColor = bgColor;
        this.effectCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(scaledA);
        RenderTexture.ReleaseTemporary(scaledB);

        throw new NotImplementedException("This method is obsolete and needs to be changed.");
    }

    public RenderTexture GetDarkImage()
    {
        RenderTexture imageA = RenderTexture.GetTemporary(this.effectCamera.pixelWidth, this.effectCamera.pixelHeight, 8);
        RenderTexture imageB = RenderTexture.GetTemporary(this.effectCamera.pixelWidth, this.effectCamera.pixelHeight, 8);

        this.darkImage.DiscardContents();
        
        this.effectCamera.targetTexture = imageA;
        // With a replacement tag, only objects whose shaders carry an "IgnoreDarkening" tag are
        // drawn, each with the pathEffectShader subshader whose tag value matches, so imageA holds
        // just those objects.
        this.effectCamera.RenderWithShader(this.pathEffectShader, "IgnoreDarkening");

        this.effectCamera.targetTexture = imageB;
        // A normal render of the whole scene into imageB, which becomes the blit source.
        this.effectCamera.Render();

        // A null target sends the camera's rendering back to the screen.
        this.effectCamera.targetTexture = null;

        this.darkenMaterial.SetTexture("_OverlayTex", imageA);
        // The darken shader reads the normal render as its main texture and the tagged-object
        // render as _OverlayTex, writing the result into darkImage.
        Graphics.Blit(imageB, this.darkImage, this.darkenMaterial);

        imageB.DiscardContents();
        imageA.DiscardContents();

        RenderTexture.ReleaseTemporary(imageB);
        RenderTexture.ReleaseTemporary(imageA);

        return this.darkImage;
    }

	public RenderTexture CaptureImage()
    {
        RenderTexture imageA = RenderTexture.GetTemporary(this.effectCamera.pixelWidth, this.effectCamera.pixelHeight, 8);

        this.effectCamera.targetTexture = imageA;
        this.effectCamera.Render();

        this.effectCamera.targetTexture = null;

        throw new NotImplementedException("This method is obsolete and needs to be changed.");
    }
}
