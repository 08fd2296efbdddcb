/// <summary>
/// Holds the tag prefixed to this audio system's log messages.
/// </summary>
public class VTSAudioConstants {
    public const string LOG_TAG = "[VTS Audio]";
}
