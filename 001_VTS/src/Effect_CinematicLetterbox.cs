/*
 * Drives a letterbox post effect from a master strength, X and Y bar amounts, a zoom amount and a
 * bar color. InitAndGetConfig creates the items. Each UpdateEntity fades them toward their targets
 * and multiplies the master strength by the global post-processing strength. It then scales the X,
 * Y and zoom amounts by that product, so all three fall to zero together as the strength drops.
 */
using UnityEngine;

public class Effect_CinematicLetterbox : EffectControllerMonoBehaviour, IConfigurableEntity
{
    public LetterboxEffect LetterboxPostProcessingEffect;

    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Float Config_Letterbox_X;
    BaseConfigItem_Float Config_Letterbox_Y;
    BaseConfigItem_Float Config_Letterbox_Zoom;
    BaseConfigItem_Color Config_Letterbox_Color;

    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "letterbox");
        Config.SetListEntryLine(L.GetString("eff_letterbox_a")).SetExplanationLine(L.GetString("eff_letterbox_a"));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_strength_general")).SetIsActiveStateConfig());
        // Y defaults to 0.3 and X to 0, so by default only the Y amount is nonzero once the
        // strength is raised.
        Config_Letterbox_Y = Config.AddItem(BaseConfigItem_Float.Create("progress_y")
            .SetMin(0f).SetMax(1f).SetDefault(0.3f).SetFirstLine(L.GetString("f_m_letterbox") + StringHelper.EmphasisNonBold(" Y")));
        Config_Letterbox_X = Config.AddItem(BaseConfigItem_Float.Create("progress_x")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_m_letterbox") + StringHelper.EmphasisNonBold(" X")));
        Config_Letterbox_Zoom = Config.AddItem(BaseConfigItem_Float.Create("zoom")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("eff_bg_shift_zoom_in")));
        Config_Letterbox_Color = Config.AddItem(BaseConfigItem_Color.Create("color")
            .SetDefault(Color.black).SetHasAlpha(true).SetFirstLine(L.GetString("eff_general_tint_color")));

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
        float active = Config_Active.Value * globalStrength;

        // The effect is turned off whenever the combined strength is 0. Example: strength 1,
        // global 0.5 and Y 0.3 send strength 0.5 and a Y amount of 0.15; the color is passed
        // unscaled.
        LetterboxPostProcessingEffect.SetOn(active > 0f);
        LetterboxPostProcessingEffect.SetStrengthAndColor(active, Config_Letterbox_X.Value * active, Config_Letterbox_Y.Value * active,
            1f, Config_Letterbox_Zoom.Value * active, Config_Letterbox_Color.Value);
    }
}
