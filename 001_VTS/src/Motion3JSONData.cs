using System;
using UnityEngine;
using burningmime.curves;

[Serializable]
public class Motion3JSONData // root object
{
    [NonSerialized]
    public const string MOTION3_EXTENSION = ".motion3.json";

    [NonSerialized]
    public const string MOTION3_PARAMETER = "Parameter";

    public int Version;
    public CubismMotion3MetaData Meta;
    public CubismMotion3Curve[] Curves;
}

[Serializable]
public class CubismMotion3MetaData
{
    //motion length in seconds
    public float Duration;

    //fps of the motion
    public float Fps;

    //true for loop animation, false for one shot animation
    public bool Loop;
    /// <summary>
    /// The remaining counters appear to be metadata for the motion3.json format.
    /// </summary>
    public bool AreBeziersRestricted;
    public int CurveCount;
    public int TotalSegmentCount;
    public int TotalPointCount;
    public int UserDataCount;
    public int TotalUserDataSize;
}


[Serializable]
public class CubismMotion3Curve
{
    // Parameter Target Present = "Parameter"
    // Parameter Id Present = Name of parameter to be animated
    // Parameter Segments Present = All data, always present

    public string Target;
    public string Id;
    public float[] Segments;
}
