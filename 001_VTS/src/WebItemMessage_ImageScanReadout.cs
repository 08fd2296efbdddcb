/// <summary>
/// A message body that can be received from web items.
/// 
/// This specific message body carries the result of a PNG scan.
/// 
/// Other message bodies include: <see cref="WebItemMessage_ZoomReadout" />
/// </summary>
public class WebItemMessage_ImageScanReadout
{
	/// <summary>
	/// Target JSON: { "vtube_studio_png_scan_result": ... }
	/// </summary>
	public string[] vtube_studio_png_scan_result;
}
