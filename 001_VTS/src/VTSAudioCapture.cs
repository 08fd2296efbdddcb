/*
 * Sits in the audio filter chain of its GameObject. Each buffer Unity passes in first goes to the
 * registered listeners with the OBS volume. It is then scaled by the in-app volume and measured by
 * the VTS meter. Last, microphone samples are added when a buffer of matching size is ready. The
 * mute and volume methods are called from outside the audio callback, while the lock guards the
 * listener list that the callback walks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VTSAudioCapture : MonoBehaviour {
    public bool AudioIsOn;
    public VUBarLeftRight VUBar_VTS;
    public VUBarLeftRight VUBar_OBS;

    [Range(0, 3)]
    public float MicVolume = 1f;
    private bool playInVTS = true;
    private bool sendToOBS = true;
    /// <summary>
    /// When true, app audio stays audible even while playInVTS is off; ForcePlayback sets it.
    /// </summary>
    private bool audioPlaybackForcedOn;

    public int ActiveListenerCount;

    private float volume_VTS;
    private float volume_OBS;

    public static VTSAudioCapture Instance { get; private set; }

    private void Awake() {
        ActiveListenerCount = 0;
        Instance = this;
        Debug.Log($"{VTSAudioConstants.LOG_TAG} Initialized audio system.");
    }

    public void ForcePlayback(bool forcedOn) {
        audioPlaybackForcedOn = forcedOn;
    }

    public void ChangedAutioSettings_PlayInVTS(bool muted, float volume) {
        // muted equal to playInVTS means the on/off state is flipping, so the meter is cleared
        // before the change.
        if (muted == playInVTS) {
            VUBar_VTS.ClearBarNow();
        }
        playInVTS = !muted;
        volume_VTS = volume.Clamp01();
    }

    public void ChangedAutioSettings_SendToOBS(bool muted, float volume) {
        if (muted == sendToOBS) {
            VUBar_OBS.ClearBarNow();
        }
        sendToOBS = !muted;
        volume_OBS = volume.Clamp01();
    }

    public bool SendAudioToOBS() {
        return sendToOBS && volume_OBS > 0;
    }
    /// <summary>
    /// Static, so one list is shared by every instance; duplicates are skipped, and both methods
    /// refresh ActiveListenerCount under the lock.
    /// </summary>
    private static readonly List<Action<float[], int, float>> listeners = new List<Action<float[], int, float>>();

    public void RegisterListener(Action<float[], int, float> callback) {
        lock (listeners) {
            if (!listeners.Contains(callback)) {
                listeners.Add(callback);
                Debug.Log($"{VTSAudioConstants.LOG_TAG} Listener registered ({listeners.Count} total)");
            }
            ActiveListenerCount = listeners.Count;
        }
    }

    public void UnregisterListener(Action<float[], int, float> callback) {
        lock (listeners) {
            if (listeners.Remove(callback)) {
                Debug.Log($"{VTSAudioConstants.LOG_TAG} Listener unregistered ({listeners.Count} total)");
            }
            ActiveListenerCount = listeners.Count;
        }
    }

    private void OnAudioFilterRead(float[] data, int channels) {
        if (data == null || data.Length == 0 || channels <= 0) {
            return;
        }

        // Listeners get the samples before any local volume scaling, along with volume_OBS.
        float outputVolume = sendToOBS ? volume_OBS : 0;
        if (outputVolume > 0.000001f && listeners != null) {
            lock (listeners) {
                foreach (var listener in listeners) {
                    listener(data, channels, volume_OBS);
                }
            }
        }

        bool shouldOutputAudio = playInVTS || audioPlaybackForcedOn;
        float appliedVolume = shouldOutputAudio ? volume_VTS : 0f;
        // Volumes of 0.99 or more leave samples untouched; 0.5 halves each one, and a muted app
        // zeroes them.
        if (appliedVolume < 0.99f) {
            for (int i = 0; i < data.Length; i++) {
                data[i] *= appliedVolume;
            }
        }

        // Metering runs after scaling but before the microphone mix, so the bar reflects only app
        // audio.
        VUBar_VTS.GotDataCalcVU(data, channels);

        if(MicDataBuffer.HasValidData()) {
            float[] extraAudioData = MicDataBuffer.GetAudioData_OnlyCallFromAudioThread();
            // Microphone samples are mixed in only when their count matches this buffer exactly.
            if (extraAudioData != null && extraAudioData.Length == data.Length) {
                for (int i = 0; i < data.Length; i++) {
                    data[i] += extraAudioData[i];
                }
            }
        }
    }
}
