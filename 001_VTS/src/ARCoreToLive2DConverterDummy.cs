/*
 * Converter that ignores the tracking input and fills the parameter set with random numbers. Init
 * and Terminate do nothing, so it can be switched in or out at any point. Execute writes the same
 * nine parameters that OfferedParameters lists, which keeps the two in step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ARCoreToLive2DConverterDummy : MonoBehaviour, IARCoreToLive2DConverter
{
    public void Init()
    {
        
    }

    public void Terminate()
    {
        
    }

    public void Execute(FaceTrackingData faceTrackingData, FaceParameters faceParameters)
    {
        // Each call draws a fresh uniform value in [0, 1] for each parameter, so values change
        // every frame and are unrelated to each other. faceTrackingData is never read.
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen, Random.Range(0f, 1f));
        faceParameters.TryAddValue(FaceTrackingParamInfo.FaceTrackingParam.Brows, Random.Range(0f, 1f));
    }

    public string Describe()
    {
        return "Dummy converter, returns random value for all parameters.";
    }

    public List<FaceTrackingParamInfo.FaceTrackingParam> OfferedParameters()
    {
        // A new list is built on every call, so callers may change it freely. Its nine entries
        // must stay in step with the ones Execute writes.
        List<FaceTrackingParamInfo.FaceTrackingParam> parameters = new List<FaceTrackingParamInfo.FaceTrackingParam>();
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleY);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleZ);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthSmile);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.MouthOpen);
        parameters.Add(FaceTrackingParamInfo.FaceTrackingParam.Brows);
        return parameters;
    }
}
