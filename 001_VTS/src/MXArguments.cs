/*
 * Builds the command-line arguments for the tracker process. The constants name each flag, and the
 * BuildArgument overloads join a flag to its value as "flag=value". The bool and int overloads
 * convert the value to text and pass it to the string overload.
 */
using UnityEngine;

public class MXArguments {

    public const string ARG_landmarks = "--landmarks";
    public const string ARG_model_path = "--model_path";
    public const string ARG_expr_mode = "--expr_mode";
    public const string ARG_show = "--show";
    public const string ARG_use_opencl = "--use_opencl";

    public const string ARG_cam_res = "--cam_res";              // format as resX x resY, e.g. 1280x720

    public const string ARG_cam_fps = "--cam_fps";

    public const string ARG_fps_limit = "--fps_limit";

    public const string ARG_camera = "--camera";
    public const string ARG_capability_id = "--camera_cap";
    public const string ARG_cam_api = "--cam_api";
    public const string ARG_expr_calib = "--expr_calibration";

    public const string ARG_trigger_firewall = "--trigger_firewall";
    public const string ARG_pose_mode = "--pose_mode";

    public const string ARG_face_model = "--face_model";
    public const string ARG_render_model = "--render_model";
    public const string ARG_filter = "--filter";

    public static string BuildArgument(string argument, string value) {
        return argument + "=" + value;
    }

    public static string BuildArgument(string argument, bool value) {
        // bool.ToString gives "True" or "False", so BuildArgument(ARG_show, true) produces
        // "--show=True".
        return BuildArgument(argument, value.ToString());
    }

    public static string BuildArgument(string argument, int value) {
        return BuildArgument(argument, value.ToString());
    }

    public static string ResolutionString(int resX, int resY) {
        // For 1280 and 720 this gives "1280x720", the value format --cam_res takes.
        return string.Format("{0}x{1}", resX, resY);
    }

}
