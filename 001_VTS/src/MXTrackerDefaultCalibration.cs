using System;
using System.Collections.Generic;
using UnityEngine;
using static MXParamFinetuning;

/// <summary>
/// Default per-blendshape calibration of the MX tracker: no offset, exponent 1, and scales that stretch
/// the range left above an offset back to 0..1.
/// </summary>
public class MXTrackerDefaultCalibration : SingletonMonoBehaviour<MXTrackerDefaultCalibration>
{
    public SerializableDictionary<MXBlendshapeLocations, float> blendshapeCalibration_Default = new SerializableDictionary<MXBlendshapeLocations, float>();
    public SerializableDictionary<MXBlendshapeLocations, float> exponentCalibration_Default = new SerializableDictionary<MXBlendshapeLocations, float>();

    private void Awake()
    {
        InitializeSingleton();
        FillDefaults();
    }

    private void FillDefaults()
    {
        foreach (MXBlendshapeLocations location in Enum.GetValues(typeof(MXBlendshapeLocations)))
        {
            if (!blendshapeCalibration_Default.ContainsKey(location))
            {
                blendshapeCalibration_Default[location] = 0f;
            }
            if (!exponentCalibration_Default.ContainsKey(location))
            {
                exponentCalibration_Default[location] = 1f;
            }
        }
    }

    public float[] GetScalesBasedOnExpressionOffsets(float[] offsets)
    {
        float[] scales = new float[offsets.Length];
        for (int i = 0; i < offsets.Length; i++)
        {
            scales[i] = 1f / Mathf.Max(1f - offsets[i], 0.01f);
        }
        return scales;
    }

    public float GetDefaultFor(MXTrackerWebcamCalibrationDataType type, MXBlendshapeLocations location)
    {
        FillDefaults();
        switch (type)
        {
            case MXTrackerWebcamCalibrationDataType.Offset:
                return blendshapeCalibration_Default[location];
            case MXTrackerWebcamCalibrationDataType.Scale:
                return GetScalesBasedOnExpressionOffsets(new float[] { blendshapeCalibration_Default[location] })[0];
            case MXTrackerWebcamCalibrationDataType.Exponent:
                return exponentCalibration_Default[location];
            default:
                return 1f;
        }
    }
}
