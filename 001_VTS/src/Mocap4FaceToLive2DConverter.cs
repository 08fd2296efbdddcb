/*
 * Turns one frame of named blendshape weights into Live2D face parameters and returns display
 * values to the caller. Execute reads each weight by name through getBlendshape. It derives
 * position, head angles, eye gaze, tongue, brows, eye openness, smile and mouth opening, and
 * passes each to faceParameters.TryAddValue. It also writes position, head angles and eye vectors
 * back onto the same tracking-data object. State kept between calls holds sliding windows for
 * mouth-X smoothing, blink detection and long eye closure, plus blink and cooldown counters; fps()
 * halves every frame count when the half-rate options are chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Convert from Mocap4Face blendshapes to Live2D parameters.
/// </summary>
public class Mocap4FaceToLive2DConverter : MonoBehaviour,
    IARCoreToLive2DConverter
{
    /// <summary>
    /// Supplies the sensitivity values (brow, eye open, mouth smile, mouth open, blink) that scale
    /// or shift the outputs in Execute.
    /// </summary>
    public GeneralTrackingConfig config;

    /// <summary>
    /// Read by fps() on every window check, so it must be assigned before Execute runs or that call
    /// throws.
    /// </summary>
    public FPSController fpsManager;

    /// <summary>
    /// Set and cleared only by Init and Terminate; Execute does not read it.
    /// </summary>
    private bool initialized = false;

    // Track window of some frames, if there's a significant diff, time to blink. 
    private const int BLINK_TRACK_FRAMES_WINDOW_SIZE = 6;
    /// <summary>
    /// Number of frames the eyelids are forced shut once a blink is detected, before fps() halving.
    /// </summary>
    private const int BLINK_FOR_FRAMES = 12;

    // Cooldown after blinking. Prevents almost all eyelids from closing.
    private const int BLOCK_BLINK_FOR_FRAMES = 16;

    /// <summary>
    /// Frames averaged to detect eyes held closed, as opposed to a quick blink.
    /// </summary>
    private const int EYE_CLOSED_SLIDING_WINDOW_SIZE = 8;
    /// <summary>
    /// Frames of mouth X averaged before they feed head roll, so the roll is not jittered by
    /// single-frame mouth movement.
    /// </summary>
    private const int MOUTH_X_SMOOTHING_FRAMES = 18;

    /// <summary>
    /// Replaced wholesale by the incoming frame's dictionary in each Execute; getBlendshape reads
    /// from it.
    /// </summary>
    private Dictionary<string, float> blendshapes = new Dictionary<string, float>();

    /// <summary>
    /// Remaining forced-closed frames; the blink branch of Execute sets it and then counts it down
    /// once per frame.
    /// </summary>
    private int currentBlinkFrames = 0;
    /// <summary>
    /// Remaining cooldown frames. It starts longer than the blink, so the detection window stays
    /// cleared past the end of the forced close.
    /// </summary>
    private int currentBlinkBlockFrames = 0;
    private List<float> eyeOpenSlidingWindow = new List<float>();
    private List<float> lastBlinkValues = new List<float>();
    private List<float> lastMouthXValues = new List<float>();

    /// <summary>
    /// Skipped when already initialized or on iPhone, desktop or Mac, so on those platforms the
    /// flag stays false.
    /// </summary>
    public void Init()
    {
        if ( initialized || PlatformHelper.IsIphone || PlatformHelper.IsDesktop || PlatformHelper.IsMac)
        {
            return;
        }

        initialized = true;
    }

    public void Terminate()
    {
        if (!initialized || PlatformHelper.IsIphone || PlatformHelper.IsDesktop || PlatformHelper.IsMac)
        {
            return;
        }

        initialized = false;
    }

    /// <summary>
    /// Does nothing on iPhone, desktop or Mac. Elsewhere, faceTrackingData must actually be an
    /// ARKitFaceTrackingData, or the cast throws InvalidCastException.
    /// </summary>
    public void Execute(FaceTrackingData faceTrackingData,
        FaceParameters faceParameters
    )
    {
        if (PlatformHelper.IsIphone || PlatformHelper.IsDesktop || PlatformHelper.IsMac) 
        {
            return;
        }

        var convertedData = (ARKitFaceTrackingData)faceTrackingData;

        // The dictionary is taken by reference; a null here is tolerated because getBlendshape
        // then returns 0 for every name.
        blendshapes = convertedData.BlendShapes;

        // Landscape adds 0.12 to the size value below, which pushes the computed face Z toward the
        // far end.
        bool isLandscape = false;
        if (Input.deviceOrientation==DeviceOrientation.LandscapeLeft ||
            Input.deviceOrientation==DeviceOrientation.LandscapeRight)
        {
            isLandscape = true;
        }

        // Mouth X (Must run before head angle Z)
        var mouthX = MathExtensions.ClampBetween(
            getBlendshape(Mocap4FaceBlendshapes.mouthLeft) -
            getBlendshape(Mocap4FaceBlendshapes.mouthRight) * 1.03f, -1f, 1f
        );

        // Right is weighted 1.03 against left: left 0.5 and right 0.2 give 0.5 - 0.206 = 0.294,
        // then clamped to [-1, 1].
        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.MouthX, mouthX
        );

        // Mouth X Smoothing
        if (lastMouthXValues.Count >= fps(MOUTH_X_SMOOTHING_FRAMES))
        {
            // At the limit one entry is dropped before the new one is added, giving a first-in,
            // first-out window of fps(18) values (18, or 9 at half rate).
            lastMouthXValues.RemoveAt(0);
        }

        lastMouthXValues.Add(mouthX);

        // The list always holds the value just added, so the empty branch is not reached in
        // practice.
        var averageMouthX = lastMouthXValues.Count > 0 ? lastMouthXValues.Average() : 0f;

        // Face x,y,z
        var fakePosX = getBlendshape(Mocap4FaceBlendshapes.posX);
        var fakePosY = getBlendshape(Mocap4FaceBlendshapes.posY);
        // The square root is taken before the landscape offset; size 0.25 gives 0.5 in portrait
        // and 0.62 in landscape.
        var fakeSize = Mathf.Sqrt(getBlendshape(Mocap4FaceBlendshapes.size)) + (isLandscape ? 0.12f : 0f);

        var faceX = MathExtensions.ClampBetween(
            MathExtensions.Map(fakePosX, 0f, 1f, -15f, 15f), -20,20
        );
        var faceY = MathExtensions.ClampBetween(
            MathExtensions.Map(fakePosY, 0f, 1f, -15f, 15f), -20,20
        );
        // The output range is reversed (10 down to -10), so a larger face size gives a smaller Z.
        var faceZ = MathExtensions.ClampBetween(
            MathExtensions.Map(fakeSize, 0.2f, 1.5f, 10f, -10f), -15,15
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.FacePositionX,
            faceX
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.FacePositionY,
            faceY
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ,
            faceZ
        );

        // Update display pos
        convertedData.position = new Vector3(faceX, faceY, faceZ);

        // Head X
        var modelAngleX = MathExtensions.ClampBetween(
            MathExtensions.Map(
                getBlendshape(Mocap4FaceBlendshapes.headLeft) -
                getBlendshape(Mocap4FaceBlendshapes.headRight),
                -0.5f, 0.5f, -50f, 50f
            ), -89f, 89f
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX,
            modelAngleX
        );

        // Head Y
        var modelAngleY = MathExtensions.ClampBetween(
            MathExtensions.Map(
                getBlendshape(Mocap4FaceBlendshapes.headUp) -
                getBlendshape(Mocap4FaceBlendshapes.headDown),
                -0.5f, 0.5f, -58f, 58f
            ), -89f, 89f
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY,
            modelAngleY
        );

        // Head Z
        var modelAngleZ = MathExtensions.ClampBetween(
            MathExtensions.Map(
                (
                    getBlendshape(Mocap4FaceBlendshapes.headRollLeft) -
                    getBlendshape(Mocap4FaceBlendshapes.headRollRight)
                ) + (averageMouthX * 0.0131f),
                -0.5f, 0.5f, -50f, 50f
            ), -89f, 89f
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ,
            modelAngleZ
        );

        // The display angles are reordered as (pitch, -yaw, -roll) relative to the Live2D angles,
        // so their axis convention differs from the parameters above.
        convertedData.headAngles = new Vector3(
            modelAngleY,
            -modelAngleX,
            -modelAngleZ
        );

        // Eye X, Y
        var eyeLeftX = getBlendshape(Mocap4FaceBlendshapes.eyeLookOut_L) -
            getBlendshape(Mocap4FaceBlendshapes.eyeLookIn_L);

        // Gaze is the difference of opposing blendshapes: out minus in for X and up minus down for
        // Y, so each lies between -1 and 1 before scaling.
        var eyeLeftY = getBlendshape(Mocap4FaceBlendshapes.eyeLookUp_L) -
            getBlendshape(Mocap4FaceBlendshapes.eyeLookDown_L);

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX,
            eyeLeftX * 1.21f
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY,
            eyeLeftY * 1.27f
        );

        var eyeRightX = getBlendshape(Mocap4FaceBlendshapes.eyeLookOut_R) -
            getBlendshape(Mocap4FaceBlendshapes.eyeLookIn_R);

        var eyeRightY = getBlendshape(Mocap4FaceBlendshapes.eyeLookUp_R) -
            getBlendshape(Mocap4FaceBlendshapes.eyeLookDown_R);

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.EyeRightX,
            eyeRightX * 1.21f
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.EyeRightY,
            eyeRightY * 1.27f
        );

        // Display eye vectors use 30x the unscaled gaze. Left X is negated and right X is not, so
        // their horizontal signs differ.
        convertedData.EyeLeft = new Vector3(
            -eyeLeftY * 30f, -eyeLeftX * 30f, 0
        );

        convertedData.EyeRight = new Vector3(
            -eyeRightY * 30f, eyeRightX * 30f, 0
        );

        // Tongue out
        var tongueOut = MathExtensions.ClampBetween((
            getBlendshape(Mocap4FaceBlendshapes.tongueOut) - 0.02f
        ) * 1.5f, 0f, 1f);

        // The 0.02 offset is removed before scaling, then clamped: tongueOut 0.5 gives (0.48 *
        // 1.5) = 0.72, and anything at or below 0.02 becomes 0.
        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.TongueOut,
            tongueOut
        );

        // Brow

        // Brow sensitivity
        var multiplier = MathExtensions.MapAndClamp(config.BrowSensitivityValue, 0f, 1f, 0.7f, 1.3f) * 1.13f;

        var browFactor = 1.1f; 
        // The raw brow values leave out the sensitivity multiplier; eye-open and smile use these
        // raw values so that brow sensitivity does not change them. With outer 0.4, inner 0.4 and
        // down 0, the result is 0.5 + 1.1 * 0.2 = 0.72.
        var browLUpRaw = 0.5f +
                browFactor * ((getBlendshape(Mocap4FaceBlendshapes.browOuterUp_L) + getBlendshape(Mocap4FaceBlendshapes.browInnerUp_L)) / 4f) -
                browFactor * (getBlendshape(Mocap4FaceBlendshapes.browDown_L) / 2);
        var browRUpRaw = 0.5f +
                browFactor*((getBlendshape(Mocap4FaceBlendshapes.browOuterUp_R) + getBlendshape(Mocap4FaceBlendshapes.browInnerUp_R)) / 4f) -
                browFactor * (getBlendshape(Mocap4FaceBlendshapes.browDown_R) / 2);
        
        // Same formula with the sensitivity multiplier applied to both terms; these scaled values
        // are the ones sent as brow parameters.
        var browLUp = 0.5f +
           browFactor * ((getBlendshape(Mocap4FaceBlendshapes.browOuterUp_L) + getBlendshape(Mocap4FaceBlendshapes.browInnerUp_L)) / 4f) * multiplier -
           browFactor * (getBlendshape(Mocap4FaceBlendshapes.browDown_L) / 2) * multiplier;
        var browRUp = 0.5f +
                browFactor*((getBlendshape(Mocap4FaceBlendshapes.browOuterUp_R) + getBlendshape(Mocap4FaceBlendshapes.browInnerUp_R)) / 4f) * multiplier -
                browFactor * (getBlendshape(Mocap4FaceBlendshapes.browDown_R) / 2) * multiplier;

        // Brows is the mean of the two scaled brow values, so it tracks both sides equally.
        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.Brows,
            (browLUp + browRUp) / 2f
        );
        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY,
            browLUp
        );
        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.BrowRightY,
            browRUp
        );

        // Eye Open L, R
        // Eye Open sensitivity
        var eyeOpenMultiplier = MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0f, 1f, 0.7f, 1.3f);

        // Starts from 0.8 for a neutral eye. Wide adds up to 0.4, squint subtracts up to 0.4
        // scaled by sensitivity, and the raw brow value is mapped to a further shift.
        float eyeLeftOpenValue = 0.8f +
            getBlendshape(Mocap4FaceBlendshapes.eyeWide_L) * 0.4f -
            getBlendshape(Mocap4FaceBlendshapes.eyeSquint_L) * 0.4f * eyeOpenMultiplier +
            MathExtensions.MapAndClamp(browLUpRaw, 0f, 1f, -0.2f, 0.2f) * eyeOpenMultiplier;

        float eyeRightOpenValue = 0.8f +
            getBlendshape(Mocap4FaceBlendshapes.eyeWide_R) * 0.4f -
            getBlendshape(Mocap4FaceBlendshapes.eyeSquint_R) * 0.4f * eyeOpenMultiplier +
            MathExtensions.MapAndClamp(browRUpRaw, 0f, 1f, -0.2f, 0.2f) * eyeOpenMultiplier;

        // Clamping brow - 0.5 to [-1, 0] keeps only lowered brows. A raw brow of 0.3 gives -0.2 *
        // multiplier, and below that lowers eye openness by 0.189 times that amount.
        float MysticalManMultipler = MathExtensions.ClampBetween(browLUpRaw - 0.5f, -1f, 0f) * eyeOpenMultiplier;
        float MysticalManMultipler1 = MathExtensions.ClampBetween(browRUpRaw - 0.5f, -1f, 0f) * eyeOpenMultiplier;

        eyeLeftOpenValue += MysticalManMultipler * 0.3f * 0.63f;
        eyeRightOpenValue += MysticalManMultipler1 * 0.3f * 0.63f;

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft,
            eyeLeftOpenValue
        );

        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight,
            eyeRightOpenValue
        );

        // Mouth smile
         float MouthSmileAdjuster = (MathExtensions.ClampBetween(browLUpRaw - 0.5f, -1f, 0f)  + MathExtensions.ClampBetween(browLUpRaw - 0.5f, -1f, 0f)) * 0.27f  ;
         float mouthSmileValue = 0.22f;
         mouthSmileValue += MathExtensions.MapAndClamp(config.MouthSmileSensitivityValue, 0f, 1f, 0.8f, 1.2f) * ((getBlendshape(Mocap4FaceBlendshapes.mouthSmile_L) +
             getBlendshape(Mocap4FaceBlendshapes.mouthSmile_R)) / 2f )* 0.86f;
         mouthSmileValue += MathExtensions.MapAndClamp(config.MouthSmileSensitivityValue, 0f, 1f, 0.7f, 1.3f) *MouthSmileAdjuster;



        faceParameters.TryAddValue(
            FaceTrackingParamInfo.FaceTrackingParam.MouthSmile,
            mouthSmileValue
        );

        // Mouth open
        var rawSmile = (getBlendshape(Mocap4FaceBlendshapes.mouthSmile_L) + getBlendshape(Mocap4FaceBlendshapes.mouthSmile_R)) / 2f;
        var mouthOpenMultiplier = MathExtensions.MapAndClamp(config.MouthOpenSensitivityValue, 0f, 1f, 0.6f, 1.4f);


        // The outer clamp to [1, 2] makes this factor at least 1, so smiling can only enlarge
        // mouth opening, never shrink it.
        var smileAdjuster = MathExtensions.ClampBetween(
            MathExtensions.MapAndClamp(rawSmile, 0f, 1f, 0.9f, 1.643f), 1f, 2f);

        // Jaw opening dominates at 1.3; funnel, tongue and pucker add 1.1, 0.4 and 0.2. The sum is
        // then scaled by mouth-open sensitivity and the smile factor.
        var mouthOpenValue = (-0.001f + getBlendshape(Mocap4FaceBlendshapes.jawOpen) * 1.3f +
                               getBlendshape(Mocap4FaceBlendshapes.mouthPucker) * 0.2f +
                               getBlendshape(Mocap4FaceBlendshapes.mouthFunnel) * 1.1f +
                               getBlendshape(Mocap4FaceBlendshapes.tongueOut) * 0.4f) * mouthOpenMultiplier *
                              smileAdjuster;

        // The final clamp allows values up to 3, so the combined weights can drive the parameter
        // past 1.
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen,
            MathExtensions.ClampBetween(MathExtensions.Map(mouthOpenValue, 0f, 1f, 0f, 1f), 0f, 3f));
        
        // Eye blink

        // Track blink. Difference in last blink value must be greater than threshold
        var currentBlinkValue = (
            getBlendshape(Mocap4FaceBlendshapes.eyeBlink_L) +
            getBlendshape(Mocap4FaceBlendshapes.eyeBlink_R)
        );

        // Each entry is the sum of both eyes' blink weights; the window holds fps(6) of them (6,
        // or 3 at half rate).
        if (lastBlinkValues.Count >= fps(BLINK_TRACK_FRAMES_WINDOW_SIZE))
        {
            lastBlinkValues.RemoveAt(0); 
        }

        lastBlinkValues.Add(currentBlinkValue);

        // Detection runs only on a full window, so after any clear it takes fps(6) new frames
        // before a blink can fire again.
        if (lastBlinkValues.Count >= fps(BLINK_TRACK_FRAMES_WINDOW_SIZE))
        {
            var trackedBlinkValueMax = Single.MinValue;
            var trackedBlinkValueMin = Single.MaxValue;

            foreach (var blinkValue in lastBlinkValues)
            {
                if (blinkValue <= trackedBlinkValueMin)
                {
                    trackedBlinkValueMin = blinkValue;
                }

                if (blinkValue >= trackedBlinkValueMax)
                {
                    trackedBlinkValueMax = blinkValue;
                }
            }
            
            // A blink is a swing within the window (max minus min) rather than a level. Closing
            // slowly across more frames than the window spreads the swing and may not trigger it.
            var blinkValueDiff = trackedBlinkValueMax - trackedBlinkValueMin;

            var blinkThreshold = 0.35f +
                                 MathExtensions.MapAndClamp(config.BlinkSensitivityValue, 0f, 1f, 0.2f, -0.2f);

            // Triggering sets both counters, and the branch below clears the window in the same
            // frame. At full rate, frames 0 to 11 are forced shut, the window stays empty through
            // frame 15, and the earliest next trigger is frame 21.
            if (blinkValueDiff > blinkThreshold)
            {
                currentBlinkFrames = fps(BLINK_FOR_FRAMES);
                currentBlinkBlockFrames = fps(BLOCK_BLINK_FOR_FRAMES);
            }
        }

        // The -0.09 values are passed after the computed eye-open values, in the same frame.
        if (currentBlinkFrames > 0)
        {
            // Force eyelids to close if within blink frame window

            faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, -0.09f);
            faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, -0.09f);

            currentBlinkFrames--;

            // Clear blink window
            lastBlinkValues.Clear();
        }

        // Clearing the window for the whole cooldown keeps eyelid reopening from reading as a
        // second blink.
        if (currentBlinkBlockFrames > 0)
        {
         
            currentBlinkBlockFrames--;

            // Clear blink window
            lastBlinkValues.Clear();
        }

        // Eye closed (for hacky eyelid close if not blinking for a while.
        var eyeOpenValue = getBlendshape(Mocap4FaceBlendshapes.eyeBlink_L) +
                           getBlendshape(Mocap4FaceBlendshapes.eyeBlink_R);

        // A separate, longer window of summed blink weights catches eyes held shut, which the
        // swing-based blink test misses because the value stops changing.
        if (eyeOpenSlidingWindow.Count >= fps(EYE_CLOSED_SLIDING_WINDOW_SIZE))
        {
            eyeOpenSlidingWindow.RemoveAt(0);
        }

        eyeOpenSlidingWindow.Add(eyeOpenValue);

        // Average is safe here because the value for this frame was just added.
        var averageEyeValue = eyeOpenSlidingWindow.Average();

        // Higher eye-open sensitivity lowers this threshold, so closed eyes are detected sooner.
        // When the average passes it, both eyes are sent -0.01.
        if (averageEyeValue >
            1.03f * MathExtensions.MapAndClamp(config.EyeOpenSensitivityValue, 0f, 1f, 1.2f, 0.8f)
           )
        {
            faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, -0.01f);
            faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, -0.01f);
        }
    }

    /// <summary>
    /// Takes a frame count, not a rate. At FPS_30 or VSYNC_HALF it returns half, rounded down by
    /// integer division: 6→3, 12→6, 16→8, 18→9, 8→4.
    /// </summary>
    private int fps(int originalFPS)
    {
        var currentFPS = fpsManager.GetCurrentFPSOption(); 
        if (currentFPS == FPSController.FPSOption.FPS_30||
            currentFPS == FPSController.FPSOption.VSYNC_HALF)
        {
            return originalFPS / 2;
        }

        return originalFPS;
    }

    /// <summary>
    /// Looks up the enum member's name as the dictionary key. A missing key or null dictionary
    /// yields 0, so absent blendshapes simply contribute nothing to each formula.
    /// </summary>
    private float getBlendshape(Mocap4FaceBlendshapes blendshape)
    {
        float value;

        if ( (blendshapes != null) &&
            blendshapes.TryGetValue(blendshape.ToString(), out value))
        {
            return value;
        }

        return 0f;
    }

    public string Describe()
    {
        return "Convert from Mocap4Face blendshapes to Live2D parameters.";
    }

    /// <summary>
    /// Builds a new list on each call; its nineteen entries match the parameters that Execute
    /// passes to TryAddValue.
    /// </summary>
    public List<FaceTrackingParamInfo.FaceTrackingParam> OfferedParameters()
    {
        var offeredParams = new List<FaceTrackingParamInfo.FaceTrackingParam>();
        
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ);

        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ);

        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.Brows);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.TongueOut);

        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight);
        
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftX);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeLeftY);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeRightX);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.EyeRightY);

        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.BrowLeftY);
        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.BrowRightY);

        offeredParams.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthX);

        return offeredParams;

    }
}
