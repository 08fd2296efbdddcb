/*
 * Serializable mobile tracking settings edited by VTSAndroidMediaPipeConfigWindow. Only
 * TrackingType takes its default at construction. The other fields start at their type defaults,
 * and the DEFAULT_ constants are left for callers to apply.
 */
using UnityEngine;

[System.Serializable]
public class VTSAndroidMediaPipeConfig
{
    public const MobileTrackingType DEFAULT_TRACKING_TYPE = MobileTrackingType.Mocap4Face;

    public const string DEFAULT_READ_MODE = "CPU";
	public const string DEFAULT_CALC_MODE = "GPU";

    public const int DEFAULT_CAM_WIDTH = 1280;
    public const int DEFAULT_CAM_HEIGHT = 720;
    public const double DEFAULT_CAM_FPS = 30.0;
    public const bool DEFAULT_FLIPPED = false;
    public const bool DEFAULT_SHOW_VIDEO = true;

    public MobileTrackingType TrackingType = DEFAULT_TRACKING_TYPE;

    public string CameraName;
    public int CameraResolutionWidth;
    public int CameraResolutionHeight;
    public double CameraResolutionFPS;
    public string CalculationMode;
    public string VideoReadMode;
    public bool Flipped;
    public bool ShowVideo;
}
