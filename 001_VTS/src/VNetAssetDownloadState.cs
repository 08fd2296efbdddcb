/// <summary>
/// Download states; NotDownloaded is 0, so it is the default value.
/// </summary>
public enum VNetAssetDownloadState
{
    NotDownloaded,
    Downloading,
    Downloaded,
    DownloadedExistsInMemory
}
