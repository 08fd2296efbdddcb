using UnityEngine;

/// <summary>
/// Global switches read by the emote loader; user sets are on by default and global sets off, and
/// being static they apply to every chat-fly instance at once.
/// </summary>
public static class TwitchChatFlyIncludedEmotes
{
    // A static variable to control whether BTTV Global Emotes should be included
    public static bool Include_BTTV_Global = false;

    // A static variable to control whether BTTV User Emotes should be included
    public static bool Include_BTTV_User = true;

    // A static variable to control whether 7TV Global Emotes should be included
    public static bool Include_7TV_Global = false;

    // A static variable to control whether 7TV User Emotes should be included
    public static bool Include_7TV_User = true;

    // A static variable to control whether FFZ Global Emotes should be included
    public static bool Include_FFZ_Global = false;

    // A static variable to control whether FFZ User Emotes should be included
    public static bool Include_FFZ_User = true;
}
