/// <summary>
/// Localisation keys of the screen recorder's texts.
/// </summary>
public static class Keys
{
    public const string ready_to_record = "ready_to_record";
    public const string now_recording = "now_recording";
    public const string start_recording = "start_recording";
    public const string stop_recording = "stop_recording";
    public const string starting_recording_in_3_seconds = "starting_recording_in_3_seconds";
    public const string recording_unavailable_on_this_device = "recording_unavailable_on_this_device";
    public const string without_pro_record_10_seconds = "without_pro_record_10_seconds";
    public const string saved_to_gallery = "saved_to_gallery";
    public const string error_general_m_logs = "error_general_m_logs";
}
