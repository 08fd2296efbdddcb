using System;
using System.Collections.Generic;

/// <summary>
/// Assets whose upload was refused (too big, too many files) are not tried again for a while.
/// </summary>
public static class VNetTempBannedAssets
{
    private static readonly TimeSpan BAN_DURATION = TimeSpan.FromMinutes(10);
    private static readonly Dictionary<string, DateTime> bannedUntil = new Dictionary<string, DateTime>();

    public static void TemporarilyBan(string assetHash)
    {
        if (assetHash != null)
        {
            bannedUntil[assetHash] = DateTime.UtcNow + BAN_DURATION;
        }
    }

    public static bool IsBanned(string assetHash)
    {
        if (assetHash == null || !bannedUntil.TryGetValue(assetHash, out DateTime until))
        {
            return false;
        }
        if (DateTime.UtcNow >= until)
        {
            bannedUntil.Remove(assetHash);
            return false;
        }
        return true;
    }
}
