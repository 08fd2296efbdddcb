// Stand-in for the Steamworks (Facepunch) SteamFriends: no friends without a Steam client.
using System.Collections.Generic;

namespace Steamworks
{
    public static partial class SteamFriends
    {
        public static IEnumerable<Friend> GetFriends()
        {
            yield break;
        }
    }
}
