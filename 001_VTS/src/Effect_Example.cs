/*
 * Defines one config item of each kind (float, string, bool, int, color) and makes the same
 * interface calls as the other effects. Unlike them, it passes false as the first ConfigItemList
 * argument and gives literal text instead of L.GetString lookups. The float item supplies the
 * value returned by GetActive. UpdateEntity only fades the items and reads the global strength,
 * without applying anything.
 */
using UnityEngine;

public class Effect_Example : EffectControllerMonoBehaviour, IConfigurableEntity
{
    BaseConfigItem_Float Test_Float;
    BaseConfigItem_String Test_String;
    BaseConfigItem_Bool Test_Bool;
    BaseConfigItem_Int Test_Int;
    BaseConfigItem_Color Test_Color;

    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(false, this, "effect_test");
        Config.SetListEntryLine("Some test effect").SetExplanationLine("Cool test effect. Haha.").SetHelpLine("Hi. I am a help string.");

        // The float item is not flagged with SetIsActiveStateConfig, unlike the strength items in
        // the other effects.
        Test_Float = Config.AddItem(BaseConfigItem_Float.Create("item_float")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine("f_strength_general").SetSecondLine("f_strength_general").SetHelpLine("f_strength_general"));
        Test_String = Config.AddItem(BaseConfigItem_String.Create("item_string")
            .SetDefault("default text").SetFirstLine("f_strength_general").SetSecondLine("f_strength_general").SetHelpLine("f_strength_general"));
        Test_Bool = Config.AddItem(BaseConfigItem_Bool.Create("item_bool")
            .SetDefault(false).SetFirstLine("f_strength_general").SetSecondLine("f_strength_general").SetHelpLine("f_strength_general"));
        Test_Int = Config.AddItem(BaseConfigItem_Int.Create("item_int")
            .SetMin(0).SetMax(5).SetDefault(3).SetFirstLine("f_strength_general").SetSecondLine("f_strength_general").SetHelpLine("f_strength_general"));
        Test_Color = Config.AddItem(BaseConfigItem_Color.Create("item_color")
            .SetDefault(Colors.Color.ConnectionSuccess).SetHasAlpha(true).SetFirstLine("f_strength_general").SetSecondLine("f_strength_general").SetHelpLine("f_strength_general"));
        return Config;
    }

    /// <summary>
    /// Returns the float item's target rather than its faded value.
    /// </summary>
    public float GetActive() { return Test_Float.Target; }
    public void ResetTargetToDefault()
    {
        foreach(BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault(); 
        }
    }


    public void UpdateEntity()
    {
        // Fading is the only state change this method makes.
        Config.FadeAllValuesToTarget();

        float globalStrength = PostProcessingEffects.GetCurrentStrength();
    }
}
