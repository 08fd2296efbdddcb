using UnityEngine;

/// <summary>
/// Info lines of the collab (VNet) session, with the VNet log prefix.
/// </summary>
public static class VNetLog
{
    public static void I(string message)
    {
        Debug.Log($"{VNet.LOG_PREFIX} {message}");
    }
}
