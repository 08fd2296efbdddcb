/*
 * Drives three particle systems that show falling, user-textured particles, with settings built by
 * InitAndGetConfig and pushed to the systems on every UpdateEntity. InitAndGetConfig must run
 * first, because it creates the ConfigItemList and every config field that the other methods read.
 * Each of the three slots has a texture button whose handler either opens a scene item selection
 * or clears the texture. The selection callback then writes the chosen file straight into that
 * slot's config. UpdateEntity fades all config values toward their targets, works out on/off
 * state, opacity and gravity, and applies them to all three systems in the same way.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class Effect_ParticleConfetti : EffectControllerMonoBehaviour, IConfigurableEntity
{

    /// <summary>
    /// Public and static, so other effects can read it, just as this class reads
    /// Effect_Atmosphere.isOn. It is recomputed on every UpdateEntity and is true only while both
    /// the controller's target strength and this effect's strength target are above zero.
    /// </summary>
    public static bool isOn = false;

    /// <summary>
    /// Enabled while either this effect or Effect_Atmosphere is on, so turning one off does not
    /// disable the scaler for the other.
    /// </summary>
    public ParticleEffectScaler ParticleScaler;
    /// <summary>
    /// The three systems receive the same opacity, rate and material each update and differ only in
    /// their own texture, fall speed and layer settings.
    /// </summary>
    public VTSParticleSystem CustomSystem1;
    public VTSParticleSystem CustomSystem2;
    public VTSParticleSystem CustomSystem3;

    BaseConfigItem_Float Config_Active;

    BaseConfigItem_SceneItem Config_Custom1_Texture;
    BaseConfigItem_Float Config_Custom1_FallSpeed;
    BaseConfigItem_Bool Config_Custom1_InBack;

    BaseConfigItem_SceneItem Config_Custom2_Texture;
    BaseConfigItem_Float Config_Custom2_FallSpeed;
    BaseConfigItem_Bool Config_Custom2_InBack;

    BaseConfigItem_SceneItem Config_Custom3_Texture;
    BaseConfigItem_Float Config_Custom3_FallSpeed;
    BaseConfigItem_Bool Config_Custom3_InBack;

    bool customParticlesActive1 = false;
    bool customParticlesActive2 = false;
    bool customParticlesActive3 = false;

    /// <summary>
    /// Creates every config item and field that UpdateEntity and the sprite handlers use. The
    /// systems are initialized here with null-conditional calls, but UpdateEntity calls them
    /// without checks.
    /// </summary>
    public ConfigItemList InitAndGetConfig()
    {
        string l = L.GetString("eff_g_p_particles");

        CustomSystem1?.Initialize();
        CustomSystem2?.Initialize();
        CustomSystem3?.Initialize();

        Config = new ConfigItemList(true, this, "particle_shower")
          .SetListEntryLine(L.GetString("eff_particle_shower"))
          .SetExplanationLine(L.GetString("eff_particle_shower_ex"));

        // Marked as the active-state item. Its Target drives GetActive and isOn, while its faded
        // Value scales the particle opacity.
        Config_Active = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("strength")
          .SetMin(0).SetMax(1).SetDefault(0)
          .SetFirstLine(L.GetString("f_strength_general"))
          .SetSecondLine(L.GetString("f_parameter_sets_opacity"))
          .SetIsActiveStateConfig(true));

        // An empty default means no custom texture. The generic button routes presses and resets
        // for this slot to startSpriteSelection_SpriteA.
        Config_Custom1_Texture = Config.AddItem<BaseConfigItem_SceneItem>(BaseConfigItem_SceneItem.Create("texture_file_1")
          .SetDefault("")
          .SetGenericButtonCallback(startSpriteSelection_SpriteA)
          .SetGenericButtonText(L.GetString("g_m_select_file"))
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_texture_file")))
          .SetHelpLine(L.GetString("selected_from_items_f")));

        Config_Custom2_Texture = Config.AddItem<BaseConfigItem_SceneItem>(BaseConfigItem_SceneItem.Create("texture_file_2")
          .SetDefault("")
          .SetGenericButtonCallback(startSpriteSelection_SpriteB)
          .SetGenericButtonText(L.GetString("g_m_select_file"))
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_texture_file")))
          .SetHelpLine(L.GetString("selected_from_items_f")));

        Config_Custom3_Texture = Config.AddItem<BaseConfigItem_SceneItem>(BaseConfigItem_SceneItem.Create("texture_file_3")
          .SetDefault("")
          .SetGenericButtonCallback(startSpriteSelection_SpriteC)
          .SetGenericButtonText(L.GetString("g_m_select_file"))
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_3"), L.GetString("general_m_texture_file")))
          .SetHelpLine(L.GetString("selected_from_items_f")));

        // The 0 to 1 fall speed is not used directly; UpdateEntity turns it into a gravity
        // multiplier.
        Config_Custom1_FallSpeed = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("speed_1")
          .SetMin(0).SetMax(1).SetDefault(0.4f)
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("eff_fall_speed"))));

        Config_Custom2_FallSpeed = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("speed_2")
          .SetMin(0).SetMax(1).SetDefault(0.4f)
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("eff_fall_speed"))));

        Config_Custom3_FallSpeed = Config.AddItem<BaseConfigItem_Float>(BaseConfigItem_Float.Create("speed_3")
          .SetMin(0).SetMax(1).SetDefault(0.4f)
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_3"), L.GetString("eff_fall_speed"))));

        // When true, UpdateEntity puts this slot's system on LAYER_BACK_ID instead of
        // LAYER_FRONT_ID.
        Config_Custom1_InBack = Config.AddItem<BaseConfigItem_Bool>(BaseConfigItem_Bool.Create("in_back_1")
          .SetDefault(false)
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_show_behind_model"))));

        Config_Custom2_InBack = Config.AddItem<BaseConfigItem_Bool>(BaseConfigItem_Bool.Create("in_back_2")
          .SetDefault(false)
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_show_behind_model"))));

        Config_Custom3_InBack = Config.AddItem<BaseConfigItem_Bool>(BaseConfigItem_Bool.Create("in_back_3")
          .SetDefault(false)
          .SetFirstLine(emph(L.GetString("eff_g_p_custom_3"), L.GetString("general_m_show_behind_model"))));


        return Config;
    }



    /// <summary>
    /// Pressed opens a scene item selection and passes clickedItem along, so the callback can
    /// update that same list entry. PressedReset clears the entry's second line and the slot
    /// texture. Any other interaction type does nothing.
    /// </summary>
    void startSpriteSelection_SpriteA(MultiSelectionItem clickedItem, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.Pressed)
        {
            SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartSceneItemSelection(spriteSelected_SpriteA, clickedItem, true);
        }
        else if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            clickedItem.SecondTextLine.text = string.Empty;

            setSprite_SpriteA(string.Empty);
        }
    }
    /// <summary>
    /// Nothing changes when success is false, so a cancelled selection keeps the previous texture.
    /// lastClickedItemGenericObject is the clickedItem handed to StartSceneItemSelection, cast back
    /// here.
    /// </summary>
    void spriteSelected_SpriteA(bool success, int selectedID, string selectedString, ItemMetadata selectedMetadata, object lastClickedItemGenericObject)
    {
        if (success)
        {
            ((MultiSelectionItem)lastClickedItemGenericObject).SecondTextLine.text = EM.Invoke(selectedString);

            setSprite_SpriteA(selectedString);
        }
    }
    /// <summary>
    /// Sets Target and Value together so the new file takes effect at once instead of waiting on
    /// FadeAllValuesToTarget. It then notifies PostProcessingEffects of the change.
    /// </summary>
    void setSprite_SpriteA(string s)
    {
        Config_Custom1_Texture.Target = s;
        Config_Custom1_Texture.Value = s;


        SingletonMonoBehaviour<PostProcessingEffects>.Instance().PostProcessingConfigUpdated();
    }


    /// <summary>
    /// Same flow as slot A, but bound to the second texture item through spriteSelected_SpriteB and
    /// setSprite_SpriteB.
    /// </summary>
    void startSpriteSelection_SpriteB(MultiSelectionItem clickedItem, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.Pressed)
        {
            SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartSceneItemSelection(spriteSelected_SpriteB, clickedItem, true);
        }
        else if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            clickedItem.SecondTextLine.text = string.Empty;

            setSprite_SpriteB(string.Empty);
        }
    }
    void spriteSelected_SpriteB(bool success, int selectedID, string selectedString, ItemMetadata selectedMetadata, object lastClickedItemGenericObject)
    {
        if (success)
        {
            ((MultiSelectionItem)lastClickedItemGenericObject).SecondTextLine.text = EM.Invoke(selectedString);

            setSprite_SpriteB(selectedString);
        }
    }
    void setSprite_SpriteB(string s)
    {
        Config_Custom2_Texture.Target = s;
        Config_Custom2_Texture.Value = s;


        SingletonMonoBehaviour<PostProcessingEffects>.Instance().PostProcessingConfigUpdated();
    }


    /// <summary>
    /// Same flow as slot A, but bound to the third texture item through spriteSelected_SpriteC and
    /// setSprite_SpriteC.
    /// </summary>
    void startSpriteSelection_SpriteC(MultiSelectionItem clickedItem, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.Pressed)
        {
            SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartSceneItemSelection(spriteSelected_SpriteC, clickedItem, true);
        }
        else if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            clickedItem.SecondTextLine.text = string.Empty;

            setSprite_SpriteC(string.Empty);
        }
    }
    void spriteSelected_SpriteC(bool success, int selectedID, string selectedString, ItemMetadata selectedMetadata, object lastClickedItemGenericObject)
    {
        if (success)
        {
            ((MultiSelectionItem)lastClickedItemGenericObject).SecondTextLine.text = EM.Invoke(selectedString);

            setSprite_SpriteC(selectedString);
        }
    }
    void setSprite_SpriteC(string s)
    {
        Config_Custom3_Texture.Target = s;
        Config_Custom3_Texture.Value = s;

        SingletonMonoBehaviour<PostProcessingEffects>.Instance().PostProcessingConfigUpdated();
    }




    /// <summary>
    /// Returns the target, not the faded value, so the effect counts as active as soon as its
    /// strength is set.
    /// </summary>
    public float GetActive() { return Config_Active.Target; }

    /// <summary>
    /// Only targets are reset; the visible values move to their defaults over later UpdateEntity
    /// fades.
    /// </summary>
    public void ResetTargetToDefault()
    {
        foreach (BaseConfigItem ci in Config.ConfigItems)
            ci.ResetTargetToDefault();
    }

    public void UpdateEntity()
    {
        // Fades first so every Value read below reflects this update.
        Config.FadeAllValuesToTarget();

        float totalStrengthInclControllerFaders = EffectControllerMonoBehaviour.postProcessingController.GetTargetStrength();
        float showingStrengthInclControllerStrength = PostProcessingEffects.GetCurrentStrength() * Config_Active.Value;

        // Uses targets, so emission and textures switch at once when a target reaches zero, while
        // the opacity below still follows the faded values.
        isOn = totalStrengthInclControllerFaders > 0 && Config_Active.Target > 0;

        // Only alpha changes. For example, a global strength of 1 and a faded strength of 0.5 give
        // white at half opacity.
        Color col = ColorHelper.MultiplyAlpha(Color.white, showingStrengthInclControllerStrength);

        ParticleScaler.enabled = isOn || Effect_Atmosphere.isOn;


        // Base gravity that each slot adds its fall speed onto. The default speed of 0.4 gives 0.4
        // + 0.4 * 3 = 1.6, and the maximum of 1 gives 3.4.
        float g0 = 0.4f;

        float g1 = g0 + Config_Custom1_FallSpeed.Value * 3f;
        float g2 = g0 + Config_Custom2_FallSpeed.Value * 3f;
        float g3 = g0 + Config_Custom3_FallSpeed.Value * 3f;


        customParticlesActive1 = isOn;
        CustomSystem1.SetColorRange(col, col);
        // Particles get a gravity multiplier between g + 0.1 and g + 0.2, so 1.7 to 1.8 at the
        // default speed.
        CustomSystem1.SetGravityMultiplier(g1 + 0.1f, g1 + 0.2f);
        // Emission is 10 while on and 0 while off.
        CustomSystem1.SetRateOverTime(isOn ? 10 : 0);
        CustomSystem1.SetMaterialType(VTSParticleSystem.PMaterialType.Custom1);
        // While off, an empty string is passed instead of the configured file.
        CustomSystem1.SetCustomTextureFromFileInItemsFolderIfChanged(isOn ? Config_Custom1_Texture.Value : string.Empty);
        CustomSystem1.SetSortingLayer(Config_Custom1_InBack.Value ? LAYER_BACK_ID : LAYER_FRONT_ID);

        customParticlesActive2 = isOn;
        CustomSystem2.SetColorRange(col, col);
        CustomSystem2.SetGravityMultiplier(g2 + 0.1f, g2 + 0.2f);
        CustomSystem2.SetRateOverTime(isOn ? 10 : 0);
        CustomSystem2.SetMaterialType(VTSParticleSystem.PMaterialType.Custom1);
        CustomSystem2.SetCustomTextureFromFileInItemsFolderIfChanged(isOn ? Config_Custom2_Texture.Value : string.Empty);
        CustomSystem2.SetSortingLayer(Config_Custom2_InBack.Value ? LAYER_BACK_ID : LAYER_FRONT_ID);

        customParticlesActive3 = isOn;
        CustomSystem3.SetColorRange(col, col);
        CustomSystem3.SetGravityMultiplier(g3 + 0.1f, g3 + 0.2f);
        CustomSystem3.SetRateOverTime(isOn ? 10 : 0);
        CustomSystem3.SetMaterialType(VTSParticleSystem.PMaterialType.Custom1);
        CustomSystem3.SetCustomTextureFromFileInItemsFolderIfChanged(isOn ? Config_Custom3_Texture.Value : string.Empty);
        CustomSystem3.SetSortingLayer(Config_Custom3_InBack.Value ? LAYER_BACK_ID : LAYER_FRONT_ID);



    }

    /// <summary>
    /// Wraps the particle name in brackets with emphasis and appends the setting name at 113
    /// percent size. For example, "[Custom 1]" plus "Fall speed". A null settingName returns an
    /// empty string.
    /// </summary>
    private string emph(string particleName, string settingName)
    {
        particleName = StringHelper.EmphasisNonBold("[" + particleName + "]");

        if (settingName != null)
        {
            return particleName + " " + StringHelper.SizePercent(settingName, 113);
        }

        return string.Empty;
    }
}
