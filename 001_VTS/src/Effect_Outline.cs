/*
 * Combines a sharpen layer and an edge-recolor outline layer under one shared strength.
 * InitAndGetConfig must run before UpdateEntity, since it assigns the item fields. Each update
 * fades all items toward their targets and multiplies strength by the per-buff strength. Strength
 * is then split into separate sharpen and outline intensities through their own sliders. Each
 * layer is enabled only when its intensity is above zero, its parameters are written, and the
 * effects controller receives the overall strength.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class Effect_Outline : EffectControllerMonoBehaviour, IConfigurableEntity
{
    //Priority handled in parent class.

    //--Effect settings
    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Float Config_Sharpen;
    BaseConfigItem_Color Config_OutlineColor;
    BaseConfigItem_Float Config_OutlineVisibility;
    BaseConfigItem_Float Config_OutlineThreshold;
    BaseConfigItem_Float Config_OutlineContrast;

    //--Datastructure control
    public ConfigItemList InitAndGetConfig()
    {
        Config = (new ConfigItemList(true, this, "outline")
            .SetListEntryLine(L.GetString("eff_outline_a"))
            .SetExplanationLine(L.GetString("eff_outline_a")));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        // Defaults to 0, so sharpening stays off until raised, even at full strength.
        Config_Sharpen = Config.AddItem(BaseConfigItem_Float.Create("sharpen")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_outline_sharpen_image")));

        // Also defaults to 0, so the outline is invisible at full strength until visibility is
        // raised.
        Config_OutlineVisibility = Config.AddItem(BaseConfigItem_Float.Create("visibility")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_outline_visibility")));

        // The alpha set here is later multiplied by the outline intensity, not used as is.
        Config_OutlineColor = Config.AddItem(BaseConfigItem_Color.Create("color")
            .SetDefault(Color.black).SetHasAlpha(true).SetFirstLine(L.GetString("eff_outline_color")));

        Config_OutlineThreshold = Config.AddItem(BaseConfigItem_Float.Create("threshold")
            .SetMin(0f).SetMax(1f).SetDefault(0.9f)
            .SetFirstLine(L.GetString("eff_outline_threshold")));

        Config_OutlineContrast = Config.AddItem(BaseConfigItem_Float.Create("contrast")
            .SetMin(0f).SetMax(1f).SetDefault(0.2f)
            .SetFirstLine(L.GetString("eff_outline_contrast")));

        return Config;
    }

    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault() { foreach (var configItem in Config.ConfigItems) configItem.ResetTargetToDefault(); }

    //--Behavior
    public void UpdateEntity()
    {
        //--Update and read config values.
        Config.FadeAllValuesToTarget();

        //--Logic
        //Handle.
        float perbuffStrength = PostProcessingEffects.GetCurrentStrength();
        float effectStrength = Config_Active.Value * perbuffStrength;
        // Example: strength 0.8, per-buff 1 and visibility 0.5 give an outline intensity of 0.4.
        float outlineIntensity = effectStrength * Config_OutlineVisibility.Value;
        // Sharpen is scaled separately, so either layer can be on while the other is off.
        float sharpenIntensity = effectStrength * Config_Sharpen.Value;

        //Post sharpen
        UPPS.Post_Sharpen.active = sharpenIntensity > 0f;
        // The enabled override copies the active flag so the layer and its enabled state agree.
        UPPS.Post_Sharpen.enabled.Override(UPPS.Post_Sharpen.active);

        //Post recolor
        UPPS.Post_Recolor.active = outlineIntensity > 0f;
        UPPS.Post_Recolor.enabled.Override(UPPS.Post_Recolor.active);

        //Sharpen fixed stacking-issue
        UPPS.Post_Sharpen_Strength.Override(sharpenIntensity * 2); //We change the PostProcess min and max from 0-1 to 0-2 for this parameter so it can "recreate the original base behavior" from the shader, and also has effect combo variety.

        //Recolor outline control
        UPPS.Post_Recolor_EdgeContrast.Override(Config_OutlineContrast.Value);
        // Threshold and contrast are passed unweighted, so strength fades the outline only through
        // the color's alpha.
        UPPS.Post_Recolor_EdgeThreshold.Override(Config_OutlineThreshold.Value);
        Color col = Config_OutlineColor.Value;
        // With a color alpha of 1 and an outline intensity of 0.4, the edge alpha becomes 0.4. At
        // zero intensity the outline is fully transparent.
        col.a = col.a * outlineIntensity;
        // The controller is still given the overall effect strength, not either layer's intensity.
        UPPS.Post_Recolor_EdgeColor.Override(col);

        //--Effect control
        effects.UsingEffect_UnityPostProcessing(effectStrength, GetType());
    }
}
