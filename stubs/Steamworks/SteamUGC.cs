// Stand-in for the Steamworks (Facepunch) SteamUGC: without Steam nothing downloads or deletes.
using System;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static partial class SteamUGC
    {
        public static Task<bool> DownloadAsync(PublishedFileId fileId, Action<float> progress = null, int milisecondsUpdateDelay = 60, CancellationToken ct = default)
        {
            return Task.FromResult(false);
        }

        public static Task<bool> DeleteFileAsync(PublishedFileId fileId)
        {
            return Task.FromResult(false);
        }
    }
}
