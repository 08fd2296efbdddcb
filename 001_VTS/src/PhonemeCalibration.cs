/*
 * Drives one phoneme's row in the uLipSync calibration UI: it shows the profile's MFCC preview for
 * that phoneme, smooths the detected ratio for that phoneme, and scales it by the mic volume for
 * output. Initialize must run first, because it sets the manager, the profile and the phoneme
 * index that the other methods read. StartCalibration begins a timed run that Update advances;
 * during the middle of the run it requests calibration of this phoneme, and at the end it saves
 * the profile. Turning the mic off mid-run cancels the run and also saves.
 * UpdateDetectedPhonemeStrength and GetCurrentDetectionValue share the smoothed state, and the UI
 * shows the value from the last GetCurrentDetectionValue call.
 */
using UnityEngine;
using UnityEngine.UI;
using uLipSync;
using TMPro;
using InfoWindowNamespace;

public class PhonemeCalibration : MonoBehaviour
{
    public RawImage PhonemePreviewImage;
    public RawImage PhonemeValueImage;
    public LipsyncPhoneme RepresentedPhoneme;
    public Image PhonemeCalibrationButtonOverlay;
    public LeanButtonData CalibrationLeanButton;
    public TextMeshProUGUI PhonemeNameText;
    public TextMeshProUGUI PhonemeValueText;

    /// <summary>
    /// Stays -1 until Initialize casts the phoneme enum to an index into the profile's mfccs list.
    /// </summary>
    private int phonemeIndex = -1;
    private bool micOnAndULipSyncActive;
    /// <summary>
    /// Progress of a run: it rises at 0.35 per second, reaching 1 after about 2.9 s, and then rises
    /// faster until the run ends at 2.
    /// </summary>
    private float calibProgress = -1;
    /// <summary>
    /// Set for 0.5 s after every click, so repeated clicks in that window are ignored even when no
    /// run starts.
    /// </summary>
    private bool calibClickCooldown;

    private Texture2D mfccPreviewTexture;

    private Profile lipsyncProfile;
    private Lipsync_uLipSync lipsyncManager;

    private bool calibrating;

    private Color phonemeDetectedColor;

    private float phonemeValue;
    /// <summary>
    /// Velocity state owned by Mathf.SmoothDamp; it must persist between calls.
    /// </summary>
    private float phonemeValueVelocity;

    //phonemeValue scaled by volume of user, used for UI and everything else
    private float phonemeValueVolumeScaled;
    /// <summary>
    /// The previous call's scaled value, blended in at 30% to damp frame-to-frame jumps.
    /// </summary>
    private float previousPhonemeValueVolumeScaled;
    /// <summary>
    /// Unclamped result of the last GetCurrentDetectionValue call; the UI reads it for alpha and
    /// text.
    /// </summary>
    private float finalPhonemeValue;

    public void Initialize(Lipsync_uLipSync lipsyncManager)
    {
        PhonemeCalibrationButtonOverlay.gameObject.SetActive(false);

        this.lipsyncManager = lipsyncManager;
        lipsyncProfile = lipsyncManager.lipSync.profile;

        phonemeIndex = (int) RepresentedPhoneme;

        phonemeDetectedColor = PhonemeValueImage.color;

        PhonemeNameText.text = LipsyncHelper.GetPhonemeNameLocalized(RepresentedPhoneme);

        refreshUI();
    }

    private void refreshUI()
    {
        MfccData targetMfcc = lipsyncProfile.mfccs[phonemeIndex];
        var mfccTex = TextureCreator.CreateMfccTexture(mfccPreviewTexture, targetMfcc, -50f, 30f);

        PhonemePreviewImage.texture = mfccTex;
    }

    /// <summary>
    /// Turning the mic off and back to its previous state zeroes all values and cancels any run
    /// (which saves the profile); the preview is then redrawn from the reset profile.
    /// </summary>
    public void WasReset()
    {
        bool isOn = micOnAndULipSyncActive;
        MicUpdatedOrTurnedOnOff(false);
        MicUpdatedOrTurnedOnOff(isOn);

        refreshUI();
    }

    void Update()
    {
        if (calibrating)
        {
            runOneFrameCalibration();
        }
    }

    /// <summary>
    /// Advanced once per frame while a run is active; the steps below key off the same progress
    /// value, so their thresholds must stay in increasing order.
    /// </summary>
    void runOneFrameCalibration()
    {
        calibProgress += (Time.deltaTime * 0.35f);
        PhonemeCalibrationButtonOverlay.fillAmount = calibProgress.Clamp01();

        // Calibration is requested only while progress is between 0.184 and 0.816, roughly 0.53 s
        // to 2.33 s after the start.
        const float progressCalibrateTimeCutoff = 0.184f;

        if(calibProgress > progressCalibrateTimeCutoff && calibProgress < 1f - progressCalibrateTimeCutoff)
        {
            //only do calibration for half of the calibration
            lipsyncManager.lipSync.RequestCalibration(phonemeIndex);

            refreshUI();
        }

        if(calibProgress >= 1f - progressCalibrateTimeCutoff)
        {
            CalibrationLeanButton.SetButtonText(L.GetString("calibrating_done"));
        }

        if (calibProgress >= 1f)
        {
            // Past 1, an extra 3.1 per second is added, so the fade from 1 to 2 takes about 0.29
            // s.
            calibProgress += (Time.deltaTime * 3.1f);

            //start fade away
            Color overlayCol = PhonemeCalibrationButtonOverlay.color;
            // Alpha follows the progress past 1: at 1.5 the overlay is half transparent, and at 2
            // it is gone.
            float overlayLerpProg = (calibProgress - 1f);
            overlayCol.a = (1f - overlayLerpProg).Clamp01();
            PhonemeCalibrationButtonOverlay.color = overlayCol;
        }

        if (calibProgress >= 2f)
        {
            calibrationDone();

            calibrating = false;
            CalibrationLeanButton.Button.interactable = true;
            PhonemeCalibrationButtonOverlay.gameObject.SetActive(false);
            CalibrationLeanButton.SetButtonText(L.GetString("calibrate_general"));
        }
    }

    private void calibrationDone()
    {
        lipsyncManager.SaveProfile(true);
    }

    /// <summary>
    /// The cooldown check comes first, so a second click is dropped before the calibrating or mic
    /// checks run.
    /// </summary>
    public void StartCalibration()
    {
        if(calibClickCooldown)
        {
            return;
        }
        calibClickCooldown = true;
        Invoke(nameof(clickCooldownOver), 0.5f);

        if (calibrating)
        {
            //do not let this happen multiple times
            return;
        }

        if(!micOnAndULipSyncActive)
        {
            InfoWindow.Instance().ShowInfo(L.GetString("cannot_calibrate_mic_off"), null, false, true);
            return;
        }

        CalibrationLeanButton.Button.interactable = false;
        CalibrationLeanButton.SetButtonText(L.GetString("calibrating_general"));
        PhonemeCalibrationButtonOverlay.fillAmount = 0;
        PhonemeCalibrationButtonOverlay.gameObject.SetActive(true);
        Color overlayCol = PhonemeCalibrationButtonOverlay.color;
        overlayCol.a = 1f;
        PhonemeCalibrationButtonOverlay.color = overlayCol;

        calibProgress = 0f;

        calibrating = true;
    }

    private void clickCooldownOver()
    {
        calibClickCooldown = false;
    }

    /// <summary>
    /// Returns early on missing or empty ratios, leaving the previous state unchanged. When the mic
    /// is off the target is 0, so the value glides down over about 0.06 s instead of snapping.
    /// </summary>
    public void UpdateDetectedPhonemeStrength(LipSyncInfo currentLipsyncInfo, bool writeToUi)
    {
        if (currentLipsyncInfo.phonemeRatios == null || currentLipsyncInfo.phonemeRatios.Count < 1)
        {
            return;
        }

        string phonemeKey = RepresentedPhoneme.ToString();

        float detectedValue = currentLipsyncInfo.phonemeRatios[phonemeKey] * (micOnAndULipSyncActive ? 1 : 0);
        float duration = 0.06f;

        phonemeValue = Mathf.SmoothDamp(phonemeValue, detectedValue, ref phonemeValueVelocity, duration);

        if (writeToUi)
        {
            // The UI shows finalPhonemeValue from GetCurrentDetectionValue, not the raw smoothed
            // ratio computed above.
            phonemeDetectedColor.a = finalPhonemeValue;
            PhonemeValueImage.color = phonemeDetectedColor;

            PhonemeValueText.text = LipsyncHelper.GetPhonemeParameterNameWithValueFormatted(RepresentedPhoneme, finalPhonemeValue);
        }
    }

    /// <summary>
    /// When allowBelowZero is false, this returns the clamped smoothed ratio and leaves the blended
    /// state untouched. Otherwise it scales the ratio by volume and blends it 70/30 with the
    /// previous call's value, then clamps only the returned copy.
    /// </summary>
    public float GetCurrentDetectionValue(bool allowBelowZero, float currentVolume)
    {
        if(!allowBelowZero)
        {
            return phonemeValue.Clamp01();
        }

        if (RepresentedPhoneme == LipsyncPhoneme.S)
        {
            // Silence falls as volume rises, but it has a floor of 1 − 13·volume. Example: volume
            // 0.05 gives a floor of 0.35, so a ratio of 0.2 (scaled to 0.19) is raised to 0.35.
            // Above a volume of about 0.077 the floor is no longer positive.
            phonemeValueVolumeScaled = (1f - currentVolume) * phonemeValue;
            //it is impossible to be silent
            if (phonemeValueVolumeScaled < 1f - currentVolume * 13f)
            {
                phonemeValueVolumeScaled = 1f - currentVolume * 13f;
            }
        }
        else
        {
            //0.8 - 1.7
            float microphoneGainCurved = MicrophoneConfigItem.FrequencyGain.MapAndClamp(0f, 1f, 0.8f, 1.7f);

            // Example: volume 0.25 gives 0.6·0.5 + 0.4·0.24 = 0.396; with a ratio of 0.8 and a
            // gain setting of 0.5 (mapped to 1.25), the scaled value is about 0.396.
            float phonemeVolumeCoefficient = (0.6f * Mathf.Sqrt(currentVolume) + 0.4f * Mathf.Abs(currentVolume - 0.01f));

            phonemeValueVolumeScaled = phonemeVolumeCoefficient * this.phonemeValue * microphoneGainCurved;
        }

        finalPhonemeValue = phonemeValueVolumeScaled * 0.7f + previousPhonemeValueVolumeScaled * 0.3f;
        previousPhonemeValueVolumeScaled = phonemeValueVolumeScaled;
        return finalPhonemeValue.Clamp01();
    }

    /// <summary>
    /// Zeroes all smoothing state so values from before the change cannot leak into the blend,
    /// refreshes the row to 0, and cancels an active run.
    /// </summary>
    public void MicUpdatedOrTurnedOnOff(bool on)
    {
        phonemeValueVolumeScaled = 0;
        previousPhonemeValueVolumeScaled = 0;
        finalPhonemeValue = 0;

        micOnAndULipSyncActive = on;
        phonemeValue = 0f;

        phonemeDetectedColor.a = this.phonemeValue;
        PhonemeValueImage.color = phonemeDetectedColor;

        PhonemeValueText.text = LipsyncHelper.GetPhonemeParameterNameWithValueFormatted(RepresentedPhoneme, phonemeValue);

        if (calibrating)
        {
            calibrating = false;
            CalibrationLeanButton.Button.interactable = true;
            PhonemeCalibrationButtonOverlay.gameObject.SetActive(false);

            CalibrationLeanButton.SetButtonText(L.GetString("calibrate_general"));

            //whenever we cut off mid-calibration, auto save (last phoneme didnt finish)
            calibrationDone();
        }
    }
}
