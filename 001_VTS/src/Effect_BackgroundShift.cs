/*
 * Drives a BackgroundShift object in the scene from a list of adjustable float settings.
 * InitAndGetConfig must run first: it finds the BackgroundShift, builds the ConfigItemList and
 * keeps a reference to each item. Each UpdateEntity call then fades all items toward their
 * targets, scales the blur amounts and the active level by the combined strength, and sends blur,
 * movement and activity to the BackgroundShift. ResetTargetToDefault and GetActive work on the
 * item targets, not on the current values.
 */
using UnityEngine;

public class Effect_BackgroundShift : EffectControllerMonoBehaviour, IConfigurableEntity
{
    // Effect Objects
    private static BackgroundShift bgShift;

    // Configs
    private BaseConfigItem_Float Config_Active;
    private BaseConfigItem_Float Config_ZoomIn;
    private BaseConfigItem_Float Config_ZoomInMic;
    private BaseConfigItem_Float Config_TrackingX;
    private BaseConfigItem_Float Config_TrackingY;
    private BaseConfigItem_Float Config_Smoothing;
    private BaseConfigItem_Float Config_RandomX;
    private BaseConfigItem_Float Config_RandomY;
    private BaseConfigItem_Float Config_RandomRotation;
    private BaseConfigItem_Float Config_RandomSpeed;
    private BaseConfigItem_Float Config_Blur_Main_Back;
    private BaseConfigItem_Float Config_Blur_Mix_Back;
    private BaseConfigItem_Float Config_Blur_Brightness_Back;
    private BaseConfigItem_Float Config_Blur_Main_Front;
    private BaseConfigItem_Float Config_Blur_Mix_Front;
    private BaseConfigItem_Float Config_Blur_Brightness_Front;

    /// <summary>
    /// The BackgroundShift found here goes into a static field, so every instance shares the object
    /// from the most recent call. If the scene has no BackgroundShift, the field stays null, and
    /// UpdateEntity uses it without a check.
    /// </summary>
    public ConfigItemList InitAndGetConfig()
    {
        // Effect Objects
        bgShift = FindFirstObjectByType<BackgroundShift>();

        // Configs
        Config = new ConfigItemList(true, this, "background_shift")
            .SetListEntryLine(L.GetString("eff_bg_shift_a"))
            .SetExplanationLine(L.GetString("eff_bg_shift_b"));

        // The range is 0..1 with a default of 0, so SelfStrength in UpdateEntity, and every blur
        // value scaled by it, stays at zero until this target is raised.
        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        Config_ZoomIn = Config.AddItem(BaseConfigItem_Float.Create("zoom_in")
            .SetMin(0f).SetMax(1f).SetDefault(0.3f)
            .SetFirstLine(L.GetString("eff_bg_shift_zoom_in")));

        Config_ZoomInMic = Config.AddItem(BaseConfigItem_Float.Create("mic_zoom_in")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_mic_m"))
            .SetSecondLine(L.GetString("eff_mic_zoom_boost"))
            .SetHelpLine(L.GetString("eff_mic_g_explanation")));

        // Tracking ranges span -2..2, so negative settings are allowed, and they reach SetMovement
        // unchanged.
        Config_TrackingX = Config.AddItem(BaseConfigItem_Float.Create("tracking_x")
            .SetMin(-2f).SetMax(2f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_bg_shift_tracking_x")));

        Config_TrackingY = Config.AddItem(BaseConfigItem_Float.Create("tracking_y")
            .SetMin(-2f).SetMax(2f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_bg_shift_tracking_y")));

        Config_Smoothing = Config.AddItem(BaseConfigItem_Float.Create("tracking_smoothing")
            .SetMin(0f).SetMax(1f).SetDefault(0.3f)
            .SetFirstLine(L.GetString("eff_bg_shift_tracking_smoothing")));

        Config_RandomX = Config.AddItem(BaseConfigItem_Float.Create("random_movement_x")
            .SetMin(0f).SetMax(2f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_bg_shift_random_movement_x")));

        Config_RandomY = Config.AddItem(BaseConfigItem_Float.Create("random_movement_y")
            .SetMin(0f).SetMax(2f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_bg_shift_random_movement_y")));

        Config_RandomRotation = Config.AddItem(BaseConfigItem_Float.Create("random_movement_rotation")
            .SetMin(0f).SetMax(2f).SetDefault(0.15f)
            .SetFirstLine(L.GetString("eff_bg_shift_random_movement_rotation")));

        // The lower bound of 0.01 keeps the random speed above zero, unlike the other random
        // ranges, which start at 0.
        Config_RandomSpeed = Config.AddItem(BaseConfigItem_Float.Create("random_movement_speed")
            .SetMin(0.01f).SetMax(2f).SetDefault(0.2f)
            .SetFirstLine(L.GetString("eff_bg_shift_random_movement_speed")));

        Config_Blur_Mix_Back = Config.AddItem(BaseConfigItem_Float.Create("blur_mix_back")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bg_shift_blur_mix_back")));

        Config_Blur_Main_Back = Config.AddItem(BaseConfigItem_Float.Create("blur_main_back")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bg_shift_blur_main_back")));

        // Brightness ranges from -3 to 3. Unlike the mix and main blur amounts, UpdateEntity does
        // not multiply it by SelfStrength.
        Config_Blur_Brightness_Back = Config.AddItem(BaseConfigItem_Float.Create("blur_brightness_back")
            .SetMin(-3f).SetMax(3f).SetDefault(1f)
            .SetFirstLine(L.GetString("eff_bg_shift_blur_brightness_back")));

        Config_Blur_Mix_Front = Config.AddItem(BaseConfigItem_Float.Create("blur_mix_front")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bg_shift_blur_mix_front")));

        Config_Blur_Main_Front = Config.AddItem(BaseConfigItem_Float.Create("blur_main_front")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bg_shift_blur_main_front")));

        Config_Blur_Brightness_Front = Config.AddItem(BaseConfigItem_Float.Create("blur_brightness_front")
            .SetMin(-3f).SetMax(3f).SetDefault(1f)
            .SetFirstLine(L.GetString("eff_bg_shift_blur_brightness_front")));

        return Config;
    }
    /// <summary>
    /// Reads the Target of the strength item, not the Value that UpdateEntity uses, so it reports
    /// the setting being moved toward.
    /// </summary>
    public float GetActive()
        => Config_Active.Target;

    public void ResetTargetToDefault()
    {
        // Resets every item, strength included, so after a reset the strength target is back at
        // its default of 0.
        foreach (var item in Config.ConfigItems)
        {
            item.ResetTargetToDefault();
        }
    }

    public void UpdateEntity()
    {
        // This must come before the reads below, because they all use Value.
        Config.FadeAllValuesToTarget();

        float OurStrength = PostProcessingEffects.GetCurrentStrength();
        // The product of this effect's strength and the global post-processing strength. For
        // example, strength 0.5 under a global 0.8 gives 0.4, and a back blur mix of 0.5 is then
        // sent as 0.2.
        float SelfStrength = Config_Active.Value * OurStrength;

        bgShift.SetBlur_Back(
            Config_Blur_Mix_Back.Value * SelfStrength,
            Config_Blur_Main_Back.Value * SelfStrength,
            Config_Blur_Brightness_Back.Value);

        bgShift.SetBlur_Front(
            Config_Blur_Mix_Front.Value * SelfStrength,
            Config_Blur_Main_Front.Value * SelfStrength,
            Config_Blur_Brightness_Front.Value);

        // The movement settings are passed unscaled, and only SetActive below receives
        // SelfStrength. Zoom, tracking and random motion therefore keep their configured sizes at
        // any strength.
        bgShift.SetMovement(
            Config_ZoomIn.Value,
            Config_TrackingX.Value, Config_TrackingY.Value, Config_Smoothing.Value,
            Config_RandomX.Value, Config_RandomY.Value, Config_RandomRotation.Value, Config_RandomSpeed.Value,
            Config_ZoomInMic.Value);

        bgShift.SetActive(SelfStrength);
    }
}
