/*
 * Formats a camera configuration as its resolution and frame rate, e.g. "1280x720 / 30 FPS".
 */
using UnityEngine.XR.ARSubsystems;

public static class CameraConfigExtensions
{
    public static string Describe(this XRCameraConfiguration cameraConfig)
    {
        return $"{cameraConfig.width}x{cameraConfig.height}" + " / " + $"{cameraConfig.framerate} FPS";
    }
}
