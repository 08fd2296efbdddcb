// Stand-in for the Steamworks (Facepunch) SteamClient: no Steam client runs here, so it is not valid and not
// logged on. StandInLogOn/StandInLogOff (stand-in only) let a test play a logged-on user.
namespace Steamworks
{
    public static partial class SteamClient
    {
        public static bool IsValid { get; private set; }

        public static bool IsLoggedOn { get; private set; }

        public static SteamId SteamId { get; private set; }

        public static string Name { get; private set; } = "";

        public static uint AppId { get; private set; }

        public static bool RestartAppIfNecessary(uint appid)
        {
            return false;
        }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            AppId = appid;
        }

        public static void Shutdown()
        {
            IsValid = false;
            IsLoggedOn = false;
        }

        public static void StandInLogOn(ulong steamId, string name)
        {
            IsValid = true;
            IsLoggedOn = true;
            SteamId = steamId;
            Name = name;
        }

        public static void StandInLogOff()
        {
            IsValid = false;
            IsLoggedOn = false;
            SteamId = default;
            Name = "";
        }
    }
}
