/// <summary>
/// Lists the command names as string constants and carries one of them in cmd. Constants belong to
/// the type rather than to an instance, so cmd is the only value an instance holds.
/// </summary>
public class MXCommand {

    [System.NonSerialized] public const string CMD_quit = "quit";
    [System.NonSerialized] public const string CMD_calibrate = "calibrate";
    [System.NonSerialized] public const string CMD_start_landmarks = "start_landmarks";
    [System.NonSerialized] public const string CMD_stop_landmarks = "stop_landmarks";
    [System.NonSerialized] public const string CMD_show_preview = "show_preview";
    [System.NonSerialized] public const string CMD_hide_preview = "hide_preview";
    [System.NonSerialized] public const string CMD_show_config_dialog = "show_config_dialog";
    [System.NonSerialized] public const string CMD_set_calibration = "set_calibration";
    [System.NonSerialized] public const string CMD_send_debug_info = "send_debug_info";

    public string cmd;

}
