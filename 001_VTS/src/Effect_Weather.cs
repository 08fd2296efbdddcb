/*
 * Controls rain and snow overlays from four config items. UpdateEntity fades them, scales each
 * strength by the global current strength and passes the results to the shared effects object. It
 * then sets whether each overlay sorts in front of or behind the model.
 */
using UnityEngine;

public class Effect_Weather : EffectControllerMonoBehaviour, IConfigurableEntity
{
	private BaseConfigItem_Float Config_ActiveRain;

	private BaseConfigItem_Float Config_ActiveSnow;

	private BaseConfigItem_Bool Config_RainInFront;

	private BaseConfigItem_Bool Config_SnowInFront;

	public ConfigItemList InitAndGetConfig()
	{
		Config = new ConfigItemList(true, this, "weather_effects").SetListEntryLine(L.GetString("effect_weather_a")).SetExplanationLine(L.GetString("effect_weather_a"));
		// Both strength items are marked as active-state configs, so either one can make the
		// effect count as active.
		Config_ActiveRain = Config.AddItem(BaseConfigItem_Float.Create("rain_strength").SetMin(0f).SetMax(1f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("effect_weather_strength_rain_a"))
			.SetIsActiveStateConfig(isActiveStateConfig: true));
		Config_ActiveSnow = Config.AddItem(BaseConfigItem_Float.Create("snow_strength").SetMin(0f).SetMax(1f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("effect_weather_strength_snow_a"))
			.SetIsActiveStateConfig(isActiveStateConfig: true));
		Config_RainInFront = Config.AddItem(BaseConfigItem_Bool.Create("rain_in_front").SetDefault(true).SetFirstLine(L.GetString("effect_weather_m_rain") + "  -  " + L.GetString("g_in_front_of_model")));
		Config_SnowInFront = Config.AddItem(BaseConfigItem_Bool.Create("snow_in_front").SetDefault(true).SetFirstLine(L.GetString("effect_weather_m_snow") + "  -  " + L.GetString("g_in_front_of_model")));
		return Config;
	}

	public float GetActive()
	{
		// The sum lies in 0..2; it is above zero when either rain or snow is requested.
		return Config_ActiveRain.Target + Config_ActiveSnow.Target;
	}

	public void ResetTargetToDefault()
	{
		foreach (BaseConfigItem configItem in Config.ConfigItems)
		{
			configItem.ResetTargetToDefault();
		}
	}

	public void UpdateEntity()
	{
		Config.FadeAllValuesToTarget();
		float currentStrength = PostProcessingEffects.GetCurrentStrength();
		// Worked example: rain at 0.5 and snow at 0.25 with global strength 0.8 give 0.4 for rain
		// and 0.2 for snow.
		float strength = currentStrength * Config_ActiveRain.Value;
		float strength2 = currentStrength * Config_ActiveSnow.Value;
		bool inFront = Config_RainInFront.Value;
		bool inFront2 = Config_SnowInFront.Value;
		effects.UsingEffect_Rain(strength);
		effects.UsingEffect_Snow(strength2);
		// True selects the front sorting layer in the overlays' UpdateFrontBack.
		effects.Rain.UpdateFrontBack(inFront);
		effects.Snow.UpdateFrontBack(inFront2);
	}
}
