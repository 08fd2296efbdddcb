/*
 * Applies chromatic aberration in one of two ways, chosen by useUnityPostProcessing: Unity
 * post-processing through UPPS, or a separate ChromaticAberrationEffect controller.
 * InitAndGetConfig builds the strength and blur-edges items that UpdateEntity reads on each call.
 * In the post-processing path the controller is given strength 0. In the controller path the
 * post-processing registration on the effects object is given weight 0.
 */
using UnityEngine;

public class Effect_ChromaticAberration : EffectControllerMonoBehaviour, IConfigurableEntity
{
    public ChromaticAberrationEffect ChromaticAberrationController;
    public bool useUnityPostProcessing;
    public Texture2D ChromaticTexture;

    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Bool Config_ChromaticAberration_BlurEdges;
    BaseConfigItem_Color Config_ChromaticAberration_ChromaticColorA;
    BaseConfigItem_Color Config_ChromaticAberration_ChromaticColorB;
    BaseConfigItem_Color Config_ChromaticAberration_ChromaticColorC;

    /// <summary>
    /// Being static, this fade is shared by every instance of the class.
    /// </summary>
    static FadeFloat edgeBlurFade = new FadeFloat(0.19f, 0f);

    public ConfigItemList InitAndGetConfig()
    {
        ChromaticTexture = null;
        Config = new ConfigItemList(true, this, "chromatic_aberration");
        Config.SetListEntryLine(L.GetString("eff_chromatic_aberration_a")).SetExplanationLine(L.GetString("eff_chromatic_aberration_a"));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_strength_general")).SetIsActiveStateConfig());
        Config_ChromaticAberration_BlurEdges = Config.AddItem(BaseConfigItem_Bool.Create("blur_edges").SetDefault(true)
            .SetFirstLine(L.GetString("eff_chromatic_aberration_blur")));
        return Config;
    }
    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault()
    {
        foreach (BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault();
        }
    }
    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();
        float globalStrength = PostProcessingEffects.GetCurrentStrength();
        float active = Config_Active.Value * globalStrength;

        // Blurred edges map to a target of 0 and unblurred edges to 1; Update then steps the faded
        // value toward that target once per call.
        edgeBlurFade.Target = Config_ChromaticAberration_BlurEdges.Value ? 0.0f : 1f;
        edgeBlurFade.Update();

        if (useUnityPostProcessing)
        {
            UPPS.Post_ChromaticAberration_Intensity.Override(active);
            // Fast mode is the inverse of the blur-edges choice.
            UPPS.Post_ChromaticAberration_FastMode.Override(!Config_ChromaticAberration_BlurEdges.Value);
            // The volume is switched off at zero strength instead of being left running at zero
            // intensity.
            UPPS.Post_ChromaticAberration.active = active > 0f;
            effects.UsingEffect_UnityPostProcessing(active, GetType());
            ChromaticAberrationController.SetParams(0f, edgeBlurFade.Value, Color.black);
        }
        else
        {
            ChromaticAberrationController.SetParams(active, edgeBlurFade.Value, Color.black);
            effects.UsingEffect_UnityPostProcessing(0f, GetType());
        }

    }
}
