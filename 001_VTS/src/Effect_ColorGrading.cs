/*
 * Maps color-grading settings and an invert amount onto Unity post-processing overrides held by
 * UPPS. The grading settings are hue shift, saturation, brightness, contrast, white balance and a
 * color filter. Each UpdateEntity fades the items toward their targets and takes the master
 * strength times the global post-processing strength as a weight. Every grading value is scaled by
 * that weight, so a weight of 0 sends neutral values. The invert and grading layers are each
 * switched on only while their own scaled amount is above zero, and the effect is registered with
 * the shared effects object at the master weight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

public class Effect_ColorGrading : EffectControllerMonoBehaviour, IConfigurableEntity
{
    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Float Config_ColorGrading_HueShift;
    BaseConfigItem_Float Config_ColorGrading_Saturation;
    BaseConfigItem_Float Config_ColorGrading_Brightness;
    BaseConfigItem_Float Config_ColorGrading_Contrast;
    BaseConfigItem_Color Config_ColorGrading_ColorFilter;
    BaseConfigItem_Float Config_ColorGrading_WhiteBalance_Temperature;
    BaseConfigItem_Float Config_ColorGrading_WhiteBalance_Tint;

    BaseConfigItem_Float Config_Invert;

    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "color_grading");
        Config.SetListEntryLine(L.GetString("eff_color_grading_a")).SetExplanationLine(L.GetString("eff_color_grading_b"));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
           .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_strength_general")).SetIsActiveStateConfig());
        // Hue shift ranges from -180 to 180, and the other grading sliders from -100 to 100, with
        // 0 as neutral in each case because UpdateEntity multiplies them by the weight.
        Config_ColorGrading_HueShift = Config.AddItem(BaseConfigItem_Float.Create("hue_shift")
            .SetMin(-180f).SetMax(180f).SetDefault(0f).SetFirstLine(L.GetString("f_hue_shift")));
        Config_ColorGrading_Saturation = Config.AddItem(BaseConfigItem_Float.Create("saturation")
           .SetMin(-100f).SetMax(100f).SetDefault(0f).SetFirstLine(L.GetString("f_m_saturation")));
        Config_ColorGrading_Brightness = Config.AddItem(BaseConfigItem_Float.Create("brightness")
           .SetMin(-100f).SetMax(100f).SetDefault(0f).SetFirstLine(L.GetString("f_m_brightness")));
        Config_ColorGrading_Contrast = Config.AddItem(BaseConfigItem_Float.Create("contrast")
            .SetMin(-100f).SetMax(100f).SetDefault(0f).SetFirstLine(L.GetString("f_m_contrast")));
        // White is the neutral filter; UpdateEntity blends toward it as the weight falls.
        Config_ColorGrading_ColorFilter = Config.AddItem(BaseConfigItem_Color.Create("color_filter")
            .SetDefault(Color.white).SetFirstLine(L.GetString("f_color_filter")));
        Config_ColorGrading_WhiteBalance_Temperature = Config.AddItem(BaseConfigItem_Float.Create("whitebalance_temperature")
           .SetMin(-100f).SetMax(100f).SetDefault(0f).SetFirstLine(L.GetString("f_wb_temperature")));
        Config_ColorGrading_WhiteBalance_Tint = Config.AddItem(BaseConfigItem_Float.Create("whitebalance_tint")
          .SetMin(-100f).SetMax(100f).SetDefault(0f).SetFirstLine(L.GetString("f_wb_tint")));
        Config_Invert = Config.AddItem(BaseConfigItem_Float.Create("invert")
           .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_n_invert")));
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
    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        float globalStrength = PostProcessingEffects.GetCurrentStrength();
        float hasDepthI = Config_Active.Value * globalStrength;
        // Invert is also multiplied by the master weight, so it reaches its full configured amount
        // only when both the strength and the global strength are 1.
        float hasDepthInvert = hasDepthI * Config_Invert.Value;
        UPPS.Post_Invert.active = hasDepthInvert > 0f;
        // The enabled override copies the active flag so the two always agree.
        UPPS.Post_Invert.enabled.Override(UPPS.Post_Invert.active);
        UPPS.Post_Invert_Strength.Override(hasDepthInvert);

        // Linear blend between the chosen filter and white: at weight 0.25 with red (1,0,0,1), the
        // result is (0.25,0,0,0.25) + (0.75,0.75,0.75,0.75) = (1,0.75,0.75,1).
        Color col = Config_ColorGrading_ColorFilter.Value * hasDepthI + Color.white * (1f - hasDepthI);
        UPPS.Post_ColorGrading_ColorFilter.Override(col);
        // Each value is scaled by the weight; for example, a saturation of 80 at weight 0.5 is
        // sent as 40.
        UPPS.Post_ColorGrading_HueShift.Override(Config_ColorGrading_HueShift.Value * hasDepthI);
        UPPS.Post_ColorGrading_Saturation.Override(Config_ColorGrading_Saturation.Value * hasDepthI);
        UPPS.Post_ColorGrading_Brightness.Override(Config_ColorGrading_Brightness.Value * hasDepthI);
        UPPS.Post_ColorGrading_Contrast.Override(Config_ColorGrading_Contrast.Value * hasDepthI);
        UPPS.Post_ColorGrading_WhiteBalance_Temperature.Override(Config_ColorGrading_WhiteBalance_Temperature.Value * hasDepthI);
        UPPS.Post_ColorGrading_WhiteBalance_Tint.Override(Config_ColorGrading_WhiteBalance_Tint.Value * hasDepthI);

        float hasDepth = hasDepthI;
        // The grading layer is switched off entirely at zero weight rather than left on with
        // neutral values.
        UPPS.Post_ColorGrading.active = hasDepth > 0f;
        UPPS.Post_ColorGrading.enabled.Override(UPPS.Post_ColorGrading.active);
        effects.UsingEffect_UnityPostProcessing(hasDepthI, GetType());
    }
}
