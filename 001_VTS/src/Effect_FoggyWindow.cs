/*
 * Configures a rainy, fogged-window effect. The settings are fog strength, tint and boost;
 * raindrop visibility, speed and size; and the size and lifetime of wiped areas. UpdateEntity
 * fades all items toward their targets on each call and hands them to RainyWindowEffect.SetParams
 * in one batch. Unlike most effects here, only the master strength is multiplied by the global
 * strength; every other value is passed exactly as configured.
 */
using UnityEngine;

public class Effect_FoggyWindow : EffectControllerMonoBehaviour, IConfigurableEntity
{
    public RainyWindowEffect RainyFogEffect;

    /// <summary>
    /// Read once, when InitAndGetConfig builds the tint item, so it must hold its value before that
    /// call; later changes do not alter the default.
    /// </summary>
    public Color DefaultWindowTintColor;

    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Float Config_FogStrength;
    BaseConfigItem_Color Config_FogTint_Main;
    BaseConfigItem_Float Config_FogBoost_Main;

    BaseConfigItem_Float Config_RaindropVisibility;
    BaseConfigItem_Float Config_RaindropSize;
    BaseConfigItem_Float Config_RaindropSpeed;

    BaseConfigItem_Float Config_Wipe_Size;
    BaseConfigItem_Float Config_Wipe_LifeTime_Seconds;
    BaseConfigItem_Bool Config_Wipe_Infinite_Lifetime;

    public ConfigItemList InitAndGetConfig()
    {
        // The explanation text gets the literal 3 as its first format argument, and the same
        // string is reused as help text on the three wipe items.
        string wipeString = string.Format(L.GetString("eff_foggy_window_b"), (3).ToString());
        Config = new ConfigItemList(true, this, "foggy_window");
        Config.SetListEntryLine(L.GetString("eff_foggy_window_a")).SetExplanationLine(wipeString);

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_strength_general")).SetIsActiveStateConfig());
        Config_FogStrength = Config.AddItem(BaseConfigItem_Float.Create("fog_strength")
            .SetMin(0f).SetMax(1f).SetDefault(0.5f).SetFirstLine(L.GetString("eff_fog_wnd_strength")));
        Config_FogTint_Main = Config.AddItem(BaseConfigItem_Color.Create("fog_tint")
            .SetDefault(DefaultWindowTintColor).SetHasAlpha(true).SetFirstLine(L.GetString("eff_fog_wnd_color_tint_m")));
        Config_FogBoost_Main = Config.AddItem(BaseConfigItem_Float.Create("fog_boost")
            .SetMin(0f).SetMax(1f).SetDefault(0.6f).SetFirstLine(L.GetString("eff_fog_wnd_booost_m")));
        Config_RaindropVisibility = Config.AddItem(BaseConfigItem_Float.Create("raindrop_visibility")
            .SetMin(0f).SetMax(1f).SetDefault(0.8f).SetFirstLine(L.GetString("eff_fog_wnd_rain_visibility")));
        // Speed is the only setting here that can go negative, ranging from -1 to 1.
        Config_RaindropSpeed = Config.AddItem(BaseConfigItem_Float.Create("raindrop_speed")
            .SetMin(-1f).SetMax(1f).SetDefault(0.2f).SetFirstLine(L.GetString("eff_fog_wnd_rain_speed")));
        Config_RaindropSize = Config.AddItem(BaseConfigItem_Float.Create("raindrop_size")
            .SetMin(0f).SetMax(1f).SetDefault(0.8f).SetFirstLine(L.GetString("eff_fog_wnd_rain_size")));
        Config_Wipe_Size = Config.AddItem(BaseConfigItem_Float.Create("fog_wipe_size")
            .SetMin(0f).SetMax(1f).SetDefault(0.2f).SetFirstLine(L.GetString("eff_fog_wnd_wipe_size")).SetHelpLine(wipeString));
        // Lifetime is bounded from 2 to 30 seconds, default 5.
        Config_Wipe_LifeTime_Seconds = Config.AddItem(BaseConfigItem_Float.Create("fog_wipe_lifetime_seconds")
            .SetMin(2f).SetMax(30f).SetDefault(5f).SetFirstLine(L.GetString("eff_fog_wnd_wipe_seconds")).SetHelpLine(L.GetString("eff_fog_wnd_wipe_seconds_ex") + "\n\n" + wipeString));
        // Passed to SetParams next to the lifetime seconds; both values are sent on every call.
        Config_Wipe_Infinite_Lifetime = Config.AddItem(BaseConfigItem_Bool.Create("fog_lifetime_infinite")
            .SetDefault(false).SetFirstLine(L.GetString("eff_fog_wnd_wipe_infinite")).SetHelpLine(L.GetString("eff_fog_wnd_wipe_infinite_ex") + "\n\n" + wipeString));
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

        // Argument order matters: speed comes before visibility and size, unlike the order in
        // which the items are created, and the wipe lifetime and its infinite flag come last.
        RainyFogEffect.SetParams(active, Config_FogStrength.Value, Config_RaindropSpeed.Value,
            Config_RaindropVisibility.Value, Config_RaindropSize.Value, Config_FogTint_Main.Value, Config_FogBoost_Main.Value,
            Config_Wipe_Size.Value,
            Config_Wipe_LifeTime_Seconds.Value, Config_Wipe_Infinite_Lifetime.Value);
    }
}
