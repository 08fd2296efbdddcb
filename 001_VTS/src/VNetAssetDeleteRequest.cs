using System.Collections.Generic;

/// <summary>
/// Shared assets to remove from storage; the storage deletes the session folder they live in.
/// </summary>
public class VNetAssetDeleteRequest
{
    public List<VNetAssetShareResult> AssetsToDelete = new List<VNetAssetShareResult>();
}
