/*
 * Drives screen recording on phones only, through the IScreenRecorder interface. On other
 * platforms Awake destroys the record card, this object and the stop button, then returns.
 * ToggleRecord either starts a 3-second countdown that invokes StartRecording by name, or cancels
 * the countdown and stops an active recording. A successful start schedules an automatic
 * StopRecording. The recorder's availability callback stores the video path and opens the
 * after-recording window, and Save, Share, Preview and Discard act on that path. Update shows
 * elapsed time. A microphone change persists the setting and rebuilds the recorder unless a
 * recording is running.
 */
using UnityEngine;
using System;
using VoxelBusters.ScreenRecorderKit;
using TMPro;
using Lean.Gui;
using InfoWindowNamespace;
using IngameDebugConsole;
using System.IO;

public class ScreenRecording : MonoBehaviour
{
    private const string LOG_TAG = "[ScreenRecorder]";

    /// <summary>
    /// When true, non-subscribers get a notice and a 10-second automatic stop instead of the
    /// one-hour one.
    /// </summary>
    private static bool RECORDING_REQUIRES_MOBILE_PRO = false;

    public TextMeshProUGUI statusText;
    public TextMeshProUGUI buttonText;
    public Animator countdownAnimator;
    public UnityEngine.UI.RawImage recordingMenuIcon;
    public LeanToggle useMicrophoneToggle;
    public GameObject stopRecordingButton;
    public LeanWindow afterRecordingWindow;

    public IAPManager subscriptionManager;

    public InfoWindow infoWindow;

    Color nonRecordingColor = new Color(0.9f, 0.9f, 0.9f);

    Color recordingColor = new Color(0.95f, 0.2f, 0.2f);

    public GameObject recordCard;

    private IScreenRecorder recorder;

    private bool useMicrophone = true;

    private string previewFilePath;

    private void Awake()
    {

        // The after-recording window stays hidden until a recording becomes available.
        afterRecordingWindow.GetComponent<CanvasGroup>().alpha = 0;
        afterRecordingWindow.TurnOff();


        if (!PlatformHelper.IsSmartphone)
        {
            // disable for all platforms other than iOS and Android (e.g. Windows, OSX)
            // don't know when this might work for Windows/OSX...

            Debug.Log(LOG_TAG + " Will not initialize screen recording library because it is only available on iOS and Android.");

            // Destroy takes effect at the end of the frame. The early return is what keeps the
            // rest of Awake from building a recorder.
            UnityEngine.Object.Destroy(recordCard);
            UnityEngine.Object.Destroy(this.gameObject);
            Destroy(stopRecordingButton);

            return;
        }

        Debug.Log(LOG_TAG + " Preparing Android/iOS screen recorder library.");

        recordingMenuIcon.color = nonRecordingColor;

        stopRecordingButton.SetActive(false);

        RectTransform rectTransform = (RectTransform)afterRecordingWindow.transform;
        rectTransform.SetLeft(0);
        rectTransform.SetRight(0);

        statusText.text = L.GetString(Keys.ready_to_record);

        // The returned value becomes the microphone setting used by createRecorder below.
        useMicrophone = ConfigManager.SetToggle(useMicrophoneToggle, ConfigManager.C_RECORD_MICROPHONE);

        createRecorder();
    }

    void OnApplicationQuit()
    {
        recorder = null;
    }

    private bool recording = false;

    private void Update()
    {
        if (recording)
        {
            // Example: 125.4 seconds gives minutes 2 and seconds 5, shown as "2:05". The cast to
            // int happens before % and /.
            recordingSeconds += Time.deltaTime;

            int seconds = (int)recordingSeconds % 60;
            int minutes = (int)recordingSeconds / 60;

            string duration = minutes + ":" + seconds.ToString("00");
            statusText.text = L.GetString(Keys.now_recording) + " (" + duration + ")";
        }
        else
        {
            // Resetting while idle makes the next recording's display start at 0:00.
            recordingSeconds = 0;
        }
    }

    private void createRecorder()
    {
        // The recorder is never replaced mid-recording, so a running session keeps its recorder
        // and callback.
        if (recorder != null && recorder.IsRecording())
        {
            // dont recreate recorder while recording
            return;
        }

        // Each call builds a fresh recorder from the current microphone setting. Listeners are
        // registered again because they belong to the new instance.
        var builder = ScreenRecorderBuilder.CreateVideoRecorder(new VideoRecorderRuntimeSettings(useMicrophone));

        recorder = builder.Build();

        registerListeners();
    }


    private void registerListeners()
    {
        if (recorder is null)
        {
            return;
        }

        recorder.SetOnRecordingAvailable(result =>
        {
            try
            {
                // `as string` yields null when Data is not a string, which leaves
                // IsPreviewAvailable false.
                previewFilePath = result.Data as string;


                Debug.Log($"{LOG_TAG} Done recording. Recording available at: " + previewFilePath);

                afterRecordingWindow.TurnOn();
            }
            catch (Exception e)
            {
                Debug.LogError($"{LOG_TAG} Screen recorder error while processing SetOnRecordingAvailable result: {e}");
            }
        });
    }


    public void Initialise()
    {
        createRecorder();
    }

    public bool IsRecordingAPIAvailable()
    {
        // The recorder is built lazily, so this check works even if Awake's build left it null.
        if (recorder == null)
        {
            createRecorder();
        }


        return this.recorder != null && this.recorder.CanRecord();
    }

    public bool IsRecording()
    {
        if (recorder is null)
        {
            return false;
        }

        return this.recorder.IsRecording();
    }

    public bool IsPreviewAvailable()
    {
        return !string.IsNullOrEmpty(previewFilePath);
    }

    public string GetPreviewFilePath()
    {
        return previewFilePath;
    }

    public void SavePreview()
    {
        Debug.Log($"{LOG_TAG} Saving recorded video file to " + GetPreviewFilePath());

        if(IsPreviewAvailable())
        {
            this.recorder.SaveRecording(null, (result, error) =>
            {
                // A null error is the success signal here. The result path is only logged, and the
                // user sees the preview file's name.
                if (error == null)
                {
                    // success

                    Debug.Log($"{LOG_TAG} Saved preview to gallery: " + (result != null ? result.Path : "<unknown>"));

                    string filename = Path.GetFileName(previewFilePath);

                    infoWindow.ShowInfo(string.Format(L.GetString(Keys.saved_to_gallery), filename), null,hardClose: false);
                }
                else
                {
                    Debug.LogError($"{LOG_TAG} Tried to save recording but failed. Reason: {error}");
                    infoWindow.ShowInfo(L.GetString(Keys.error_general_m_logs),null);
                }
            });
        }
        else
        {
            Debug.LogWarning($"{LOG_TAG} Preview recording not available. Wait for recording to become available.");
            infoWindow.ShowInfo(L.GetString(Keys.error_general_m_logs),null);
        }
    }

    public void SharePreview()
    {
        if (IsPreviewAvailable())
        {
            this.recorder.ShareRecording(null, null, null);
            Debug.Log($"{LOG_TAG} Sharint video preview.");
        }
        else
        {
            Debug.LogError($"{LOG_TAG} Preview not available to share.");
        }
    }


    public void ToggleRecord()
    {
        // Any pending countdown is cancelled first, so repeated taps never queue two
        // StartRecording calls.
        CancelInvoke("StartRecording");
        countdownAnimator.SetBool("countdown", false);

        // The UI is reset to idle first; only the branch that starts a countdown reapplies the
        // recording look.
        recordingMenuIcon.color = nonRecordingColor;
        stopRecordingButton.SetActive(false);

        buttonText.text = L.GetString(Keys.start_recording);

        if (IsRecordingAPIAvailable())
        {
            statusText.text = L.GetString(Keys.ready_to_record);
            // A tap during the countdown cancels it; a tap while recording stops the recording.
            if (recordCountdownActive || recording)
            {
                recordCountdownActive = false;
                recordingMenuIcon.color = nonRecordingColor;

                if (recording)
                {
                    StopRecording();
                }
            }
            else
            {
                recordCountdownActive = true;
                stopRecordingButton.SetActive(true);
                buttonText.text = L.GetString(Keys.stop_recording);

                statusText.text = L.GetString(Keys.starting_recording_in_3_seconds);
                countdownAnimator.SetBool("countdown", true);

                recordingMenuIcon.color = recordingColor;

                // StartRecording is invoked by its name, so renaming it breaks this delay. The 3
                // seconds matches the status text above.
                Invoke("StartRecording", 3);

                if (RECORDING_REQUIRES_MOBILE_PRO && !subscriptionManager.IsSubscribed())
                {
                    infoWindow.ShowInfo(L.GetString(Keys.without_pro_record_10_seconds), null, hardClose: false);
                }
            }
        }
        else
        {
            recordCountdownActive = false;
            stopRecordingButton.SetActive(false);
            statusText.text = L.GetString(Keys.recording_unavailable_on_this_device);
            Debug.LogError($"{LOG_TAG} Screen recording API unavailable.");
        }


    }

    private bool recordCountdownActive = false;

    private float recordingSeconds = 0;

    public void StartRecording()
    {
        // Rebuilding before each start applies a microphone change made since the last recording.
        createRecorder();

        // The flag stays false until the start callback reports success, so the elapsed-time
        // display does not run during startup.
        recording = false;


        countdownAnimator.SetBool("countdown", false);
        this.recorder.StartRecording((success, error) =>
        {

            if (success)
            {
                recording = true;

                Debug.Log($"{LOG_TAG} Successfully started recording.");

                // Any earlier automatic stop is cleared before a new one is scheduled.
                CancelInvoke("StopRecording");

                if (RECORDING_REQUIRES_MOBILE_PRO && !subscriptionManager.IsSubscribed())
                {
                    Invoke("StopRecording", 10);
                }
                else
                {
                    // Subscribers, or everyone while the flag is false, are capped at one hour
                    // (3600 seconds).
                    Invoke("StopRecording", 3600);
                }
            }
            else
            {
                recording = false;

                Debug.LogError($"{LOG_TAG} Failed to start recording. Reason: {error}");

                buttonText.text = L.GetString(Keys.start_recording);
                statusText.text = L.GetString(Keys.recording_unavailable_on_this_device);
                recordingMenuIcon.color = nonRecordingColor;
                stopRecordingButton.SetActive(false);
                recordCountdownActive = false;
            }
        });
    }

    public void StopRecording()
    {
        // Cancelling the scheduled automatic stop keeps a manual stop from firing a second time.
        // The UI is reset before the recorder check, so this also serves as a plain cancel.
        CancelInvoke("StopRecording");
        recording = false;
        recordCountdownActive = false;

        recordingMenuIcon.color = nonRecordingColor;
        stopRecordingButton.SetActive(false);

        buttonText.text = L.GetString(Keys.start_recording);
        statusText.text = L.GetString(Keys.ready_to_record);

        // The native stop is requested only when the recorder reports an active recording.
        // Stopping an idle recorder is skipped.
        if (recorder is not null && this.recorder.IsRecording())
        {
            this.recorder.StopRecording((success, error) =>
            {
                if (success)
                {
                    Debug.Log($"{LOG_TAG} Successfully stopped recording.");
                }
                else
                {
                    Debug.LogError($"{LOG_TAG} Failed to stop recording. Reason: {error}");
                }
            });
        }
    }


    #region Preview
    public void Preview()
    {
        if (IsPreviewAvailable())
        {
            recorder.OpenRecording((success, error) =>
            {
                Debug.Log($"{LOG_TAG} Opened recording preview. Success: " + (success ? "Yes" : $"Failed [{error}]"));
            });
        }
        else
        {
            Debug.LogError($"{LOG_TAG} Recording preview not available.");
        }
    }

    public void Discard()
    {
       // Both outcomes clear the path and close the window, so preview actions become unavailable
       // even when nothing was discarded.
       recorder.DiscardRecording((success, error) =>
       {
            if (success)
            {
                Debug.Log($"{LOG_TAG} Successfully discarded recording.");

                previewFilePath = null;

                afterRecordingWindow.TurnOff();
            }
            else
            {
                Debug.Log($"{LOG_TAG} Tried to discard recording but failed: No recording active. Ignoring.");

                previewFilePath = null;

                afterRecordingWindow.TurnOff();
            }
        });
    }

    #endregion Preview

    public void UseMicrophone(bool useMic)
    {
        useMicrophone = useMic;

        ConfigManager.SetBool(ConfigManager.C_RECORD_MICROPHONE, useMic);

        // While recording, only the saved setting changes. StartRecording rebuilds the recorder
        // before the next session.
        if(recorder != null && recorder.IsRecording())
        {
            Debug.LogWarning(LOG_TAG + " Cannot change microphone while recording. Change will apply to next recording.");
        }
        else
        {
            createRecorder();
        }
    }

}
