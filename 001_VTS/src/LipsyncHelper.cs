/*
 * Maps a raw microphone level onto a 0..1 volume using a log scale, and reads the mic hotkey mode
 * from a config string. It also turns a lip-sync phoneme into a display label or a parameter name.
 * The formatted variant joins the parameter name with a clamped two-decimal value, so UI rows that
 * show phoneme strength all share one layout.
 */
using uLipSync;
using UnityEngine;

public static class LipsyncHelper
{
    /// <summary>
    /// Hotkey strings are compared ignoring case in IsReloadMicHotkey.
    /// </summary>
    public const string MIC_HOTKEY_RELOAD = "RELOAD";
    public const string MIC_HOTKEY_ON_OFF = "ONOFF";

    public const string DEFAULT_POSITIVE_VISEMES = "EOX";
    public const string DEFAULT_NEGATIVE_VISEMES = "AIU";

    /// <summary>
    /// Three spaces, used as padding on both sides of the dash in the formatted parameter text.
    /// </summary>
    public const string SPACE = "   ";

    public static bool HasOcculusVRLipsync()
    {
        //unity asset OVRLipsync only works on windows (for micRTlipsync)
        return PlatformHelper.IsWindows;
    }

    public static LipsyncType GetDefaultTypeOnPlatform()
    {
        return LipsyncType.ULipSync;
    }


    /// <summary>
    /// Log10 bounds of the raw level: a raw level of 10^-2.5 maps to 0 and 10^-0.4 maps to 1,
    /// before the multiplier is applied.
    /// </summary>
    private static float minVolume = -2.5f;
    private static float maxVolume = -0.4f;

    /// <summary>
    /// Example: raw 0.01 gives log -2 and (−2+2.5)/2.1 ≈ 0.238; with multiplier 2 that is 0.476
    /// after clamping, and with cutoff 0.5 the result becomes 0 because values at or below the
    /// cutoff are zeroed.
    /// </summary>
    public static float GetNormalizedVolume(float rawVolume, float volumeMultiplier, float volumeCutoff)
    {
        float volume = Mathf.Log10(rawVolume);
        volume = (volume - minVolume) / (maxVolume - minVolume);
        volume = (volume * volumeMultiplier).Clamp01();

        if (volume <= volumeCutoff)
        {
            volume = 0;
        }
        return volume;
    }

    /// <summary>
    /// Returns false only for "ONOFF" in any letter case; null, blank, "RELOAD" and every other
    /// string select reload.
    /// </summary>
    public static bool IsReloadMicHotkey(string hotkeyFileString)
    {
        if (hotkeyFileString == null || hotkeyFileString.IsNullOrEmptyOrWhitespace() || hotkeyFileString.Equals(MIC_HOTKEY_RELOAD, System.StringComparison.OrdinalIgnoreCase))
        {
            //if there is no hotkey chosen, reload mic as default
            return true;
        }

        if (hotkeyFileString.Equals(MIC_HOTKEY_ON_OFF, System.StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }



    /// <summary>
    /// Vowels show the Latin letter plus kana, silence uses a localized string, and any other enum
    /// value falls through to "-".
    /// </summary>
    public static string GetPhonemeNameLocalized(LipsyncPhoneme phoneme)
    {
        switch(phoneme)
        {
            case LipsyncPhoneme.A:
                return "A / あ";
            case LipsyncPhoneme.I:
                return "I / い";
            case LipsyncPhoneme.U:
                return "U / う";
            case LipsyncPhoneme.E:
                return "E / え";
            case LipsyncPhoneme.O:
                return "O / お";
            case LipsyncPhoneme.S:
                return L.GetString("m_phoneme_silence");
        }
        return "-";
    }

    /// <summary>
    /// These names are what the calibration rows display; unmatched values give "-".
    /// </summary>
    public static string GetPhonemeParameterName(LipsyncPhoneme phoneme)
    {
        switch (phoneme)
        {
            case LipsyncPhoneme.A:
                return "VoiceA";
            case LipsyncPhoneme.I:
                return "VoiceI";
            case LipsyncPhoneme.U:
                return "VoiceU";
            case LipsyncPhoneme.E:
                return "VoiceE";
            case LipsyncPhoneme.O:
                return "VoiceO";
            case LipsyncPhoneme.S:
                return "VoiceSilence";
        }
        return "-";
    }

    /// <summary>
    /// Example: E with value 1.3 is clamped to 1 and gives "VoiceE   -   1.00".
    /// </summary>
    public static string GetPhonemeParameterNameWithValueFormatted(LipsyncPhoneme phoneme, float phonemeValue)
    {
        string name = GetPhonemeParameterName(phoneme);
        string value = (phonemeValue.Clamp01()).ToString("0.00");

        return name + SPACE + "-" + SPACE + value;
    }
}
