/*
 * Converter whose Init, Terminate and Execute all have empty bodies. Calling Execute therefore
 * leaves faceParameters unchanged, while OfferedParameters still reports nine parameters. The
 * config field is not read anywhere in this class.
 */
using System.Collections.Generic;
using UnityEngine;

public class ARCoreToLive2DKerasNN : MonoBehaviour, IARCoreToLive2DConverter
{
    public GeneralTrackingConfig config;


    public void Init()
    {
    }

    public void Terminate()
    {
    }

    public void Execute(FaceTrackingData faceTrackingData, FaceParameters faceParameters)
    {
    }

    public string Describe()
    {
        return "Convert using Keras neural network. No longer used.";
    }

    public List<FaceTrackingParamInfo.FaceTrackingParam> OfferedParameters()
    {
        // Returns a fresh list on each call. It holds the same nine entries, in the same order, as
        // the random converter, even though Execute here writes none of them.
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
