/*
 * Turns microphone audio into two face-tracking parameters, voice volume and voice frequency,
 * using the phoneme frames of the lipsync context. Audio blocks from ProcessAudioSamples are
 * copied under a lock into a shared buffer, and LateUpdate hands the newest block to the context
 * once per frame. doParameterCalculation then derives volume from the overall level weighted by
 * non-silence, and frequency from the difference between the viseme groups marked add and
 * subtract. Both values are smoothed over recent frames and pushed to text, animators and
 * SpecialParams. Viseme clicks cycle each group's mark, and the marks are stored as name strings
 * in config and restored by ResetVisemes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Lipsync_OcculusVR : LipsyncProvider
{
    [Header("Occulus VR UI")]
    public GameObject MainUI;
    /// <summary>
    /// Indexed in step with visemeStatus, so it needs at least six entries; Start also reads its
    /// first three colors as the minus, plus and neutral colors, so their order in the Inspector
    /// sets those meanings.
    /// </summary>
    public Image[] visemeOutlines;
    public TextMeshProUGUI[] visemeStateTextFields;
    public VisemeDebug visemeDebugSection;

    [Header("Lipsync Components")]
    public OVRLipSyncContext LipsyncContext;
    public TextMeshProUGUI VoiceVolumeText;
    public TextMeshProUGUI VoiceFrequencyText;
    public Animator VoiceVolumeAnimator;
    public Animator VoiceFrequencyAnimator;

    #region PRIVVAR

    private Color visemePlusColor;
    private Color visemeMinusColor;
    private Color visemeNeutralColor;
    /// <summary>
    /// One entry per RestrictedViseme value 1 to 6, where index i holds value i + 1; 1 adds the
    /// group to the frequency, -1 subtracts it, and 0 ignores it.
    /// </summary>
    private int[] visemeStatus = new int[6];
    private const int VISEME_COUNT_ALL = 6;
    // Smoothing
    private int preSmoothingLength = 3;
    private float currentVolume;
    /// <summary>
    /// Each queue holds at most preSmoothingLength recent values, and their average is the smoothed
    /// output.
    /// </summary>
    private Queue<float> volumeQueue = new Queue<float>();
    private float currentFrequency;
    private Queue<float> frequencyQueue = new Queue<float>();

    /// <summary>
    /// Shared between ProcessAudioSamples and LateUpdate under bufferLock; only the newest block is
    /// kept, so a block that arrives before the previous one was consumed overwrites it.
    /// </summary>
    private float[] audioBuffer = new float[1];
    private int audioBufferChannels = -1;
    private readonly object bufferLock = new object();
    /// <summary>
    /// Volatile so the check in LateUpdate, made outside the lock, sees the latest write.
    /// </summary>
    private volatile bool newDataAvailable;

    #endregion

    public override LipsyncType GetLipsyncSystemType() => LipsyncType.OcculusVRLipsync;

    private void LateUpdate()
    {
        if (LipsyncHelper.HasOcculusVRLipsync() && ThisLipsyncProviderActive)
        {
            if (newDataAvailable)
            {
                float[] data;
                int channels;
                lock (bufferLock)
                {
                    // A snapshot is cloned so the context can process it outside the lock while
                    // new audio overwrites audioBuffer.
                    data = (float[])audioBuffer.Clone();
                    channels = audioBufferChannels;
                    newDataAvailable = false;
                }

                LipsyncContext.ProcessAudioSamples(data, channels);
            }
            // Runs every frame, even without new audio, using whatever frame the context currently
            // holds.
            doParameterCalculation();
        }
    }

    public void Start()
    {
        // The colors are read before ResetVisemes recolors the outlines; afterwards they are only
        // available through these fields.
        visemeMinusColor = visemeOutlines[0].color;
        visemePlusColor = visemeOutlines[1].color;
        visemeNeutralColor = visemeOutlines[2].color;

        ResetVisemes(false);
        // A frequency of 0.5 is the neutral point of the mapped frequency range used later.
        setMicParamValues(0, 0.5f);

        // Without the lipsync library the UI is destroyed and MainUI set to null, and most methods
        // below then return early.
        if (!LipsyncHelper.HasOcculusVRLipsync() && MainUI != null)
        {
            MainUI.SetActive(false);
            Destroy(MainUI);
            MainUI = null;
        }
    }

    public override void SetActive(bool newActiveState)
    {
        ThisLipsyncProviderActive = newActiveState;
        // MainUI can be null after Start, hence the null-conditional call.
        MainUI?.SetActive(newActiveState);
    }

    public override void ProcessAudioSamples(float[] data, int channels)
    {
        if (LipsyncHelper.HasOcculusVRLipsync())
        {
            lock (bufferLock)
            {
                // The buffer is reallocated only when the block size changes; otherwise it is
                // overwritten in place.
                if (audioBuffer.Length != data.Length)
                    audioBuffer = new float[data.Length];

                System.Array.Copy(data, audioBuffer, data.Length);
                audioBufferChannels = channels;
                newDataAvailable = true;
            }
        }
    }

    public override void MicTurnedOnOff(bool on, string micName = null)
    {
        // Clearing the queues stops values from an earlier mic session from blending into the new
        // averages.
        volumeQueue = new Queue<float>();
        frequencyQueue = new Queue<float>();
    }

    private bool doParameterCalculation()
    {
        var lsFrame = LipsyncContext.GetCurrentPhonemeFrame();
        // Returns false with no output when there is no frame or the UI has been removed.
        if (lsFrame == null || MainUI == null)
            return false;

        // Visemes[0] is used as the silence weight, so full silence scales the volume to zero.
        var silenceValue = lsFrame.Visemes[0];
        var noSilenceValue = 1 - silenceValue;

        // Example: a level of 0.08 gives 0.8; minus an offset of 0.1 gives 0.7; with a gain of 1
        // and a silence weight of 0.5 the volume is 0.35. The gain is applied after clamping, so
        // values above 1 are cut only in setMicParamValues.
        currentVolume = Mathf.Clamp01((OVRLipSync.volume * 10f) - MicrophoneConfigItem.VolumeOffset)
            * MicrophoneConfigItem.VolumeGain * noSilenceValue;

        var restrictedAddVisemes = new List<OVRLipSync.Viseme>();
        var restrictedSubVisemes = new List<OVRLipSync.Viseme>();
        // A restricted viseme can expand to several actual visemes, and all of them go into the
        // add or subtract list.
        for (var i = 0; i < visemeStatus.Length; i++)
        {
            var viseme = visemeStatus[i];
            if (viseme == 1)
            {
                restrictedAddVisemes.AddRange(((RestrictedViseme)(i + 1)).ToActualVisemeList());
            }
            else if (viseme == -1)
            {
                restrictedSubVisemes.AddRange(((RestrictedViseme)(i + 1)).ToActualVisemeList());
            }
        }

        float avgR1 = getVisemeAverage(lsFrame.Visemes, restrictedSubVisemes.ToArray()) + 0.001f;
        float avgR2 = getVisemeAverage(lsFrame.Visemes, restrictedAddVisemes.ToArray()) + 0.001f;

        // Example: avgR2 - avgR1 = 0.03 gives 0.03 × 18 = 0.54, which is inside the clamp and then
        // scaled by FrequencyGain; the 0.001 added to each average cancels out in the difference.
        currentFrequency = Mathf.Clamp((avgR2 - avgR1) * 9f * 2f, -1f, 1f) * MicrophoneConfigItem.FrequencyGain;

        volumeQueue.Enqueue(currentVolume);
        frequencyQueue.Enqueue(currentFrequency);

        // Exactly one value is enqueued per call, so a single Dequeue keeps each window at three
        // entries.
        if (frequencyQueue.Count > preSmoothingLength)
            frequencyQueue.Dequeue();

        if (volumeQueue.Count > preSmoothingLength)
            volumeQueue.Dequeue();

        currentVolume = volumeQueue.Average();
        currentFrequency = frequencyQueue.Average();

        // Maps -1..1 onto 0..1: -1 becomes 0, 0 becomes 0.5 and 1 becomes 1.
        currentFrequency = (currentFrequency + 1f) / 2;

        setMicParamValues(currentVolume, currentFrequency);

        #region VisemeDebug

        var actualViseme_percentages = new float[visemeStatus.Length];
        for (var i = 0; i < actualViseme_percentages.Length; i++)
        {
            var rVisemeL = new List<OVRLipSync.Viseme>();
            rVisemeL.AddRange(((RestrictedViseme)(i + 1)).ToActualVisemeList());
            // getVisemeAverage divides by the frame length, so multiplying by 21 turns the result
            // back into the plain sum of the group's weights when the frame holds 21 entries.
            actualViseme_percentages[i] = getVisemeAverage(lsFrame.Visemes, rVisemeL.ToArray()) * 21f;
        }
        VisemeDebug.SetValues(actualViseme_percentages);

        #endregion

        return true;
    }
        
    private void setMicParamValues(float newVolumeParam, float newFrequencyParam)
    {
        if (MainUI == null)
            return;

        // Clamping here bounds any caller's input; note that the frequency bound is -1..1 even
        // though doParameterCalculation passes mapped values.
        newVolumeParam = newVolumeParam.ClampBetween(0, 1);
        newFrequencyParam = newFrequencyParam.ClampBetween(-1, 1);

        // The text only updates while the config window is visible; the animators and
        // SpecialParams always receive the values.
        if (ConfigWindowController.IsConfigWindowVisible())
        {
            VoiceVolumeText.SetText(newVolumeParam.ToString("0.00"));
            VoiceFrequencyText.SetText(newFrequencyParam.ToString("0.00"));
        }

        VoiceVolumeAnimator.SetFloat("value", newVolumeParam);
        VoiceFrequencyAnimator.SetFloat("value", newFrequencyParam);

        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceVolume, newVolumeParam);
        SpecialParams.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.VoiceFrequency, newFrequencyParam);
    }

    /// <summary>
    /// Sums the listed entries but divides by the full frame length. Example: two ids with weights
    /// 0.2 and 0.4 in a 21-entry frame give 0.6 / 21 ≈ 0.029. A null or empty list gives 0, and a
    /// duplicate id is counted twice.
    /// </summary>
    private static float getVisemeAverage(float[] allVisemes, params OVRLipSync.Viseme[] visemeIDs)
    {
        if (visemeIDs == null || visemeIDs.Length == 0)
            return 0;

        var summedVisemeValue = 0f;
        foreach (var id in visemeIDs)
        {
            var visemeIndex = (int)id;
            summedVisemeValue += allVisemes[visemeIndex];
        }
        return summedVisemeValue / allVisemes.Length;
    }

    // Update vismeStatus value. (0->1, 1->-1, -1->0)

    public void VisemeClicked(int visemeID)
    {
        if (MainUI == null)
            return;

        // The incoming ID is 1-based, like the RestrictedViseme values, and becomes an index into
        // visemeStatus.
        visemeID--;

        var curVisemeStatus = visemeStatus[visemeID];
        string visemeMode;

        if (curVisemeStatus == 0)
        {
            curVisemeStatus = 1;
            visemeMode = "\"add\"";
        }
        else if (curVisemeStatus == 1)
        {
            curVisemeStatus = -1;
            visemeMode = "\"subtract\"";
        }
        else
        {
            curVisemeStatus = 0;
            visemeMode = "\"neutral\"";
        }

        visemeStatus[visemeID] = curVisemeStatus;

        // Every click is saved to config at once, then the outline colors are refreshed.
        storeCurrentVisemeConfig();
        updateVisemeFrameColors();

        var viseme = (RestrictedViseme)(visemeID + 1);
        Debug.Log($"[AudioLipsync] Set viseme {viseme} ({visemeID}) to {visemeMode}");
    }

    private void updateVisemeFrameColors()
    {
        if (MainUI == null)
            return;

        for (var i = 0; i < visemeStatus.Length; i++)
        {
            var curVisemeStatus = visemeStatus[i];
            var curVisemeFrame = visemeOutlines[i];

            // Any status other than 0 or 1 is drawn as minus.
            if (curVisemeStatus == 0)
            {
                curVisemeFrame.color = visemeNeutralColor;
                visemeStateTextFields[i].color = visemeNeutralColor;
                visemeStateTextFields[i].text = "";
            }
            else if (curVisemeStatus == 1)
            {
                curVisemeFrame.color = visemePlusColor;
                visemeStateTextFields[i].color = visemePlusColor;
                visemeStateTextFields[i].text = "+";
            }
            else
            {
                curVisemeFrame.color = visemeMinusColor;
                visemeStateTextFields[i].color = visemeMinusColor;
                visemeStateTextFields[i].text = "-";
            }
        }
    }

    // Update visemeStatus values based on values from settings file

    public void ResetVisemes(bool resetToDefault)
    {
        if (MainUI == null)
            return;

        // With resetToDefault the stored strings are ignored; the defaults are then written back
        // by storeCurrentVisemeConfig.
        var negativeVisemes = resetToDefault ? "AIU" : ConfigManager.GetString(ConfigManager.C_MIC_NEGATIVE_VISEMES, "AIU");
        var positiveVisemes = resetToDefault ? "EOX" : ConfigManager.GetString(ConfigManager.C_MIC_POSITIVE_VISEMES, "EOX");

        var plusVisemeState = visemeStringToList(positiveVisemes);
        var minusVisemeState = visemeStringToList(negativeVisemes);

        for (var i = 0; i < visemeStatus.Length; i++)
        {
            var curViseme = (RestrictedViseme)(i + 1);
            if (curViseme == RestrictedViseme.None)
            {
                visemeStatus[i] = 0;
            }
            else if (plusVisemeState.Contains(curViseme))
            {
                visemeStatus[i] = 1;
            }
            else if (minusVisemeState.Contains(curViseme))
            {
                visemeStatus[i] = -1;
            }
            else
            {
                visemeStatus[i] = 0;
            }
        }

        storeCurrentVisemeConfig();
        updateVisemeFrameColors();
    }

    private string visemeListToString(List<RestrictedViseme> visemeList)
    {
        var convertedOutput = string.Empty;

        // Names are joined with no separator; for example, E, O and X give "EOX".
        if (visemeList != null && !visemeList.IsEmpty())
        {
            foreach (var viseme in visemeList)
            {
                convertedOutput += viseme.ToString();
            }
        }

        return convertedOutput;
    }

    private List<RestrictedViseme> visemeStringToList(string visemeString)
    {
        var output = new List<RestrictedViseme>();

        if (visemeString.IsNotNullOrEmpty())
        {
            for (var i = 0; i < visemeStatus.Length; i++)
            {
                var curViseme = (RestrictedViseme)(i + 1);
                var curVisemeString = curViseme.ToString();

                // A viseme counts when its name appears anywhere in the string, so the order of
                // the input is ignored and the output follows the enum order.
                if (visemeString.Contains(curVisemeString))
                {
                    output.Add(curViseme);
                }
            }
        }

        return output;
    }

    private void storeCurrentVisemeConfig()
    {
        var plusVisemeState = new List<RestrictedViseme>();
        var minusVisemeState = new List<RestrictedViseme>();

        for (var i = 0; i < visemeStatus.Length; i++)
        {
            var curViseme = visemeStatus[i];
            if (curViseme != 0)
            {
                if (curViseme == 1)
                {
                    plusVisemeState.Add((RestrictedViseme)(i + 1));
                }
                else
                {
                    minusVisemeState.Add((RestrictedViseme)(i + 1));
                }
            }
        }

        // These are the same keys ResetVisemes reads, so the marks survive a restart.
        ConfigManager.SetString(ConfigManager.C_MIC_POSITIVE_VISEMES, visemeListToString(plusVisemeState));
        ConfigManager.SetString(ConfigManager.C_MIC_NEGATIVE_VISEMES, visemeListToString(minusVisemeState));
    }
}
