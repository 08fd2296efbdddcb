/*
 * Controls bloom and anamorphic streak flares on a shared Beautify instance, plus darkening
 * overlays for the model and the background. InitAndGetConfig stores the Beautify reference and
 * builds the items; it adds the quality item only while setQuality is true. UpdateEntity fades the
 * items and derives weight from this effect's strength and the global strength. It publishes
 * darkening values through static fields read by GetDarkenValue_Model and
 * GetDarkenValue_Background, toggles the background overlay image and writes every bloom and flare
 * field. Update re-applies the two intensities each frame while the mic boost is active, and a
 * screenshot override temporarily rescales the ultra resolutions until cleared.
 */
using BeautifyEffect;
using UnityEngine;
using UnityEngine.UI;

public class Effect_Bloom : EffectControllerMonoBehaviour, IConfigurableEntity
{
    private float weight = 0f;
    /// <summary>
    /// The smoothed mic volume is multiplied by this inside the intensity formula. A boosted volume
    /// v raises intensity by a factor of 1 + 4.11v.
    /// </summary>
    private const float MIC_STRENGTH_MAX_MULTIPLIER = 4.11f;

    // Effect Objects
    public ScreenColorOverlay ScreenColor;

    // Default Settings
    public Color DefaultColorTintMainBloom;
    public Color DefaultColorTintStreak;

    // Settings

    public RawImage BackgroundOverlayImage;

    // Static Refs
    private static Beautify beautify;

    // Configs
    private BaseConfigItem_Float Config_Active;
    private BaseConfigItem_Float Config_ModelColorOverlay = null;
    private BaseConfigItem_Float Config_BackgroundColorOverlay = null;
    private BaseConfigItem_Float Config_BloomThreshold_Main;
    private BaseConfigItem_Float Config_BloomIntensity_Main;
    private BaseConfigItem_Color Config_BloomTint_Main;
    private BaseConfigItem_Float Config_BloomThreshold_Streak;
    private BaseConfigItem_Float Config_BloomIntensity_Streak;
    private BaseConfigItem_Color Config_BloomTint_Streak;
    private BaseConfigItem_Bool Config_BloomVertical_Streak;
    private BaseConfigItem_Float Config_MicIncreasesBloom = null;
    private BaseConfigItem_Int Config_BloomQuality;

    /// <summary>
    /// SetScreenshotOverride captures these resolutions, and ClearScreenshotOverride restores them.
    /// </summary>
    private static int savedBloomUltraResolution;
    private static int savedAnamorphicFlaresUltraResolution;

    public ConfigItemList InitAndGetConfig()
    {
        // The field is static and set here, so the screenshot methods return early until this has
        // run.
        beautify = effects.Beautify;

        // Configs
        Config = new ConfigItemList(true, this, "bloom")
            .SetListEntryLine(L.GetString("eff_bloom_a"))
            .SetExplanationLine(L.GetString("eff_bloom_a"));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        Config_ModelColorOverlay = Config.AddItem(BaseConfigItem_Float.Create("model_color_darken")
            .SetMin(0f).SetMax(1f).SetDefault(0.5f)
            .SetFirstLine(L.GetString("eff_bloom_model_color_darken")));

        Config_BackgroundColorOverlay = Config.AddItem(BaseConfigItem_Float.Create("background_color_darken")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_bloom_background_color_darken")));

        Config_BloomThreshold_Main = Config.AddItem(BaseConfigItem_Float.Create("main_threshold")
            .SetMin(0f).SetMax(1f).SetDefault(0.4f)
            .SetFirstLine(L.GetString("eff_bloom_main_threshold")));

        Config_BloomIntensity_Main = Config.AddItem(BaseConfigItem_Float.Create("main_intensity")
            .SetMin(0f).SetMax(1f).SetDefault(0.3f)
            .SetFirstLine(L.GetString("eff_bloom_main_intensity")));

        Config_BloomTint_Main = Config.AddItem(BaseConfigItem_Color.Create("main_color_tint")
            .SetDefault(DefaultColorTintMainBloom).SetHasAlpha(false).SetFirstLine(L.GetString("eff_bloom_main_color_tint")));

        Config_BloomThreshold_Streak = Config.AddItem(BaseConfigItem_Float.Create("streak_threshold")
            .SetMin(0f).SetMax(1f).SetDefault(0.4f)
            .SetFirstLine(L.GetString("eff_bloom_streak_threshold")));

        Config_BloomIntensity_Streak = Config.AddItem(BaseConfigItem_Float.Create("streak_intensity")
            .SetMin(0f).SetMax(1f).SetDefault(0.3f)
            .SetFirstLine(L.GetString("eff_bloom_streak_intensity")));

        Config_BloomTint_Streak = Config.AddItem(BaseConfigItem_Color.Create("streak_color_tint")
            .SetDefault(DefaultColorTintStreak).SetHasAlpha(false).SetFirstLine(L.GetString("eff_bloom_streak_color_tint")));

        Config_BloomVertical_Streak = Config.AddItem(BaseConfigItem_Bool.Create("streak_vertical")
            .SetDefault(false)
            .SetFirstLine(L.GetString("eff_bloom_streak_vertical")));
        Config_MicIncreasesBloom = Config.AddItem(BaseConfigItem_Float.Create("mic_increases_bloom")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_mic_m"))
            .SetSecondLine(L.GetString("eff_mic_strength_boost"))
            .SetHelpLine(L.GetString("eff_mic_g_explanation")));

        // When setQuality is false, Config_BloomQuality stays null. UpdateEntity checks the same
        // flag before reading it, so both checks must stay in step.
        if (setQuality)
        {
            Config_BloomQuality = Config.AddItem(BaseConfigItem_Int.Create("quality")
                .SetMin(0).SetMax(10).SetDefault(7)
                .SetFirstLine(L.GetString("quality_mt_general"))
                .SetSecondLine(L.GetString("quality_mt_general_bloom"))
                .SetHelpLine(L.GetString("quality_mt_general_bloom_ex")));
        }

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

    private static float darkenModel = 0;
    private static float darkenBackground = 0;

    [SerializeField]
    private float ultraMultiplier = 1f;

    private static bool setQuality = true;

    static float currentVolume = 0f;
    static float micIncreaseBloom = 0f;

    FadeFloat infiniteStreakValue = new FadeFloat(0.4f, 0f);

    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        float OurStrength = PostProcessingEffects.GetCurrentStrength();
        weight = Config_Active.Value * OurStrength;

        // Darkening mixes a square-root term with a linear term, so it rises faster at low weight.
        // At weight 0.25 the factor is 0.5 × 0.3 + 0.25 × 0.7 = 0.325 of the setting, against 0.25
        // for a purely linear rise. Weight 1 gives the full setting, and weight 0 gives none.
        darkenModel = Config_ModelColorOverlay.Value * (Mathf.Sqrt(weight) * 0.3f) + Config_ModelColorOverlay.Value * weight * 0.7f;
        darkenBackground = Config_BackgroundColorOverlay.Value * (Mathf.Sqrt(weight) * 0.3f) + Config_BackgroundColorOverlay.Value * weight * 0.7f;

        // This includes the global strength, so a mic boost of 1 under global strength 0.5 counts
        // as 0.5. The volume is zero whenever either the weight or the boost is zero.
        micIncreaseBloom = Config_MicIncreasesBloom.Value * OurStrength;
        currentVolume =
            (weight > 0 && micIncreaseBloom > 0) ?
                EffectControllerMonoBehaviour.MicVolumeSmooth * micIncreaseBloom :
                0f;

        // Below 0.0001 the overlay image is disabled rather than drawn fully transparent. When it
        // is enabled, only its alpha changes and the rest of its color is kept.
        if (darkenBackground >= 0.0001f)
        {
            BackgroundOverlayImage.enabled = true;
            Color image_color = BackgroundOverlayImage.color;
            image_color.a = darkenBackground;
            BackgroundOverlayImage.color = image_color;
        }
        else
        {
            BackgroundOverlayImage.enabled = false;
        }

        ultraMultiplier = 1f;
        if (setQuality)
        {
            // Quality 0 turns the ultra modes off but still yields resolution 1. Values 1 to 9
            // pass through, and 10 is held at 9. The multiplier maps resolution 1..9 onto 0.7..1.5
            // and scales both intensities.
            bool IsUltra = Config_BloomQuality.Value > 0;
            int ResValue = MathExtensions.ClampBetween(Config_BloomQuality.Value, 1, 9);
            if (beautify.bloomUltra != IsUltra)
            {
                beautify.bloomUltra = IsUltra;
            }
            if (beautify.anamorphicFlaresUltra != IsUltra)
            {
                beautify.anamorphicFlaresUltra = IsUltra;
            }
            beautify.bloomUltraResolution = ResValue;
            beautify.anamorphicFlaresUltraResolution = ResValue;
            ultraMultiplier = MathExtensions.MapAndClamp(ResValue, 1, 9, 0.7f, 1.5f);
        }

        // Bloom and flares are switched on only when both the weight and their own intensity are
        // above zero.
        bool set_bloom = (weight > 0) && Config_BloomIntensity_Main.Value > 0f;
        bool set_flares = (weight > 0) && Config_BloomIntensity_Streak.Value > 0f;

        beautify.bloom = set_bloom;
        beautify.anamorphicFlares = set_flares;

        // This lerps from 1 toward the configured threshold. Weight 0 leaves 1, and a threshold of
        // 0.4 at weight 0.5 gives 0.7.
        beautify.bloomThreshold = Mathf.Lerp(1f, Config_BloomThreshold_Main.Value, weight);
        // Example: intensity 0.3 at weight 1, with no mic boost and multiplier 1, gives 3.0. With
        // a boosted volume of 0.5, the factor 1 + 0.5 × 4.11 = 3.055 makes it 9.165.
        beautify.bloomIntensity = Config_BloomIntensity_Main.Value * weight * 10f * (1f + currentVolume * MIC_STRENGTH_MAX_MULTIPLIER) * ultraMultiplier;
        beautify.bloomTint = Config_BloomTint_Main.Value;

        beautify.anamorphicFlaresThreshold = Mathf.Lerp(1f, Config_BloomThreshold_Streak.Value, weight);

        beautify.anamorphicFlaresIntensity = Config_BloomIntensity_Streak.Value * weight * 10f * (1f + currentVolume * MIC_STRENGTH_MAX_MULTIPLIER) * ultraMultiplier;
        // The antiflicker cap is just intensity times weight, without the ×10, mic or quality
        // factors.
        beautify.anamorphicFlaresAntiflickerMaxOutput = Config_BloomIntensity_Streak.Value * weight;
        beautify.anamorphicFlaresTint = Config_BloomTint_Streak.Value;
        beautify.anamorphicFlaresVertical = Config_BloomVertical_Streak.Value;

        effects.UsingEffect_Beautify(weight, GetType());
    }

    /// <summary>
    /// Returns 0 off desktop. Otherwise it returns the value from the most recent UpdateEntity of
    /// any instance, since the field is static.
    /// </summary>
    public static float GetDarkenValue_Model()
    {
        if (!PlatformHelper.IsDesktop)
        {
            return 0f;
        }
        return darkenModel;
    }
    public static float GetDarkenValue_Background()
    {
        if (!PlatformHelper.IsDesktop)
        {
            return 0f;
        }
        return darkenBackground;
    }
    /// <summary>
    /// Runs each frame only while weight and the boost are positive, and rewrites just the two
    /// intensities with the latest smoothed volume. Here the boost comes from the item alone,
    /// without the global strength factor that UpdateEntity applies.
    /// </summary>
    private void Update()
    {
        if (weight > 0 && micIncreaseBloom > 0.0001f)
        {
            micIncreaseBloom = Config_MicIncreasesBloom.Value;
            currentVolume =
                (weight > 0 && micIncreaseBloom > 0) ?
                    EffectControllerMonoBehaviour.MicVolumeSmooth * micIncreaseBloom : 0f;
            beautify.bloomIntensity = Config_BloomIntensity_Main.Value * weight * 10f * (1f + currentVolume * MIC_STRENGTH_MAX_MULTIPLIER) * ultraMultiplier;
            beautify.anamorphicFlaresIntensity = Config_BloomIntensity_Streak.Value * weight * 10f * (1f + currentVolume * MIC_STRENGTH_MAX_MULTIPLIER) * ultraMultiplier;
        }
    }
    /// <summary>
    /// Scales the saved resolutions by screen width over screenshot width, then rounds and clamps
    /// them to 1..9. A 1920-wide screen with a 3840 screenshot gives 0.5, turning 7 into 3.5, which
    /// Mathf.RoundToInt makes 4. A 960 screenshot gives 14, clamped to 9. Each call saves whatever
    /// resolutions are current, so pair it with ClearScreenshotOverride. UpdateEntity also rewrites
    /// these fields whenever setQuality is true.
    /// </summary>
    public static void SetScreenshotOverride(int screenshotWidth)
    {
        if (beautify == null)
        {
            return;
        }

        savedBloomUltraResolution = beautify.bloomUltraResolution;
        savedAnamorphicFlaresUltraResolution = beautify.anamorphicFlaresUltraResolution;

        float widthMultiplier = (float)Screen.width / (float)screenshotWidth;
        int res_ap = Mathf.Clamp(Mathf.RoundToInt(savedBloomUltraResolution * widthMultiplier), 1, 9);
        int res_a = Mathf.Clamp(Mathf.RoundToInt(savedAnamorphicFlaresUltraResolution * widthMultiplier), 1, 9);

        beautify.bloomUltraResolution = res_ap;
        beautify.anamorphicFlaresUltraResolution = res_a;
    }
    /// <summary>
    /// Restores the values saved by the last SetScreenshotOverride.
    /// </summary>
    public static void ClearScreenshotOverride()
    {
        if (beautify == null)
        {
            return;
        }

        beautify.bloomUltraResolution = savedBloomUltraResolution;
        beautify.anamorphicFlaresUltraResolution = savedAnamorphicFlaresUltraResolution;
    }
}
