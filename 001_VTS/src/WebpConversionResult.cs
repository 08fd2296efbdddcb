/// <summary>
/// Holds one WebP conversion's outcome: state, output path and playback rate.
/// </summary>
[System.Serializable]
public class WebpConversionResult
{
	public WebpConversionState Result;
	public string Path = string.Empty;
	/// <summary>
	/// Set only for animated files: frame count divided by the longest frame delay in seconds.
	/// </summary>
	public float FPS;
}
