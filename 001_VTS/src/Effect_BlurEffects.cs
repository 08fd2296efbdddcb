/*
 * Drives a blur, pixelation and motion-blur stack from five config items, each ranging 0 to 1.
 * InitAndGetConfig must run first, because it builds the item list and the fields that
 * UpdateEntity and ResetTargetToDefault read. Each UpdateEntity call fades every item toward its
 * target and multiplies the master strength by the global post-processing strength. It then scales
 * each sub-effect by that product and pushes it to the SuperBlurSecondary component and to the
 * shared effects object.
 */
using UnityEngine;

public class Effect_BlurEffects : EffectControllerMonoBehaviour, IConfigurableEntity
{
    public SuperBlur.SuperBlurSecondary SuperBlurSec;

    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Float Config_Blur_Visibility;
    BaseConfigItem_Float Config_Blur;
    BaseConfigItem_Float Config_Pixelation;
    BaseConfigItem_Float Config_MotionBlur;
    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "blur_effects");
        Config.SetListEntryLine(L.GetString("eff_blur_a")).SetExplanationLine(L.GetString("eff_blur_b"));
        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_strength_general")).SetIsActiveStateConfig());
        Config_Blur_Visibility = Config.AddItem(BaseConfigItem_Float.Create("basic_blur_visibility")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("basic_blur_visibility_m")));
        Config_Blur = Config.AddItem(BaseConfigItem_Float.Create("basic_blur_strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("basic_blur_strength_m")));
        Config_Pixelation = Config.AddItem(BaseConfigItem_Float.Create("pixelation_blur")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("pixelation_blur")));
        Config_MotionBlur = Config.AddItem(BaseConfigItem_Float.Create("motion_blur")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("motion_blur")));
        return Config;
    }

    /// <summary>
    /// Returns the target of the strength item rather than its faded value, so the result changes
    /// as soon as a new target is set.
    /// </summary>
    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault()
    {
        foreach(BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault(); 
        }
    }
    public void UpdateEntity()
    {
        // Fading first means the reads below see this frame's interpolated values, not the raw
        // targets.
        Config.FadeAllValuesToTarget();

        float globalStrength = PostProcessingEffects.GetCurrentStrength();
        float active = Config_Active.Value * globalStrength;
        float blur_visiblity = Config_Blur_Visibility.Value * active;
        float blur = Config_Blur.Value * active;
        float pixelation  = Config_Pixelation.Value * active;
        float motion = Config_MotionBlur.Value * active;

        float hasDepthPixelate = pixelation;
        float hasDepthMotion = motion;
        // The blur stays disabled unless both its strength and its visibility are above zero, so a
        // master strength of 0 turns it off entirely.
        SuperBlurSec.enabled = blur > 0f && blur_visiblity > 0f;
        SuperBlurSec.mix = blur_visiblity;
        SuperBlurSec.interpolation = blur;
        SuperBlurSec.brightness = 1f;

        effects.UsingEffect_MotionBlur(hasDepthMotion);
        effects.UsingEffect_Beautify(hasDepthPixelate, GetType());
        // Squaring gives finer control at low settings: pixelation 0.5 gives 256 * 0.25 - 0.001 =
        // 63.999, which the int cast truncates to 63; the bounds 1 and 256 go to ClampBetween
        // first.
        effects.Beautify.pixelateAmount = (int)MathExtensions.ClampBetween(256 * Mathf.Pow(pixelation, 2) - 0.001f, 1, 256);
    }
}
