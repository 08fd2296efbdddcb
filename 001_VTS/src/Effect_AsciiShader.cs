/*
 * Drives an ASCII-art image effect: InitAndGetConfig disables the renderer and builds the config
 * items, and each UpdateEntity call fades those items and pushes the derived strength, character
 * visibility, size and overlay color into ASCIIRenderer.UpdateValues. InitAndGetConfig must run
 * first, since the other methods read the items it creates.
 */
using UnityEngine;

public class Effect_AsciiShader : EffectControllerMonoBehaviour, IConfigurableEntity
{
	// Setup
	public UnityStandardAssets.ImageEffects.ASCIIRendering ASCIIRenderer;

	// Config
	private BaseConfigItem_Float Config_Active;
	private BaseConfigItem_Float Config_Size;
	private BaseConfigItem_Float Config_CharacterVisibility;
	private BaseConfigItem_Float Config_CharacterOverlayColorStrength;

	private BaseConfigItem_Color Config_CharacterOverlayColor;
	/// <summary>
	/// Default for the overlay color item, read once when InitAndGetConfig creates it, so changing
	/// it later has no effect on the existing item.
	/// </summary>
	public Color OverlayColorDefault;

	/////////////////////////////////////////////
	/////////////////////////////////////////////

	// Init and Config Setup
	public ConfigItemList InitAndGetConfig()
	{
        ASCIIRenderer.enabled = false;

		Config = new ConfigItemList(true, this, "ascii")
			.SetListEntryLine(L.GetString("eff_ascii_a"))
			.SetExplanationLine(L.GetString("eff_ascii_a"));

		Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
			.SetMin(0) // Do not change
			.SetMax(1) // Do not change
			.SetDefault(0) // Default is 0, so the current effect strength will be used
			.SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));


        Config_Size = Config.AddItem(BaseConfigItem_Float.Create("size")
			.SetMin(0)
			.SetMax(10)
			.SetDefault(3)
			.SetFirstLine(L.GetString("m_general_k_size")));

		Config_CharacterVisibility = Config.AddItem(BaseConfigItem_Float.Create("character_visibility")
			.SetMin(0)
			.SetMax(1)
			.SetDefault(1)
			.SetFirstLine(L.GetString("eff_ascii_char_visibility")));

        Config_CharacterOverlayColorStrength = Config.AddItem(BaseConfigItem_Float.Create("character_color_strength")
			.SetMin(0)
			.SetMax(1)
			.SetDefault(0)
			.SetFirstLine(L.GetString("m_general_k_color_overlay_strength")));

        Config_CharacterOverlayColor = Config.AddItem(BaseConfigItem_Color.Create("character_color")
                .SetDefault(OverlayColorDefault)
                .SetHasAlpha(false)
                .SetFirstLine(L.GetString("m_general_k_color_overlay")));

        return Config;
	}

	public float GetActive()
	{
		return Config_Active.Target;
	}

	public void ResetTargetToDefault()
	{ 
		// Resets targets only; UpdateEntity fades the live values back.
		foreach(BaseConfigItem config in Config.ConfigItems)
		{
			config.ResetTargetToDefault();
		}
	}

    /////////////////////////////////////////////
    /////////////////////////////////////////////

    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        // The global post-processing strength scales this effect's own strength, so either one at
        // zero yields active 0.
        float currentGeneralStrength = PostProcessingEffects.GetCurrentStrength();

        // Active
        float active = Config_Active.Value * currentGeneralStrength;

        float characterVisibility = Config_CharacterVisibility.Value;
        // The 0 to 10 slider is mapped onto 0.17 to 6.8 and clamped, so 0 gives 0.17 and 10 gives
        // 6.8.
        float size = Config_Size.Value.MapAndClamp(0, 10, 0.17f, 6.8f);

        Color characterColor = Config_CharacterOverlayColor.Value;
        float characterColorStrength = Config_CharacterOverlayColorStrength.Value;


        // Visibility, color and color strength are passed unscaled by active; only the first
        // argument carries the combined strength.
        ASCIIRenderer.UpdateValues(active, characterVisibility, size, characterColor, characterColorStrength);
    }

    /////////////////////////////////////////////
    /////////////////////////////////////////////
}
