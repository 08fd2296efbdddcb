/*
 * Watches one Live2D parameter for one sound trigger, decides each frame whether to play a sound,
 * then works out volume, pitch, pan, delay and echoes and passes them to the shared playback
 * manager. The constructor resolves the parameters through ConfigUpdated, which must run again
 * after the trigger is edited. Update samples the value, derives a smoothed normalized velocity
 * and the peak velocity before the latest direction change, then runs checkTriggers. Value,
 * velocity and direction triggers fire only on the frame they start matching, while pass triggers
 * fire on the frame a threshold is crossed.
 */
using Live2D.Cubism.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class ParameterSoundTriggerChecker
{
    /// <summary>
    /// Passed as the source ID to every PlaySoundOnce call and used by the no-overlap check, so
    /// overlap is judged only against sounds this checker started.
    /// </summary>
    [UnityEngine.SerializeField]
    private Guid parameterCheckerUUID; // generate this per instance of the checker, because it should support playback of multiple objects at once in VNET

    [SerializeField]
    private string soundFolderForModelFullPath;

    [SerializeField]
    private ParameterSoundTrigger trigger;
    [SerializeField]
    private CubismParameter parameter;
    [SerializeField]
    private CubismParameter parameterConditionCheck;

    /// <summary>
    /// Rebuilt from trigger.Sounds with the factor 0.38 on each ConfigUpdated.
    /// </summary>
    [SerializeField]
    private AntiStreakRandom<SoundFile> antiStreakRandomSoundFileSelector;

    /// <summary>
    /// Shared by every checker and fetched from the singleton once.
    /// </summary>
    private static SoundPlaybackManager soundPlaybackManager = null;

    [SerializeField]
    private float currentVal;

    /// <summary>
    /// Smoothed normalized velocity times VelocityMultiplier, so it can exceed 1; it is clamped to
    /// [-1, 1] only where ranges are compared.
    /// </summary>
    private float currentVelocity;

    // MUST BE PER MANAGER for this one to work right
    // velocity at a specific direction change, used for firing sounds based on parameter wobbling, see checker below
    // NOT clamped to 1/-1 and no multiplier
    private float velocityAtLastDirChange;

    /// <summary>
    /// Seconds left before the next detection may play; counted down only inside checkTriggers, so
    /// only while the checker is ready and active.
    /// </summary>
    private float cooldownCounter;

    [SerializeField]
    private bool ready;

    /// <summary>
    /// Detections still needed before a sound plays; refilled from PlayEveryX and kept within 1 to
    /// 20.
    /// </summary>
    private int triggersUntilPlayback = 1;

    private VTubeStudioModel vtsModel;

    // === Velocity Tracker State ===

    private float velocityTracker_lastParamValue;
    /// <summary>
    /// False until the first sample, so the first frame yields zero raw velocity.
    /// </summary>
    private bool velocityTracker_hasLastValue;
    private float velocityTracker_smoothedVelocity;
    private float velocityTracker_velocitySmoothVelocity;
    /// <summary>
    /// Seconds to cross the whole range that map to velocity 1: for range 0 to 1, moving 0.5 in
    /// 0.13 s gives 3.846 units/s, times 0.26 over range 1, which is 1.0.
    /// </summary>
    private const float VELOCITY_FULL_RANGE_TRAVEL_TIME_ONE = 0.26f;
    /// <summary>
    /// SmoothDamp time in seconds; raw velocity reaches currentVelocity with about this lag.
    /// </summary>
    private const float VELOCITY_SMOOTHING_TIME = 0.05f;

    // === Change Tracker ===

    private float changeTracker_windowTime = 0.4f;
    private Queue<(float time, float value)> changeTracker_history = new Queue<(float, float)>();
    /// <summary>
    /// Zero means no sample yet; after that it is always 1 or -1.
    /// </summary>
    private int changeTracker_lastSign = 0;
    /// <summary>
    /// Value seen at the previous completed check, used only for the pass triggers.
    /// </summary>
    private float prevValForPass;
    private bool hasPrevValForPass;

    /// <summary>
    /// Starting at true means a trigger that already matches on the first check does not fire; the
    /// value must leave the range and re-enter it.
    /// </summary>
    private bool prevMatchA1 = true;
    private bool prevMatchA2 = true;
    private bool prevMatchB1 = true;
    private bool prevMatchB2 = true;
    private bool prevMatchC1 = true;
    private bool prevMatchC2 = true;

    // === Debug Timestamp of last trigger for visual bar ===
    private float lastTriggeredTime = -10f;
    /// <summary>
    /// The sound folder is resolved once per checker; ConfigUpdated runs last because it needs
    /// vtsModel and trigger set.
    /// </summary>
    public ParameterSoundTriggerChecker(VTubeStudioModel model, ParameterSoundTrigger soundTrigger)
    {
        if (soundPlaybackManager == null)
        {
            soundPlaybackManager = SingletonMonoBehaviour<SoundPlaybackManager>.Instance();
        }
        soundFolderForModelFullPath = SoundConstants.GetSoundFileBasePathForModel(model);

        this.parameterCheckerUUID = Guid.NewGuid();
        vtsModel = model;
        trigger = soundTrigger;
        this.ConfigUpdated();
    }

    /// <summary>
    /// Nothing is sampled while not ready, that is while the parameter was missing or the trigger
    /// inactive at the last ConfigUpdated. Active is checked again live, so switching it off stops
    /// firing while velocity keeps being tracked.
    /// </summary>
    public void Update()
    {
        if (!ready)
        {
            return;
        }

        currentVal = parameter.Value;
        this.calculateVelocity();

        if (IsTriggerActive())
        {
            this.checkTriggers(false);
        }
    }

    /// <summary>
    /// Null names are looked up as an empty string. Only the main parameter decides readiness; a
    /// missing condition parameter just disables the condition check. The play-every counter and
    /// file selector are reset, but edge and pass state is kept.
    /// </summary>
    public void ConfigUpdated()
    {
        bool parameterFound;
        {
            string parameterName = trigger.ParameterName == null ? string.Empty : trigger.ParameterName;
            parameterFound = vtsModel.NamedParams.TryGetValue(parameterName, out var param);
            parameter = parameterFound ? param : null;
            trigger.Parameter = parameter;
        }

        {
            string parameterName = trigger.ParameterName_Condition == null ? string.Empty : trigger.ParameterName_Condition;
            // Only update the condition param, do NOT clear it
            parameterConditionCheck = vtsModel.NamedParams.TryGetValue(parameterName, out var param) ? param : null;
            trigger.Parameter_Condition = parameterConditionCheck;
        }

        ready = parameterFound && trigger.Active;
        // A PlayEveryX roll of 0 becomes 1, so every detection plays.
        triggersUntilPlayback = MathExtensions.ClampBetween(trigger.PlayEveryX.RandomValue, 1, 20);

        antiStreakRandomSoundFileSelector = new AntiStreakRandom<SoundFile>(trigger.Sounds, 0.38f);
    }

    /// <summary>
    /// False whenever either ID or the trigger is null.
    /// </summary>
    public bool HasTriggerID(string IDToCheck)
    {
        return trigger != null && trigger.ID != null && IDToCheck != null && trigger.ID.EQ(IDToCheck);
    }

    public bool IsReady()
    {
        return ready;
    }

    public bool IsTriggerActive()
    {
        return trigger != null && trigger.Active;
    }

    public ParameterSoundTrigger GetTrigger()
    {
        return trigger;
    }

    public CubismParameter GetParameter()
    {
        return parameter;
    }

    /// <summary>
    /// Returns an empty string if the parameter, its Id or the model's name info is missing.
    /// </summary>
    public string GetParameterNameOrIDIfUnavailable()
    {
        if (parameter == null
            || parameter.Id == null
            || vtsModel == null
            || vtsModel.ParameterNameAndGroupInfo == null
        )
        {
            return string.Empty;
        }
        return vtsModel.ParameterNameAndGroupInfo.TryGetParamName(parameter.Id, true);
    }

    public float GetVelocity()
    {
        return currentVelocity;
    }
    public float GetVelocityAtLastChange()
    {
        return velocityAtLastDirChange;
    }

    public float GetLastTriggeredTime()
    {
        return lastTriggeredTime;
    }

    /// <summary>
    /// Uses the raw parameter value rather than currentVal. Example: range 60, a change of 2 over
    /// 0.016 s is 125 units/s, times 0.26 over 60 gives about 0.54, which is clamped to [-1, 1] and
    /// then smoothed. The multiplier is applied after smoothing.
    /// </summary>
    private void calculateVelocity()
    {
        float rawVelocity = 0f;

        if (velocityTracker_hasLastValue)
        {
            float deltaParam = parameter.Value - velocityTracker_lastParamValue;
            float paramRange = parameter.MaximumValue - parameter.MinimumValue;

            if (paramRange > 0.0001f)
            {

                // compute velocity in parameter units per second
                float velocityParamUnitsPerSecond = deltaParam / Time.deltaTime;

                // Cap velocity as if moving through the full range in 0.01 seconds
                float maxNormalizedVelocity = paramRange / 0.01f;

                // Raw normalized velocity in [-1, 1]
                rawVelocity = Mathf.Clamp(
                    Mathf.Clamp(velocityParamUnitsPerSecond, -maxNormalizedVelocity, maxNormalizedVelocity) * VELOCITY_FULL_RANGE_TRAVEL_TIME_ONE / paramRange,
                    -1f,
                    1f
                );

                // Smooth using SmoothDamp
                velocityTracker_smoothedVelocity = Mathf.SmoothDamp(
                    velocityTracker_smoothedVelocity,
                    rawVelocity,
                    ref velocityTracker_velocitySmoothVelocity,
                    VELOCITY_SMOOTHING_TIME
                );
            }
            else
            {
                // No range = no movement = zero velocity immediately
                velocityTracker_smoothedVelocity = 0f;
            }
        }

        // The last value is stored even when the range is zero, so a range that later grows starts
        // from a real previous value.
        velocityTracker_lastParamValue = parameter.Value;
        velocityTracker_hasLastValue = true;

        currentVelocity = velocityTracker_smoothedVelocity * trigger.VelocityMultiplier;

        // do this here also, since we don't care about smoothed or not, just care about when there is some vel/no vel
        this.calculateVelocityAtLastDirectionChange(currentVelocity);
    }

    /// <summary>
    /// Samples are kept for 0.4 s. A zero velocity counts as positive. When the sign flips, the
    /// window is searched for the extreme sample of the old sign. Example: 0.2, 0.6, 0.3, then -0.1
    /// stores 0.6. The stored value lasts until the next flip, so direction triggers keep matching
    /// until then, and the edge check lets them fire only once.
    /// </summary>
    public void calculateVelocityAtLastDirectionChange(float smoothedVelocity)
    {
        // Detect direction change
        float currentTime = Time.time;

        // Track smoothed velocity for detecting peaks ahead of time
        changeTracker_history.Enqueue((currentTime, smoothedVelocity));

        // Remove old entries
        while (changeTracker_history.Count > 0 && currentTime - changeTracker_history.Peek().time > changeTracker_windowTime)
        {
            changeTracker_history.Dequeue();
        }

        int newSign = smoothedVelocity >= 0 ? 1 : -1;

        // The first call only records the sign, because there is no earlier direction to compare.
        if (changeTracker_lastSign != 0 && newSign != changeTracker_lastSign)
        {
            bool foundAny = false;
            float peakMagnitude = (changeTracker_lastSign > 0) ? float.MinValue : float.MaxValue;

            // Search history for peak among lastSign velocity samples within the window
            foreach (var sample in changeTracker_history)
            {
                float value = sample.value;
                // Mathf.Sign returns 1 for zero, so zero samples join a positive run.
                if (Mathf.Sign(value) == changeTracker_lastSign)
                {
                    foundAny = true;
                    if (changeTracker_lastSign > 0)
                    {
                        peakMagnitude = Mathf.Max(peakMagnitude, value);
                    }
                    else
                    {
                        peakMagnitude = Mathf.Min(peakMagnitude, value);
                    }
                }
            }

            // With no sample of the old sign inside the window, the previous peak is kept.
            if (foundAny)
            {
                // NOT modified by velocity multiplier anymore and no clamping +-1 so triggers still work
                velocityAtLastDirChange = peakMagnitude; 
            }

            changeTracker_lastSign = newSign;
        }
        else
        {
            changeTracker_lastSign = newSign;
        }
    }

    /// <summary>
    /// The type argument is not read here; the manager picks which flag applies, and this only
    /// needs at least one of the two flags set.
    /// </summary>
    public void PlayLoadUnloadSound(LoadUnloadSound loadUnloadType)
    {
        if (trigger == null || (!trigger.ItemSpawnSound && !trigger.ItemDeleteSound))
        {
            return;
        }

        this.checkTriggers(true);
    }

    /// <summary>
    /// A forced call skips cooldown, condition, overlap, matching and PlayEveryX. It uses 0 as the
    /// triggering value, so velocity volume and pitch modifiers add nothing.
    /// </summary>
    private void checkTriggers(bool forcePlaybackFromLoadUnload)
    {
        bool shouldTriggerPlayback = false;
        float valueOrVelocityThatTriggeredThePlayback = 0;
        if (forcePlaybackFromLoadUnload)
        {
            shouldTriggerPlayback = true;
            valueOrVelocityThatTriggeredThePlayback = 0f;
        }
        else
        {
            // cooldown, only skip the calculations if there is a cooldown because otherwise no point
            if (cooldownCounter > 0)
            {
                cooldownCounter -= Time.deltaTime;

                // if the cooldown has changed to be less than the cooldown counter, set it to that
                // sucks to do here but it's okay
                if (trigger.Cooldown < cooldownCounter)
                {
                    cooldownCounter = trigger.Cooldown;
                }
                if (cooldownCounter <= 0f)
                {
                    cooldownCounter = 0f;
                }
                else
                {
                    return;
                }
            }


            // check conditional param
            if (trigger.Use_Condition && parameterConditionCheck != null)
            {
                float conditionValue = parameterConditionCheck.Value;
                const float float_EPSILON = 0.01f;
                if (!trigger.ValueRange_Condition.ContainsValue(conditionValue, float_EPSILON))
                {
                    // condition failed, skip this part
                    return;
                }
            }

            // overlap
            if (!trigger.AllowOverlap)
            {
                if (soundPlaybackManager.IsSoundFromSourcePlaying(parameterCheckerUUID))
                {
                    // don't overlap yet
                    return;
                }
            }

            // Triggers start

            bool matchesTrigA1 = trigger.ValueTrigger1On && trigger.ValueTrigger1.ContainsValue(currentVal);
            bool matchesTrigA2 = trigger.ValueTrigger2On && trigger.ValueTrigger2.ContainsValue(currentVal);

            bool matchesTrigB1 = trigger.VelocityTrigger1On && trigger.VelocityTrigger1.ContainsValue(MathExtensions.ClampPlusMinusOne(currentVelocity));
            bool matchesTrigB2 = trigger.VelocityTrigger2On && trigger.VelocityTrigger2.ContainsValue(MathExtensions.ClampPlusMinusOne(currentVelocity));

            // direction changer uses the change counter var from velocity
            // it updates when velocity hits 0
            // not directly though, because then it wouldn't be hard at all to get the trigger to happen
            // but it uses a window, and then takes the highest velocity from the last window only if the dir changed
            // wobbles especially have a risk of dir continuously changing so 0.4s is more than enough

            bool matchesTrigC1 = trigger.DirChangeTrigger1On && trigger.DirChangeTrigger1.ContainsValue(MathExtensions.ClampPlusMinusOne(velocityAtLastDirChange));
            bool matchesTrigC2 = trigger.DirChangeTrigger2On && trigger.DirChangeTrigger2.ContainsValue(MathExtensions.ClampPlusMinusOne(velocityAtLastDirChange));

            // val passing trigger stuff

            bool matchesTrigD1 = false;
            bool matchesTrigD2 = false;

            // Reaching the threshold counts as passing. Example: threshold 0.5, previous 0.7, now
            // 0.5 fires D1. The crossing is already an edge, so no previous-match flag is needed.
            // Nothing fires on the first check after construction.
            if (hasPrevValForPass)
            {
                if (trigger.ValuePassRightToLeftTriggerOn)
                {
                    bool wasAboveTrigger = prevValForPass > trigger.ValuePassRightToLeftTrigger;
                    bool nowAtOrBelowTrigger = currentVal <= trigger.ValuePassRightToLeftTrigger;
                    matchesTrigD1 = wasAboveTrigger && nowAtOrBelowTrigger;
                }

                if (trigger.ValuePassLeftToRightTriggerOn)
                {
                    bool wasBelowTrigger = prevValForPass < trigger.ValuePassLeftToRightTrigger;
                    bool nowAtOrAboveTrigger = currentVal >= trigger.ValuePassLeftToRightTrigger;
                    matchesTrigD2 = wasBelowTrigger && nowAtOrAboveTrigger;
                }
            }

            prevValForPass = currentVal;
            hasPrevValForPass = true;

            // A range fires only on the check where it goes from not matching to matching.
            bool passChanceCompareTrigA1 = !prevMatchA1 && matchesTrigA1;
            bool passChanceCompareTrigA2 = !prevMatchA2 && matchesTrigA2;

            bool passChanceCompareTrigB1 = !prevMatchB1 && matchesTrigB1;
            bool passChanceCompareTrigB2 = !prevMatchB2 && matchesTrigB2;

            bool passChanceCompareTrigC1 = !prevMatchC1 && matchesTrigC1;
            bool passChanceCompareTrigC2 = !prevMatchC2 && matchesTrigC2;

            bool passChanceCompareTrigD1 = matchesTrigD1;
            bool passChanceCompareTrigD2 = matchesTrigD2;


            prevMatchA1 = matchesTrigA1;
            prevMatchA2 = matchesTrigA2;

            prevMatchB1 = matchesTrigB1;
            prevMatchB2 = matchesTrigB2;

            prevMatchC1 = matchesTrigC1;
            prevMatchC2 = matchesTrigC2;

            // Equal to the D matches themselves, since the pass checks already hold them.
            bool passChanceCompareTrigD1any = passChanceCompareTrigD1 || matchesTrigD1;
            bool passChanceCompareTrigD2any = passChanceCompareTrigD2 || matchesTrigD2;



            shouldTriggerPlayback = passChanceCompareTrigA1
                || passChanceCompareTrigA2
                || passChanceCompareTrigB1
                || passChanceCompareTrigB2
                || passChanceCompareTrigC1
                || passChanceCompareTrigC2
                || passChanceCompareTrigD1any
                || passChanceCompareTrigD2any;

            // default to bigger = better so if everything can't be confirmed, we just have one value (1) which preserves the volume if volume by velocity/vel at last change
            valueOrVelocityThatTriggeredThePlayback = 1f;

            // When both kinds fire, the direction-change peak wins because it is assigned last.
            if (shouldTriggerPlayback)
            {
                if (passChanceCompareTrigA1
                    || passChanceCompareTrigA2
                    || passChanceCompareTrigB1
                    || passChanceCompareTrigB2
                    || passChanceCompareTrigD1any
                    || passChanceCompareTrigD2any
                )
                {
                    valueOrVelocityThatTriggeredThePlayback = this.GetVelocity();
                }
                if (passChanceCompareTrigC1 || passChanceCompareTrigC2)
                {
                    valueOrVelocityThatTriggeredThePlayback = this.GetVelocityAtLastChange();
                }
            }
        }

        if (shouldTriggerPlayback)
        {
            // Set at detection, before PlayEveryX and the chance roll, so it also marks detections
            // that play nothing.
            lastTriggeredTime = Time.time;
            if (!forcePlaybackFromLoadUnload)
            {
                // play every X
                triggersUntilPlayback--;
                // With PlayEveryX 3 the first two detections return here; the third plays and
                // rolls a new count.
                if (triggersUntilPlayback <= 0)
                {
                    triggersUntilPlayback = MathExtensions.ClampBetween(trigger.PlayEveryX.RandomValue, 1, 20);
                }
                else
                {
                    return;
                }
            }

            // playback chance
            int playbackChance = trigger.PlaybackChance;

            // 0 never plays, 100 skips the roll, and 25 rolls with probability 0.25.
            if (playbackChance == 0)
            {
                return;
            }
            if (playbackChance != 100)
            {
                if (!RandomHelper.RollRandom(playbackChance / 100f))
                {
                    return;
                }
            }





            // Play sound

            // standard trigger fire and checks
            if (trigger.Cooldown >= 1e-05f)
            {
                cooldownCounter = trigger.Cooldown;
            }

            SoundFile chosenSoundFile = antiStreakRandomSoundFileSelector.GetRandomItem();

            // if any sound file needs the path, it can build it here
            if (
                chosenSoundFile == null ||
                chosenSoundFile.FileName == null ||
                chosenSoundFile.FileName.IsNullOrEmptyOrWhitespace()
            )
            {
                return;
            }
            // now it's one path
            string chosenSoundFilePath = Path.Combine(soundFolderForModelFullPath, chosenSoundFile.FileName);


            // velocity modifiers
            float velVolumeAmount = trigger.ModifierVelocityVolumeOn ? trigger.ModifierVelocityVolume : 0f;
            // Uses the magnitude of the triggering value: velocity -0.8 with amount 0.5 adds 0.4.
            float velVolumeMod = Mathf.Abs(valueOrVelocityThatTriggeredThePlayback) * velVolumeAmount;
            float settingsModel = (vtsModel.ModelVolume / 100f);

            float velPitchAmount = trigger.ModifierVelocityPitchOn ? trigger.ModifierVelocityPitch : 0f;
            float velPitchMod = Mathf.Abs(valueOrVelocityThatTriggeredThePlayback) * velPitchAmount;

            // calculate values

            // flags
            bool reverse = trigger.Reverse;

            // delay and pan
            float delayValue = trigger.Delay.RandomWithinRange();
            float panValue = trigger.Pan.RandomWithinRange();

            float pitchValue = (trigger.Pitch.RandomWithinRange() * chosenSoundFile.Pitch) + velPitchMod;

            // Example: trigger volume 80 gives 0.8, plus 0.4 from velocity is 1.2, times file
            // volume 1 and model volume 50/100, which gives 0.6.
            float volumeValue = (
                (trigger.Volume.RandomWithinRange() / 100f) + velVolumeMod
            ) * (MathExtensions.Clamp01(chosenSoundFile.Volume)) * (MathExtensions.Clamp01(settingsModel));

            // Clamped first and then negated, so a reversed sound plays at a pitch between -9 and
            // -0.1.
            pitchValue = MathExtensions.ClampBetween(pitchValue, 0.1f, 9f);
            if (reverse)
            {
                pitchValue *= -1f;
            }

            // cutoff check hmm
            var cutoffOn = !trigger.VolumeCutoffOn ? 0f : trigger.VolumeCutoff / 100f;
            // The cutoff is checked before the spatial modifiers; with the cutoff off the
            // threshold is 0, so only negative volumes stop.
            if (volumeValue < cutoffOn)
            {
                return;
            }

            // The distance factor multiplies the volume and the position offset is added to the
            // pan.
            var (volumeMod, panMod) = SoundGeneralSettings.ComputeSpatialAudioModifiers(
                vtsModel,
                trigger.ModifierVolumeByDistanceOn,
                trigger.ModifierVolumeByDistanceMin,
                trigger.ModifierVolumeByDistanceMax,
                trigger.ModifierPanByPositionOn,
                trigger.ModifierPanByPositionMin,
                trigger.ModifierPanByPositionMax);

            volumeValue *= volumeMod;
            panValue = Mathf.Clamp(panValue + panMod, -1f, 1f); // pan [-1, 1], clamp, add, etc
            // Items pass their VNet item ID as owner; models pass -1.
            int owner = vtsModel.IsItem()
                ? vtsModel.GetItemInfo().VNetItemID
                : -1;
            SoundPlaybackStarter soundPlaybackStarter = vtsModel.IsItem()
                    ? SoundPlaybackStarter.Item
                    : SoundPlaybackStarter.Model;

            soundPlaybackManager.PlaySoundOnce(
                parameterCheckerUUID,
                chosenSoundFilePath,
                delayValue,
                volumeValue,
                pitchValue,
                panValue,
                SoundPlaybackType.FromHotkey,
                soundPlaybackStarter,
                owner
            );
            // Each echo applies a fresh falloff roll to the previous echo's volume and adds a
            // fresh delay roll, e.g. 0.6 with 50 % falloff gives 0.3, then 0.15. Pitch and pan
            // stay the same, and the loop stops once the volume reaches 1e-05 or less.
            int echoesToPlayback = trigger.Echo ? trigger.EchoCount.RandomValue : 0;
            for (int echoPassIndex = 0; echoPassIndex < echoesToPlayback; echoPassIndex++)
            {
                volumeValue *= (1f - (trigger.EchoFalloff.RandomValue / 100f));
                delayValue += trigger.EchoDelay.RandomWithinRange(); // this always increases

                // break if the sound is too quiet
                if (volumeValue <= 1e-05f)
                {
                    break;
                }

                if (trigger.RandomizeEchoFile)
                {
                    chosenSoundFile = antiStreakRandomSoundFileSelector.GetRandomItem();
                    // If the newly picked file has no usable name, the echo reuses the previous
                    // path.
                    if (chosenSoundFile != null && chosenSoundFile.FileName != null && !chosenSoundFile.FileName.IsNullOrEmptyOrWhitespace())
                    {
                        chosenSoundFilePath = Path.Combine(soundFolderForModelFullPath, chosenSoundFile.FileName);
                    }
                }

                 soundPlaybackManager.PlaySoundOnce(
                    parameterCheckerUUID,
                    chosenSoundFilePath,
                    delayValue,
                    volumeValue,
                    pitchValue,
                    panValue,
                    SoundPlaybackType.FromHotkey,
                    soundPlaybackStarter,
                    owner
                );
            }
        }
    }
}
