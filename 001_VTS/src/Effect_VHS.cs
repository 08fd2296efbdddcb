/*
 * Maps the VHS config onto a postVHSPro component and an alpha-fade material. Each setting is
 * multiplied by the combined strength (active Value times global post-processing strength) and
 * then scaled, clamped or thresholded into the effect's fields. UpdateEntity does all the work and
 * needs the config items that InitAndGetConfig creates. It writes every field on each call except
 * the after-image values, which are written only while that part is on. At zero combined strength
 * the component is disabled.
 */
using UnityEngine;

public class Effect_VHS : EffectControllerMonoBehaviour, IConfigurableEntity
{
    public AlphaFadeMaterialVHSPro FadeMaterial;
    public postVHSPro VHSEffect;
    public Color DefaultColorAfterImage;
    
    // CONFIGURATION START //
    private BaseConfigItem_Float Config_Active;
    private BaseConfigItem_Float Config_FishEye;
    private BaseConfigItem_Float Config_Vignette;
    private BaseConfigItem_Float Config_ScreenBleed;
    private BaseConfigItem_Float Config_NoiseGrain;
    private BaseConfigItem_Float Config_NoiseLines;
    private BaseConfigItem_Float Config_TwitchVertical;
    private BaseConfigItem_Float Config_TwitchHorizontal;
    private BaseConfigItem_Float Config_Interlacing;
    private BaseConfigItem_Float Config_GammaCorrection;
    private BaseConfigItem_Float Config_PaleColor;
    private BaseConfigItem_Float Config_AfterImageAmount;
    private BaseConfigItem_Color Config_AfterImageColor;
    // CONFIGURATION END //

    // INIT CONFIG //
    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "vhs")
            .SetListEntryLine(L.GetString("eff_vhs_a"))
            .SetExplanationLine(L.GetString("eff_vhs_a"));
        
        Config_Active = Config.AddItem(
            BaseConfigItem_Float.Create("strength")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(0.0f)
                .SetFirstLine(L.GetString("f_strength_general"))
                .SetIsActiveStateConfig(true)
            );

        // Fisheye defaults to full, so it appears at whatever overall strength is set.
        Config_FishEye = Config.AddItem(
            BaseConfigItem_Float.Create("fisheye")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(1.0f)
                .SetFirstLine(L.GetString("eff_vh_fisheye"))
            );

        Config_Vignette = Config.AddItem(
            BaseConfigItem_Float.Create("vignette")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(0.2f)
                .SetFirstLine(L.GetString("eff_vignette_a"))
            );

        // Screen bleed and both twitch settings range up to 5. Gamma ranges over −1..1 and the
        // rest over 0..1.
        Config_ScreenBleed = Config.AddItem(
            BaseConfigItem_Float.Create("screen_bleed")
                .SetMin(0.0f)
                .SetMax(5)
                .SetDefault(1.0f)
                .SetFirstLine(L.GetString("eff_vh_screen_bleed"))
            );
        
        Config_NoiseGrain = Config.AddItem(
            BaseConfigItem_Float.Create("noise_grain")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(0.5f)
                .SetFirstLine(L.GetString("eff_vh_grain_noise"))
            );
        
        Config_NoiseLines = Config.AddItem(
            BaseConfigItem_Float.Create("noise_lines")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(0.5f)
                .SetFirstLine(L.GetString("eff_vh_line_noise"))
            );
        
        Config_TwitchVertical = Config.AddItem(
            BaseConfigItem_Float.Create("twitch_vertical")
                .SetMin(0.0f)
                .SetMax(5)
                .SetDefault(1.0f)
                .SetFirstLine(L.GetString("eff_vh_grain_twitch_horizontal"))
            );
        
        Config_TwitchHorizontal = Config.AddItem(
            BaseConfigItem_Float.Create("twitch_horizontal")
                .SetMin(0.0f)
                .SetMax(5)
                .SetDefault(1.0f)
                .SetFirstLine(L.GetString("eff_vh_grain_twitch_vertical"))
            );
        
        Config_Interlacing = Config.AddItem(
            BaseConfigItem_Float.Create("interlacing")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(0.1f)
                .SetFirstLine(L.GetString("eff_vh_interlacing"))
            );
        
        Config_GammaCorrection = Config.AddItem(
            BaseConfigItem_Float.Create("gamma_correction")
                .SetMin(-1.0f)
                .SetMax(1)
                .SetDefault(0.0f)
                .SetFirstLine(L.GetString("eff_vh_gamma_correction"))
            );
        
        Config_PaleColor = Config.AddItem(
            BaseConfigItem_Float.Create("pale_color")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(0.2f)
                .SetFirstLine(L.GetString("eff_vh_pale_color"))
            );

        Config_AfterImageAmount = Config.AddItem(
            BaseConfigItem_Float.Create("after_image_amount")
                .SetMin(0.0f)
                .SetMax(1)
                .SetDefault(0.0f)
                .SetFirstLine(L.GetString("eff_vh_after_image_amount"))
            );

        Config_AfterImageColor = Config.AddItem(
            BaseConfigItem_Color.Create("after_image_color")
                .SetDefault(DefaultColorAfterImage)
                .SetHasAlpha(false)
                .SetFirstLine(L.GetString("eff_vh_after_image_color"))
            );
        
        return Config;
    }


    // NON-COLLIDER ENTITY START //
    public float GetActive() 
    { 
        return Config_Active.Target;   
    }

    public void ResetTargetToDefault()
    {
        foreach (BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault();
        }
    }

    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();
        
        float currentGlobalStrength = PostProcessingEffects.GetCurrentStrength();

        // For example, active 0.6 with global 0.5 gives 0.3, and every power below is scaled by
        // that value.
        float totalStrength = (Config_Active.Value) * currentGlobalStrength;

        FadeMaterial.FadeValue        = totalStrength;

        bool  isVisible               = totalStrength > 0;
        
        VHSEffect.enabled             = isVisible;
        
        float fishEyeValue            = (Config_FishEye.Value) * totalStrength;
        // One fisheye value feeds the bend and all four cutoffs, each mapped over 0..1 to its own
        // output range, so they all grow together.
        VHSEffect.fisheyeBend         = fishEyeValue.MapAndClamp(0.0f, 1f, 0.0f, 2.0f);
        VHSEffect.cutoffX             = fishEyeValue.MapAndClamp(0.0f, 1f, 0.0f, 2.0f);
        VHSEffect.cutoffY             = fishEyeValue.MapAndClamp(0.0f, 1f, 0.0f, 3.0f);
        VHSEffect.cutoffFadeX         = fishEyeValue.MapAndClamp(0.0f, 1f, 0.0f, 25f);
        VHSEffect.cutoffFadeY         = fishEyeValue.MapAndClamp(0.0f, 1f, 0.0f, 25f);

        // vignette
        VHSEffect.vignetteAmount      = Config_Vignette.Value * 1.5f * totalStrength;
        // Vignette speed and its on flag follow the config alone; only the amount fades with
        // strength. For example, vignette 0.2 at strength 0.5 gives amount 0.15 and speed 0.3.
        VHSEffect.vignetteSpeed       = Config_Vignette.Value * 1.5f;
        VHSEffect.vignetteOn          = Config_Vignette.Value > 0.001f;

        // screen bleed
        VHSEffect.bleedAmount         = Config_ScreenBleed.Value * totalStrength;

        // noise grain
        var grainPower                = (Config_NoiseGrain.Value) * (totalStrength);
        // The 0.0001 threshold switches grain and signal noise off once their power is effectively
        // zero, so a small leftover from fading does not keep them running.
        VHSEffect.filmgrainOn         = grainPower > 0.0001f;
        VHSEffect.filmGrainAmount     = grainPower * 0.21f;
        VHSEffect.signalNoiseOn       = grainPower > 0.0001f;
        VHSEffect.noiseQuantizeX      = 0.5f;
        VHSEffect.signalNoiseAmount   = grainPower * 0.17f;
        VHSEffect.signalNoisePower    = 0.8f;

        
        // line noise base
		var lintNoisePower            = (Config_NoiseLines.Value) * (totalStrength);
		// Line and tape noise are switched on at every strength, and the line amount is at least
		// 0.1; only disabling the component at zero strength removes them.
		VHSEffect.lineNoiseOn         = true;
		VHSEffect.lineNoiseSpeed      = 2.0f;
		VHSEffect.lineNoiseAmount     = (lintNoisePower * 10) + 0.1f;
		VHSEffect.tapeNoiseOn         = true;   
		VHSEffect.tapeNoiseSpeed      = 0.546f;
		VHSEffect.tapeNoiseAmount     = lintNoisePower.MapAndClamp(0, 1f, 0.1f, 1.5f);
		// The output range runs from 0.49 down to 0.1, so stronger line noise gives a lower
		// tape-noise threshold.
		VHSEffect.tapeNoiseTH         = lintNoisePower.MapAndClamp(0, 1f, 0.49f, 0.1f);


		// twitches
        var twitchXPower              = (Config_TwitchHorizontal.Value) * (totalStrength);
        var twitchYPower              = (Config_TwitchVertical.Value) * (totalStrength);

        // Twitch frequencies take the scaled power directly. For example, a setting of 1 at half
        // strength gives 0.5.
        VHSEffect.twitchHFreq         = twitchXPower;       
        VHSEffect.twitchVFreq         = twitchYPower;       
        VHSEffect.twitchHOn           = twitchXPower > 0.0001f;
        VHSEffect.twitchVOn           = twitchYPower > 0.0001f;

        // Interlacing
        var interlacingPower          = (Config_Interlacing.Value) * (totalStrength);

        VHSEffect.jitterHOn           = interlacingPower > 0.0001f;
        VHSEffect.jitterHAmount       = interlacingPower * 10;

		var grayingPower              = (Config_PaleColor.Value) * (totalStrength);
        var gammaCorrection           = (Config_GammaCorrection.Value * 0.973f) * (totalStrength);

        // Signal tweaks turn on when gamma moves away from zero in either direction or when any
        // paling is present.
        VHSEffect.signalTweakOn      = gammaCorrection > 0.0001f 
                                       || gammaCorrection < -0.0001f 
                                       || grayingPower > 0.0001f;
        // Gamma is offset so that zero power gives 1. A setting of 1 at full strength gives 1.973.
        VHSEffect.gammaCorection     = gammaCorrection + 1.0f;
        VHSEffect.signalAdjustY      = grayingPower * 0.161f;
        VHSEffect.signalAdjustI      = grayingPower * 0.095f;
        VHSEffect.signalAdjustQ      = grayingPower * -0.064f;
        VHSEffect.signalShiftY       = 1.0f + 0.191f * grayingPower;
        VHSEffect.signalShiftI       = 1.0f - 0.332f * grayingPower;
        VHSEffect.signalShiftQ       = 1.0f - 0.58f  * grayingPower;

        // after image
        Color feedbackCol            = Config_AfterImageColor.Value;
        float feedbackAmountRaw      = Config_AfterImageAmount.Value * (totalStrength);
        bool feedbackOn              = feedbackAmountRaw > 0.0001f;

        VHSEffect.feedbackOn         = feedbackOn;
        
        // While the after-image is off, its parameters keep whatever values were last written.
        if (feedbackOn)
        {
            // The square root makes the threshold fall faster at low amounts. For example, a raw
            // amount of 0.25 enters the mapping as 0.5 and is mapped into the range 1.0 down to
            // 0.024.
            VHSEffect.feedbackThresh     = Mathf.Sqrt(feedbackAmountRaw).MapAndClamp(0.0f, 1f, 1.0f,  0.024f);
            VHSEffect.feedbackAmount     = feedbackAmountRaw.MapAndClamp(0, 1f, 0.7f,  1.7f);
            VHSEffect.feedbackFade       = feedbackAmountRaw.MapAndClamp(0, 1f, 0.5f,  0.775f);
            VHSEffect.feedbackColor      = feedbackCol;
        }

        VHSEffect.enabled = isVisible;
    }
    // NON-COLLIDER ENTITY END //
}
