using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Effect_LowFPS : EffectControllerMonoBehaviour, IConfigurableEntity
{
    //--Effect settings
    //Priority handled in parent class.
    BaseConfigItem_Float Config_Active;

    BaseConfigItem_Int Config_FPS_Limit;
    BaseConfigItem_Float Config_FPS_Randomize;
    BaseConfigItem_Float Config_Screen_Tearing;

    /// <summary>
    /// The combined weight, stored so the coroutine reads the latest value on each iteration.
    /// </summary>
    private float weight;
    /// <summary>
    /// Used to detect on/off edges between frames.
    /// </summary>
    private bool lastOn;

    /// <summary>
    /// Incremented to end running loops. Each loop exits once its captured ID no longer matches.
    /// </summary>
    private int activeLoopID;

    //--References
    public LowFPSEffect LowFPS; //LowFPSEffect controls the core behavior of this script.

    //--Datastructure control
    public ConfigItemList InitAndGetConfig()
    {
        Config = (new ConfigItemList(true, this, "lowfps")
            .SetListEntryLine(L.GetString("eff_lowfps_a"))
            .SetExplanationLine(L.GetString("eff_lowfps_a")));

        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("f_strength_general"))
            .SetIsActiveStateConfig(true));

        Config_FPS_Limit = Config.AddItem(BaseConfigItem_Int.Create("fps_limit")
            .SetMin(1).SetMax(60).SetDefault(15)
            .SetFirstLine(L.GetString("eff_lowfps_limit")));

        Config_FPS_Randomize = Config.AddItem(BaseConfigItem_Float.Create("fps_random")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_lowfps_randomize")));

        Config_Screen_Tearing = Config.AddItem(BaseConfigItem_Float.Create("screen_tearing")
            .SetMin(0f).SetMax(1f).SetDefault(0f)
            .SetFirstLine(L.GetString("eff_lowfps_screen_tearing")));

        return Config;
    }

    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault() { foreach (var configItem in Config.ConfigItems) configItem.ResetTargetToDefault(); }

    //--Behavior
    public void UpdateEntity()
    {
        //--Update and read config values.
        Config.FadeAllValuesToTarget();

        //--Handle.
        float perbuffStrength = PostProcessingEffects.GetCurrentStrength();
        // On/off is decided by the faded weight, so the loop keeps running until a fade-out
        // reaches zero.
        weight = Config_Active.Value * perbuffStrength;
        bool currentOn = weight > 0;
        bool turningOnOrOff = lastOn != currentOn;
        lastOn = currentOn;

        //-Initialize or reset main effect loop.
        if (turningOnOrOff)
        {
            if (currentOn)
            {
                // Capture one frame right away so the low-FPS view starts with the current image
                // instead of a stale one.
                LowFPS.UpdateNow();
                // The loop captures the current ID. Because turning off bumps the ID, at most one
                // loop matches at any time.
                IEnumerator loopToStart = RandomizeFPSLoop(activeLoopID);
                StartCoroutine(loopToStart);
            }
            else
            {
                // Stops the running loop at its next check without calling StopCoroutine.
                activeLoopID += 1;
            }
        }

        //Pass in values to the effect (Weighted values)
        LowFPS.UpdateValues(weight, Config_Screen_Tearing.Value * weight, Config_FPS_Limit.Value * weight, Config_FPS_Randomize.Value * weight);
    }

    /// <summary>
    /// Frame-capture loop. It computes the wait time from the current settings on every iteration.
    /// </summary>
    private IEnumerator RandomizeFPSLoop(int loopID)
    {
        while (loopID == activeLoopID)
        {
            //Calculating and waiting if the effect is "on". We use weight (in seconds) instead of performing a real capture of a specific FPS,
            //because we're also adding in a randomization factor, allowing any FPS ever up until the full intensity amount with weight:
            //This calculates a new "wait" value each loop, which is used to wait the full time between new frames in this effect.
            //(Randomization is last, so keep in mind those will throw off the weight timing-accuracy)
            float baseCalc = 1f / MathExtensions.ClampBetween((float)Config_FPS_Limit.Value, 1f, 60f);
            // A random offset within ±0.95 times the randomize setting, in seconds.
            float multCalc = 0.95f * RandomHelper.RandomFloatPlusMinusOneInclusive() * Config_FPS_Randomize.Value;
            // For example, 15 FPS at weight 0.5 with no randomizing gives 0.0333 s. The result is
            // clamped to the range 1/60 s to 1.2 s.
            float calc = MathExtensions.ClampBetween((baseCalc * weight) + (multCalc * weight), 0.0166666684f, 1.2f); //min 60 FPS, max 0.83333 FPS
            yield return new WaitForSeconds(calc + 0.00001f); //Because WaitForSecs can return early (0.9999997f instead of just 1) we added 0.00001f to offset the 0.0000003f and just match the calc value

            //Second check is necessary to reliably get out out of the middle of potential loops.
            if (loopID == activeLoopID)
            {
                LowFPS.UpdateNow();
            }
        }
    }
}
