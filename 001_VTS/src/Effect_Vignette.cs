/*
 * Turns the vignette settings into parameters for VignettePostEffect once per update.
 * InitAndGetConfig must run first, because it creates the config list and the items that every
 * other method reads. UpdateEntity fades each item toward its target and scales the strength by
 * the global post-processing strength. It also fades the circular toggle into a 0–1 value, remaps
 * the centre and pushes everything to the effect in one SetParams call.
 */
using UnityEngine;

public class Effect_Vignette : EffectControllerMonoBehaviour, IConfigurableEntity
{
	public VignetteEffect VignettePostEffect;

	private BaseConfigItem_Float Config_Active;

	private BaseConfigItem_Float Config_Vignette_Smoothness;

	private BaseConfigItem_Color Config_Vignette_Color;

	private BaseConfigItem_Float Config_Vignette_CenterX;

	private BaseConfigItem_Float Config_Vignette_CenterY;

	private BaseConfigItem_Float Config_Vignette_Roundness;

	private BaseConfigItem_Bool Config_Vignette_Circle;

	/// <summary>
	/// Static, so every Effect_Vignette instance drives and reads this one fade. Each UpdateEntity
	/// sets its target to 1 or 0 from the circular toggle before updating it.
	/// </summary>
	private static FadeFloat circular = new FadeFloat(0.19f, 0f);

	public ConfigItemList InitAndGetConfig()
	{
		Config = new ConfigItemList(true, this, "vignette").SetListEntryLine(L.GetString("eff_vignette_a")).SetExplanationLine(L.GetString("eff_vignette_a"));
		Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength").SetMin(0f).SetMax(1f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("f_strength_general"))
			.SetIsActiveStateConfig(isActiveStateConfig: true));
		Config_Vignette_Smoothness = Config.AddItem(BaseConfigItem_Float.Create("smoothness").SetMin(0f).SetMax(1f)
			.SetDefault(0.9f)
			.SetFirstLine(L.GetString("f_smoothness")));
		Config_Vignette_Color = Config.AddItem(BaseConfigItem_Color.Create("color").SetDefault(Color.black).SetHasAlpha(hasAlpha: true)
			.SetFirstLine(L.GetString("color_m_general")));
		Config_Vignette_CenterX = Config.AddItem(BaseConfigItem_Float.Create("center_x").SetMin(-1f).SetMax(1f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("f_center_x")));
		Config_Vignette_CenterY = Config.AddItem(BaseConfigItem_Float.Create("center_y").SetMin(-1f).SetMax(1f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("f_center_y")));
		Config_Vignette_Roundness = Config.AddItem(BaseConfigItem_Float.Create("roundness").SetMin(0f).SetMax(1f)
			.SetDefault(1f)
			.SetFirstLine(L.GetString("f_roundness")));
		Config_Vignette_Circle = Config.AddItem(BaseConfigItem_Bool.Create("circular").SetDefault(false).SetFirstLine(L.GetString("f_m_same_sides")));
		return Config;
	}

	public float GetActive()
	{
		// Returns the target rather than the faded value, so the effect counts as active as soon
		// as a strength is requested, even while the visible value is still fading.
		return Config_Active.Target;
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
		// Runs before any Value is read below, so this frame's parameters use the values just
		// faded toward their targets.
		Config.FadeAllValuesToTarget();
		float currentStrength = PostProcessingEffects.GetCurrentStrength();
		// Worked example: strength item at 0.5 and global current strength at 0.8 give 0.4 as the
		// vignette strength.
		float num = Config_Active.Value * currentStrength;
		circular.Target = (Config_Vignette_Circle.Value ? 1 : 0);
		circular.Update();
		float roundness = Config_Vignette_Roundness.Value;
		// The config allows 0, but smoothness is kept at or above 0.01 here, so a setting of 0
		// reaches the effect as 0.01.
		float smoothness = Config_Vignette_Smoothness.Value.ClampBetween(0.01f, 1f);
		float strength = num;
		// Each centre value from the −1..1 config range is passed to MapAndClamp with the source
		// range −1..1 and the target range −0.5..1.5.
		Vector2 center = new Vector2(Config_Vignette_CenterX.Value.MapAndClamp(-1f, 1f, -0.5f, 1.5f), Config_Vignette_CenterY.Value.MapAndClamp(-1f, 1f, -0.5f, 1.5f));
		VignettePostEffect.SetParams(strength, smoothness, roundness, circular.Value, center, Config_Vignette_Color.Value);
	}
}
