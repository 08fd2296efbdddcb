using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the assets uploaded in a collab session and removes them from storage: at once on request, the
/// rest when the app quits.
/// </summary>
public static class VNetAssetDeleter
{
    private static readonly List<VNetAssetShareResult> registeredAssets = new List<VNetAssetShareResult>();
    private static bool quitting;
    private static bool quitHooked;

    public static void RegisterForDeletionAfterSession(VNetAssetShareResult asset)
    {
        hookQuit();
        if (asset != null && !registeredAssets.Contains(asset))
        {
            registeredAssets.Add(asset);
        }
    }

    public static void DeleteImmediate(VNetAssetShareResult asset)
    {
        if (asset == null)
        {
            return;
        }
        registeredAssets.Remove(asset);
        delete(new List<VNetAssetShareResult> { asset });
    }

    public static int GetFileCountFor(ulong steamID)
    {
        return registeredAssets.Where(asset => asset.Owner == steamID && asset.Files != null).Sum(asset => asset.Files.Count);
    }

    public static bool IsQuitting()
    {
        return quitting;
    }

    private static void hookQuit()
    {
        if (!quitHooked)
        {
            quitHooked = true;
            Application.quitting += onQuit;
        }
    }

    private static void onQuit()
    {
        quitting = true;
        if (registeredAssets.Count > 0)
        {
            delete(new List<VNetAssetShareResult>(registeredAssets));
            registeredAssets.Clear();
        }
    }

    private static void delete(List<VNetAssetShareResult> assets)
    {
        Debug.Log($"{VNetID.LOG_ID} Deleting {assets.Count} shared asset{StringHelper.Plural(assets.Count)} from storage.");
        new VNetShare_AmazonS3().Delete(new VNetAssetDeleteRequest { AssetsToDelete = assets });
    }
}
