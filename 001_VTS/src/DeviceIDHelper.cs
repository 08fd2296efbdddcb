using UnityEngine;

/// <summary>
/// A stable ID of this device for one purpose: the prefix is hashed in, so IDs for different
/// purposes can't be matched with each other.
/// </summary>
public static class DeviceIDHelper
{
    public static string GetDeviceID(string Prefix = "")
    {
        string device = SystemInfo.deviceUniqueIdentifier ?? "no_device_id";
        return HashHelper.ComputeSha256Hash((Prefix ?? string.Empty) + "_" + device);
    }
}
