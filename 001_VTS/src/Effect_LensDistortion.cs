using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

/// <summary>
/// The FishEye Effect script transforms the image provided by the camera to another by applying a distortion effect.
/// </summary>

public class Effect_LensDistortion : EffectControllerMonoBehaviour, IConfigurableEntity
{
    //--References
    public FishEyeCustom FishEyeController; //Custom FishEyeController, to support Spectator Camera and Main Camera.

    //--Effect settings
    BaseConfigItem_Float Active;
    BaseConfigItem_Float Main_Intensity;
    BaseConfigItem_Float MultX;
    BaseConfigItem_Float MultY;
    BaseConfigItem_Float CenterX;
    BaseConfigItem_Float CenterY;
    BaseConfigItem_Float Scale;

    //--Datastructure control
    public ConfigItemList InitAndGetConfig()
    {
        // The help line is a shared reminder string. List entry and explanation use the same key.
        Config = (new ConfigItemList(true, this, "lens_distortion")
            .SetHelpLine(L.GetString("reminder_pin_e_wrong"))
            .SetListEntryLine(L.GetString("eff_lens_dist_a")).SetExplanationLine(L.GetString("eff_lens_dist_a")));

        // The overall weight. It is passed to the fish-eye controller as its first argument
        // instead of scaling the shape values here.
        Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        // A range of -1..1. Negative and positive values are shaped differently further down.
        Main_Intensity = Config.AddItem(BaseConfigItem_Float.Create("lens_strength")
            .SetMin(-1f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("distortion_strength")));

        // A slider of -1..1 that is remapped below into a scale factor, with 0 meaning no change.
        Scale = Config.AddItem(BaseConfigItem_Float.Create("zoom_in")
            .SetMin(-1f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bg_shift_zoom_in")));

        //--

        MultX = Config.AddItem(BaseConfigItem_Float.Create("squish")
            .SetMin(-1f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("m_squish_f")));

        return Config;
    }

    public float GetActive() { return Active.Target; }
    public void ResetTargetToDefault() { foreach (var configItem in Config.ConfigItems) configItem.ResetTargetToDefault(); }

    //--Behavior
    public void UpdateEntity()
    {
        //--Update and read config values.
        Config.FadeAllValuesToTarget();

        //--Handle.
        float perbuffStrength = PostProcessingEffects.GetCurrentStrength();
        // Only this product fades the effect in and out. The shape values below are sent
        // unweighted.
        float effectStrength = Active.Value * perbuffStrength;

        //--State handling for this effect.
        //-Efffect 1 - Main Lens (applied over time)
        float mainIntensity = Main_Intensity.Value;

        //--Effect control
        //Scale //How much does the background scale? Reduce side-black-bars.

        float maxScale = 3f;
        float minScale = 0.3f;

        // The slider is split at zero so each half maps onto its own range: -1 maps to 3, 0 to 1,
        // and 1 to 0.3.
        float scale = Scale.Value;
        if (scale <= 0f) { //Zoom in
            scale = MathExtensions.MapAndClamp(scale, 0f, -1f, 1f, maxScale);
        }
        else { //Zoom out
            scale = MathExtensions.MapAndClamp(scale, 0f, 1f, 1f, minScale);
        }

        //--

        //Multipliers (squish)
        float maxMult = 5.1f;
        float minMult = 0.1f;

        // Same split for the squish: -1 maps to 0.1, 0 to 1, and 1 to 5.1, so the neutral
        // multiplier stays 1.
        float multX = MultX.Value;
        if (multX <= 0f) { //Narrow
            multX = MathExtensions.MapAndClamp(multX, 0f, -1f, 1f, minMult);
        }
        else { //Widen
            multX = MathExtensions.MapAndClamp(multX, 0f, 1f, 1f, maxMult);
        }

        //--

        float unityCurve = mainIntensity <= 0 ? mainIntensity : Mathf.Sqrt(mainIntensity);
        // The value is already within -1..1 when the input is, so this clamp only guards against
        // out-of-range input.
        unityCurve = MathExtensions.ClampBetween(unityCurve, -1f, 1f);

        //Prepare and apply the method call for this effect (based on it's current progress = strength and target) to the specific FishEye controller.
        FishEyeController.SetParams(effectStrength, unityCurve, scale, multX, 1f);
    }
}
