/*
 * Applies a reduced-resolution, palette-recolored camera look by feeding config values into a
 * GBCameraEffect on every update. InitAndGetConfig builds the strength, resolution, colorize,
 * eight color and fry items, and must run before UpdateEntity reads them. UpdateEntity fades
 * values, then combines the global post-processing strength with this effect's strength. At low
 * strength it raises the resolution toward 1200 so the effect eases in. It scales fade by fry,
 * pushes all values to the camera effect and enables it only while the combined strength is above
 * zero.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Effect_Pixelation : EffectControllerMonoBehaviour, IConfigurableEntity
{

    /// <summary>
    /// Receives resolution, fade, recolor amount and all eight colors on every UpdateEntity.
    /// </summary>
    public GBCameraEffect GameboyCameraEffect;

    BaseConfigItem_Float Active;
    BaseConfigItem_Float Colorize;
    BaseConfigItem_Int Resolution;

    BaseConfigItem_Color ColorStep1;
    BaseConfigItem_Color ColorStep2;
    BaseConfigItem_Color ColorStep3;
    BaseConfigItem_Color ColorStep4;
    BaseConfigItem_Color ColorStep5;
    BaseConfigItem_Color ColorStep6;
    BaseConfigItem_Color ColorStep7;
    BaseConfigItem_Color ColorStep8;

    BaseConfigItem_Float Fry;

    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "pixelation")
          .SetListEntryLine(L.GetString("eff_pixelation_a"))
          .SetExplanationLine(L.GetString("eff_pixelation_b"));


        Active = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("strength")
          .SetMin(0).SetMax(1).SetDefault(0)
          .SetFirstLine(L.GetString("f_strength_general"))
          .SetIsActiveStateConfig(true));

        // One value used for both _ResX and _ResY, within 10 to 600.
        Resolution = Config.AddItem<BaseConfigItem_Int>(BaseConfigItem_Int.Create("resolution")
          .SetMin(10).SetMax(600).SetDefault(128)
          .SetFirstLine(L.GetString("resolution_m_general")));

        Colorize = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("colorize")
         .SetMin(0).SetMax(1).SetDefault(1f)
         .SetFirstLine(L.GetString("f_color_filter")));


        // Default colors for the eight palette steps. The parse results are ignored.
        ColorUtility.TryParseHtmlString("#241A1A", out Color c1);
        ColorUtility.TryParseHtmlString("#3F2C2C", out Color c2);
        ColorUtility.TryParseHtmlString("#7D4C4C", out Color c3);
        ColorUtility.TryParseHtmlString("#9C6161", out Color c4);
        ColorUtility.TryParseHtmlString("#B08282", out Color c5);
        ColorUtility.TryParseHtmlString("#E5BDBD", out Color c6);
        ColorUtility.TryParseHtmlString("#E9D5D5", out Color c7);
        ColorUtility.TryParseHtmlString("#FEFEFE", out Color c8);


        ColorStep1 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c1")
         .SetDefault(c1).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  1"));
        ColorStep2 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c2")
         .SetDefault(c2).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  2"));
        ColorStep3 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c3")
         .SetDefault(c3).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  3"));
        ColorStep4 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c4")
         .SetDefault(c4).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  4"));
        ColorStep5 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c5")
         .SetDefault(c5).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  5"));
        ColorStep6 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c6")
         .SetDefault(c6).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  6"));
        ColorStep7 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c7")
         .SetDefault(c7).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  7"));
        ColorStep8 = Config.AddItem<BaseConfigItem_Color>(BaseConfigItem_Color.Create("c8")
         .SetDefault(c8).SetHasAlpha(true)
         .SetFirstLine(L.GetString("color_m_general") + "  8"));


        // Zero leaves fade unchanged; higher values multiply it in UpdateEntity.
        Fry = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("fry")
         .SetMin(0).SetMax(1).SetDefault(0)
         .SetFirstLine(L.GetString("effect_fry")));

        return Config;
    }

    public float GetActive() { return Active.Target; }


    public void ResetTargetToDefault()
    {
        foreach (BaseConfigItem ci in Config.ConfigItems)
            ci.ResetTargetToDefault();
    }


    /// <summary>
    /// Fades first so the Values read below are current.
    /// </summary>
    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        float pEffectStrength = PostProcessingEffects.GetCurrentStrength();

        float finalStrength = pEffectStrength * Active.Value;

        int resolution = Resolution.Value;

        float colorize = Colorize.Value;

        // Below this combined strength, resolution is blended from the configured value toward
        // 1200. At 0.338 p is 0, and at 0 p is 1. For example, resolution 128 at strength 0.169
        // gives p 0.5, and Lerp(128, 1200, 0.5) is 664.
        float resPow01 = 0.338f;
        if (finalStrength <= resPow01)
        {
            float p = MathExtensions.MapAndClamp(finalStrength, resPow01, 0f, 0, 1);
            resolution = (int)(Mathf.Lerp(resolution, 1200, p));
        }

        float frying = 12f;
        // Fry at or below 0.001 leaves the factor at 1; otherwise the factor is 1 + Fry * 12. For
        // example, Fry 0.5 and strength 0.5 give 0.5 * 7 = 3.5, so fade can exceed 1.
        float fade = finalStrength * ((Fry.Value <= 0.001f) ? 1f : (1f + Fry.Value * frying));

        bool on = finalStrength > 0f;

        GameboyCameraEffect._ResX = resolution;
        GameboyCameraEffect._ResY = resolution;
        GameboyCameraEffect._Fade = fade;
        // Scaled only by global strength, not by this effect's own strength.
        GameboyCameraEffect._Recolor = colorize * pEffectStrength;
        GameboyCameraEffect._C1 = ColorStep1.Value;
        GameboyCameraEffect._C2 = ColorStep2.Value;
        GameboyCameraEffect._C3 = ColorStep3.Value;
        GameboyCameraEffect._C4 = ColorStep4.Value;
        GameboyCameraEffect._C5 = ColorStep5.Value;
        GameboyCameraEffect._C6 = ColorStep6.Value;
        GameboyCameraEffect._C7 = ColorStep7.Value;
        GameboyCameraEffect._C8 = ColorStep8.Value;

        GameboyCameraEffect.enabled = on;
    }

}
