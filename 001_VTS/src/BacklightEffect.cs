/*
 * Draws a backlight, outline and drop shadow around a separately rendered model, blending it with
 * a blurred background, as a camera image effect. The Set methods only store values. SetStrength
 * also switches the component and the model and background render passes on or off. Each frame
 * OnRenderImage takes the current model texture from ModelRenderPass and the blurred background
 * from BackgroundGrabber. It reallocates its own blur targets whenever the model texture object
 * changes, then blurs the model into them and pushes every stored value to the material before a
 * single blit. Update advances the stripe phase that the outline animation reads.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class BacklightEffect : MonoBehaviour
{
    /// <summary>
    /// Replaced in Awake by a per-instance copy, so the SetFloat/SetTexture calls below never
    /// change the shared material asset.
    /// </summary>
    public Material BacklightMaterial;
    /// <summary>
    /// Reference to the last model texture seen; compared by reference each frame to detect when
    /// ModelRenderPass swaps it.
    /// </summary>
    public RenderTexture modelTexture;
    /// <summary>
    /// Owned by this component: created with the model texture's descriptor and destroyed when the
    /// model texture changes.
    /// </summary>
    public RenderTexture blurredTexture;
    public RenderTexture blurredTextureOutline;
    /// <summary>
    /// Borrowed from BackgroundGrabber and only rebound, never destroyed here.
    /// </summary>
    public RenderTexture backgroundTexture;
    
    
    public SuperBlur.SuperBlurCustom customBlurBacklight;
    public SuperBlur.SuperBlurCustom customBlurOutline;

    private bool textureDirty_Model = false;
    private bool textureDirty_Background = false;
    /// <summary>
    /// Mirrors enabled, derived from the global strength in SetStrength.
    /// </summary>
    private bool on = false;
    
    private float strength = 0;
    private float blurBG_Model = 0;
    private float blurBG_Background = 0;
    private float backlightStrength = 0;
    private float backlightStrengthDir = 0;
    private float backlightSoftness = 0;

    private float backlightBrightnessLimit = 0;
    
    private float backlightDir = 0;
    private float backlightDirBoth = 0;
    private float backlightDirY = 0;
    private float backlightColorFromBG = 0;
    private Color backlightColor = Color.black;

    [Range(0f, 1f)]
    [SerializeField]
    private float backlightDebug = 0;
    private float outlineSize = 0;
    private float outlineStripeCount = 0;
    private float outlineStripeSpeed = 0;
    private float outlineStripeCurve = 0;
    /// <summary>
    /// Accumulated stripe phase (speed times elapsed time), so changing the speed changes the rate
    /// without making the stripes jump.
    /// </summary>
    private float outlineTime = 0;
    private float shadowX = 0;
    private float shadowY = 0;
    Color outlineColor = Color.black;
    Color outlineStripeColor = Color.black;
    Color shadowColor = Color.black;
    private float darkenColor = 0;
    private float darkenBackground = 0;

    private void Awake()
    {
        BacklightMaterial = new Material(BacklightMaterial);
        // The backlight blur is initialized before any frame is rendered; the outline blur is not
        // initialized here.
        customBlurBacklight.InitBlur();
    }

    public void SetBlurBG(float blurBGModel, float blurBGBack, float modelDarkenColor, float backgroundColorDarken)
    {
        blurBG_Model = blurBGModel;
        blurBG_Background = blurBGBack;
        darkenColor = modelDarkenColor;
        darkenBackground = backgroundColorDarken;
    }
    
    /// <summary>
    /// The on/off state follows only the global strength, so a global of 0 with newStrength 0.8
    /// still turns everything off, while newStrength alone sets the blur mix.
    /// </summary>
    public void SetStrength(float newGlobalEffectStrength, float newStrength)
    {
        strength = newStrength;
        on = newGlobalEffectStrength > 0;
        customBlurBacklight.mix = newStrength;
        ModelRenderPass.Active_Backlight(on);
        BackgroundGrabber.Active_Backlight(on, on);
        enabled = on;
    }

    public void SetBacklight(float _backlightStrength, float _backlightStrengthDirectional, float _backlightBrightnessLimit, float _backlightSoftness, float _backlightDir, float _backlightDirBoth, Color _backlightColor, float _backlightColorFromBG)
    {
        backlightStrength = _backlightStrength;
        backlightStrengthDir = _backlightStrengthDirectional;
        backlightBrightnessLimit = _backlightBrightnessLimit;
        backlightSoftness = _backlightSoftness;
        backlightDir = _backlightDir;
        backlightDirBoth = _backlightDirBoth;
        backlightColor = _backlightColor;
        backlightColorFromBG = _backlightColorFromBG;
    }

    public void SetOutline(float _outlineSize, Color _outlineColor, Color _outlineStripeColor, float _outlineStripeCount, float _outlineStripeSpeed, float _outlineStripeCurve)
    {
        outlineSize = _outlineSize;
        outlineColor = _outlineColor;
        outlineStripeColor = _outlineStripeColor;
        outlineStripeCount = _outlineStripeCount;
        outlineStripeSpeed = _outlineStripeSpeed;
        outlineStripeCurve = _outlineStripeCurve;
    }
    
    public void SetShadow(Color _shadowColor, float _shadowX, float _shadowY)
    {
        shadowColor = _shadowColor;
        shadowX = _shadowX;
        shadowY = _shadowY;
    }

    private void Update()
    {
        // Integrating speed per frame keeps the phase continuous across speed changes.
        outlineTime += outlineStripeSpeed * Time.deltaTime;
    }

    void doOutlineBlur()
    {
        // With a size of 0 the outline target is not rewritten and keeps whatever it last held.
        if (outlineSize > 0)
        {
            // The outline blur reads from modelTexture, so it must run after the texture check in
            // OnRenderImage has rebound it.
            customBlurOutline.interpolation = outlineSize;
            customBlurOutline.BlurThisSourceToDestination(modelTexture, blurredTextureOutline);
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (on)
        {
            // A new texture object, for example after a resolution change, makes both blur targets
            // stale because they copy its descriptor.
            textureDirty_Model = ModelRenderPass.ModelRenderTexture != modelTexture;
            if (textureDirty_Model)
            {
                textureDirty_Model = false;
            
                modelTexture = ModelRenderPass.ModelRenderTexture;
                BacklightMaterial.SetTexture("_ModelTexture", modelTexture);

                // The old targets are destroyed before new ones are made, so only one pair is
                // alive at a time.
                if (blurredTexture != null)
                    Destroy(blurredTexture);

                if (blurredTextureOutline != null)
                    Destroy(blurredTextureOutline);

                blurredTexture = new RenderTexture(modelTexture.descriptor);
                BacklightMaterial.SetTexture("_BlurTexture", blurredTexture);
                blurredTextureOutline = new RenderTexture(modelTexture.descriptor);
                BacklightMaterial.SetTexture("_BlurTextureOutline", blurredTextureOutline);
            }

            // The background is only rebound on change; its size and lifetime are managed by
            // BackgroundGrabber.
            textureDirty_Background = BackgroundGrabber.BackgroundRender_Blurred_Static != backgroundTexture;
            if(textureDirty_Background)
            {
                textureDirty_Background = false;
                backgroundTexture = BackgroundGrabber.BackgroundRender_Blurred_Static;
                BacklightMaterial.SetTexture("_BlurredBackgroundTexture", backgroundTexture);
            }
            
            // Clear texture to prevent FadingFromSmall appearing again after being on and off
            CommandBuffer command = new (); command.SetRenderTarget (blurredTexture); command.ClearRenderTarget (true, true, Color.clear); Graphics.ExecuteCommandBuffer (command); command.Dispose ();
            
            // Order matters: both blurs read modelTexture, which was just refreshed above, and
            // must finish before the final blit samples their outputs.
            doOutlineBlur();
            customBlurBacklight.SetMaterialFloat("_A", 0);
            customBlurBacklight.SetMaterialFloat("_B", 0);
            customBlurBacklight.SetMaterialFloat("_C", 0);
            customBlurBacklight.SetMaterialFloat("_D", 0);
            customBlurBacklight.SetMaterialFloat("_E", backlightDir * 0);
            customBlurBacklight.SetMaterialFloat("_F", backlightStrengthDir * 0);
            // Fills the backlight blur target that the material samples as _BlurTexture.
            customBlurBacklight.BlurThisSourceToDestination(modelTexture, blurredTexture);
            
            Color lightColor = backlightColor;
            // Higher strength lowers the cutoff, for example a strength of 0.3 gives a cutoff of
            // 0.7.
            float cutoff = 1 - backlightStrength;
            float fade = backlightSoftness;
            
            // Passes width, height and aspect; a 1920x1080 source gives (1920, 1080, 1.778, 0).
            BacklightMaterial.SetVector("_ScreenParameters", new Vector4(source.width, source.height, (float)source.width / source.height, 0));
            BacklightMaterial.SetFloat("_BlurSize", backlightStrengthDir);
            BacklightMaterial.SetFloat("_BlurAngle", backlightDir);
            BacklightMaterial.SetFloat("_Strength", strength);

            BacklightMaterial.SetColor("_LightColor", lightColor);
            BacklightMaterial.SetFloat("_Cutoff", cutoff);
            BacklightMaterial.SetFloat("_Fade", fade);
            BacklightMaterial.SetFloat("_BacklightSoftness", backlightSoftness);
            BacklightMaterial.SetFloat("_BGOverlay_Model", blurBG_Model);
            BacklightMaterial.SetFloat("_BGOverlay_Background", blurBG_Background);
            BacklightMaterial.SetFloat("_DoubleSidedDirectionalLight", backlightDirBoth);
            BacklightMaterial.SetFloat("_BrightnessLimit", backlightBrightnessLimit);
            BacklightMaterial.SetFloat("_DebugBacklight", backlightDebug);
            BacklightMaterial.SetFloat("_DarkenColor", darkenColor);
            BacklightMaterial.SetFloat("_DarkenColorBackground", darkenBackground);
            BacklightMaterial.SetFloat("_BacklightColorFromBG", backlightColorFromBG);
            
            // x is global time; y is the accumulated stripe phase from Update.
            BacklightMaterial.SetVector("_TimeSecs", new Vector4(Time.time, outlineTime));
            // Squeezes the 0 to 1 outline size into 0.05 to 0.1 for the shader, while
            // _PaintOutline below gets the raw value.
            BacklightMaterial.SetFloat("_OutlineSize", MathExtensions.MapAndClamp(outlineSize, 0f, 1f, 0.05f, 0.1f));
            BacklightMaterial.SetFloat("_PaintOutline", outlineSize);
            BacklightMaterial.SetColor("_OutlineColor", outlineColor);
            BacklightMaterial.SetColor("_OutlineColorStripes", outlineStripeColor);
            // Stripe count 0 gives a tiling of 10, and 0.5 gives 60.
            BacklightMaterial.SetFloat("_BaseTiling", 10 + outlineStripeCount * 100);
            BacklightMaterial.SetFloat("_WarpTiling", outlineStripeCurve * 6);
            BacklightMaterial.SetColor("_ShadowColor", shadowColor);
            BacklightMaterial.SetFloat("_ShadowOffsetX", shadowX);
            BacklightMaterial.SetFloat("_ShadowOffsetY", shadowY);
            
            // One blit applies backlight, outline, shadow and background overlay together.
            Graphics.Blit(source, destination, BacklightMaterial);
        }
    }
}
