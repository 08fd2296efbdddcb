/// <summary>
/// Specify when to link eye blinks between both eyes, e.g. only blink when both eyes are open.
/// Eye blink linkage could only occur when both eyes are tracked and open.
/// </summary>
public enum LinkEyeBlinkSetting 
{ 
    /// <summary>
    /// Never link left and right blinks. The eyes blink independently.
    /// </summary>
    Never,

    /// <summary>
    /// Always link left and right eye blinks. 
    /// The eye that closes the most will be used for both eyes.
    /// </summary>
    Always,

    /// <summary>
    /// Only link left and right eye blinks when the head is rotated. 
    /// Won't link when the head is in the default, forward facing position.
    /// </summary>
    OnlyWhenRotated 
}
