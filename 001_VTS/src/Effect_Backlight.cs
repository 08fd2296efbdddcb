/*
 * Configures a BacklightEffect from float and color settings for background blur, darkening, a
 * directional backlight, a striped outline and a drop shadow. InitAndGetConfig builds the items,
 * taking color defaults from the public fields, and hooks several backlight items to
 * lightDirChanged, which shows the current light direction on the shared compass when one of them
 * changes. UpdateEntity fades all items and derives SelfStrength from this effect's strength and
 * the global post-processing strength. It then scales the amounts that should vanish at zero
 * strength and passes everything to the BacklightEffect through five setter calls.
 */
using UnityEngine;

public class Effect_Backlight : EffectControllerMonoBehaviour, IConfigurableEntity
{
    // Effect Objects
    public BacklightEffect Backlight;

    // Default Settings
    public Color DefaultColor_BacklightColor;
    /// <summary>
    /// These colors are read once, inside InitAndGetConfig, so they must be assigned before it
    /// runs. Changing them later does not change the items' defaults.
    /// </summary>
    public Color DefaultColor_OutlineMain;
    public Color DefaultColor_OutlineStripes;
    public Color DefaultColor_Shadow;

    // Configs

    private BaseConfigItem_Float Config_Active;
    private BaseConfigItem_Float Config_BlurBG_Main;
    private BaseConfigItem_Float Config_BlurBG_Back;
    private BaseConfigItem_Float Config_Backlight_Model_Darken;
    private BaseConfigItem_Float Config_Backlight_Background_Darken;
    private BaseConfigItem_Float Config_Backlight_Strength_Main;
    private BaseConfigItem_Float Config_Backlight_Strength_Directional;
    private BaseConfigItem_Float Config_Backlight_Brightness_Limit;
    private BaseConfigItem_Float Config_Backlight_Softness;
    private BaseConfigItem_Float Config_Backlight_Direction;
    private BaseConfigItem_Float Config_Backlight_Direction_Both_Sides;
    private BaseConfigItem_Color Config_Backlight_Color;
    private BaseConfigItem_Float Config_Backlight_Color_FromBG;

    private BaseConfigItem_Float Config_Outline_Size;
    private BaseConfigItem_Color Config_Outline_Color_Main;
    private BaseConfigItem_Color Config_Outline_Color_Stripes;
    private BaseConfigItem_Float Config_Outline_Stripe_Count;
    private BaseConfigItem_Float Config_Outline_Stripe_Speed;

    private BaseConfigItem_Float Config_Outline_Stripe_Curve;

    private BaseConfigItem_Float Config_Shadow_Offset_X;
    private BaseConfigItem_Float Config_Shadow_Offset_Y;
    private BaseConfigItem_Color Config_Shadow_Color;

    public ConfigItemList InitAndGetConfig()
    {
        // Configs
        Config = new ConfigItemList(true, this, "backlight")
            .SetListEntryLine(L.GetString("eff_backlight_a"))
            .SetExplanationLine(L.GetString("eff_backlight_b"));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        Config_BlurBG_Main = Config.AddItem(BaseConfigItem_Float.Create("bg_blur_over_model")
            .SetMin(0f).SetMax(1f).SetDefault(0.4f)
            .SetFirstLine(L.GetString("eff_bal_blur_bg"))
            .SetSecondLine(L.GetString("eff_bal_blur_bg_model").EmphasisNonBold())
            .SetHelpLine(L.GetString("eff_bal_blur_bg_ex")));

        Config_BlurBG_Back = Config.AddItem(BaseConfigItem_Float.Create("bg_blur_over_bg")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bal_blur_bg"))
            .SetSecondLine(L.GetString("eff_bal_blur_bg_background").EmphasisNonBold()));

        Config_Backlight_Model_Darken = Config.AddItem(BaseConfigItem_Float.Create("darken_model")
            .SetMin(0f).SetMax(1f).SetDefault(0.4f)
            .SetFirstLine(L.GetString("eff_bloom_model_color_darken")));

        Config_Backlight_Background_Darken = Config.AddItem(BaseConfigItem_Float.Create("darken_bg")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bloom_background_color_darken")));

        Config_Backlight_Strength_Main = Config.AddItem(BaseConfigItem_Float.Create("strength_normal")
            .SetMin(0f).SetMax(1f).SetDefault(1f)
            .SetFirstLine(L.GetString("eff_bal_strength"))
            .SetSecondLine(L.GetString("f_main_general").EmphasisNonBold())
            .SetChangeCallback(lightDirChanged));

        // Main and directional strength, direction, both-sides amount, softness and color tint all
        // register lightDirChanged, so editing any of them shows the compass. The
        // color-from-background and brightness-limit items do not register it.
        Config_Backlight_Strength_Directional = Config.AddItem(BaseConfigItem_Float.Create("strength_directional")
            .SetMin(0f).SetMax(1f).SetDefault(0.7f)
            .SetFirstLine(L.GetString("eff_bal_strength"))
            .SetSecondLine(L.GetString("f_directional_general").EmphasisNonBold())
            .SetChangeCallback(lightDirChanged));

        Config_Backlight_Brightness_Limit = Config.AddItem(BaseConfigItem_Float.Create("brightness_limit")
            .SetMin(0f).SetMax(1f).SetDefault(0.9f)
            .SetFirstLine(L.GetString("eff_bal_light_brightness_limit")));

        // Direction is given in degrees from 0 to 360. UpdateEntity passes its Value to
        // SetBacklight unscaled, while lightDirChanged reads its Target.
        Config_Backlight_Direction = Config.AddItem(BaseConfigItem_Float.Create("backlight_direction")
            .SetMin(0f).SetMax(360f).SetDefault(45f)
            .SetFirstLine(L.GetString("eff_bal_light_dir"))
            .SetChangeCallback(lightDirChanged));

        Config_Backlight_Direction_Both_Sides = Config.AddItem(BaseConfigItem_Float.Create("backlight_both_directions")
            .SetMin(0f).SetMax(1f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_bal_light_dir_both"))
            .SetHelpLine(L.GetString("eff_bal_light_dir_both_ex"))
            .SetChangeCallback(lightDirChanged));

        Config_Backlight_Softness = Config.AddItem(BaseConfigItem_Float.Create("backlight_softness")
            .SetMin(0f).SetMax(1f).SetDefault(0.8f)
            .SetFirstLine(L.GetString("eff_bal_softness"))
            .SetChangeCallback(lightDirChanged));

        Config_Backlight_Color = Config.AddItem(BaseConfigItem_Color.Create("backlight_color_tint")
            .SetDefault(DefaultColor_BacklightColor)
            .SetHasAlpha(false)
                .SetFirstLine(L.GetString("eff_bal_color_tint"))
            .SetChangeCallback(lightDirChanged));

        Config_Backlight_Color_FromBG = Config.AddItem(BaseConfigItem_Float.Create("backlight_color_from_bg")
            .SetMin(0f).SetMax(1f).SetDefault(0.2f)
            .SetFirstLine(L.GetString("eff_bal_color_tint_from_bg"))
            .SetHelpLine(L.GetString("eff_bal_color_tint_from_bg_ex")));

        // Outline size is the only outline setting that UpdateEntity multiplies by SelfStrength.
        // At zero strength the outline gets size 0, while its colors, stripe count, speed and
        // curve stay as configured.
        Config_Outline_Size = Config.AddItem(BaseConfigItem_Float.Create("outline_size")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("eff_bal_outline_size")));
        Config_Outline_Color_Main = Config.AddItem(BaseConfigItem_Color.Create("outline_color_main")
            .SetDefault(DefaultColor_OutlineMain).SetHasAlpha(true)
            .SetFirstLine(L.GetString("eff_bal_outline_color")));

        Config_Outline_Color_Stripes = Config.AddItem(BaseConfigItem_Color.Create("outline_color_stripes")
            .SetDefault(DefaultColor_OutlineStripes).SetHasAlpha(true)
            .SetFirstLine(L.GetString("eff_bal_outline_str_color")));
        Config_Outline_Stripe_Count = Config.AddItem(BaseConfigItem_Float.Create("outline_stripe_count")
            .SetMin(0f).SetMax(1f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_bal_outline_str_count")));
        Config_Outline_Stripe_Speed = Config.AddItem(BaseConfigItem_Float.Create("outline_stripe_speed")
            .SetMin(-1f).SetMax(1f).SetDefault(0.2f)
            .SetFirstLine(L.GetString("eff_bal_outline_str_speed")));

        Config_Outline_Stripe_Curve = Config.AddItem(BaseConfigItem_Float.Create("outline_stripe_curve")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bal_outline_str_curve")));

        Config_Shadow_Color = Config.AddItem(BaseConfigItem_Color.Create("shadow_main_color")
            .SetDefault(DefaultColor_Shadow).SetHasAlpha(true)
            .SetFirstLine(L.GetString("eff_bal_shadow_color")));
        // Offsets range from -10 to 10. UpdateEntity also divides them by 10 to work out how
        // visible the shadow is.
        Config_Shadow_Offset_X = Config.AddItem(BaseConfigItem_Float.Create("shadow_offset_x")
            .SetMin(-10f).SetMax(10f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bal_shadow_offset_x")));
        Config_Shadow_Offset_Y = Config.AddItem(BaseConfigItem_Float.Create("shadow_offset_y")
            .SetMin(-10f).SetMax(10f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bal_shadow_offset_y")));

        return Config;
    }
    public float GetActive()
        => Config_Active.Target;

    public void ResetTargetToDefault()
    {
        foreach (var item in Config.ConfigItems)
        {
            item.ResetTargetToDefault();
        }
    }

    /// <summary>
    /// The localized label is cached on first use by lightDirChanged and shared by all instances.
    /// </summary>
    static string ANGLE_STR = null;
    static float SHOW_DIR_TIME = 2.546677f;

    /// <summary>
    /// Whichever item fires, this always shows the direction from
    /// Config_Backlight_Direction.Target. A change to strength, softness or color therefore also
    /// redraws the compass at the current angle.
    /// </summary>
    private void lightDirChanged(BaseConfigItem configObject)
    {
        if (ANGLE_STR == null)
        {
            ANGLE_STR = L.GetString("angle_general_m");
        }
        // The compass receives the angle shifted by -180, and the label adds 180 back after an int
        // cast that truncates toward zero. Target 45.7 gives angle -134.3, cast to -134, labelled
        // 46°. Target 200.7 gives 20.7, cast to 20, labelled 200°.
        float angle = Config_Backlight_Direction.Target - 180;
        SingletonMonoBehaviour<GenericCompass>.Instance().ShowDirection(SHOW_DIR_TIME, angle, GenericCompassZeroPoint.Top, GenericCompassDirection.CounterClockwise, ANGLE_STR + "\n" + ((int)angle + 180) + "°");
    }

    public void UpdateEntity()
    {
        // All reads below use Value, so the fade must happen first.
        Config.FadeAllValuesToTarget();

        float OurStrength = PostProcessingEffects.GetCurrentStrength();
        // Example: strength 0.5 with global strength 0.8 gives SelfStrength 0.4. The default model
        // blur of 0.4 and model darkening of 0.4 then become 0.16 each.
        float SelfStrength = Config_Active.Value * OurStrength;

        // BG Blur
        float bg_blur = Config_BlurBG_Main.Value * SelfStrength;
        float bg_blur_back = Config_BlurBG_Back.Value * SelfStrength;

        // Backlight
        float backlight_color_from_bg = Config_Backlight_Color_FromBG.Value;
        float backlight_strength = Config_Backlight_Strength_Main.Value * SelfStrength;
        float backlight_dir_strength = Config_Backlight_Strength_Directional.Value * SelfStrength;
        // Softness, direction, color tint and color-from-background stay unscaled. The both-sides
        // amount is scaled like the two strengths.
        float backlight_softness = Config_Backlight_Softness.Value;
        float backlight_dir = Config_Backlight_Direction.Value;
        float backlight_dir_sides = Config_Backlight_Direction_Both_Sides.Value * SelfStrength;
        Color backlight_color = Config_Backlight_Color.Value;

        // Outline
        float outlineSize = Config_Outline_Size.Value * SelfStrength;
        Color outlineColorA = Config_Outline_Color_Main.Value;
        Color outlineColorB = Config_Outline_Color_Stripes.Value;
        float outlineCount = Config_Outline_Stripe_Count.Value;
        float outlineSpeed = Config_Outline_Stripe_Speed.Value;
        float outlineStripeCurve = Config_Outline_Stripe_Curve.Value;

        // Shadow
        float shadowOffsetX = Config_Shadow_Offset_X.Value;
        float shadowOffsetY = Config_Shadow_Offset_Y.Value;

        // The summed offset |x|/10 + |y|/10 is mapped from an input range of 0..0.07 onto 0..1.
        // For example, x 0.3 and y 0.4 give 0.03 + 0.04 = 0.07, the top of that input range, and
        // both offsets at 0 give its bottom.
        float percDist = MathExtensions.MapAndClamp(Mathf.Abs(shadowOffsetX) / 10 + Mathf.Abs(shadowOffsetY) / 10, 0, 0.07f, 0, 1);
        // Shadow alpha is multiplied by both SelfStrength and percDist, so the shadow fades with
        // the effect's strength and with its distance from the model.
        Color shadowColorA = Config_Shadow_Color.Value.MultiplyAlpha(SelfStrength * percDist);

        // Darken 
        float darkenValue_Background = Config_Backlight_Background_Darken.Value * SelfStrength;
        float darkenValue_Model = Config_Backlight_Model_Darken.Value * SelfStrength;
        // The brightness limit is passed as configured, not scaled by strength.
        float backlight_brightness_limit = Config_Backlight_Brightness_Limit.Value;
        // Send setup data
        Backlight.SetStrength(SelfStrength, backlight_strength);
        Backlight.SetBlurBG(bg_blur, bg_blur_back, darkenValue_Model, darkenValue_Background);
        Backlight.SetBacklight(backlight_strength, backlight_dir_strength, backlight_brightness_limit, backlight_softness,
            backlight_dir, backlight_dir_sides, backlight_color, backlight_color_from_bg);
        Backlight.SetOutline(outlineSize, outlineColorA, outlineColorB, outlineCount, outlineSpeed, outlineStripeCurve);
        Backlight.SetShadow(shadowColorA, shadowOffsetX, shadowOffsetY);
    }
}
