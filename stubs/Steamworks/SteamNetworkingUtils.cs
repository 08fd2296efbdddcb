// Stand-in for the Steamworks (Facepunch) SteamNetworkingUtils: the configured send buffer size.
namespace Steamworks
{
    public static partial class SteamNetworkingUtils
    {
        public static int SendBufferSize { get; set; } = 512 * 1024;
    }
}
