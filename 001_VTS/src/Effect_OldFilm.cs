/*
 * Drives an old-film look through an external controller using strength plus four film settings.
 * Each UpdateEntity call fades the items toward their targets and turns strength into a curved,
 * clamped weight scaled by the per-buff strength. It hands that weight to SetOn and the raw film
 * values to SetValues. InitAndGetConfig must run first, since it assigns the item fields.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

public class Effect_OldFilm : EffectControllerMonoBehaviour, IConfigurableEntity
{
    //--Effect settings
    //Priority handled in parent class.
    BaseConfigItem_Float Config_Active;

    BaseConfigItem_Float Config_FPS;
    BaseConfigItem_Float Config_Contrast;
    BaseConfigItem_Float Config_Burn;
    BaseConfigItem_Float Config_SceneCut;

    //--References
    public RLProOldFilm OldFilmController; //OldFilmController controls the core behavior of this script.

    //--Datastructure control
    public ConfigItemList InitAndGetConfig()
    {
        Config = (new ConfigItemList(true, this, "old_film")
            .SetListEntryLine(L.GetString("eff_old_film_a"))
            .SetExplanationLine(L.GetString("eff_old_film_a")));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        Config_FPS = Config.AddItem(BaseConfigItem_Float.Create("film_fps")
            .SetMin(0f).SetMax(30f).SetDefault(15f)
            .SetFirstLine(L.GetString("eff_lowfps_limit")));

        Config_Contrast = Config.AddItem(BaseConfigItem_Float.Create("film_contrast")
            .SetMin(0f).SetMax(5f).SetDefault(1f)
            .SetFirstLine(L.GetString("f_m_contrast")));

        Config_Burn = Config.AddItem(BaseConfigItem_Float.Create("film_burn")
            .SetMin(0f).SetMax(4f).SetDefault(0.9f)
            .SetFirstLine(L.GetString("eff_old_film_burn")));

        Config_SceneCut = Config.AddItem(BaseConfigItem_Float.Create("film_scene_cut")
            .SetMin(0f).SetMax(2f).SetDefault(0.9f)
            .SetFirstLine(L.GetString("eff_old_film_scene_cut")));

        return Config;
    }

    /// <summary>
    /// This is the strength target, not the faded value.
    /// </summary>
    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault() { foreach (var configItem in Config.ConfigItems) configItem.ResetTargetToDefault(); }

    //--Behavior
    public void UpdateEntity()
    {
        //--Update and read config values.
        Config.FadeAllValuesToTarget();

        //--Handle.
        float perbuffStrength = PostProcessingEffects.GetCurrentStrength();
        // The 1.3 power makes low strengths rise slowly: 0.5 becomes about 0.406, while 1 stays 1.
        // The clamp keeps the value within 0 to 1 before the per-buff multiply.
        float weight = MathExtensions.Clamp01(Mathf.Pow(Config_Active.Value, 1.3f)) * perbuffStrength;

        // The film values are sent without weighting, so only SetOn sees the strength. Fading
        // strength does not scale FPS, contrast, burn or scene cut.
        float filmFPS = Config_FPS.Value;
        float contrast = Config_Contrast.Value;
        float burn = Config_Burn.Value;
        float sceneCut = Config_SceneCut.Value;

        //--State handling for this effect.
        //-Efffect 1 - Raw noise shader settings
        OldFilmController.SetOn(weight);
        // Values are sent every update, so the controller follows the faded values frame by frame.
        OldFilmController.SetValues(filmFPS, contrast, burn, sceneCut);
    }
}
