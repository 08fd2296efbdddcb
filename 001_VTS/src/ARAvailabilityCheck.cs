using UnityEngine;

/// <summary>
/// Tells the phone face trackers whether AR face tracking and the camera can be used. Only phones have
/// them; on a desktop nothing is ready.
/// </summary>
public class ARAvailabilityCheck : MonoBehaviour
{
    public bool IsARSupported()
    {
        return PlatformHelper.IsSmartphone;
    }

    public bool IsCameraPermissionGranted(bool askIfNotGranted)
    {
        return PlatformHelper.IsSmartphone;
    }

    public bool HasCameraPermissionAndroid()
    {
        return PlatformHelper.IsAndroid;
    }

    public bool IsReady()
    {
        return IsARSupported() && IsCameraPermissionGranted(false);
    }

    public void ShowCameraPermissionMessage()
    {
        Debug.LogWarning("[ARAvailabilityCheck] The camera permission is needed for face tracking.");
    }
}
