/*
 * Describes date-bound special emotes for the Twitch dropper. Each entry is active on one calendar
 * day, either in a chosen year or in any year. It rolls against its own probability and returns
 * one randomly chosen frame set. The image built from that frame set is cached on the frame set
 * itself. A static class holds on/off flags for each emote provider (BTTV, 7TV, FFZ) and scope;
 * the user-scope flags start on and the global ones start off.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TwitchDropperIncludedEmotes
{
    public static bool Include_BTTV_Global = false;
    public static bool Include_BTTV_User = true;
    public static bool Include_7TV_Global = false;
    public static bool Include_7TV_User = true;
    public static bool Include_FFZ_Global = false;
    public static bool Include_FFZ_User = true;
}

[System.Serializable]
public class TwitchDropperSpecialEmote
{
    public TwitchDropperSpecialEmoteEvent SpecialEvent;

    // DateTime with nullable values:
    public enum EventYears { Year_Any = 0, Year_2022 = 2022, Year_2023 = 2023, Year_2024 = 2024, Year_2025 = 2025, Year_2026 = 2026, Year_2027 = 2027, Year_2028 = 2028, Year_2029 = 2029, Year_2030 = 2030, Year_2031 = 2031, Year_2032 = 2032, Year_2033 = 2033, Year_2034 = 2034, Year_2035 = 2035, Year_2036 = 2036, Year_2037 = 2037, Year_2038 = 2038, Year_2039 = 2039, Year_2040 = 2040, Year_2041 = 2041, Year_2042 = 2042, Year_2043 = 2043, Year_2044 = 2044, Year_2045 = 2045 }
    public enum EventMonth { NotSet = 0, January = 1, February = 2, March = 3, April = 4, May = 5, June = 6, July = 7, August = 8, September = 9, October = 10, November = 11, December = 12 }
    public enum EventDays { NotSet = 0, Day_01 = 1, Day_02 = 2, Day_03 = 3, Day_04 = 4, Day_05 = 5, Day_06 = 6, Day_07 = 7, Day_08 = 8, Day_09 = 9, Day_10 = 10, Day_11 = 11, Day_12 = 12, Day_13 = 13, Day_14 = 14, Day_15 = 15, Day_16 = 16, Day_17 = 17, Day_18 = 18, Day_19 = 19, Day_20 = 20, Day_21 = 21, Day_22 = 22, Day_23 = 23, Day_24 = 24, Day_25 = 25, Day_26 = 26, Day_27 = 27, Day_28 = 28, Day_29 = 29, Day_30 = 30, Day_31 = 31 }

    public EventYears Year;
    public EventMonth Month;
    public EventDays Day;

    [SerializeField]
    public List<TwitchDropperSpecialEmoteFrames> DropTextures;

    [Range(0.0f, 1.0f)]
    public float Probability;

    public bool GetActive()
    {
        System.DateTime dateNow = System.DateTime.Now;
        // Year_Any (0) matches every year, but the month must match exactly. A Month of NotSet (0)
        // never matches, because DateTime.Month is always 1 to 12. For example, Year_Any,
        // December, Day_25 is active on 25 December of any year, judged by local time.
        if ((dateNow.Year == (int)Year || (int)Year == 0) && dateNow.Month == (int)Month)
        {
            // Day NotSet (0) can never equal DateTime.Day, so an entry is only ever active if both
            // its month and its day are set.
            return dateNow.Day == (int)Day;
        }
        return false;
    }

    public bool Roll()
    {
        // Because of short-circuiting, the random roll happens only on the active day.
        return GetActive() && RandomHelper.RollRandom(Probability);
    }

    public CachedImageNormalOrAnimated GetImage()
    {
        string eventName = SpecialEvent.ToString();
        int maxDropCount = DropTextures.Count;
        // Draws an index from 0 to Count-1 inclusive, so any frame set can be chosen.
        int usedIndex = RandomHelper.RandomIntInclusive(0, maxDropCount - 1);

        TwitchDropperSpecialEmoteFrames chosenTextureArray = DropTextures[usedIndex];

        // The built image is stored on the chosen frame-set object, so each set is converted once
        // and reused on later draws.
        if (chosenTextureArray.CachedImage == null)
        {
            chosenTextureArray.CachedImage = CachedImageNormalOrAnimated.CreateOrGetCachedFromTexture(eventName, chosenTextureArray.AllFrames);
        }

        return chosenTextureArray.CachedImage;
    }
}

[System.Serializable]
public class TwitchDropperSpecialEmoteFrames
{
    public string Name;
    public List<Texture2D> AllFrames;
    public CachedImageNormalOrAnimated CachedImage;
}
