/*
 * Turns a Twitch subscription tier string into a tier number from 1 to 3.
 */
using UnityEngine;

public static class TwitchEventSubPayloadHelper
{
    public static int GetTwitchSubTier(string tierString)
    {
        const int defaultValue = 1;

        int tier = defaultValue;

        // Null, blank or any other text keeps the default of 1, so "4000" gives 1 while "2000"
        // gives 2.
        if (tierString == null || StringHelper.IsNullOrEmptyOrWhitespace(tierString))
            tier = defaultValue;
        else if (StringHelper.EQ(tierString, "1000"))
            tier = 1;
        else if (StringHelper.EQ(tierString, "2000"))
            tier = 2;
        else if (StringHelper.EQ(tierString, "3000"))
            tier = 3;

        return tier;
    }
}
