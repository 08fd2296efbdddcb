/// <summary>
/// Shared, mutable per-direction head-rotation thresholds, with separate left and right values for
/// iOS.
/// </summary>
public static class HeadRotationThresholds
{
    public static int right = 20;
    public static int rightHard = 60;
    public static int left = 20;
    public static int leftHard = 60;
    public static int up = 15;
    public static int down = 10;

    public static int iOSLeft = 26;
    public static int iOSRight = 26;
}
