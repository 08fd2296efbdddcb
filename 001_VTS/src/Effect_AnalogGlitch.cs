/*
 * Drives the analog glitch effect from user sliders and, optionally, microphone volume.
 * InitAndGetConfig builds the config items and must run before the other methods, which read them.
 * UpdateEntity fades the values, decides whether the mic path is on and writes the glitch
 * parameters once. While the mic path is on, Update rewrites them every frame so they follow
 * MicVolumeSmooth.
 */
using UnityEngine;

public class Effect_AnalogGlitch : EffectControllerMonoBehaviour, IConfigurableEntity
{
	// Config
	private BaseConfigItem_Float Config_Active;
	private BaseConfigItem_Float Config_ScanLineJitter;
	private BaseConfigItem_Float Config_VerticalJump;
	private BaseConfigItem_Float Config_HorizontalShake;
	private BaseConfigItem_Float Config_ColorDrift;
	private BaseConfigItem_Float Config_MicEffect;

	/////////////////////////////////////////////
	/////////////////////////////////////////////

	// Init and Config Setup
	public ConfigItemList InitAndGetConfig()
	{
		Config = new ConfigItemList(true, this, "analog_glitch")
			.SetListEntryLine(L.GetString("analog_glitch_a"))
			.SetExplanationLine(L.GetString("analog_glitch_b"));

		// Marked as the active-state item; its value is multiplied by the global post-processing
		// strength, so the effect is off whenever either is zero.
		Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
			.SetMin(0) // Do not change
			.SetMax(1) // Do not change
			.SetDefault(0) // Default is 0, so the current effect strength will be used
			.SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        Config_ScanLineJitter = Config.AddItem(BaseConfigItem_Float.Create("scanline_jitter")
		  .SetMin(0)
		  .SetMax(1)
		  .SetDefault(0)
		  .SetFirstLine(L.GetString("analog_glitch_scanline_jitter_a")));

        Config_VerticalJump = Config.AddItem(BaseConfigItem_Float.Create("vertical_jump")
				.SetMin(0)
				.SetMax(1)
				.SetDefault(0)
				.SetFirstLine(L.GetString("analog_glitch_vertical_jump_a")));

        Config_HorizontalShake = Config.AddItem(BaseConfigItem_Float.Create("horizontal_shake")
		  .SetMin(0)
		  .SetMax(1)
		  .SetDefault(0)
		  .SetFirstLine(L.GetString("analog_glitch_horizontal_shake_a")));

        Config_ColorDrift = Config.AddItem(BaseConfigItem_Float.Create("color_drift")
            .SetMin(0)
            .SetMax(1)
            .SetDefault(0)
            .SetFirstLine(L.GetString("analog_glitch_color_drift_a")));

		Config_MicEffect = Config.AddItem(BaseConfigItem_Float.Create("mic_effect")
            .SetMin(0)
            .SetMax(1)
            .SetDefault(0)
			.SetFirstLine(L.GetString("eff_mic_m"))
			.SetSecondLine(L.GetString("eff_mic_strength_boost"))
			.SetHelpLine(L.GetString("eff_mic_g_explanation")));

        return Config;
	}

	/// <summary>
	/// Returns the target rather than the faded value, so the result reflects a new setting at once
	/// even while UpdateEntity is still fading toward it.
	/// </summary>
	public float GetActive()
	{
		return Config_Active.Target;
	}

	public void ResetTargetToDefault()
	{ 
		foreach(BaseConfigItem config in Config.ConfigItems)
		{
			config.ResetTargetToDefault();
		}
	}

    /////////////////////////////////////////////
    /////////////////////////////////////////////

    bool micEffectOn = false;
    /// <summary>
    /// The per-frame refresh is only for the mic path; without it the mic contribution would change
    /// only when UpdateEntity runs.
    /// </summary>
    private void Update()
    {
        if (micEffectOn)
            updateMicVals();
    }

    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        float currentGeneralStrength = PostProcessingEffects.GetCurrentStrength();

        // Active
        float active = Config_Active.Value * currentGeneralStrength;

		// micEffectOn is recomputed only here, so Update keeps polling the mic until a later
		// UpdateEntity call turns it off.
		micEffectOn = active > 0 && Config_MicEffect.Value > 0;
        // Called unconditionally so the slider-only values are written even when the mic path is
        // off.
        updateMicVals();
    }

    private void updateMicVals()
    {
        float currentGeneralStrength = PostProcessingEffects.GetCurrentStrength();
        float active = Config_Active.Value * currentGeneralStrength;

        // Example: strength 0.5 at global strength 1 gives active 0.5; mic_effect 1 with
        // MicVolumeSmooth 0.6 gives micValue 0.3, and a scanline jitter slider of 0.4 then yields
        // 0.5*0.4*1.25 + 0.3*0.8 = 0.49.
        float micValue = Config_MicEffect.Value * active * MicVolumeSmooth;
        micValue = micValue.Clamp01();

        // ----------------------------

        // Scanline Jitter
        effects.GlitchEffectAnalog.scanLineJitter = active * Config_ScanLineJitter.Value * 1.25f
            + micValue * 0.8f;

        // Vertical jump slider
        effects.GlitchEffectAnalog.verticalJump = active * Config_VerticalJump.Value
            + micValue * 0.2f;

        // Horizontal shake slider
        effects.GlitchEffectAnalog.horizontalShake = active * Config_HorizontalShake.Value
            + micValue * 0.2f;

        // Color drift slider
        effects.GlitchEffectAnalog.colorDrift = active * Config_ColorDrift.Value
            + micValue * 0.6f;

        // Set also used for other effects
        effects.UsingEffect_AnalogGlitch(active);
    }
}
