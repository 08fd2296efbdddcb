/*
 * Holds three per-parameter float maps keyed by CubismParameter. The class only creates them
 * empty, so the code that uses it fills and reads them.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;

public class LastKnownLive2DParamValues
{
    public Dictionary<CubismParameter, float> lastKnownParamValue = new Dictionary<CubismParameter, float>();
    public Dictionary<CubismParameter, float> lastKnownParamValueOrDefault = new Dictionary<CubismParameter, float>();
    public Dictionary<CubismParameter, float> valuesWhenTrackingWasRegained = new Dictionary<CubismParameter, float>();

    public LastKnownLive2DParamValues() { }
}
