using Mirror;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using UnityEngine;

public class Effect_ModelGlitch : EffectControllerMonoBehaviour, IConfigurableEntity
{
    /// <summary>
    /// The public ID other code uses to refer to this config list.
    /// </summary>
    public const string MODEL_GLITCH_EFFECTS_ID = "model_glitch";

    //--Effect settings
    BaseConfigItem_Float Config_Active_Explode;
    BaseConfigItem_Float Config_Active_Wiggle;
    BaseConfigItem_Float Config_Active_Pulse;
    BaseConfigItem_Float Config_Active_Liquify;

    //--Datastructure control
    public ConfigItemList InitAndGetConfig()
    {
        // Marked restricted, with a separate explanation and help line. The list entry adds an
        // experimental suffix.
        Config = (new ConfigItemList(true, this, MODEL_GLITCH_EFFECTS_ID)
            .SetListEntryLine(L.GetString("eff_model_glitch_a")+" - "+ L.GetString("experimental_f_n")) //Actual line in list item menu
            .SetExplanationLine(L.GetString("eff_model_glitch_b")) //Line in the callout under the title.
            .SetHelpLine(L.GetString("eff_model_glitch_c") + "\n\n" + L.GetString("reminder_pin_e_wrong")) //Line in the "?" "Help" which should be used for trickier explanations, like in this effect.
            .SetIsRestricted(true)); //This effect is experimental/deemed restricted/limited-control, so players can't edit the limits/strength/target settings.

        // All four strengths are active-state items. The effect counts as active if any of them is
        // above zero.
        Config_Active_Explode = Config.AddItem(BaseConfigItem_Float.Create("strength_explode")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_model_glitch_exp"))
            .SetIsActiveStateConfig(true));

        Config_Active_Wiggle = Config.AddItem(BaseConfigItem_Float.Create("strength_wiggle")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_model_glitch_wiggle"))
            .SetIsActiveStateConfig(true));

        Config_Active_Pulse = Config.AddItem(BaseConfigItem_Float.Create("strength_pulse")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_model_glitch_pulse"))
            .SetIsActiveStateConfig(true));

        Config_Active_Liquify = Config.AddItem(BaseConfigItem_Float.Create("strength_liquify")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_model_glitch_liquify"))
            .SetIsActiveStateConfig(true));

        return Config;
    }

    //GetActive is not the effect weight; it returns the highest target of the four strength settings.

    public float GetActive() {
        // Returns the largest of the four targets, so one non-zero setting is enough to report the
        // effect active.
        return Mathf.Max(Config_Active_Explode.Target, Mathf.Max(Config_Active_Wiggle.Target, Mathf.Max(Config_Active_Pulse.Target, Config_Active_Liquify.Target)));
    }

    public void ResetTargetToDefault() { foreach (var configItem in Config.ConfigItems) configItem.ResetTargetToDefault(); }

    //--Behavior
    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();
        // With experimental effects disabled, every intensity below becomes 0 whatever the
        // settings are.
        float experimentalCheck = GeneralPostProcessingConfig.USE_EXPERIMENTAL_EFFECTS ? 1 : 0; //Return 0 for original, return 1 for experimental. Sets this effect weight to 0 when experimental effects are off.

        float perbuffStrength = PostProcessingEffects.GetCurrentStrength(); //Additional strength multiplier from an active Buff/Event.

        //--State handling for this effect.
        float mainIntensity = Config_Active_Explode.Value * perbuffStrength * experimentalCheck;
        float mainIntensityWiggle = Config_Active_Wiggle.Value * perbuffStrength * experimentalCheck;
        float mainIntensityPulse = Config_Active_Pulse.Value * perbuffStrength * experimentalCheck;
        float mainIntensityLiquify = Config_Active_Liquify.Value * perbuffStrength * experimentalCheck;

        // Built from the controller's target strength and the explode Target, not from faded
        // values. The flag therefore turns on as soon as a target is non-zero, even while the fade
        // is still at 0.
        float getCurrentWorldSize = SingletonMonoBehaviour<PostProcessingController>.Instance().GetTargetStrength()
            * Config_Active_Explode.Target * experimentalCheck;
        // The explode flag is the only one given a separate on/off bool. The others receive their
        // intensity only.
        effects.ExplodeModel.SetOn_Explode(mainIntensity, getCurrentWorldSize > 0);
        effects.ExplodeModel.SetOn_Wiggle(mainIntensityWiggle);
        effects.ExplodeModel.SetOn_Pulse(mainIntensityPulse);
        effects.ExplodeModel.SetOn_Liquify(mainIntensityLiquify);
    }

    public void ShowWarning()
    {
        // Returns early when post-processing is unsupported or no window instance exists.
        if (APIPermissionWindow.Instance() == null || !PlatformHelper.SupportsPostProcessing) { return; }
        string l = "    • ";

        //Line 1
        string line1 = L.GetString("eff_general_experimental_b");
        // Each part of the text gets its own size percentage, so the lines render at different
        // sizes.
        line1 = StringHelper.SizePercent(line1, 119);

        //Line 2
        string line2 = L.GetString("eff_general_experimental_c");
        line2 = StringHelper.SizePercent(line2, 118);

        // Four bullet points, each preceded by a blank line and indented by the prefix in l.
        string line3 = "\n\n" + l + L.GetString("eff_general_experimental_c_1") +
            "\n\n" + l + L.GetString("eff_general_experimental_c_2") +
            "\n\n" + l + L.GetString("eff_general_experimental_c_3") +
            "\n\n" + l + L.GetString("eff_general_experimental_c_4") + "    ";
        line3 = StringHelper.SizePercent(line3, 113);

        // The bullets are appended to line 2 after sizing, so the two parts keep their own sizes.
        line2 += line3;

        //Line 3
        string line4 = " " + L.GetString("c_warning_g");

        //Button
        string btnText = L.GetString("c_i_understand_g");
        btnText = StringHelper.SizePercent(btnText, 109);

        //Create window
        APIPermissionWindow.Instance().Show(true, line1, line2, line4, btnText, null, null, null, null, null, null);

    }
}
