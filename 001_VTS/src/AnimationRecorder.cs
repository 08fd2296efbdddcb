/*
 * Records the loaded model's Live2D parameter values once per frame for a duration the user picks,
 * then passes the captured series to Motion3Creator for saving. ModelLoaded builds one time series
 * per recorded parameter in the store. ToggleRecord starts a three-second countdown through
 * Invoke, after which StartRecordingNow clears old samples and sets the recording flag. LateUpdate
 * then samples each frame through RecordFrame until the elapsed time reaches
 * stopRecordingInSeconds. StopRecording then saves, discards or keeps the samples, depending on
 * success and duration. Config values and toggles are read in Awake and written back by the UI
 * callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Live2D.Cubism.Core;
using Lean.Gui;
using InfoWindowNamespace;
using System;
using VTS;

public class AnimationRecorder : MonoBehaviour
{
    public const string DEBUG_TAG = "[AnimationRecorder]";

    /// <summary>
    /// Auto-stop duration for the running take. StartRecordingNow copies it from
    /// recordingSecondsTarget, so slider changes during a take do not affect it. LateUpdate divides
    /// by it to get progress.
    /// </summary>
    private float stopRecordingInSeconds = 1f;
    private float recordingSecondsTarget = 8f;

    private Color nonRecordingColor = new Color(0.9f, 0.9f, 0.9f);
    private Color recordingColor = new Color(0.95f, 0.2f, 0.2f);

    public GameObject recordingClickBlocker;
    public TextMeshProUGUI statusText;
    public TextMeshProUGUI buttonText;
    public RawImage recordingMenuIcon;

    public LeanToggle savePhysicsToggle;
    public LeanToggle includeUnchangedToggle;

    private bool unchangedParamsIncluded = true;
    public InfoWindow infoWindow;

    public TextAsset motion3Asset;

    public Animator countdownAnimator;

    private bool show = false;

    /// <summary>
    /// withPhysics follows the toggle, and withPhysicsCurrent is the snapshot for the running take.
    /// ModelLoaded builds the store with the live value and RecordFrame filters with the snapshot,
    /// so both must agree or samples land in the wrong series.
    /// </summary>
    private bool withPhysics = false;
    private bool withPhysicsCurrent = false;

    /// <summary>
    /// Frame count and elapsed time of the running take. LateUpdate zeroes both on every frame that
    /// is not recording.
    /// </summary>
    private int dataPoints = 0;
    private float recordingSeconds = 0f;
    private bool recording = false;

    /// <summary>
    /// Holds one series per recorded parameter and is rebuilt by ModelLoaded. RecordFrame relies on
    /// its order matching the model's parameter order after the physics filter.
    /// </summary>
    private CubismParamTimeSeriesStore store;
    private VTubeStudioModel vtsModel;

    private bool inCountdown = false;

    public TextMeshProUGUI minText;
    public TextMeshProUGUI maxText;
    public TextMeshProUGUI secondsSliderText;
    public GenericSlider animationTimeSlider;

    private int maxLive2DAnimRecordTime = 60;

    private const int RECORD_TIME_LIVE2D_MIN = 2;
    public const int RECORD_TIME_LIVE2D_MAX_DEFAULT = 60;
    public const int LIVE2D_RECORDING_TIME_DEFAULT = 8;

    public Motion3Creator motion3Creator;
    public ConfigWindowController configWindow;

    public Animator recordingProgressAnimator;

    void Awake()
    {
        // The config value goes through ClampBetween with the 60-second default and 900 before it
        // shapes the slider.
        maxLive2DAnimRecordTime = ConfigManager.GetInt(ConfigManager.C_MAX_TIMER_SECONDS_LIVE2D_RECORDING, RECORD_TIME_LIVE2D_MAX_DEFAULT);
        maxLive2DAnimRecordTime = MathExtensions.ClampBetween(maxLive2DAnimRecordTime, RECORD_TIME_LIVE2D_MAX_DEFAULT, 900);

        recordingMenuIcon.color = nonRecordingColor;
        statusText.text = L.GetString("ready_to_record_live2d");
        withPhysics = ConfigManager.SetToggle(savePhysicsToggle, ConfigManager.C_SAVE_PHYSICS_PARAMS_WHEN_RECORDING_LIVE2D);
        unchangedParamsIncluded = ConfigManager.SetToggle(includeUnchangedToggle, ConfigManager.C_SAVE_UNCHANGED_PARAMS_WHEN_RECORDING_LIVE2D);
        show = DebugMode.Active;

        show = true;
        DebugModeChanged(show);

        // Stays empty until ModelLoaded fills it, and RecordFrame does nothing without a model.
        store = new CubismParamTimeSeriesStore();

        recordingClickBlocker.SetActive(false);

        minText.text = "<size=121%>" + RECORD_TIME_LIVE2D_MIN.ToString() + "s</size>";
        maxText.text = "<size=121%>" + maxLive2DAnimRecordTime.ToString() + "s</size>";

        // The slider covers the max minus the 2-second minimum, so the default 60-second max gives
        // a range of 58.
        int sliderRange = maxLive2DAnimRecordTime - RECORD_TIME_LIVE2D_MIN;

        animationTimeSlider.SliderRange = sliderRange;
        recordingSecondsTarget = animationTimeSlider.Initialize("RecordLive2DParameterTime", ConfigManager.C_TIMER_SECONDS_WHEN_RECORDING_LIVE2D, true);
        // The restored target is clamped to 2 and the max, so a stored value outside the current
        // slider range is not used as is.
        recordingSecondsTarget = MathExtensions.ClampBetween(recordingSecondsTarget, RECORD_TIME_LIVE2D_MIN, maxLive2DAnimRecordTime);

        secondsSliderText.text = recordingSecondsTarget.ToString("N0"); 
    }

    void OnApplicationQuit()
    {
        // Cancels without saving, so a take in progress is not handed to the save window at
        // shutdown.
        if (recording || inCountdown)
        {
            StopRecording(false);
        }
    }
    void LateUpdate()
    {
        // Samples only while a model exists; otherwise the counters are zeroed each frame so the
        // next take starts from zero.
        if (recording && vtsModel != null && show)
        {
            // Splits elapsed whole seconds by 60 into two fields, e.g. 75.4 s shows as 01:15.
            int minutes = ((int)recordingSeconds % RECORD_TIME_LIVE2D_MAX_DEFAULT);
            int hours = (((int)recordingSeconds) / RECORD_TIME_LIVE2D_MAX_DEFAULT);
            string length = hours.ToString("00") + ":" + minutes.ToString("00");
            string points = dataPoints.ToString("00000");
            statusText.text = "<b>[REC]</b> (" + points + ", " + length + ")";

            // Progress runs from 0 to 1, e.g. 4 s into an 8 s take gives 0.5.
            float percentRecorded = (recordingSeconds / stopRecordingInSeconds);
            recordingProgressAnimator.SetFloat("Progress", percentRecorded);
            recordingProgressAnimator.gameObject.SetActive(true);

            // Clearing the flag first means no sample is taken on this frame. StopRecording then
            // reads recordingSeconds and dataPoints as they stood.
            if (percentRecorded >= 1f)
            {
                recording = false;
                recordTimerIsNowOver();
            }
            else
            {
                RecordFrame();
            }

            // Incremented after RecordFrame, so the first sample gets timestamp 0 and each
            // timestamp is the time before this frame's delta is added.
            recordingSeconds += Time.deltaTime;
            dataPoints++;
        }
        else
        {
            recordingSeconds = 0f;
            dataPoints = 0;
        }
    }

    private void RecordFrame()
    {
        if (vtsModel == null)
        {
            return;
        }

        // index walks store.parameters and advances only for parameters that pass the same physics
        // filter ModelLoaded used, which keeps both lists aligned.
        int index = 0;

        foreach (ModelParamState paramState in vtsModel.ParamStateController.ParamStates)
        {
            CubismParameter param = paramState.Parameter;
            string paramName = param.Id;
            float paramValue = param.Value;

            if (withPhysicsCurrent ||
                !vtsModel.PhysicsOutputParameters.Contains(param))
            {
                store.parameters[index].values.Add(paramValue);
                store.parameters[index].timestamps.Add(recordingSeconds);
                index++;
            }
        }
    }

    private void saveDataToMotion3(CubismParamTimeSeriesStore parameterStore)
    {
        // recordingSeconds still holds the take length here, because StopRecording resets it only
        // after this call.
        if (store == null ||
            vtsModel == null ||
            recordingSeconds <= 0.0001f)
        {
            Debug.LogError(DEBUG_TAG + " Failed to save .motion3.json data because input data was invalid.");
            return;
        }

        float length = Mathf.Max(recordingSeconds, 0f);

        store.date = GetTimeDate();

        store.frames = dataPoints;
        store.lengthSeconds = length;
        // frames is an int but length is a float, so the division is in floating point; e.g. 480
        // frames over 8.02 s gives 59.85, rounded up to 60 fps.
        store.fps = (int)(Math.Ceiling((double)(store.frames / length)));
        store.parameterCount = store.parameters.Count;

        store.vtsVersion = Application.version;
        store.model = vtsModel.name;
        store.folder = vtsModel.AnimationFolderPath;

        // Stored inverted: true means parameters that never change are switched off by default.
        store.deactivateUnchangedParamsAsDefault = !unchangedParamsIncluded;

        // The save window opens only when no other LeanWindow is open, and the config window is
        // hidden first. Otherwise the samples are cleared.
        if (LeanWindow.NoWindowActive(LeanWindowType.Any))
        {
            if (ConfigWindowController.IsConfigWindowVisible())
            {
                configWindow.Hide();
            }

            motion3Creator.ShowData(parameterStore);
        }
        else
        {
            Debug.LogError(DEBUG_TAG + " Cannot save animation data when other windows are open.");
            clearCachedData();
        }
    }

    /// <summary>
    /// Empties the samples but keeps each series and its parameter binding, so the store can be
    /// refilled for the next take.
    /// </summary>
    private void clearCachedData()
    {
        foreach (CubismParamTimeSeries paramTimeSeries in store.parameters)
        {
            paramTimeSeries.values.Clear();
            paramTimeSeries.timestamps.Clear();
        }
    }

    public static string GetTimeDate()
    {
        // Local time, day first, 24-hour clock.
        return (DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
    }

    public void ToggleRecord()
    {
        // Dropping a pending start first keeps StartRecordingNow from firing after this press has
        // stopped a countdown.
        CancelInvoke("StartRecordingNow");

        recordingProgressAnimator.gameObject.SetActive(false);

        if (vtsModel == null)
        {
            infoWindow.ShowInfo(L.GetString("cannot_perform_no_model_loaded"));
        }
        else
        {
            // A countdown counts as active, so pressing during it cancels instead of restarting.
            if (recording || inCountdown)
            {
                StopRecording();
            }
            else
            {
                StartRecording();
            }
        }
    }

    private void StartRecording()
    {
        int countdownTimeSec = 3;

        Debug.Log(DEBUG_TAG + " Started Live2D recorder countdown. Will start recording in " + countdownTimeSec + " seconds.");
        inCountdown = true;

        countdownAnimator.SetBool("countdown", true);

        recordingClickBlocker.SetActive(true);

        buttonText.text = L.GetString("stop_recording_live2d");

        // Invoke and CancelInvoke name methods by string, so renaming StartRecordingNow or
        // deactivateClickBlocker breaks these calls without a compile error.
        Invoke("StartRecordingNow", (float)countdownTimeSec);
        // Otherwise a deactivation scheduled by an earlier stop would hide the blocker during this
        // countdown.
        CancelInvoke("deactivateClickBlocker");
    }

    private void StartRecordingNow()
    {
        // Clears samples left from an earlier take, including short takes that StopRecording kept
        // without clearing.
        clearCachedData();

        CancelInvoke("deactivateClickBlocker");

        countdownAnimator.SetBool("countdown", false);

        recordingClickBlocker.SetActive(true);

        withPhysicsCurrent = withPhysics;
        inCountdown = false;
        recording = true;

        statusText.text = L.GetString("ready_to_record_live2d");
        recordingMenuIcon.color = recordingColor;

        int paramCount = vtsModel.NamedParams.Count;
        int physParamCount = vtsModel.PhysicsOutputParameters.Count;

        if (withPhysicsCurrent)
        {
            Debug.Log(DEBUG_TAG + " Live2D data recorder started. Will record all " + paramCount + " model parameters, " +
                physParamCount + " of which are physics output parameters.");
        } 
        else 
        {
            Debug.Log(DEBUG_TAG + " Live2D data recorder started. Will record " + (paramCount - physParamCount) + " model parameters and " +
                "ignore " + physParamCount + " physics output parameters.");
        }

        if (!unchangedParamsIncluded)
        {
            Debug.Log(DEBUG_TAG + " Parameters that are unchanged over the whole recording will be automatically turned off. You can manually turn them back on.");
        }

        // Fixed for this take, e.g. a target of 8 stops after 8 s.
        stopRecordingInSeconds = MathExtensions.ClampBetween(recordingSecondsTarget, 2f, maxLive2DAnimRecordTime);
        Debug.Log(DEBUG_TAG + " Will automatically stop recording in " + stopRecordingInSeconds + " seconds.");
    }

    private void recordTimerIsNowOver()
    {
        Debug.Log(DEBUG_TAG + " Animation timer over! Will stop recording and attempt to save animation.");

        StopRecording();
    }

    private void StopRecording(bool success = true)
    {
        // A stop during the countdown or with success false is logged as canceled.
        if (!success || inCountdown)
        {
            Debug.Log(DEBUG_TAG + " Canceled \".motion3.json\" recording.");
        }

        recordingProgressAnimator.gameObject.SetActive(false);

        CancelInvoke("StartRecordingNow");
        CancelInvoke("deactivateClickBlocker");

        recording = false;
        inCountdown = false;

        buttonText.text = L.GetString("start_recording_live2d");
        statusText.text = L.GetString("ready_to_record_live2d");
        recordingMenuIcon.color = nonRecordingColor;

        float recordDurationThreshold = 1.5f;

        // Takes of 1.5 s or less are neither saved nor cleared here; StartRecordingNow clears them
        // before the next take.
        if (recordingSeconds <= recordDurationThreshold)
        {
            if (success) {
                Debug.Log(DEBUG_TAG + " No data was recorded. Got " + dataPoints + " datapoint" + StringHelper.Plural(dataPoints) + " " +
                     "in " + String.Format("{0:0.00}", recordingSeconds) + " seconds. At least " + String.Format("{0:0.00}", recordDurationThreshold) + " seconds are required for an animation. Aborting.");
            } else
            {
                Debug.Log(DEBUG_TAG + " No data was recorded. Aborting.");
            }
        }
        else
        {
            if (success)
            {
                Debug.Log(DEBUG_TAG + " Got " + dataPoints + " frames in " + String.Format("{0:0.000}", recordingSeconds) + " seconds. Preparing to save to \".motion3.json\" file.");
                // Saving reads recordingSeconds and dataPoints, so the reset below must stay after
                // it.
                saveDataToMotion3(store);
            } else
            {
                clearCachedData();
            }
        }

        recordingSeconds = 0f;
        dataPoints = 0;

        // The blocker stays up for 0.1112 s after stopping instead of dropping at once.
        Invoke("deactivateClickBlocker", 0.1112f);

        countdownAnimator.SetBool("countdown", false);
    }

    private void deactivateClickBlocker()
    {
        recordingClickBlocker.SetActive(false);
    }

    public void SavePhysicsParameters(bool savePhysicsParams)
    {
        Debug.Log(DEBUG_TAG + " Physics output parameters will" + (savePhysicsParams ? " " : " not ") + "be saved together with recorded Live2D animations.");
        withPhysics = savePhysicsParams;
        ConfigManager.SetBool(ConfigManager.C_SAVE_PHYSICS_PARAMS_WHEN_RECORDING_LIVE2D, savePhysicsParams);

        if (vtsModel != null)
        {
            // Rebuilding through ModelLoaded stops any take in progress and recreates the store
            // with the new physics filter, which keeps RecordFrame's indexing aligned.
            ModelLoaded(vtsModel);
        }
    }

    public void IncludeUnchangedParameters(bool includeUnchangedParams)
    {
        Debug.Log(DEBUG_TAG + " Unchanged parameters will" + (includeUnchangedParams ? " " : " not ") + "be included in the recording by default.");
        unchangedParamsIncluded = includeUnchangedParams;
        ConfigManager.SetBool(ConfigManager.C_SAVE_UNCHANGED_PARAMS_WHEN_RECORDING_LIVE2D, unchangedParamsIncluded);
    }

    public void ModelLoadStarted(ModelDefinitionJSON loadingModel)
    {
        // Cancels without saving, because the parameters being sampled belong to the outgoing
        // model.
        if (recording || inCountdown)
        {
            StopRecording(false);
        }
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        if (recording || inCountdown)
        {
            StopRecording(false);
        }

        vtsModel = loadedModel;

        if (vtsModel == null)
        {
            return;
        }

        // A fresh store gets series added in ParamStates order, the same order RecordFrame walks.
        store = new CubismParamTimeSeriesStore();

        foreach (ModelParamState paramState in loadedModel.ParamStateController.ParamStates)
        {
            CubismParamTimeSeries newParamTimeSeries = new CubismParamTimeSeries();

            CubismParameter param = paramState.Parameter;
            if (withPhysics ||
                !vtsModel.PhysicsOutputParameters.Contains(param))
            {
                newParamTimeSeries.paramName = param.Id;
                newParamTimeSeries.param = param;
                newParamTimeSeries.isRepeat = MiscExtensions.IsRepeatParameter(param.Id, vtsModel);
                newParamTimeSeries.store = store;
                store.parameters.Add(newParamTimeSeries);
            }
        }
    }

    public void ChangedAnimationTime(string sliderName, int newValue, float percentage)
    {
        // Maps the slider position linearly from 2 s to the max; e.g. 0.5 with a 60 s max gives 31
        // s, shown as 31.
        recordingSecondsTarget = Mathf.Lerp(RECORD_TIME_LIVE2D_MIN, maxLive2DAnimRecordTime, Mathf.Clamp01(percentage));
        recordingSecondsTarget = MathExtensions.ClampBetween(recordingSecondsTarget, RECORD_TIME_LIVE2D_MIN, maxLive2DAnimRecordTime);
        secondsSliderText.text = recordingSecondsTarget.ToString("N0");
    }

    public void DebugModeChanged(bool newDebugModeState)
    {
        
    }
}
