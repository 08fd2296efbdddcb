// Stand-in for the Steamworks (Facepunch) SteamApps: no beta branch, no DLC installed.
namespace Steamworks
{
    public static partial class SteamApps
    {
        public static string CurrentBetaName => null;

        public static bool IsDlcInstalled(uint appid) => false;

        public static void InstallDlc(uint appid)
        {
        }
    }
}
