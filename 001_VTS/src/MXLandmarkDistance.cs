/// <summary>
/// Backed by int, the default type, with values from EyeLeft (0) to EyeRight_Open (6).
/// </summary>
public enum MXLandmarkDistance : int
{
    EyeLeft,
    EyeRight,
    Mouth,
    Mouth_Outer,
    Mouth_TopBottomAll,
    EyeLeft_Open,
    EyeRight_Open
}
