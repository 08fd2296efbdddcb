/*
 * Drives a PosterizeEffect from this effect's strength and a smoothed copy of the global
 * post-processing strength. UpdateEntity needs InitAndGetConfig to have run first. It turns the
 * effect on above a tiny threshold and sets its strength between an off value of 85 and a range of
 * 64 to 4.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Effect_Posterize : EffectControllerMonoBehaviour, IConfigurableEntity
{

    BaseConfigItem_Float Config_Active;

    /// <summary>
    /// Static, so every instance shares one fader that smooths the global strength.
    /// </summary>
    static private FadeFloat globalStrengthFader = new(0.2f, 0f);

    private const float POSTERIZE_OFF_VALUE = 85f;

    public PosterizeEffect PosterizePostProcessingEffect;

    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "posterize")
          .SetListEntryLine(L.GetString("eff_posterize_a"))
          .SetExplanationLine(L.GetString("eff_posterize_a"));

        Config_Active = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("strength")
          .SetMin(0).SetMax(1).SetDefault(0)
          .SetFirstLine(L.GetString("f_strength_general"))
          .SetIsActiveStateConfig(true));

        return Config;
    }

    public float GetActive() { return Config_Active.Target; }


    public void ResetTargetToDefault()
    {
        foreach (BaseConfigItem ci in Config.ConfigItems)
            ci.ResetTargetToDefault();
    }


    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        float pEffectStrength = PostProcessingEffects.GetCurrentStrength();
        globalStrengthFader.Target = pEffectStrength;
        globalStrengthFader.Update();
        pEffectStrength = globalStrengthFader.Value;

        float finalStrength = Config_Active.Value * pEffectStrength;

        PosterizePostProcessingEffect.SetOn(finalStrength > 0.00001f);

        // Full strength maps to 4 and zero maps to 64, then blends from 85 by global strength. For
        // example, global 1 and strength 0.5 give 34, and global 0 gives 85.
        float posterize_value = Mathf.Lerp(POSTERIZE_OFF_VALUE, MathExtensions.MapAndClamp(finalStrength, 0f, 1f, 64, 4), pEffectStrength);

        PosterizePostProcessingEffect.SetStrength(posterize_value);
    }

}
