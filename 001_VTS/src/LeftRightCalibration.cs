/// <summary>
/// Represents a simple data struct for containing three values.
/// </summary>
public struct LeftRightCalibration { public float left; public float right; public float avg; }
