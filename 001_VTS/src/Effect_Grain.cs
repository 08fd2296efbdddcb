/*
 * Drives a film-grain post-processing effect from a list of four settings. InitAndGetConfig builds
 * the list and assigns the item fields, so it must run before GetActive or UpdateEntity reads
 * them. Each UpdateEntity call fades every item toward its target and multiplies strength by the
 * shared per-buff strength. It then writes the grain overrides, turns the grain layer on or off,
 * and reports the strength to the effects controller.
 */
using Newtonsoft.Json;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

public class Effect_Grain : EffectControllerMonoBehaviour, IConfigurableEntity
{
    //--Effect settings
    //Priority handled in parent class.
    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Float Config_Grain_Size;
    BaseConfigItem_Float Config_Grain_Luminosity;
    BaseConfigItem_Bool Config_Grain_Colored;


    //--Datastructure control
    public ConfigItemList InitAndGetConfig()
    {
        Config = (new ConfigItemList(true, this, "grain")
            .SetListEntryLine(L.GetString("eff_grain_a"))
            .SetExplanationLine(L.GetString("eff_grain_a")));

        //-Items
        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        Config_Grain_Size = Config.AddItem(BaseConfigItem_Float.Create("size")
            .SetMin(0.1f).SetMax(3f).SetDefault(1.7f)
            .SetFirstLine(L.GetString("general_m_size")));

        Config_Grain_Luminosity = Config.AddItem(BaseConfigItem_Float.Create("luminosity")
            .SetMin(0f).SetMax(1f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_grain_lumi")));

        Config_Grain_Colored = Config.AddItem(BaseConfigItem_Bool.Create("colored")
            .SetDefault(false)
            .SetFirstLine(L.GetString("eff_grain_colored")));

        return Config;
    }

    /// <summary>
    /// Returns the target rather than the faded value, so it reports where strength is heading, not
    /// what is currently shown.
    /// </summary>
    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault() { foreach (var configItem in Config.ConfigItems) configItem.ResetTargetToDefault(); }
    //--Behavior
    public void UpdateEntity()
    {
        // Fading runs before any value is read, so every read below sees this frame's values.
        Config.FadeAllValuesToTarget();

        float perbuffStrength = PostProcessingEffects.GetCurrentStrength();
        // A per-buff strength of zero yields zero here even when the configured strength is above
        // zero.
        float effectStrength = Config_Active.Value * perbuffStrength;

        // Intensity is twice the effect strength: a strength of 0.25 with a per-buff strength of
        // 0.8 gives 0.2, which is sent as 0.4.
        UPPS.Post_Grain_Intensity.Override(effectStrength * 2f);
        UPPS.Post_Grain_Size.Override(Config_Grain_Size.Value);
        UPPS.Post_Grain_Luminosity.Override(Config_Grain_Luminosity.Value);
        UPPS.Post_Grain_Colored.Override(Config_Grain_Colored.Value);

        // The layer is enabled only for a strength above zero, so a faded-out effect switches off
        // completely.
        bool shouldEffectBeOn = effectStrength > 0f;
        UPPS.Post_Grain.active = shouldEffectBeOn;
        // The enabled override copies the active flag so both stay in step.
        UPPS.Post_Grain.enabled.Override(UPPS.Post_Grain.active);

        //--Effect control
        effects.UsingEffect_UnityPostProcessing(effectStrength, GetType());
    }
}
