/*
 * Drives a two-channel peak meter whose work is split between the audio callback and the frame
 * loop. GotDataCalcVU is called with each audio buffer and stores a level from 0 to 1 for each
 * channel. Update then smooths those levels into the left and right AudioMeterBar. The updatingBar
 * flag gates the audio-side calculation; SetBarActive and Update set it, and ClearBarNow resets
 * both level arrays. When sound is supported, the bar hides itself shortly after start.
 */
using UnityEngine;

public class VUBarLeftRight : MonoBehaviour {
    bool currentActiveState = true;
    public AudioMeterBar VULeft;
    public AudioMeterBar VURight;

    [SerializeField]
    private volatile bool updatingBar;

    // --- Main-thread smoothing & decay ---
    volatile float[] vuLevelsDB = new float[] { -80f, -80f };
    float[] smoothedLevelsDB = new float[] { -80f, -80f };

    void Start() {
        if (PlatformHelper.SupportsSound)
            Invoke(nameof(setBarInactiveDelayedAtAppStart), 1.1f);
    }

    public void GotDataCalcVU(float[] data, int channelCount) {
        // Only stereo buffers are measured; any other channel count leaves the last levels in
        // place.
        if (!updatingBar || data == null || channelCount != 2) {
            return;
        }

        if (vuLevelsDB.Length != channelCount) {
            vuLevelsDB = new float[channelCount];
            smoothedLevelsDB = new float[channelCount];
        }

        for (int c = 0; c < channelCount; c++) {
            vuLevelsDB[c] = 0.0f;
        }

        // Samples are interleaved, so data[i + c] is channel c of one frame; the loop keeps each
        // channel's absolute peak.
        for (int i = 0; i < data.Length; i += channelCount) {
            for (int c = 0; c < channelCount; c++) {
                float absSample = Mathf.Abs(data[i + c]);
                if (absSample > vuLevelsDB[c]) {
                    vuLevelsDB[c] = absSample;
                }
            }
        }

        for (int c = 0; c < channelCount; c++) {
            // The tiny offset keeps Log10 off zero; a peak of 0.1 gives -20 dB, which InverseLerp
            // maps to about 0.67 on the -60 to 0 dB scale.
            float db = Mathf.Clamp(
                20f * Mathf.Log10(vuLevelsDB[c] + 1e-07f),
                -96f,
                0f
            );
            vuLevelsDB[c] = Mathf.InverseLerp(-60f, 0f, db);
        }
    }

    void setBarInactiveDelayedAtAppStart() {
        SetBarActive(false);
    }

    public void SetBarActive(bool newActiveState) {
        if (newActiveState != currentActiveState) {
            ClearBarNow();
            updatingBar = newActiveState;
            currentActiveState = newActiveState;
            gameObject.SetActive(newActiveState);
        }
    }

    public void ClearBarNow() {
        VULeft?.ClearNow();
        VURight?.ClearNow();
        vuLevelsDB = new float[2];
        smoothedLevelsDB = new float[2];
        for(int i=0; i<2; i++) {
            vuLevelsDB[i] = 0f;
            smoothedLevelsDB[i] = 0f;
        }
    }

    private void Update() {
        if (!PlatformHelper.SupportsSound) {
            return;
        }

        if (VULeft.isActiveAndEnabled || VURight.isActiveAndEnabled) {
            updatingBar = true;
            // Falling levels drop by 0.35 per second, so a full bar takes about three seconds to
            // empty, while rises show at once.
            float decayAmount = 0.35f * Time.deltaTime;

            // Smooth and decay loop over N channels
            for (int i = 0; i < vuLevelsDB.Length; i++) {
                if (vuLevelsDB[i] > smoothedLevelsDB[i]) {
                    smoothedLevelsDB[i] = vuLevelsDB[i];
                } else {
                    smoothedLevelsDB[i] -= decayAmount;
                    if (smoothedLevelsDB[i] < vuLevelsDB[i]) {
                        smoothedLevelsDB[i] = vuLevelsDB[i];
                    }
                }
            }

            VULeft.SetValue(smoothedLevelsDB[0]);
            VURight.SetValue(smoothedLevelsDB[1]);
        }
    }
}
