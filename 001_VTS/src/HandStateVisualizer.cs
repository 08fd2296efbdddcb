/*
 * Shows finger and hand openness on UI images and switches a tracking-lost animation. SetValues
 * stores the latest values and counts tracked and lost calls. Update pushes the stored values to
 * the images every frame. checkTrackingState compares the two counts every 1.4 s, starting after 5
 * s, then resets them.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandStateVisualizer : MonoBehaviour
{

    private bool shown;
    public Image[] FingerImages;
    public Animator HandLostAnimator;
    public Image HandOpenCloseImage;
    
    private float handOpenValue;
    private bool trackingLostScreen = true;
    private int lostFrames;
    private int trackedFrames;
    public float[] fingerValues = new float[5];

    void Start()
    {
        if (PlatformHelper.IsSmartphone) return;
        InvokeRepeating(nameof(checkTrackingState), 5, 1.4f);
    }

    private void checkTrackingState()
    {
        // Ties count as lost, including an interval with no SetValues calls (0 >= 0); for example,
        // 10 lost and 12 tracked clears the lost screen.
        if(lostFrames >= trackedFrames)
            trackingLostScreen = true;
        else 
            trackingLostScreen = false;

        trackedFrames = 0;
        lostFrames = 0;
        
        HandLostAnimator.SetBool("active", !trackingLostScreen);
    }
    
    private void Update()
    {
        if (PlatformHelper.IsSmartphone) return;
        setHandOpenOnUI(handOpenValue);
        setFingerOpenOnUI(Finger.THUMB, fingerValues[0]);
        setFingerOpenOnUI(Finger.INDEX, fingerValues[1]);
        setFingerOpenOnUI(Finger.MIDDLE, fingerValues[2]);
        setFingerOpenOnUI(Finger.RING, fingerValues[3]);
        setFingerOpenOnUI(Finger.PINKY, fingerValues[4]);
    }

    private void setHandOpenOnUI(float handOpenness)
    {
        var anchoredPosition =
            MathExtensions.MapAndClamp(handOpenness, 0, 1, 3.5f, 440);
        HandOpenCloseImage.rectTransform.SetRight(anchoredPosition);

    }

    private void setFingerOpenOnUI(Finger finger, float fingerValue)
    {
        // The Finger value is used as an index, so FingerImages needs an element at each index
        // passed in from Update.
        var fingerID = (int) finger;
        FingerImages[fingerID].fillAmount = MathExtensions.ClampBetween(fingerValue, 0f, 1f);
    }

    public void SetValues(bool show, float v1, float v2, float v3, float v4, float v5, float handVal)
    {
        shown = show;
        
        // Inverts handVal, shifts it and scales it, then clamps it to 0..1: handVal 0 gives
        // 0.9991, 0.5 gives 0.4841, and 1 gives 0.
        handOpenValue = Mathf.Clamp01(((1 - handVal) - 0.03f) * 1.03f);

        fingerValues[0] = v1;
        fingerValues[1] = v2;
        fingerValues[2] = v3;
        fingerValues[3] = v4;
        fingerValues[4] = v5;

        if(show) trackedFrames++; else lostFrames++;

    }

    public bool ShowingTrackingLost()
    {
        return trackingLostScreen;
    }
    
    
}
