/*
 * Runs a datamosh effect whose glitch is repeatedly reset and restarted by a coroutine.
 * UpdateEntity fades the items and computes the weight as master strength times global strength.
 * On every call it pushes the block size, the fade and the mapped noise parameters to the shared
 * Mosh object. On the call where the weight crosses zero, it either starts a new glitch loop or
 * increments activeLoopID and resets the mosh. Each loop keeps the ID it started with and stops
 * acting once that ID is stale, so old loops end without being tracked.
 */
using UnityEngine;
using System.Collections;

public class Effect_Datamosh : EffectControllerMonoBehaviour, IConfigurableEntity
{
    BaseConfigItem_Float Config_Active;
    BaseConfigItem_Int Config_Grain_Size;

    BaseConfigItem_Float Config_ResetAfterSeconds;
    BaseConfigItem_Float Config_Grain_Entropy;
    BaseConfigItem_Float Config_Grain_NoiseContrast;
    BaseConfigItem_Float Config_Grain_VelocityScale;
    BaseConfigItem_Float Config_Grain_Diffusion;

    float weight;
    float globalWeight;

    /// <summary>
    /// Whether the weight was above zero on the previous call; it is used to detect on/off
    /// transitions.
    /// </summary>
    bool lastOn = false;

    /// <summary>
    /// Incremented each time the effect turns off; a running loop compares its captured copy
    /// against this value to decide whether it should still act.
    /// </summary>
    int activeLoopID = 0;
    public ConfigItemList InitAndGetConfig()
    {
        Config = new ConfigItemList(true, this, "datamosh");
        Config.SetListEntryLine(L.GetString("eff_datamosh_a")).SetExplanationLine(L.GetString("eff_datamosh_a"));
        Config_Active = Config.AddItem(BaseConfigItem_Float.Create("strength")
            .SetMin(0f).SetMax(1f).SetDefault(0f).SetFirstLine(L.GetString("f_strength_general")).SetIsActiveStateConfig());
        // Integer block size from 1 to 200, default 16, passed to Mosh.blockSize unchanged.
        Config_Grain_Size = Config.AddItem(BaseConfigItem_Int.Create("size")
           .SetMin(1).SetMax(200).SetDefault(16).SetFirstLine(L.GetString("general_m_size")));

        // Base time in seconds, from 0 to 60, between automatic resets; the loop randomizes the
        // wait around it.
        Config_ResetAfterSeconds = Config.AddItem(BaseConfigItem_Float.Create("reset_after_secs")
            .SetMin(0f).SetMax(60f).SetDefault(3f).SetFirstLine(L.GetString("reset_after_secs_m")));
        Config_Grain_Entropy = Config.AddItem(BaseConfigItem_Float.Create("entropy")
            .SetMin(0f).SetMax(1f).SetDefault(0.5f).SetFirstLine(L.GetString("eff_datamosh_entropy")));
        Config_Grain_NoiseContrast = Config.AddItem(BaseConfigItem_Float.Create("noise_contrast")
           .SetMin(0f).SetMax(1f).SetDefault(0.5f).SetFirstLine(L.GetString("eff_datamosh_noisecontrast")));
        Config_Grain_VelocityScale = Config.AddItem(BaseConfigItem_Float.Create("velocity_scale")
           .SetMin(0f).SetMax(1f).SetDefault(0.5f).SetFirstLine(L.GetString("eff_datamosh_velocityscale")));
        Config_Grain_Diffusion = Config.AddItem(BaseConfigItem_Float.Create("diffusion")
           .SetMin(0f).SetMax(1f).SetDefault(0.5f).SetFirstLine(L.GetString("eff_datamosh_diffusion")));
        return Config;
    }

    public float GetActive() { return Config_Active.Target; }
    public void ResetTargetToDefault()
    {
        foreach(BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault(); 
        }
    }
    public void UpdateEntity()
    {
        Config.FadeAllValuesToTarget();

        globalWeight = PostProcessingEffects.GetCurrentStrength();
        weight = Config_Active.Value * globalWeight;

        bool currentOn = weight > 0f;
        bool stateChanged = !(lastOn == currentOn);
        lastOn = currentOn;
        if (stateChanged)
        {
            if (currentOn)
            {
                // The loop captures the current ID, so it runs until the next turn-off increments
                // it.
                var loop = UpdateGlitchLoop(activeLoopID);
                StartCoroutine(loop);
            }
            else
            {
                // Incrementing before the reset makes every running loop see a stale ID and skip
                // its pending glitch calls.
                activeLoopID++;
                glitchEnd();
            }
        }

        effects.UsingEffect_DataMosh(weight, GetType());
        effects.Mosh.blockSize = Config_Grain_Size.Value;
        effects.Mosh.fade = weight;
        effects.Mosh.entropy = Config_Grain_Entropy.Value;
        // The 0-1 sliders are mapped onto wider ranges; for example, a noise contrast of 0.5 maps
        // onto the range 0.5 to 4 as 0.5 + 0.5 * 3.5 = 2.25.
        effects.Mosh.noiseContrast = MathExtensions.MapAndClamp(Config_Grain_NoiseContrast.Value, 0f, 1f, 0.5f, 4f);
        effects.Mosh.velocityScale = MathExtensions.MapAndClamp(Config_Grain_VelocityScale.Value, 0f, 1f, 0.01f, 2);
        effects.Mosh.diffusion = MathExtensions.MapAndClamp(Config_Grain_Diffusion.Value, 0f, 1f, 0, 2);
    }

    void glitchStart()
    {
        effects.Mosh.Glitch();
    }
    void glitchEnd()
    {
        effects.Mosh.Reset();
    }

    IEnumerator UpdateGlitchLoop(int loopID)
    {
        // Reset, then glitch, one frame apart, so a fresh glitch starts from a reset state; each
        // step checks the ID in case the effect was turned off in between.
        yield return new WaitForEndOfFrame();
        if (loopID == activeLoopID) { glitchEnd(); }
        yield return new WaitForEndOfFrame();
        if (loopID == activeLoopID) { glitchStart(); }
        yield return new WaitForEndOfFrame();
        while (loopID == activeLoopID)
        {
            // Drawn once per cycle, in the range -1 to 1 inclusive.
            float rand = RandomHelper.RandomFloatPlusMinusOneInclusive();
            float timeIncrement = 0.09f;
            float secsCounter = 0f;
            while (loopID == activeLoopID)
            {
                // Polls about every 0.09 seconds instead of waiting out the whole interval, so a
                // turn-off is noticed quickly.
                yield return new WaitForSeconds(timeIncrement);
                float secondsToIdle = Config_ResetAfterSeconds.Value;
                // With the default of 3 seconds, the wait is 1.57 + rand * 1.5, so between 0.07
                // and 3.07 seconds; reading the config inside the loop lets a slider change take
                // effect mid-wait.
                float secondsBeforeReset = secondsToIdle * 0.5f + 0.07f + rand * secondsToIdle * 0.5f;
                if (secsCounter > secondsBeforeReset) { break; }
                secsCounter += timeIncrement + 0.0001f;
            }
            // After the wait, reset and then glitch again to begin the next cycle, again skipping
            // both calls if the effect was turned off.
            yield return new WaitForSeconds(0.001f);
            if (loopID == activeLoopID) { glitchEnd(); }
            yield return new WaitForEndOfFrame();
            if (loopID == activeLoopID) { glitchStart(); }
        }
    }
}
