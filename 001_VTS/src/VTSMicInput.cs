/*
 * Records the selected microphone into a looping 10-second clip played by the attached
 * AudioSource. Each LateUpdate it measures how far playback trails the recording head and seeks
 * the source when the gap drifts too far. If recording has stopped, it tries to reconnect the
 * device. OnAudioFilterRead passes each audio block to MicDataBuffer and MicrophoneConfigItem,
 * then zeroes it so the raw microphone is not heard through this source. StartMicrophoneInput
 * stops any previous capture, reads device caps and starts recording. StopMicrophoneInput ends
 * capture and clears the selection.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(AudioSource))]
public class VTSMicInput : MonoBehaviour
{
    private const int CLIP_LEN_SECONDS = 10;
    private const int SHOW_LATENCY_WARNING_TIMES = 8;
    public AudioSource audioSource;
    public MicrophoneConfigItem MicConfigItem;

    [Tooltip("Will contain the string name of the selected microphone device - read only.")]
    public string selectedDevice;

    [SerializeField]
    [Range(0f, 100f)]
    [Tooltip("Microphone input volume control.")]
    private float micInputVolume = 100;

    [SerializeField]
    [Tooltip("Requested microphone input frequency")]
    private int micFrequency = 48000;

    /// <summary>
    /// Values set through this property are clamped to 0 to 96000 Hz and truncated to an integer.
    /// </summary>
    public float MicFrequency {
        get => micFrequency;
        set => micFrequency = (int)Mathf.Clamp(value, 0, 96000);
    }

    [Range(0.01f, 0.2f)]
    [Tooltip("Threshold time to resynchronize Microphone and AudioSource")]
    public float latencyTolerance = 0.05f;

    [Range(0.01f, 0.2f)]
    [Tooltip("Buffer time for reflecting Microphone input as AudioSource (too low can cause noise)")]
    public float bufferTime = 0.03f;

    private bool micSelected = false;

    int minFreq;
    int maxFreq;

    [SerializeField]
    float latency;

    /// <summary>
    /// A warning is logged while this is at most 8. stopMicrophone resets it to 0 only when a
    /// device was selected, so the count before the first restart starts at 1.
    /// </summary>
    private int shownLatencyWarningTimes = 1;

    private bool micReconnectionCheckAllowed = true;

    private List<string> allMicrophones = new List<string>();
    void Awake()
    {
    }

    void Start()
    {
        audioSource.loop = true;
        audioSource.mute = false;

        audioSource.volume = micInputVolume / 100f;
    }

    /// <summary>
    /// A reconnect retry skips the stop and the caps query and reuses the current frequency.
    /// </summary>
    public void StartMicrophoneInput(string micName, bool fromMicDisconnectedRetry)
    {
        if (!fromMicDisconnectedRetry)
        {
            stopMicrophone();
        }

        selectedDevice = micName;
        micSelected = true;

        if (!fromMicDisconnectedRetry)
        {
            GetMicCaps();
        }
        startMicrophone(fromMicDisconnectedRetry);
    }

    public void StopMicrophoneInput()
    {
        stopMicrophone();
        selectedDevice = string.Empty;
        micSelected = false;
    }

    void OnDisable()
    {
        stopMicrophone();
    }

    public void GetMicCaps()
    {
        if (!micSelected)
        {
            return;
        }

        // Unity reports 0 for both when the device accepts any rate; 44100 is then used as the
        // cap.
        Microphone.GetDeviceCaps(selectedDevice, out minFreq, out maxFreq);
        if (minFreq == 0 && maxFreq == 0)
        {
            Debug.LogWarning($"[AudioLipsync] GetMicCaps warning:: min and max frequencies are 0.");
            minFreq = 44100;
            maxFreq = 44100;
        }
        // Lowers the stored request for later starts too. For example, 48000 requested on a
        // 44100-max device becomes 44100.
        if (micFrequency > maxFreq)
        {
            micFrequency = maxFreq;
        }
    }

    private void startMicrophone(bool fromMicDisconnectedRetry)
    {
        if (!micSelected)
        {
            return;
        }

        audioSource.clip = Microphone.Start(selectedDevice, true, CLIP_LEN_SECONDS, micFrequency);

        Stopwatch sw = new Stopwatch();
        sw = Stopwatch.StartNew();
        // Blocks the main thread for up to 1 second, polling every millisecond until the device
        // has written samples.
        while (Microphone.GetPosition(selectedDevice) <= 0 && sw.Elapsed.TotalMilliseconds < 1000)
        {
            Thread.Sleep(1);
        }

        if (Microphone.GetPosition(selectedDevice) <= 0)
        {
            // On a retry, micSelected stays true, so checkLatency keeps trying to reconnect on
            // later frames.
            if (fromMicDisconnectedRetry)
            {
                // silent fail, checking for available microphones
                return;
            }
            else {
                Debug.LogError($"[AudioLipsync] Failed to initialize microphone \"{selectedDevice}\" (timeout). Deactivating microphone.");
                stopMicrophone();
                return;
            }
        }

        audioSource.Play();
        // Set only after recording has actually begun.
        LipsyncProvider.MicActive = true;
    }

    private void stopMicrophone()
    {
        // These run even when nothing is selected, so the shared state always reads as no mic.
        LipsyncProvider.MicActive = false;

        MicDataBuffer.SetHasNoValidData();

        // `this == null` uses Unity's destroyed-object check, which guards calls made during
        // teardown.
        if (!micSelected || this == null)
        {
            return;
        }

        if (audioSource != null && audioSource.clip != null && audioSource.clip.name == "Microphone")
        {
            audioSource.Stop();
        }

        if (LipsyncHelper.HasOcculusVRLipsync())
        {
            // Requires an OVRLipSyncContext on this GameObject whenever OVR lipsync is available.
            GetComponent<OVRLipSyncContext>().ResetContext();
        }

        shownLatencyWarningTimes = 0;

        Microphone.End(selectedDevice);
    }

    private void LateUpdate()
    {
        if (micSelected)
        {
            checkLatency();
        }
    }

    void checkLatency()
    {
        if (!(micSelected && audioSource.clip != null && selectedDevice != null))
        {
            return;
        }

        AudioClip clip = audioSource.clip;

        // Converts the recording position from samples to seconds so it can be compared with
        // audioSource.time.
        float microphonePosition = (float)Microphone.GetPosition(selectedDevice) / (float)micFrequency;
        float sourcePosition = audioSource.time;

        latency = microphonePosition - sourcePosition;
        // Corrects wraparound in the 10-second loop. Mic at 0.5 s and source at 9.8 s gives -9.3,
        // which is below -5, so it becomes 0.7.
        if (latency < -clip.length / 2)
        {
            latency += clip.length;
        }

        // A latency of zero or less means playback has caught up with or passed the recording
        // head.
        if (Mathf.Abs(latency) > latencyTolerance + bufferTime || latency <= 0)
        {
            if (Microphone.IsRecording(selectedDevice))
            {
                // Seeks to bufferTime behind the recording head: 0.7 s latency with the mic at 0.5
                // s gives 0.47. The result is clamped at 0 instead of wrapping to the clip's end.
                float newAudioSourcePosition = microphonePosition - bufferTime;
                if (newAudioSourcePosition <= 0)
                {
                    newAudioSourcePosition = 0;
                }

                audioSource.time = newAudioSourcePosition;

                if (shownLatencyWarningTimes <= SHOW_LATENCY_WARNING_TIMES)
                {
                    string willStopLoggingText = shownLatencyWarningTimes == SHOW_LATENCY_WARNING_TIMES
                        ? " This warning will not be shown again before the microphone is restarted."
                        : "";

                    string latencyMinusIndicator = latency < 0 ? " (negative)" : "";

                    Debug.LogWarning($"{MicrophoneConfigItem.LOG_TAG} Microphone and AudioSource went out of sync ({shownLatencyWarningTimes}). " +
                        $"Latency: {latency:0.000000} seconds{latencyMinusIndicator}, " +
                        $"new source time: {newAudioSourcePosition:0.000000}." + willStopLoggingText);

                    shownLatencyWarningTimes++;
                }
            }
            else
            {
                // Reconnect attempts are limited to one every 0.81 s by the flag and delayed reset
                // below.
                if (micReconnectionCheckAllowed == true && selectedDevice != null && !selectedDevice.IsNullOrEmptyOrWhitespace())
                {
                    // to fix when for example someone plugs a usb-webcam in which registers itself as microphone and then disappears again or similar happens
                    allMicrophones = Microphone.devices.ToList();
                    StartMicrophoneInput(selectedDevice, true);
                    Debug.LogWarning($"[AudioLipsync] Microphone \"{selectedDevice}\" was active but lost connection. This can happen when you plug any webcams or microphones in/out. Trying to reconnect...");

                    micReconnectionCheckAllowed = false;
                    this.Invoke(nameof(allowNextMicConnectionCheck), 0.81f);
                }
            }
        }
    }

    private void allowNextMicConnectionCheck()
    {
        micReconnectionCheckAllowed = true;
    }

    private void OnAudioFilterRead(float[] data, int channels)
    {
        // Empty or unselected input marks the buffer invalid so readers do not use stale samples.
        if (!micSelected || data == null || data.Length == 0)
        {
            MicDataBuffer.SetHasNoValidData();
            return;
        }

        MicDataBuffer.MicDataRead(data, channels);
        MicConfigItem.GotAudioData(data, channels);

        // Zeroing after forwarding means consumers get the real samples while this AudioSource
        // outputs silence.
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = 0; // silences audio output
        }
    }
}
