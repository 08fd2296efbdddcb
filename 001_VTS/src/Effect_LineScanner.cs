using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class Effect_LineScanner : EffectControllerMonoBehaviour, IConfigurableEntity
{
    //--Effect settings
    //Priority handled in parent class.
    BaseConfigItem_Float Config_Active;

    BaseConfigItem_Int Config_Direction;

    BaseConfigItem_Int Config_ScanStepCountTotal;
    BaseConfigItem_Int Config_ScanStepSize;
    BaseConfigItem_Color Config_ScanLineColor;

    BaseConfigItem_Float Config_ScanLineSize;
    BaseConfigItem_Float Config_WaitBetweenScansSecs;

    //--References
    public LineScanner LineScannerController;
    public Color DefaultColor_LineColor;

    //--Datastructure control
    public ConfigItemList InitAndGetConfig()
    {
        // Configures the line scanner. Direction, step and color are ints and colors, not faded
        // floats.
        Config = (new ConfigItemList(true, this, "line_scanner")
            .SetListEntryLine(L.GetString("eff_line_scanner_a"))
            .SetExplanationLine(L.GetString("eff_line_scanner_a")));

        //-Items
        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        //--Grid scan settings
        Config_Direction = Config.AddItem(BaseConfigItem_Int.Create("direction")
            .SetMin(1).SetMax(4).SetDefault(1)
            .SetHelpLine(L.GetString("eff_line_scanner_dir_help"))
            .SetFirstLine(L.GetString("direction_m_general")));
        // The total step count ranges from 16 to 2048, and the step size from 1 to 16.
        Config_ScanStepCountTotal = Config.AddItem(BaseConfigItem_Int.Create("scan_step_total")
            .SetMin(16).SetMax(2048).SetDefault(1024).SetFirstLine(L.GetString("eff_line_scanner_scan_step_total")));
        Config_ScanStepSize = Config.AddItem(BaseConfigItem_Int.Create("scan_step_size")
            .SetMin(1).SetMax(16).SetDefault(4).SetFirstLine(L.GetString("eff_line_scanner_scan_step_size")));
        // The default color comes from the serialized DefaultColor_LineColor field, so it must be
        // set before InitAndGetConfig runs.
        Config_ScanLineColor = Config.AddItem(BaseConfigItem_Color.Create("scan_line_color")
            .SetDefault(DefaultColor_LineColor).SetHasAlpha(true).SetFirstLine(L.GetString("eff_line_scanner_scan_line_color")));

        Config_ScanLineSize = Config.AddItem(BaseConfigItem_Float.Create("scan_line_size")
            .SetMin(0f).SetMax(1f).SetDefault(0.15f)
            .SetFirstLine(L.GetString("eff_line_scanner_scan_line_size")));

        Config_WaitBetweenScansSecs = Config.AddItem(BaseConfigItem_Float.Create("scan_line_wait_between_scans_secs")
            .SetMin(0f).SetMax(30f).SetDefault(3f)
            .SetFirstLine(L.GetString("eff_line_scanner_wait_secs")).SetSecondLine(L.GetString("reset_after_secs_m")));

        return Config;
    }

    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault() { foreach (var configItem in Config.ConfigItems) configItem.ResetTargetToDefault(); }

    //--Behavior
    public void UpdateEntity()
    {
        //--Update and read config values.
        Config.FadeAllValuesToTarget();

        float perbuffStrength = PostProcessingEffects.GetCurrentStrength();
        // Clamp01 guards the faded value before it is scaled by the buff strength.
        float effectStrength = MathExtensions.Clamp01(Config_Active.Value) * perbuffStrength;

        //-Read values, prepare.
        int dir = Config_Direction.Value;
        int stepCountTotal = Config_ScanStepCountTotal.Value;
        int stepSize = Config_ScanStepSize.Value;

        Color colorLine = Config_ScanLineColor.Value;
        float sizeLine = Config_ScanLineSize.Value;
        // 0.1 s is always added, so a wait setting of 0 still gives 0.1 s between scans.
        float wait = Config_WaitBetweenScansSecs.Value + 0.1f;

        //--State handling for this effect.
        //-Efffect 1 - Grid shader control
        //-Turn on if not already on (shader efffect is not paying attention to strength or weight in the core shader, instead we're handling it here)
        LineScannerController.SetOn(effectStrength);
        
        //-Initialize shader (Used in more ways than one (initialize current dir and wait state of effect as well), needed if Cameraview/grid is initialized while effect is running.
        LineScannerController.SetEffectValues(dir, stepCountTotal, stepSize, colorLine, sizeLine, wait);
    }
}
