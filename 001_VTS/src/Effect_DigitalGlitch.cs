/*
 * Drives a digital glitch whose intensity is the squared master strength plus an optional boost
 * from the smoothed microphone volume. UpdateEntity fades the items and recomputes all values
 * through updateMicVals. While the mic boost is on, Unity's Update callback also calls
 * updateMicVals every frame, so the intensity follows the microphone. The micEffectOn flag links
 * the two paths.
 */
using UnityEngine;

public class Effect_DigitalGlitch : EffectControllerMonoBehaviour, IConfigurableEntity
{
    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Float Config_ColorShift;
    BaseConfigItem_Float Config_MicEffect;

    /// <summary>
    /// Set by UpdateEntity; while it is true, Update refreshes the values every frame.
    /// </summary>
    bool micEffectOn;

    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "digital_glitch");
        Config.SetListEntryLine(L.GetString("digital_glitch_a")).SetExplanationLine(L.GetString("digital_glitch_b"));
        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("digital_glitch_strength_a")).SetSecondLine(L.GetString("digital_glitch_strength_b")).SetIsActiveStateConfig());
        Config_ColorShift = Config.AddItem(BaseConfigItem_Float.Create("colorshift")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("digital_glitch_colorshift_a")).SetSecondLine(L.GetString("digital_glitch_colorshift_b")));
        Config_MicEffect = Config.AddItem(BaseConfigItem_Float.Create("mic_effect")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("eff_mic_m")).SetSecondLine(L.GetString("eff_mic_strength_boost")).SetHelpLine(L.GetString("eff_mic_g_explanation")));
        return Config;
    }

    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault()
    {
        foreach(BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault(); 
        }
    }
    void Update()
    {
        if(micEffectOn)
        {
            updateMicVals();
        }
    }
    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        float globalStrength = PostProcessingEffects.GetCurrentStrength();
        // Squaring gives finer control at low settings: a strength of 0.5 becomes 0.25 before the
        // global scaling.
        float hasDepthI = MathExtensions.Clamp01(Mathf.Pow(Config_Active.Value, 2f)) * globalStrength;
        micEffectOn = hasDepthI > 0f && Config_MicEffect.Value > 0;
        updateMicVals();
    }

    void updateMicVals()
    {
        float globalStrength = PostProcessingEffects.GetCurrentStrength();
        float hasDepthI = MathExtensions.Clamp01(Mathf.Pow(Config_Active.Value, 2f)) * globalStrength;
        // The mic term adds to the base. Example: mic 0.5, global 1 and MicVolumeSmooth 0.5 give
        // 0.3, plus a base of 0.25 for 0.55 in total, which is then passed through Clamp01.
        float micIntensity = MathExtensions.Clamp01(Config_MicEffect.Value * globalStrength * 1.2f * MicVolumeSmooth + hasDepthI);
        effects.GlitchEffectDigital.intensity = micIntensity;
        effects.GlitchEffectDigital.shiftColor = Config_ColorShift.Value;
        // The effect is registered with the base weight, not with micIntensity.
        effects.UsingEffect_DigitalGlitch(hasDepthI);
    }
}
