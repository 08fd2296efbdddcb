// Stand-in for Tobii's stream engine bindings (Tobii.StreamEngine): no eye tracker is connected here, so the
// API opens and lists no device.
using System;
using System.Collections.Generic;

namespace Tobii.StreamEngine
{
    public enum tobii_error_t
    {
        TOBII_ERROR_NO_ERROR,
        TOBII_ERROR_INTERNAL,
        TOBII_ERROR_NOT_AVAILABLE,
        TOBII_ERROR_CONNECTION_FAILED,
        TOBII_ERROR_INVALID_PARAMETER
    }

    public enum tobii_validity_t
    {
        TOBII_VALIDITY_INVALID,
        TOBII_VALIDITY_VALID
    }

    public struct tobii_vector2_t
    {
        public float x;
        public float y;
    }

    public struct tobii_vector3_t
    {
        public float x;
        public float y;
        public float z;
    }

    public struct tobii_gaze_point_t
    {
        public long timestamp_us;
        public tobii_validity_t validity;
        public tobii_vector2_t position;
    }

    public struct tobii_gaze_origin_t
    {
        public long timestamp_us;
        public tobii_validity_t left_validity;
        public tobii_validity_t right_validity;
    }

    public struct tobii_head_pose_t
    {
        public long timestamp_us;
        public tobii_validity_t position_validity;
        public tobii_vector3_t position_xyz;
        public tobii_validity_t rotation_x_validity;
        public tobii_validity_t rotation_y_validity;
        public tobii_validity_t rotation_z_validity;
        public tobii_vector3_t rotation_xyz;
    }

    public partial class tobii_custom_log_t
    {
    }

    public delegate void tobii_gaze_point_callback_t(ref tobii_gaze_point_t gaze_point, IntPtr user_data);
    public delegate void tobii_gaze_origin_callback_t(ref tobii_gaze_origin_t gaze_origin, IntPtr user_data);
    public delegate void tobii_head_pose_callback_t(ref tobii_head_pose_t head_pose, IntPtr user_data);

    public static partial class Interop
    {
        public enum tobii_field_of_use_t
        {
            TOBII_FIELD_OF_USE_INTERACTIVE = 1,
            TOBII_FIELD_OF_USE_ANALYTICAL = 2
        }

        public static tobii_error_t tobii_api_create(out IntPtr api, tobii_custom_log_t logger)
        {
            api = new IntPtr(1);
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_api_destroy(IntPtr api)
        {
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_enumerate_local_device_urls(IntPtr api, out List<string> device_urls)
        {
            device_urls = new List<string>();
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_device_create(IntPtr api, string url, tobii_field_of_use_t field_of_use, out IntPtr device)
        {
            device = IntPtr.Zero;
            return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
        }

        public static tobii_error_t tobii_device_destroy(IntPtr device) => tobii_error_t.TOBII_ERROR_NO_ERROR;

        public static tobii_error_t tobii_device_process_callbacks(IntPtr device) => tobii_error_t.TOBII_ERROR_NO_ERROR;

        public static tobii_error_t tobii_gaze_point_subscribe(IntPtr device, tobii_gaze_point_callback_t callback, IntPtr user_data) => tobii_error_t.TOBII_ERROR_NOT_AVAILABLE;

        public static tobii_error_t tobii_gaze_origin_subscribe(IntPtr device, tobii_gaze_origin_callback_t callback, IntPtr user_data) => tobii_error_t.TOBII_ERROR_NOT_AVAILABLE;

        public static tobii_error_t tobii_head_pose_subscribe(IntPtr device, tobii_head_pose_callback_t callback, IntPtr user_data) => tobii_error_t.TOBII_ERROR_NOT_AVAILABLE;

        public static tobii_error_t tobii_gaze_point_unsubscribe(IntPtr device) => tobii_error_t.TOBII_ERROR_NO_ERROR;

        public static tobii_error_t tobii_gaze_origin_unsubscribe(IntPtr device) => tobii_error_t.TOBII_ERROR_NO_ERROR;

        public static tobii_error_t tobii_head_pose_unsubscribe(IntPtr device) => tobii_error_t.TOBII_ERROR_NO_ERROR;
    }
}
