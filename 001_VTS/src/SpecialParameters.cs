/*
 * Holds the current value of each of a fixed set of FaceTrackingParam keys, grouped in the
 * constructor under mouse, voice, hand tracking, Mocopi and controller entries, in one singleton
 * component. The constructor only lists which keys exist. Awake turns that list into a dictionary
 * with every value at 0, so the table can be used only after Awake has run. From then on callers
 * write values with TryAddValue and read them one at a time with TryGetFaceSpecialParameterValue,
 * or all at once through GetAll. The key set never changes after Awake, so an unlisted parameter
 * is refused rather than added.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpecialParameters : SingletonMonoBehaviour<SpecialParameters>
{
    /// <summary>
    /// Ordered key list filled by the constructor. Awake reads it once to build specialParameters,
    /// and no other method in this class reads it.
    /// </summary>
    List<FaceTrackingParamInfo.FaceTrackingParam> specialParameterNames;
    /// <summary>
    /// Current value per key. It stays null until Awake runs, so every method below that touches it
    /// requires Awake to have happened first. Its keys are fixed at that point.
    /// </summary>
    Dictionary<FaceTrackingParamInfo.FaceTrackingParam, float> specialParameters;

    /// <summary>
    /// Returns the live dictionary, not a copy. Callers that change entries through it also change
    /// what TryGetFaceSpecialParameterValue returns, and keys added through it would bypass the
    /// fixed set that TryAddValue keeps. Before Awake this returns null.
    /// </summary>
    public Dictionary<FaceTrackingParamInfo.FaceTrackingParam, float> GetAll()
    {
        return specialParameters;
    }

    /// <summary>
    /// Only fills specialParameterNames and leaves specialParameters untouched until Awake. To
    /// expose another special parameter, add its enum value to this list: Awake then gives it a
    /// starting value of 0, and TryAddValue and TryGetFaceSpecialParameterValue start accepting it.
    /// </summary>
    public SpecialParameters()
    {
        specialParameterNames = new List<FaceTrackingParamInfo.FaceTrackingParam>();

        // Mouse
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MousePositionX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MousePositionY);

        // Voice
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceVolume);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceFrequency);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceVolumePlusMouthOpen);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceFrequencyPlusMouthSmile);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceA);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceI);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceU);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceE);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceO);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.VoiceSilence);

        // Hand Tracking
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFound);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightFound);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.BothHandsFound);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandDistance);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftPositionX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftPositionY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftPositionZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightPositionX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightPositionY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightPositionZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftAngleX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightAngleX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftOpen);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightOpen);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_1_Thumb);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_2_Index);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_3_Middle);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_4_Ring);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandLeftFinger_5_Pinky);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_1_Thumb);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_2_Index);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_3_Middle);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_4_Ring);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.HandRightFinger_5_Pinky);

        // The order of entries in this list has no effect on lookups, because Awake turns the list
        // into a dictionary keyed by value. The grouping only helps with reading.
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiConnected);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiHipAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiBodyPositionZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmLeftAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmLeftAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmRightAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperArmRightAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmLeftAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerArmRightAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegLeftAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegLeftAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegRightAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiUpperLegRightAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegLeftAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegLeftAngleZ);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegRightAngleY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.MocopiLowerLegRightAngleZ);

        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickLeftX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickLeftY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickRightX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickRightY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickPressLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerStickPressRight);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerDPadX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerDPadY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTriangle);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerCross);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerSquare);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerCircle);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerShoulderLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerShoulderRight);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTriggerLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTriggerRight);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerOptionLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerOptionRight);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerHome);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadPress);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonsAnyLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonsAnyRight);

        // A value listed twice anywhere here would not break Awake, because Distinct removes the
        // repeat before ToDictionary runs.
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonCountLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerButtonCountRight);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerLean);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerThumbPosLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerThumbPosRight);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerFingerPosLeft);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerFingerPosRight);

        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadTouchCount);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerLeftActive);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerRightActive);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerLeftX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerLeftY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerRightX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerTouchPadFingerRightY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerOrientationX);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerOrientationY);
        specialParameterNames.Add(FaceTrackingParamInfo.FaceTrackingParam.ControllerOrientationZ);

    }

    /// <summary>
    /// Unity calls Awake once for each component instance, before its first Start. The singleton
    /// setup runs before the dictionary exists, and the dictionary is built only here rather than
    /// in the constructor.
    /// </summary>
    public void Awake()
    {
        InitializeSingleton(this);

        // Distinct removes repeated entries because ToDictionary throws ArgumentException on a
        // duplicate key. Every value starts at 0f, so a read before any write returns true with 0.
        // Example: the list [VoiceA, VoiceA, VoiceI] becomes two keys, VoiceA and VoiceI, both 0.
        specialParameters = specialParameterNames.Distinct().ToDictionary(x => x, y => 0f);
    }

    /// <summary>
    /// For any listed key this returns true with the stored value, including 0 for a key that has
    /// never been written. For an unlisted key it returns false, and TryGetValue sets value to 0,
    /// the default for float.
    /// </summary>
    public bool TryGetFaceSpecialParameterValue(FaceTrackingParamInfo.FaceTrackingParam parameterName, out float value)
    {
        return specialParameters.TryGetValue(parameterName, out value);
    }

    /// <summary>
    /// Overwrites only keys that Awake created and returns false for any other key, so the
    /// dictionary never grows after Awake. The value is stored as given, without the IsValidNumber
    /// replacement that FaceParameters.TryAddValue applies, so a NaN passed in is read back as NaN.
    /// </summary>
    public bool TryAddValue(FaceTrackingParamInfo.FaceTrackingParam parameterName, float value)
    {
        if (specialParameters.ContainsKey(parameterName))
        {
            specialParameters[parameterName] = value;
            return true;
        }
        return false;
    }
}
