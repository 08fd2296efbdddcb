/*
 * Builds default tracking-to-parameter mappings for a Live2D model from two static tables keyed by
 * Live2DParameterID. CreateDefaultVTSParam checks the CubismParameter and resolves its Id through
 * Live2DParamNames.GetParamID. It looks the result up in the lipsync table only when the platform
 * is iOS and checkLipsyncParams is true, and in the general table otherwise. It then writes the
 * model's own Id into OutputLive2D and returns the table entry. GetAllLipsyncLive2DParameterIDs
 * lists the keys of the lipsync table, which are the only IDs the lipsync lookup can answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Core;
using UnityEngine;
using static AutoSetup;
using static Live2DParamNames;

/// <summary>
/// In the general table, each entry names a tracking input (vtsParamID), an input range, an output
/// range and the Live2D parameter it drives. Inputs are shared: FaceAngleX drives ParamAngleX,
/// ParamBodyAngleX and ParamStep; Brows drives all four brow entries; MouthSmile drives
/// ParamMouthForm, both eye-smile entries and ParamCheek. The face angles map -30 to 30
/// (ParamAngleY only -20 to 20) onto -30 to 30, whereas the body angles and ParamStep map -30 to 30
/// onto -10 to 10. ParamBreath is the only entry with an empty vtsParamID and isNotConfigurable
/// true.
/// </summary>
public static class ParameterSettingFactory
{
    /*
     * These are the basic default parameter settings for all VTS models.
     */
    private static readonly Dictionary<Live2DParameterID, ParameterSetting>
        inputParamsForLive2DParamsIOS = new Dictionary<Live2DParameterID, ParameterSetting>()
        {
            { Live2DParameterID.ParamAngleX, new ParameterSetting(name: "Face Left/Right Rotation", vtsParamID: "FaceAngleX", inRangeMin: -30F, inRangeMax: 30F, outRangeMin: -30F, outRangeMax: 30F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamAngleX", minUpdateFrequencyInMs: 15) },
            { Live2DParameterID.ParamAngleY, new ParameterSetting(name: "Face Up/Down Rotation", vtsParamID: "FaceAngleY", inRangeMin: -20F, inRangeMax: 20F, outRangeMin: -30F, outRangeMax: 30F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamAngleY", minUpdateFrequencyInMs: 15) },
            { Live2DParameterID.ParamAngleZ, new ParameterSetting(name: "Face Lean Rotation", vtsParamID: "FaceAngleZ", inRangeMin: -30F, inRangeMax: 30F, outRangeMin: -30F, outRangeMax: 30F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamAngleZ", minUpdateFrequencyInMs: 30) },
            { Live2DParameterID.ParamBodyAngleX, new ParameterSetting(name: "Body Rotation X", vtsParamID: "FaceAngleX", inRangeMin: -30F, inRangeMax: 30F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamBodyAngleX", minUpdateFrequencyInMs: 20) },
            { Live2DParameterID.ParamBodyAngleY, new ParameterSetting(name: "Body Rotation Y", vtsParamID: "FaceAngleY", inRangeMin: -30F, inRangeMax: 30F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamBodyAngleY", minUpdateFrequencyInMs: 20) },
            { Live2DParameterID.ParamBodyAngleZ, new ParameterSetting(name: "Body Rotation Z", vtsParamID: "FaceAngleZ", inRangeMin: -30F, inRangeMax: 30F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamBodyAngleZ", minUpdateFrequencyInMs: 20) },
            { Live2DParameterID.ParamEyeBallX, new ParameterSetting(name: "Eye X", vtsParamID: "EyeRightX", inRangeMin: -1F, inRangeMax: 1F, outRangeMin: 1F, outRangeMax: -1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamEyeBallX", minUpdateFrequencyInMs: 8) },
            { Live2DParameterID.ParamEyeBallY, new ParameterSetting(name: "Eye Y", vtsParamID: "EyeRightY", inRangeMin: -1F, inRangeMax: 1F, outRangeMin: -1F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamEyeBallY", minUpdateFrequencyInMs: 8) },
            { Live2DParameterID.ParamMouthOpen, new ParameterSetting(name: "Mouth Open", vtsParamID: "MouthOpen", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 2.1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamMouthOpen", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamMouthForm, new ParameterSetting(name: "Mouth Smile", vtsParamID: "MouthSmile", inRangeMin: 0, inRangeMax: 1, outRangeMin: -1, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamMouthForm", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamBrowLY, new ParameterSetting(name: "Brow Height Left", vtsParamID: "Brows", inRangeMin: 0, inRangeMax: 1, outRangeMin: -1, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamBrowLY", minUpdateFrequencyInMs: 10) },
            { Live2DParameterID.ParamBrowRY, new ParameterSetting(name: "Brow Height Right", vtsParamID: "Brows", inRangeMin: 0, inRangeMax: 1, outRangeMin: -1, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamBrowRY", minUpdateFrequencyInMs: 10) },
            { Live2DParameterID.ParamBrowLForm, new ParameterSetting(name: "Brow Form Left", vtsParamID: "Brows", inRangeMin: 0, inRangeMax: 1, outRangeMin: -1, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamBrowLForm", minUpdateFrequencyInMs: 15) },
            { Live2DParameterID.ParamBrowRForm, new ParameterSetting(name: "Brow Form Right", vtsParamID: "Brows", inRangeMin: 0, inRangeMax: 1, outRangeMin: -1, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamBrowRForm", minUpdateFrequencyInMs: 15) },
            { Live2DParameterID.ParamEyeROpen, new ParameterSetting(name: "Eye Open Right", vtsParamID: "EyeOpenRight", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1.9F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamEyeROpen", minUpdateFrequencyInMs: 10) },
            { Live2DParameterID.ParamEyeLOpen, new ParameterSetting(name: "Eye Open Left", vtsParamID: "EyeOpenLeft", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1.9F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamEyeLOpen", minUpdateFrequencyInMs: 10) },
            { Live2DParameterID.ParamEyeRSmile, new ParameterSetting(name: "Eye Smile Right", vtsParamID: "MouthSmile", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamEyeRSmile", minUpdateFrequencyInMs: 10) },
            { Live2DParameterID.ParamEyeLSmile, new ParameterSetting(name: "Eye Smile Left", vtsParamID: "MouthSmile", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamEyeLSmile", minUpdateFrequencyInMs: 10) },
            { Live2DParameterID.ParamCheek, new ParameterSetting(name: "Blush when smiling", vtsParamID: "MouthSmile", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0.5F, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamCheek", minUpdateFrequencyInMs: 45) },
            { Live2DParameterID.ParamStep, new ParameterSetting(name: "Step left/right", vtsParamID: "FaceAngleX", inRangeMin: -30F, inRangeMax: 30F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamStep", minUpdateFrequencyInMs: 10) },
            { Live2DParameterID.ParamBreath, new ParameterSetting(name: "Auto Breath", vtsParamID: "", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: true, outputLive2D: "ParamBreath", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftFound, new ParameterSetting(name: "Hand Left Found", vtsParamID: "HandLeftFound", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftFound", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightFound, new ParameterSetting(name: "Hand Right Found", vtsParamID: "HandRightFound", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightFound", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.BothHandsFound, new ParameterSetting(name: "BothHandsFound", vtsParamID: "BothHandsFound", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "BothHandsFound", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandDistance, new ParameterSetting(name: "HandDistance", vtsParamID: "HandDistance", inRangeMin: 0F, inRangeMax: 10F, outRangeMin: 0F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandDistance", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftPositionX, new ParameterSetting(name: "HandLeftPositionX", vtsParamID: "HandLeftPositionX", inRangeMin: -10F, inRangeMax: 10F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftPositionX", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftPositionY, new ParameterSetting(name: "HandLeftPositionY", vtsParamID: "HandLeftPositionY", inRangeMin: -10F, inRangeMax: 10F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftPositionY", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftPositionZ, new ParameterSetting(name: "HandLeftPositionZ", vtsParamID: "HandLeftPositionZ", inRangeMin: -10F, inRangeMax: 10F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftPositionZ", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightPositionX, new ParameterSetting(name: "HandRightPositionX", vtsParamID: "HandRightPositionX", inRangeMin: -10F, inRangeMax: 10F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightPositionX", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightPositionY, new ParameterSetting(name: "HandRightPositionY", vtsParamID: "HandRightPositionY", inRangeMin: -10F, inRangeMax: 10F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightPositionY", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightPositionZ, new ParameterSetting(name: "HandRightPositionZ", vtsParamID: "HandRightPositionZ", inRangeMin: -10F, inRangeMax: 10F, outRangeMin: -10F, outRangeMax: 10F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightPositionZ", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftAngleX, new ParameterSetting(name: "HandLeftAngleX", vtsParamID: "HandLeftAngleX", inRangeMin: -180F, inRangeMax: 180F, outRangeMin: -180F, outRangeMax: 180F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftAngleX", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftAngleZ, new ParameterSetting(name: "HandLeftAngleZ", vtsParamID: "HandLeftAngleZ", inRangeMin: -180F, inRangeMax: 180F, outRangeMin: -180F, outRangeMax: 180F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftAngleZ", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightAngleX, new ParameterSetting(name: "HandRightAngleX", vtsParamID: "HandRightAngleX", inRangeMin: -180F, inRangeMax: 180F, outRangeMin: -180F, outRangeMax: 180F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightAngleX", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightAngleZ, new ParameterSetting(name: "HandRightAngleZ", vtsParamID: "HandRightAngleZ", inRangeMin: -180F, inRangeMax: 180F, outRangeMin: -180F, outRangeMax: 180F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightAngleZ", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamMouthX, new ParameterSetting(name: "MouthX", vtsParamID: "MouthX", inRangeMin: -1, inRangeMax: 1, outRangeMin: -1, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamMouthX", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamTongue, new ParameterSetting(name: "Tongue Out", vtsParamID: "TongueOut", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamTongue", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftOpen, new ParameterSetting(name: "HandLeftOpen", vtsParamID: "HandLeftOpen", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftOpen", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightOpen, new ParameterSetting(name: "HandRightOpen", vtsParamID: "HandRightOpen", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightOpen", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftFinger_1_Thumb, new ParameterSetting(name: "Left Thumb", vtsParamID: "HandLeftFinger_1_Thumb", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftFinger_1_Thumb", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftFinger_2_Index, new ParameterSetting(name: "Left Index Finger", vtsParamID: "HandLeftFinger_2_Index", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftFinger_2_Index", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftFinger_3_Middle, new ParameterSetting(name: "Left Middle Finger", vtsParamID: "HandLeftFinger_3_Middle", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftFinger_3_Middle", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftFinger_4_Ring, new ParameterSetting(name: "Left Ring Finger", vtsParamID: "HandLeftFinger_4_Ring", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftFinger_4_Ring", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandLeftFinger_5_Pinky, new ParameterSetting(name: "Left Pinky", vtsParamID: "HandLeftFinger_5_Pinky", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandLeftFinger_5_Pinky", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightFinger_1_Thumb, new ParameterSetting(name: "Right Thumb", vtsParamID: "HandRightFinger_1_Thumb", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightFinger_1_Thumb", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightFinger_2_Index, new ParameterSetting(name: "Right Index Finger", vtsParamID: "HandRightFinger_2_Index", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightFinger_2_Index", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightFinger_3_Middle, new ParameterSetting(name: "Right Middle Finger", vtsParamID: "HandRightFinger_3_Middle", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightFinger_3_Middle", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightFinger_4_Ring, new ParameterSetting(name: "Right Ring Finger", vtsParamID: "HandRightFinger_4_Ring", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightFinger_4_Ring", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.HandRightFinger_5_Pinky, new ParameterSetting(name: "Right Pinky", vtsParamID: "HandRightFinger_5_Pinky", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "HandRightFinger_5_Pinky", minUpdateFrequencyInMs: 0) },

            { Live2DParameterID.ParamA, new ParameterSetting(name: "Phoneme A", vtsParamID: "VoiceA", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamA", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamI, new ParameterSetting(name: "Phoneme I", vtsParamID: "VoiceI", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamI", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamU, new ParameterSetting(name: "Phoneme U", vtsParamID: "VoiceU", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamU", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamE, new ParameterSetting(name: "Phoneme E", vtsParamID: "VoiceE", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamE", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamO, new ParameterSetting(name: "Phoneme O", vtsParamID: "VoiceO", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamO", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamSilence, new ParameterSetting(name: "Silence", vtsParamID: "VoiceSilence", inRangeMin: 0, inRangeMax: 1, outRangeMin: 0, outRangeMax: 1, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamSilence", minUpdateFrequencyInMs: 0) }
        };

    /// <summary>
    /// The lipsync table holds eight keys, each also present in the general table with the same
    /// vtsParamID. Values can differ: ParamMouthOpen outputs 0 to 1 here but 0 to 2.1 there, and
    /// ParamMouthForm is titled "Mouth Form" here but "Mouth Smile" there, with the same -1 to 1
    /// output. All eight entries use minUpdateFrequencyInMs 0 and have every flag false.
    /// </summary>
    private static readonly Dictionary<Live2DParameterID, ParameterSetting>
        specialLipsyncParams = new Dictionary<Live2DParameterID, ParameterSetting>()
        {
            { Live2DParameterID.ParamA, new ParameterSetting(name: "Phoneme A", vtsParamID: "VoiceA", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamA", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamI, new ParameterSetting(name: "Phoneme I", vtsParamID: "VoiceI", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamI", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamU, new ParameterSetting(name: "Phoneme U", vtsParamID: "VoiceU", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamU", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamE, new ParameterSetting(name: "Phoneme E", vtsParamID: "VoiceE", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamE", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamO, new ParameterSetting(name: "Phoneme O", vtsParamID: "VoiceO", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamO", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamMouthOpen, new ParameterSetting(name: "Mouth Open", vtsParamID: "MouthOpen", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamMouthOpen", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamMouthForm, new ParameterSetting(name: "Mouth Form", vtsParamID: "MouthSmile", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: -1F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamMouthForm", minUpdateFrequencyInMs: 0) },
            { Live2DParameterID.ParamSilence, new ParameterSetting(name: "Silence", vtsParamID: "VoiceSilence", inRangeMin: 0F, inRangeMax: 1F, outRangeMin: 0F, outRangeMax: 1F, defaultWhenTrackingLost: false, lipSyncEnabled: false, isHandGestureParam: false, isNotConfigurable: false, outputLive2D: "ParamSilence", minUpdateFrequencyInMs: 0) }
        };

    /// <summary>
    /// Builds a new list from the lipsync table's keys on every call, so callers can change it
    /// without touching the table. It holds ParamA, ParamI, ParamU, ParamE, ParamO, ParamMouthOpen,
    /// ParamMouthForm and ParamSilence. .NET does not guarantee Dictionary enumeration order, so
    /// the order of this list should not be relied on.
    /// </summary>
    public static List<Live2DParameterID> GetAllLipsyncLive2DParameterIDs()
    {
        return specialLipsyncParams.Select((KeyValuePair<Live2DParameterID, ParameterSetting> specialLipsyncParam) => specialLipsyncParam.Key).ToList();
    }

    /**
     * Creates a ParameterSetting config item for a known default Live2D parameter ID.
     * 
     * Arguments
     * - live2DParam: The Live2D parameter, whose ID has to be one of the Live2DParameterID enum values, e.g. ParamAngleX.
     * - autoSetupPlatform: The AutoSetupPlatform for where the parameter is being created for.
     * - checkLipsyncParams: Whether to choose the lipsync params instead of the normal inputParams.
     */
    public static ParameterSetting CreateDefaultVTSParam(CubismParameter live2DParam, AutoSetupPlatform autoSetupPlatform, bool checkLipsyncParams)
    {
        // Both rejections log and then return null, so callers must handle a null result. The ||
        // short-circuits, so Id is never read from a null parameter.
        if (live2DParam == null || live2DParam.Id.IsNullOrEmpty())
        {
            Debug.LogError("Cannot create default VTS parameter from empty/null Live2D parameter.");
            return null;
        }

        // First, we need to check whether the given live2DParamTd is a
        // known Live2D default paramter ID, so we can do the parameter mapping.
        Live2DParameterID live2DParamID = Live2DParamNames.GetParamID(live2DParam.Id);
        // Neither table has a NonDefault key, so IDs resolved to NonDefault are rejected here
        // rather than failing in a lookup below.
        if (live2DParamID.Equals(Live2DParameterID.NonDefault))
        {
            // The log includes the raw Id, so the rejected model parameter can be identified in
            // the output.
            Debug.LogError("Cannot create default VTS parameter, parameter \"" + live2DParam.Id + "\" is not a default Live2D parameter ID.");
            return null;
        }


        // Each branch below assigns this from a dictionary indexer, which throws
        // KeyNotFoundException for a missing key rather than yielding null, so the initial null is
        // always replaced before use.
        ParameterSetting parameterSetting = null;
        
        // Only the iOS platform consults checkLipsyncParams; for any other AutoSetupPlatform the
        // flag has no effect. For example, ParamMouthOpen on iOS with checkLipsyncParams true gets
        // output 0 to 1, but gets 0 to 2.1 without the flag or on another platform.
        if(autoSetupPlatform == AutoSetupPlatform.IOS)
        {
            // 1) Choose the inputParams dictionary based on the checkLipsyncParams parameter.
            if(checkLipsyncParams)
            {
                // The resolved ID must be one of the eight lipsync keys. An ID such as ParamAngleX
                // passes the NonDefault check but has no entry here, so the indexer throws
                // KeyNotFoundException.
                parameterSetting = specialLipsyncParams[live2DParamID];
            }
            else
            {
                // This is the same lookup as the non-iOS branch below, with the same requirement
                // that the ID be a key of the general table. Entries there carry
                // minUpdateFrequencyInMs from 0 (as for mouth, hand and phoneme entries) up to 45
                // (ParamCheek).
                parameterSetting = inputParamsForLive2DParamsIOS[live2DParamID];
            }
        }
        else
        {
            // For example, a parameter with Id "ParamAngleX" returns the Face Left/Right Rotation
            // entry: input FaceAngleX over -30 to 30, output -30 to 30, minUpdateFrequencyInMs 15.
            // ParamEyeBallX lists its output from 1 to -1, the reverse of its -1 to 1 input, and
            // ParamCheek outputs 0.5 to 1.
            parameterSetting = inputParamsForLive2DParamsIOS[live2DParamID];
        }

        // 2) set the corresponding Live2D parameter ID, since thats the parameter
        // that should actually be modified.
        parameterSetting.OutputLive2D = live2DParam.Id;
        
        // The result is the object held in the static table, not a copy: ParameterSetting is a
        // reference type, as the null initializer shows, and the indexer returns the stored
        // reference. Writing OutputLive2D above therefore updates the shared entry. Any later
        // change a caller makes to the result is seen by every later call that resolves to the
        // same ID and table.
        return parameterSetting;
    }
}
