/// <summary>
/// Shared visual-effect settings: fade timings, preset file names, log tag and a debug flag.
/// </summary>
public class PostProcessingConstants
{
	public static float FADE_TIME = 0.5f;

	public const string POST_PROCESSING_PRESET_FILE_EXT = ".effects.json";

	public const string PREVIOUS_EFFECT_PRESET_FILE = "vts_saved_visual_effects";

	public const string LOG_TAG = "[VisualEffects]";

	public static float FADE_TIME_MULTIPLIER = 0.6f;

	public static bool DEBUG = false;
}
