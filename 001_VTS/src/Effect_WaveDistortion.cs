/*
 * Drives RippleEffect from the wave distortion settings every update. InitAndGetConfig builds the
 * item list that the other methods read. UpdateEntity fades all items and combines the item
 * strength with the global current strength. It turns the base rotation into a faded Z rotation
 * and passes raindrop, zoom, wave X/Y, heat and rotation values to WaveRipples.SetParams. The
 * rotation is the only value faded by this class itself; the others are faded by the config list.
 */
using UnityEngine;

public class Effect_WaveDistortion : EffectControllerMonoBehaviour, IConfigurableEntity
{
	public RippleEffect WaveRipples;

	/// <summary>
	/// Per-instance fade for the screen rotation. Only its Z target is set, from the base rotation
	/// scaled by both strengths.
	/// </summary>
	private FadeQuaternion screenRotation = new FadeQuaternion(0.14f, 0f);

	private BaseConfigItem_Float Active;

	private BaseConfigItem_Float Raindrop_Strength;

	private BaseConfigItem_Float Raindrop_Frequency;

	private BaseConfigItem_Float General_Zoom;

	private BaseConfigItem_Float Screen_Rotation_Base;

	private BaseConfigItem_Float Wave_Strength_X;

	private BaseConfigItem_Float Wave_ScrollSpeed_X;

	private BaseConfigItem_Float Wave_Frequency_X;

	private BaseConfigItem_Float Wave_Strength_Y;

	private BaseConfigItem_Float Wave_ScrollSpeed_Y;

	private BaseConfigItem_Float Wave_Frequency_Y;

	private BaseConfigItem_Float Heat_Strength;

	public ConfigItemList InitAndGetConfig()
	{
		Config = new ConfigItemList(true, this, "wave_distortion").SetHelpLine(L.GetString("reminder_pin_e_wrong")).SetListEntryLine(L.GetString("eff_wave_dist_a"))
			.SetExplanationLine(L.GetString("eff_wave_dist_a"));
		Active = Config.AddItem(BaseConfigItem_Float.Create("strength").SetMin(0f).SetMax(1f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("f_strength_general"))
			.SetIsActiveStateConfig(isActiveStateConfig: true));
		Heat_Strength = Config.AddItem(BaseConfigItem_Float.Create("heat_strength").SetMin(0f).SetMax(1f)
			.SetDefault(0.2f)
			.SetFirstLine(L.GetString("eff_g_heat_wave_strength")));
		Raindrop_Strength = Config.AddItem(BaseConfigItem_Float.Create("raindrop_strength").SetMin(0f).SetMax(1f)
			.SetDefault(0.4f)
			.SetFirstLine(L.GetString("eff_wave_raindrop_strength")));
		// The configured 1..5 range is remapped in UpdateEntity before it reaches the ripple
		// effect.
		Raindrop_Frequency = Config.AddItem(BaseConfigItem_Float.Create("raindrop_frequency").SetMin(1f).SetMax(5f)
			.SetDefault(1.6f)
			.SetFirstLine(L.GetString("eff_wave_raindrop_frequency")));
		General_Zoom = Config.AddItem(BaseConfigItem_Float.Create("zoom_in").SetMin(0f).SetMax(1f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("eff_bg_shift_zoom_in")));
		// Degrees, −180..180. UpdateEntity scales this by both strengths, so it only takes full
		// effect at full strength.
		Screen_Rotation_Base = Config.AddItem(BaseConfigItem_Float.Create("rotation_base").SetMin(-180f).SetMax(180f)
			.SetDefault(0f)
			.SetFirstLine(L.GetString("general_m_rotation_base")));
		Wave_Strength_X = Config.AddItem(BaseConfigItem_Float.Create("wave_x_strength").SetMin(0f).SetMax(1f)
			.SetDefault(0.1f)
			.SetFirstLine(L.GetString("eff_wave_strength") + " X"));
		Wave_ScrollSpeed_X = Config.AddItem(BaseConfigItem_Float.Create("wave_x_scroll").SetMin(-1f).SetMax(1f)
			.SetDefault(0.5f)
			.SetFirstLine(L.GetString("eff_wave_scroll") + " X"));
		Wave_Frequency_X = Config.AddItem(BaseConfigItem_Float.Create("wave_x_frequency").SetMin(0f).SetMax(1f)
			.SetDefault(0.5f)
			.SetFirstLine(L.GetString("eff_wave_frequency") + " X"));
		Wave_Strength_Y = Config.AddItem(BaseConfigItem_Float.Create("wave_y_strength").SetMin(0f).SetMax(1f)
			.SetDefault(0.1f)
			.SetFirstLine(L.GetString("eff_wave_strength") + " Y"));
		Wave_ScrollSpeed_Y = Config.AddItem(BaseConfigItem_Float.Create("wave_y_scroll").SetMin(-1f).SetMax(1f)
			.SetDefault(0.5f)
			.SetFirstLine(L.GetString("eff_wave_scroll") + " Y"));
		Wave_Frequency_Y = Config.AddItem(BaseConfigItem_Float.Create("wave_y_frequency").SetMin(0f).SetMax(1f)
			.SetDefault(0.5f)
			.SetFirstLine(L.GetString("eff_wave_frequency") + " Y"));
		return Config;
	}

	public float GetActive()
	{
		// Reports the requested strength, not the faded one, so activity is known before the fade
		// finishes.
		return Active.Target;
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
		// Fading first means every Value read below is this frame's faded value.
		Config.FadeAllValuesToTarget();
		float targetStrength = postProcessingController.GetTargetStrength();
		float currentStrength = PostProcessingEffects.GetCurrentStrength();
		float num = currentStrength * Active.Value;
		// Uses the rotation item's Target, not its Value, because screenRotation does its own
		// fading. Worked example: base 90, target strength 1, current strength 1 and item value
		// 0.5 give num 0.5 and z = 90 × 1 × 0.5 = 45.
		float z = Screen_Rotation_Base.Target * targetStrength * num;
		screenRotation.SetTargetQuaternionZ(z);
		screenRotation.Update();
		// Unity's eulerAngles reports Z in 0..360, so a rotation of −45 reaches SetParams as 315.
		// Raindrop frequency goes through MapAndClamp with the source range 1..5 and the target
		// range 1.2..5.1.
		WaveRipples.SetParams(num, General_Zoom.Value, Raindrop_Strength.Value, 0.5f, Raindrop_Frequency.Value.MapAndClamp(1f, 5f, 1.2f, 5.1f), Wave_Strength_X.Value, Wave_Frequency_X.Value, Wave_ScrollSpeed_X.Value, Wave_Strength_Y.Value, Wave_Frequency_Y.Value, Wave_ScrollSpeed_Y.Value, screenRotation.Value.eulerAngles.z, 0f, Heat_Strength.Value);
	}
}
