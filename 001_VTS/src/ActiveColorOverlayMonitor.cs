/// <summary>
/// What the screen colour overlay takes its colour from; stored by number in the config, the
/// webcam image by default.
/// </summary>
public enum ActiveColorOverlayMonitor
{
    WEBCAM = 0
}
