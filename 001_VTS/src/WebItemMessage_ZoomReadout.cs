/// <summary>
/// A message body that can be received from web items.
/// 
/// This specific message body deals with window zoom updates as fed back to web items by VTubeStudio.
/// </summary>
public class WebItemMessage_ZoomReadout
{
	/// <summary>
	/// Target JSON: { "vts_web_item_internal_zoom_feedback": ... }
	/// Example: { "vts_web_item_internal_zoom_feedback": 1 }
	/// </summary>
	public float vts_web_item_internal_zoom_feedback = 100;
}
