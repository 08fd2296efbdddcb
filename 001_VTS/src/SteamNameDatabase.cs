/*
 * Two static in-memory maps from Steam ID to the last seen name and to a nickname. Registering
 * ignores a zero ID or a blank value and overwrites any earlier entry. Lookups return "?" when
 * nothing is known, or null for the OrNull variant.
 */
using System.Collections.Generic;

public static class SteamNameDatabase
{
    const string DEFAULT_NAME = "?";

    //remembers what names vnet has seen in the past from steam IDs
    static readonly Dictionary<ulong, string> steamNameDictionary = new Dictionary<ulong, string>();

    //caches the steam nicknames that were set by some users for other users
    static readonly Dictionary<ulong, string> nickameDictionary = new Dictionary<ulong, string>();

    public static void RegisterKnownSteamName(ulong steamID, string userName)
    {
        if ((steamID == 0) || (userName == null) || StringHelper.IsNullOrEmptyOrWhitespace(userName))
        {
            return;
        }

        if (steamNameDictionary.ContainsKey(steamID))
        {
            steamNameDictionary[steamID] = userName;
            return;
        }
        steamNameDictionary.Add(steamID, userName);
    }

    public static void RegisterKnownNickname(ulong steamID, string nickname)
    {
        if ((steamID == 0) || (nickname == null) || StringHelper.IsNullOrEmptyOrWhitespace(nickname))
        {
            return;
        }

        if (nickameDictionary.ContainsKey(steamID))
        {
            nickameDictionary[steamID] = nickname;
            return;
        }
        nickameDictionary.Add(steamID, nickname);
    }

    /// <summary>
    /// A zero ID or an unknown ID gives "?".
    /// </summary>
    public static string GetSteamUserNameForSteamID(ulong steamID)
    {
        if ((steamID == 0) || !steamNameDictionary.TryGetValue(steamID, out string result))
        {
            return DEFAULT_NAME;
        }
        if (result == null)
        {
            return DEFAULT_NAME;
        }
        return result;
    }

    public static string GetNicknameForSteamID(ulong steamID)
    {
        if((steamID == 0) || !nickameDictionary.TryGetValue(steamID, out string result))
        {
            return DEFAULT_NAME;
        }
        if (result == null)
        {
            return DEFAULT_NAME;
        }
        return result;
    }

    /// <summary>
    /// Same lookup as GetNicknameForSteamID, but returns null instead of "?" for a zero or unknown
    /// ID.
    /// </summary>
    public static string GetNicknameForSteamIDOrNull(ulong steamID)
    {
        if ((steamID == 0) || !nickameDictionary.TryGetValue(steamID, out string result))
        {
            return null;
        }
        string val = result;
        if(val == null)
        {
            val = null;
        }
        return val;
    }

    /// <summary>
    /// Uses the nickname, not the Steam name, so an unknown ID 42 gives "? (42)", wrapped in quotes
    /// by StringHelper when addQuotes is set.
    /// </summary>
    public static string GetNicknameAndSteamIDFormattedForSteamID(ulong steamID, bool addQuotes)
    {
        string nickName = GetNicknameForSteamID(steamID);
        string res = string.Format("{0} ({1})", nickName, steamID);
        if (!addQuotes)
        {
            return res;
        }
        return StringHelper.GetInQuotes(res);
    }
}
