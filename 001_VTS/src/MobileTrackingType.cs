/// <summary>
/// AR face tracking technique on mobile devices.
/// </summary>
public enum MobileTrackingType
{
    #pragma warning disable CS1591
    /// <summary>
    /// The implicit values follow declaration order; MediaPipe is the default at 0.
    /// </summary>
    MediaPipe,
    Mocap4Face
    #pragma warning restore CS1591
}
