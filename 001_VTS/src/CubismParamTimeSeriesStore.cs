/*
 * Serializable header and parameter list for one recorded take; ModelLoaded adds the series and
 * saveDataToMotion3 fills the header fields.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class CubismParamTimeSeriesStore
{
    public string model;
    public string folder;
    public string vtsVersion;
    public string date;

    public int frames;
    public int fps;
    public float lengthSeconds;

    public int parameterCount;

    public bool deactivateUnchangedParamsAsDefault;

    public List<CubismParamTimeSeries> parameters = new List<CubismParamTimeSeries>();
}
