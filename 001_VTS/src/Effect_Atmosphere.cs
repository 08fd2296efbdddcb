/*
 * Drives a set of ambient particle systems (sparkles, floaties, clouds, spheres, hearts and two
 * user-textured custom systems) from a list of config items. InitAndGetConfig initializes the
 * systems and builds the ConfigItemList, keeping each item in a private field as well.
 * UpdateEntity fades those items toward their targets and derives the shared on state and an
 * overall strength from the post-processing strength and the active item. It then pushes rates,
 * colors, sizes and materials into all seven systems. Update runs each frame, smoothing microphone
 * volume and turning clamped head acceleration into force and turbulence, while the texture
 * buttons route through an item-selection proxy and write the chosen file name straight into the
 * texture items.
 */
using UnityEngine;

public class Effect_Atmosphere : EffectControllerMonoBehaviour, IConfigurableEntity
{
    /// <summary>
    /// Static, so one flag is shared by every instance and readable by other effects. UpdateEntity
    /// sets it true only when both the post-processing target strength and the active item's target
    /// are above zero. Update uses it to decide whether the five built-in systems get force
    /// vectors.
    /// </summary>
    public static bool isOn = false;

    [SerializeField]     
    public Live2DModelAnimator ModelAnimator;

    // SPARKLES:
    public Color DefaultColorSparklesA;
    public Color DefaultColorSparklesB;

    // FLOATIES:
    public Color DefaultColorFloatyA;
    public Color DefaultColorFloatyB;

    // CLOUDS:
    public Color DefaultColorCloudA;
    public Color DefaultColorCloudB;

    // SPHERES:
    public Color DefaultColorSphereA;
    public Color DefaultColorSphereB;

    // HEARTS:
    public Color DefaultColorHeartA;
    public Color DefaultColorHeartB;
    
    [SerializeField]
    public PostProcessingController PostController;

    /// <summary>
    /// UpdateEntity enables this while this effect or the confetti effect is on, and disables it
    /// otherwise.
    /// </summary>
    [SerializeField]
    public ParticleEffectScaler ParticleScaler;
    
    [SerializeField]
    public GameObject MainEffectObject;

    // PARTICLES:
    
    [SerializeField]
    public VTSParticleSystem TwinkleSystem = null;

    [SerializeField]
    public VTSParticleSystem FireflySystem = null;

    [SerializeField]
    public VTSParticleSystem GlowSystem = null;

    [SerializeField]
    public VTSParticleSystem LensflareSystem = null;

    [SerializeField]
    public VTSParticleSystem HeartSystem = null;

    /// <summary>
    /// The two custom systems take their texture, colors, material, layer, rotation and fill from
    /// the custom_1 and custom_2 items. Update gives them force and turbulence only while their
    /// computed rate is above zero.
    /// </summary>
    [SerializeField]
    public VTSParticleSystem CustomSystem1 = null;

    [SerializeField]
    public VTSParticleSystem CustomSystem2 = null;

    /// <summary>
    /// Last head acceleration, each axis clamped to -70..70; it is kept between frames and only
    /// refreshed while a system that uses it is active.
    /// </summary>
    private Vector2 headAcceleration = new Vector2(0, 0);
    /// <summary>
    /// Smoothed copy of the shared microphone volume. Update sets its target and advances it once
    /// per frame, and its Value scales the custom systems' turbulence.
    /// </summary>
    private FadeFloat smootherVolume = new FadeFloat(0.337f, 0);

    // CONFIG:

    public ConfigItemList InitAndGetConfig()
    {
        L.GetString("eff_g_p_particles");

        // Systems are initialized before any config item is built; the null-conditional calls skip
        // any system not assigned in the inspector.
        TwinkleSystem?.Initialize();
        LensflareSystem?.Initialize();
        GlowSystem?.Initialize();
        FireflySystem?.Initialize();
        HeartSystem?.Initialize();

        CustomSystem1?.Initialize();
        CustomSystem2?.Initialize();

        // The list is created fresh and stored in Config, and each item is also kept in its own
        // field. UpdateEntity reads items directly through those fields, while
        // ResetTargetToDefault and FadeAllValuesToTarget act on the whole list.
        Config = new ConfigItemList(true, this, "custom_particles")
            .SetListEntryLine(L.GetString("eff_aura_a"))
            .SetExplanationLine(L.GetString("eff_aura_b"));

        // The active item sets the overall opacity. Its Value multiplies the post-processing
        // strength into fppstrength in UpdateEntity, and a Target above zero is one of the two
        // conditions for isOn. With its default of 0 the effect starts off.
        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            
            .SetMin(0).SetMax(1).SetDefault(0)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetSecondLine(L.GetString("f_parameter_sets_opacity"))
            .SetIsActiveStateConfig(true));

        // Shared head-movement factor for the five built-in systems, range -1..1. Update halves it
        // and flips its sign per system, so with the default -0.4 and a clamped x acceleration of
        // 70 the sparkle force x is 70 × -0.4 × 0.5 = -14 and the floaty force x is +14.
        Config_Base_MoveWithHeadMovement = Config.AddItem(BaseConfigItem_Float.Create("base_move_with_head")
            .SetMin(-1).SetMax(1).SetDefault(-0.4f)
            .SetFirstLine(emph(L.GetString("eff_g_p_all"), L.GetString("general_m_move_with_head"))));


        // Amount items scale each system's emission rate in UpdateEntity; size items map 0..1 onto
        // per-system size ranges there.
        Config_Sparkle_Amount = Config.AddItem(BaseConfigItem_Float.Create("sparkle_strength")
            .SetMin(0).SetMax(1).SetDefault(1)
            .SetFirstLine(emph(L.GetString("eff_g_p_sparkle"), L.GetString("general_m_amount"))));

        Config_Sparkle_Size = Config.AddItem(BaseConfigItem_Float.Create("sparkle_size")
            .SetMin(0).SetMax(1).SetDefault(0.4f)
            .SetFirstLine(emph(L.GetString("eff_g_p_sparkle"), L.GetString("general_m_size"))));

        Config_Sparkle_ColorA = Config.AddItem(BaseConfigItem_Color.Create("sparkle_color_a")
            .SetDefault(DefaultColorSparklesA)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_sparkle"), L.GetString("general_m_color_a"))));

        Config_Sparkle_ColorB = Config.AddItem(BaseConfigItem_Color.Create("sparkle_color_b")
            .SetDefault(DefaultColorSparklesB)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_sparkle"), L.GetString("general_m_color_b"))));


        // The Firefly system is driven by items keyed floaty_*, so config keys and field names
        // differ for this group.
        Config_Firefly_Amount = Config.AddItem(BaseConfigItem_Float.Create("floaty_strength")
            .SetMin(0).SetMax(1).SetDefault(0.4f)
            .SetFirstLine(emph(L.GetString("eff_g_p_floaty"), L.GetString("general_m_amount"))));

        Config_Firefly_Size = Config.AddItem(BaseConfigItem_Float.Create("floaty_size")
            .SetMin(0).SetMax(1).SetDefault(0.2f)
            .SetFirstLine(emph(L.GetString("eff_g_p_floaty"), L.GetString("general_m_size"))));

        Config_Firefly_ColorA = Config.AddItem(BaseConfigItem_Color.Create("floaty_color_a")
            .SetDefault(DefaultColorFloatyA)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_floaty"), L.GetString("general_m_color_a"))));

        Config_Firefly_ColorB = Config.AddItem(BaseConfigItem_Color.Create("floaty_color_b")
            .SetDefault(DefaultColorFloatyB)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_floaty"), L.GetString("general_m_color_b"))));


        // Cloud items drive GlowSystem. Its size range starts large (110..160), and the size item
        // only adds up to 20 to both ends.
        Config_Cloud_Amount = Config.AddItem(BaseConfigItem_Float.Create("cloud_strength")
            .SetMin(0).SetMax(1).SetDefault(1)
            .SetFirstLine(emph(L.GetString("eff_g_p_cloud"), L.GetString("general_m_amount"))));

        Config_Cloud_Size = Config.AddItem(BaseConfigItem_Float.Create("cloud_size")
            .SetMin(0).SetMax(1).SetDefault(0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_cloud"), L.GetString("general_m_size"))));

        Config_Cloud_ColorA = Config.AddItem(BaseConfigItem_Color.Create("cloud_color_a")
            .SetDefault(DefaultColorCloudA)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_cloud"), L.GetString("general_m_color_a"))));

        Config_Cloud_ColorB = Config.AddItem(BaseConfigItem_Color.Create("cloud_color_b")
            .SetDefault(DefaultColorCloudB)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_cloud"), L.GetString("general_m_color_b"))));


        // Sphere items drive LensflareSystem.
        Config_Sphere_Amount = Config.AddItem(BaseConfigItem_Float.Create("sphere_strength")
            .SetMin(0).SetMax(1).SetDefault(0.2f)
            .SetFirstLine(emph(L.GetString("eff_g_p_spheres"), L.GetString("general_m_amount"))));

        Config_Sphere_Size = Config.AddItem(BaseConfigItem_Float.Create("sphere_size")
            .SetMin(0).SetMax(1).SetDefault(0.8f)
            .SetFirstLine(emph(L.GetString("eff_g_p_spheres"), L.GetString("general_m_size"))));

        Config_Sphere_ColorA = Config.AddItem(BaseConfigItem_Color.Create("sphere_color_a")
            .SetDefault(DefaultColorSphereA)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_spheres"), L.GetString("general_m_color_a"))));

        Config_Sphere_ColorB = Config.AddItem(BaseConfigItem_Color.Create("sphere_color_b")
            .SetDefault(DefaultColorSphereB)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_spheres"), L.GetString("general_m_color_b"))));


        // The hearts amount also sets the heart circle fill in UpdateEntity, but only values
        // between 0.7 and 1 change it.
        Config_Hearts_Amount = Config.AddItem(BaseConfigItem_Float.Create("hearts_strength")
            .SetMin(0).SetMax(1).SetDefault(0.3f)
            .SetFirstLine(emph(L.GetString("eff_g_p_hearts"), L.GetString("general_m_amount"))));

        Config_Hearts_Size = Config.AddItem(BaseConfigItem_Float.Create("hearts_size")
            .SetMin(0).SetMax(1).SetDefault(0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_hearts"), L.GetString("general_m_size"))));

        Config_Hearts_ColorA = Config.AddItem(BaseConfigItem_Color.Create("hearts_color_a")
            .SetDefault(DefaultColorHeartA)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_hearts"), L.GetString("general_m_color_a"))));

        Config_Hearts_ColorB = Config.AddItem(BaseConfigItem_Color.Create("hearts_color_b")
            .SetDefault(DefaultColorHeartB)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_hearts"), L.GetString("general_m_color_b"))));


        // Holds a file name chosen through the scene item picker. Its button calls
        // startSpriteSelection_SpriteA for both the select and reset actions. The empty default is
        // the same value UpdateEntity passes while the effect is off.
        Config_Custom1_Texture = Config.AddItem
            (BaseConfigItem_SceneItem.Create("custom_1_texture_file")
                .SetDefault("")
                .SetGenericButtonCallback(startSpriteSelection_SpriteA)
                .SetGenericButtonText(L.GetString("g_m_select_file"))
                .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_texture_file")))
                .SetHelpLine(L.GetString("selected_from_items_f")));


        Config_Custom1_ColorA = Config.AddItem(BaseConfigItem_Color.Create("custom_1_color_a")
            .SetDefault(Color.white)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_color_a"))));

        Config_Custom1_ColorB = Config.AddItem(BaseConfigItem_Color.Create("custom_1_color_b")
            .SetDefault(Color.white)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_color_b"))));

        // True selects ADDITIVE and false selects TRANSPARENT when UpdateEntity sets the material
        // type.
        Config_Custom1_Material = Config.AddItem(BaseConfigItem_Bool.Create("custom_1_material_type_id")
            .SetDefault(false)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("eff_particle_additive_mat")))
            .SetSecondLine(L.GetString("eff_particle_make_shiny")));

        // True puts the system on LAYER_BACK_ID, false on LAYER_FRONT_ID.
        Config_Custom1_InBack = Config.AddItem(BaseConfigItem_Bool.Create("custom_1_in_back")
            .SetDefault(false)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_show_behind_model"))));

        // Unlike the base factor, this one is applied unscaled: the force equals head acceleration
        // times this value.
        Config_Custom1_MoveWithHeadMovement = Config.AddItem(BaseConfigItem_Float.Create("custom_1_move_with_head")
            .SetMin(-1).SetMax(1).SetDefault(-0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_move_with_head"))));
        Config_Custom1_Size = Config.AddItem(BaseConfigItem_Float.Create("custom_1_size")
            .SetMin(0).SetMax(1).SetDefault(0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_size"))));


        Config_Custom1_Amount = Config.AddItem(BaseConfigItem_Float.Create("custom_1_amount")
            .SetMin(0).SetMax(1).SetDefault(0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_amount"))));

        // Passed straight to SetCircleFill with its second argument false, whereas the heart
        // system passes true.
        Config_Custom1_FillToCenter = Config.AddItem(BaseConfigItem_Float.Create("custom_1_fill_to_center")
            .SetMin(0).SetMax(1).SetDefault(0.3f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_fill_to_center"))));

        // Range 0..180. UpdateEntity mirrors it into a symmetric range, so the default 15 gives
        // base rotations from -15 to 15.
        Config_Custom1_BaseRotation = Config.AddItem(BaseConfigItem_Float.Create("custom_1_base_rotation")
            .SetMin(0).SetMax(180).SetDefault(15)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_rotation_base"))));

        // Also mirrored: a value v becomes a rotation speed range of -v..v, so the default 0 means
        // no spin.
        Config_Custom1_SpeedRotation = Config.AddItem(BaseConfigItem_Float.Create("custom_1_rotation_speed")
            .SetMin(0).SetMax(1).SetDefault(0)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("general_m_rotation_speed"))));


        // Multiplied by the smoothed mic volume to give turbulence in Update; at a volume of 0.5
        // the default 0.3 gives 0.15.
        Config_Custom1_MicMove = Config.AddItem(BaseConfigItem_Float.Create("custom_1_move_faster_mic_vol")
            .SetMin(0).SetMax(1).SetDefault(0.3f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_1"), L.GetString("eff_mic_m")))
            .SetSecondLine(L.GetString("eff_mic_avr_boost"))
            .SetHelpLine(L.GetString("eff_mic_g_explanation")));

        // The second custom system mirrors the first item for item, with its own keys and the
        // SpriteB callbacks.
        Config_Custom2_Texture = Config.AddItem
            (BaseConfigItem_SceneItem.Create("custom_2_texture_file")
                .SetDefault("")
                .SetGenericButtonCallback(startSpriteSelection_SpriteB)
                .SetGenericButtonText(L.GetString("g_m_select_file"))
                .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_texture_file")))
                .SetHelpLine(L.GetString("selected_from_items_f")));


        Config_Custom2_ColorA = Config.AddItem(BaseConfigItem_Color.Create("custom_2_color_a")
            .SetDefault(Color.white)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_color_a"))));

        Config_Custom2_ColorB = Config.AddItem(BaseConfigItem_Color.Create("custom_2_color_b")
            .SetDefault(Color.white)
            .SetHasAlpha(true)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_color_b"))));

        Config_Custom2_Material = Config.AddItem(BaseConfigItem_Bool.Create("custom_2_material_type_id")
            .SetDefault(false)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("eff_particle_additive_mat")))
            .SetSecondLine(L.GetString("eff_particle_make_shiny")));

        Config_Custom2_InBack = Config.AddItem(BaseConfigItem_Bool.Create("custom_2_in_back")
            .SetDefault(false)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_show_behind_model"))));

        Config_Custom2_MoveWithHeadMovement = Config.AddItem(BaseConfigItem_Float.Create("custom_2_move_with_head")
            .SetMin(-1).SetMax(1).SetDefault(-0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_move_with_head"))));

        Config_Custom2_Size = Config.AddItem(BaseConfigItem_Float.Create("custom_2_size")
            .SetMin(0).SetMax(1).SetDefault(0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_size"))));


        Config_Custom2_Amount = Config.AddItem(BaseConfigItem_Float.Create("custom_2_amount")
            .SetMin(0).SetMax(1).SetDefault(0.5f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_amount"))));

        Config_Custom2_FillToCenter = Config.AddItem(BaseConfigItem_Float.Create("custom_2_fill_to_center")
            .SetMin(0).SetMax(1).SetDefault(0.3f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_fill_to_center"))));

        Config_Custom2_BaseRotation = Config.AddItem(BaseConfigItem_Float.Create("custom_2_base_rotation")
            .SetMin(0).SetMax(180).SetDefault(15)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_rotation_base"))));

        Config_Custom2_SpeedRotation = Config.AddItem(BaseConfigItem_Float.Create("custom_2_rotation_speed")
            .SetMin(0).SetMax(1).SetDefault(0)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("general_m_rotation_speed"))));


        Config_Custom2_MicMove = Config.AddItem(BaseConfigItem_Float.Create("custom_2_move_faster_mic_vol")
            .SetMin(0).SetMax(1).SetDefault(0.3f)
            .SetFirstLine(emph(L.GetString("eff_g_p_custom_2"), L.GetString("eff_mic_m")))
            .SetSecondLine(L.GetString("eff_mic_avr_boost"))
            .SetHelpLine(L.GetString("eff_mic_g_explanation")));

        // Update and UpdateEntity read the item fields assigned above, so both need this method to
        // have run first.
        return Config;
    }

    /// <summary>
    /// Button handler for the custom 1 texture item. A default press opens the scene item picker
    /// with clickedItem as context, which comes back as lastClickedItemGenericObject. A reset press
    /// clears the shown text and the texture at once, and other interaction types do nothing.
    /// </summary>
    private void startSpriteSelection_SpriteA(MultiSelectionItem clickedItem, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedDefault)
        {
            SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartSceneItemSelection(spriteSelected_SpriteA, clickedItem);
        }
        else if(buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            clickedItem.SecondTextLine.text = string.Empty;
            setSprite_SpriteA(string.Empty);
        }
    }

    /// <summary>
    /// Picker callback; on failure nothing changes. On success the clicked item's second text line
    /// is updated and the selected string becomes the texture name.
    /// </summary>
    private void spriteSelected_SpriteA(bool success, int selectedID, string selectedString, ItemMetadata selectedMetadata, object lastClickedItemGenericObject)
    {
        if (success)
        {
            ((MultiSelectionItem)lastClickedItemGenericObject).SecondTextLine.text = EM.Invoke(selectedString);
            setSprite_SpriteA(selectedString);
        }
    }

    /// <summary>
    /// Target and Value are both set, so the name change takes effect at once rather than waiting
    /// on FadeAllValuesToTarget. PostProcessingEffects is then told that the config changed.
    /// </summary>
    private void setSprite_SpriteA(string s)
    {
        Config_Custom1_Texture.Target = s;
        Config_Custom1_Texture.Value = s;
        SingletonMonoBehaviour<PostProcessingEffects>.Instance().PostProcessingConfigUpdated();
    }



    /// <summary>
    /// Same flow as startSpriteSelection_SpriteA, but for the custom 2 texture item.
    /// </summary>
    private void startSpriteSelection_SpriteB(MultiSelectionItem clickedItem, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedDefault)
        {
            SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartSceneItemSelection(spriteSelected_SpriteB, clickedItem);
        }
        else if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            clickedItem.SecondTextLine.text = string.Empty;
            setSprite_SpriteB(string.Empty);
        }
    }

    /// <summary>
    /// Same as spriteSelected_SpriteA, writing to the custom 2 texture.
    /// </summary>
    private void spriteSelected_SpriteB(bool success, int selectedID, string selectedString, ItemMetadata selectedMetadata, object lastClickedItemGenericObject)
    {
        if (success)
        {
            ((MultiSelectionItem)lastClickedItemGenericObject).SecondTextLine.text = EM.Invoke(selectedString);
            setSprite_SpriteB(selectedString);
        }
    }

    /// <summary>
    /// Same as setSprite_SpriteA for the custom 2 texture item, including the immediate Target and
    /// Value write and the config-updated call.
    /// </summary>
    private void setSprite_SpriteB(string s)
    {
        Config_Custom2_Texture.Target = s;
        Config_Custom2_Texture.Value = s;
        SingletonMonoBehaviour<PostProcessingEffects>.Instance().PostProcessingConfigUpdated();
    }


    /// <summary>
    /// Item references filled by InitAndGetConfig; they stay null until it runs.
    /// </summary>
    private BaseConfigItem_Float  Config_Active;
    private BaseConfigItem_Float  Config_Base_MoveWithHeadMovement;
    private BaseConfigItem_Float  Config_Sparkle_Amount;
    private BaseConfigItem_Float  Config_Sparkle_Size;
    private BaseConfigItem_Color  Config_Sparkle_ColorA;
    private BaseConfigItem_Color  Config_Sparkle_ColorB;
    private BaseConfigItem_Float  Config_Cloud_Amount;
    private BaseConfigItem_Float  Config_Cloud_Size;
    private BaseConfigItem_Color  Config_Cloud_ColorA;
    private BaseConfigItem_Color  Config_Cloud_ColorB;
    private BaseConfigItem_Float  Config_Firefly_Amount;
    private BaseConfigItem_Float  Config_Firefly_Size;
    private BaseConfigItem_Color  Config_Firefly_ColorA;
    private BaseConfigItem_Color  Config_Firefly_ColorB;
    private BaseConfigItem_Float  Config_Sphere_Amount;
    private BaseConfigItem_Float  Config_Sphere_Size;
    private BaseConfigItem_Color  Config_Sphere_ColorA;
    private BaseConfigItem_Color  Config_Sphere_ColorB;
    private BaseConfigItem_Float  Config_Hearts_Amount;
    private BaseConfigItem_Float  Config_Hearts_Size;
    private BaseConfigItem_Color  Config_Hearts_ColorA;
    private BaseConfigItem_Color  Config_Hearts_ColorB;
    private BaseConfigItem_Float  Config_Custom1_Size;
    private BaseConfigItem_Float  Config_Custom1_Amount;
    private BaseConfigItem_Float  Config_Custom1_FillToCenter;
    private BaseConfigItem_Float  Config_Custom1_BaseRotation;
    private BaseConfigItem_Float  Config_Custom1_SpeedRotation;
    private BaseConfigItem_Float  Config_Custom1_MoveWithHeadMovement;
    private BaseConfigItem_Color  Config_Custom1_ColorA;
    private BaseConfigItem_Color  Config_Custom1_ColorB;
    private BaseConfigItem_SceneItem  Config_Custom1_Texture;
    private BaseConfigItem_Bool   Config_Custom1_Material;
    private BaseConfigItem_Bool   Config_Custom1_InBack; // 0 Foreground, 1 Background
    private BaseConfigItem_Float  Config_Custom1_MicMove;
    private BaseConfigItem_Float  Config_Custom2_Size;
    private BaseConfigItem_Float  Config_Custom2_Amount;
    private BaseConfigItem_Float  Config_Custom2_FillToCenter;
    private BaseConfigItem_Float  Config_Custom2_BaseRotation;
    private BaseConfigItem_Float  Config_Custom2_SpeedRotation;
    private BaseConfigItem_Float  Config_Custom2_MoveWithHeadMovement;
    private BaseConfigItem_Color  Config_Custom2_ColorA;
    private BaseConfigItem_Color  Config_Custom2_ColorB;
    private BaseConfigItem_SceneItem  Config_Custom2_Texture;
    private BaseConfigItem_Bool   Config_Custom2_Material;
    private BaseConfigItem_Bool   Config_Custom2_InBack; // 0 Foreground, 1 Background
    private BaseConfigItem_Float  Config_Custom2_MicMove;

    /// <summary>
    /// Reports the active item's Target, not its faded Value, so the result changes as soon as the
    /// target is set.
    /// </summary>
    public float GetActive()
    {
        return Config_Active.Target;
    }

    /// <summary>
    /// Set in UpdateEntity from whether each custom system's computed rate is above zero. Update
    /// reads them to decide which custom systems get force and turbulence, so it sees the value
    /// from the most recent UpdateEntity call.
    /// </summary>
    private bool customParticlesActive1 = false;
    private bool customParticlesActive2 = false;

    /// <summary>
    /// Resets the target of every item in Config, including colors, textures and flags. Values
    /// catch up once UpdateEntity calls FadeAllValuesToTarget.
    /// </summary>
    public void ResetTargetToDefault()
    {
        foreach(BaseConfigItem a in Config.ConfigItems)
        {
            a.ResetTargetToDefault();
        }
    }

    /// <summary>
    /// Runs every frame alongside UpdateEntity, but only writes forces and turbulence; rates,
    /// colors and sizes come from UpdateEntity.
    /// </summary>
    private void Update()
    {
        // The smoother advances every frame even when nothing is active, so its Value is already
        // tracking the mic volume when a custom system turns on.
        smootherVolume.Target = EffectControllerMonoBehaviour.MicVolumeSmooth;
        smootherVolume.Update();

        if (isOn || customParticlesActive1 || customParticlesActive2)
        {
            // Both axes are clamped, so a reading of 120 is stored as 70 and -95 as -70.
            headAcceleration.x = MathExtensions.ClampBetween(ModelAnimator.GetLastXEffectInputAcceleration(false), -70, 70);
            headAcceleration.y = MathExtensions.ClampBetween(ModelAnimator.GetLastYEffectInputAcceleration(false), -70, 70);
        }

        if (customParticlesActive1)
        {
            // The custom force is acceleration × factor with no halving; with the default -0.5 and
            // x = 40 the force x is -20.
            float mwhm = Config_Custom1_MoveWithHeadMovement.Value;
            CustomSystem1.SetForceVector(headAcceleration * mwhm);
            CustomSystem1.SetTurbulence(smootherVolume.Value * Config_Custom1_MicMove.Value);
        }

        if(customParticlesActive2)
        {
            float mwhm = Config_Custom2_MoveWithHeadMovement.Value;
            CustomSystem2.SetForceVector(headAcceleration * mwhm);
            CustomSystem2.SetTurbulence(smootherVolume.Value * Config_Custom2_MicMove.Value);
        }

        if(isOn)
        {
            // Twinkle, Glow and Heart get +0.5 × factor, while Firefly and Lensflare get -0.5 ×
            // factor, so the two groups drift in opposite directions for the same head motion.
            float mwhm = Config_Base_MoveWithHeadMovement.Value;

            TwinkleSystem?.SetForceVector(headAcceleration * mwhm * 0.5f);
            FireflySystem?.SetForceVector(headAcceleration * mwhm * -0.5f);
            GlowSystem?.SetForceVector(headAcceleration * mwhm * 0.5f);
            LensflareSystem?.SetForceVector(headAcceleration * mwhm * -0.5f);
            HeartSystem?.SetForceVector(headAcceleration * mwhm * 0.5f);
        }
    }

    public void UpdateEntity()
    {
        // Items are faded first so every Value read below reflects this step.
        Config.FadeAllValuesToTarget();

        float ppstrength = EffectControllerMonoBehaviour.postProcessingController.GetTargetStrength(); // <-- kinda hacky, since we just use the target value here! but due to order of script executions, this will be updated by the time this script is updated.
        // fppstrength is the current post-processing strength times the faded active Value, and it
        // scales every rate and alpha below. For example, a current strength of 0.8 and an active
        // value of 0.5 give 0.4, so sparkles at amount 1 emit at 0.4 × 70 = 28.
        float fppstrength = PostProcessingEffects.GetCurrentStrength() * Config_Active.Value;
        // isOn uses targets only, so it turns false as soon as either target reaches zero, even
        // while fppstrength is still fading.
        isOn = ppstrength > 0 && Config_Active.Target > 0;
        // The scaler stays enabled while the confetti effect is on, even when this effect is off.
        ParticleScaler.enabled = (Effect_ParticleConfetti.isOn || isOn);

        TwinkleSystem.SetRateOverTime(fppstrength * 70 * Config_Sparkle_Amount.Value);
        TwinkleSystem.SetColorRange(
            Config_Sparkle_ColorA.Value, Config_Sparkle_ColorB.Value);
        // The default size 0.4 gives 9.3 × 0.4 + 3 = 6.72 to 13.3 × 0.4 + 3 = 8.32; size 0 still
        // leaves 3..3.
        TwinkleSystem.SetSizeRange(9.3f * Config_Sparkle_Size.Value + 3, 13.3f * Config_Sparkle_Size.Value + 3);
        // Rate and material alpha both scale with fppstrength, so both reach zero together.
        TwinkleSystem.SetInitialMaterialAlphaMultiplier(fppstrength);

        FireflySystem.SetRateOverTime(fppstrength * 60 * Config_Firefly_Amount.Value);
        FireflySystem.SetColorRange(
            Config_Firefly_ColorA.Value, Config_Firefly_ColorB.Value);
        // The default size 0.2 gives 3 × 0.2 + 1 = 1.6 to 6 × 0.2 + 3 = 4.2.
        FireflySystem.SetSizeRange(3 * Config_Firefly_Size.Value + 1, 6 * Config_Firefly_Size.Value + 3);
        FireflySystem.SetInitialMaterialAlphaMultiplier(fppstrength);
        

        GlowSystem.SetRateOverTime(fppstrength * 40 * Config_Cloud_Amount.Value);
        GlowSystem.SetColorRange(
            Config_Cloud_ColorA.Value, Config_Cloud_ColorB.Value);
        // The default size 0.5 gives 120..170.
        GlowSystem.SetSizeRange(110 + Config_Cloud_Size.Value * 20, 160 + Config_Cloud_Size.Value * 20);
        GlowSystem.SetInitialMaterialAlphaMultiplier(fppstrength);
        
        LensflareSystem.SetRateOverTime(fppstrength * 43 * Config_Sphere_Amount.Value);
        LensflareSystem.SetColorRange(
            Config_Sphere_ColorA.Value, Config_Sphere_ColorB.Value);
        // The default size 0.8 gives 14 × 0.8 + 11 = 22.2 to 37 × 0.8 + 19 = 48.6.
        LensflareSystem.SetSizeRange(14 * Config_Sphere_Size.Value + 11, 37 * Config_Sphere_Size.Value + 19);
        LensflareSystem.SetInitialMaterialAlphaMultiplier(fppstrength);

        HeartSystem.SetRateOverTime(fppstrength * 50 * Config_Hearts_Amount.Value);
        HeartSystem.SetColorRange(
            Config_Hearts_ColorA.Value, Config_Hearts_ColorB.Value);
        // Size maps linearly and is clamped: the default 0.5 gives 15.5 for the minimum (range
        // 1..30) and 30 for the maximum (range 10..50).
        HeartSystem.SetSizeRange(
            MathExtensions.MapAndClamp(Config_Hearts_Size.Value, 0, 1, 1, 30),
            MathExtensions.MapAndClamp(Config_Hearts_Size.Value, 0, 1, 10, 50));
        // The amount is first clamped to 0.7..1, then mapped to a fill of 0.56..0.67. The default
        // 0.3 clamps up to 0.7 and gives 0.56, 0.85 gives 0.615, and 1 gives 0.67.
        HeartSystem.SetCircleFill(MathExtensions.MapAndClamp(MathExtensions.ClampBetween(Config_Hearts_Amount.Value, 0.7f, 1), 0.7f, 1, 0.56f, 0.67f), true);
        HeartSystem.SetInitialMaterialAlphaMultiplier(fppstrength);

        bool mat1 = Config_Custom1_Material.Value;
        // The rate is amount × 60 while isOn and 0 otherwise, so the default 0.5 gives 30. It
        // follows isOn rather than fppstrength, so only the colors' alpha tracks the fading
        // strength.
        float amount_custom1 = Config_Custom1_Amount.Value * 60 * (isOn? 1 : 0);
        // A zero amount, or isOn being false, stops Update from applying force and turbulence to
        // this system.
        customParticlesActive1 = amount_custom1 > 0;

        CustomSystem1.SetRateOverTime(amount_custom1);
        // Custom colors get fppstrength through MultiplyAlpha rather than through
        // SetInitialMaterialAlphaMultiplier as the built-in systems do.
        CustomSystem1.SetColorRange(Config_Custom1_ColorA.Value.MultiplyAlpha(fppstrength), Config_Custom1_ColorB.Value.MultiplyAlpha(fppstrength));
        // The default size 0.5 gives 13.3 × 0.5 + 3 = 9.65 to 17.3 × 0.5 + 3 = 11.65.
        CustomSystem1.SetSizeRange(13.3f * Config_Custom1_Size.Value + 3, 17.3f * Config_Custom1_Size.Value + 3);
        CustomSystem1.SetCircleFill(Config_Custom1_FillToCenter.Value, false);
        CustomSystem1.SetBaseRotationMinMax(-Config_Custom1_BaseRotation.Value, Config_Custom1_BaseRotation.Value);
        CustomSystem1.SetRotationSpeed(-Config_Custom1_SpeedRotation.Value, Config_Custom1_SpeedRotation.Value);
        CustomSystem1.SetMaterialType(mat1 ? VTSParticleSystem.PMaterialType.ADDITIVE : VTSParticleSystem.PMaterialType.TRANSPARENT);
        // While off, an empty string is passed, matching the texture default; the configured name
        // is passed again once isOn returns.
        CustomSystem1.SetCustomTextureFromFileInItemsFolderIfChanged((isOn) ? Config_Custom1_Texture.Value : string.Empty);
        CustomSystem1.SetSortingLayer(Config_Custom1_InBack.Value ? EffectControllerMonoBehaviour.LAYER_BACK_ID : EffectControllerMonoBehaviour.LAYER_FRONT_ID);

        // Same derivation as custom 1, using the custom 2 items.
        bool mat2 = Config_Custom2_Material.Value;
        float amount_custom2 = Config_Custom2_Amount.Value * 60 * (isOn ? 1 : 0);
        customParticlesActive2 = amount_custom2 > 0;

        CustomSystem2.SetRateOverTime(amount_custom2);
        CustomSystem2.SetColorRange(Config_Custom2_ColorA.Value.MultiplyAlpha(fppstrength), Config_Custom2_ColorB.Value.MultiplyAlpha(fppstrength));
        CustomSystem2.SetSizeRange(13.3f * Config_Custom2_Size.Value + 3,17.3f * Config_Custom2_Size.Value + 3);
        CustomSystem2.SetCircleFill(Config_Custom2_FillToCenter.Value, false);
        CustomSystem2.SetBaseRotationMinMax(-Config_Custom2_BaseRotation.Value, Config_Custom2_BaseRotation.Value);
        CustomSystem2.SetRotationSpeed(-Config_Custom2_SpeedRotation.Value, Config_Custom2_SpeedRotation.Value);
        CustomSystem2.SetMaterialType(mat2 ? VTSParticleSystem.PMaterialType.ADDITIVE : VTSParticleSystem.PMaterialType.TRANSPARENT);
        CustomSystem2.SetCustomTextureFromFileInItemsFolderIfChanged((isOn) ? Config_Custom2_Texture.Value : string.Empty);
        CustomSystem2.SetSortingLayer(Config_Custom2_InBack.Value ? EffectControllerMonoBehaviour.LAYER_BACK_ID : EffectControllerMonoBehaviour.LAYER_FRONT_ID);
    }

    /// <summary>
    /// Builds a config line label: the particle group in brackets with non-bold emphasis, then a
    /// space and the setting name passed through StringHelper.SizePercent with 113. A null
    /// settingName returns an empty string, which drops the group label as well.
    /// </summary>
    private string emph(string particleName, string settingName)
    {
        particleName = StringHelper.EmphasisNonBold("[" + particleName + "]");
        if(settingName != null)
        {
            return particleName + " " + StringHelper.SizePercent(settingName, 113);
        }
        else
        {
            return string.Empty;
        }
    }
}
