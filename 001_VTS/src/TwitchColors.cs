/*
 * Works out the colour to draw a chat user's name with. One account name gets a fixed colour, and
 * users with no colour get a hashed preset. A parsed hex colour is either swapped for a preset or
 * brightened, and anything else gets the default. Awake copies the inspector presets and default
 * colour into statics for the static methods, so these hold nothing until an instance has woken.
 */
using System.Collections.Generic;
using UnityEngine;

public class TwitchColors : SingletonMonoBehaviour<TwitchColors>
{
    private const string VTS_TWITCH_USERNAME_DEFAULT_COLOR = "EC81BF";

    public List<TwitchColorPreset> ColorPresets;
    public Color DefaultUserColor;

    private static Color DefaultUserColorStatic;
    public static List<TwitchColorPreset> ColorPresetsStatic;

    private void Awake()
    {
        DefaultUserColorStatic = DefaultUserColor;

        ColorPresetsStatic = new List<TwitchColorPreset>();

        foreach (TwitchColorPreset preset in ColorPresets)
        {
            ColorPresetsStatic.Add(preset);
        }

        SingletonMonoBehaviour<TwitchColors>.InitializeSingleton(this);
    }

    /// <summary>
    /// Checks in order: the special user name, then a blank colour string, then a parsable colour
    /// (which also needs a non-null user name), and finally falls back to DefaultUserColorStatic.
    /// </summary>
    public static Color GetColorForMessage(string userName, string colorString)
    {
        // Special case for r.i.p. "Made with VTube Studio" Twitch channel
        if (userName != null && userName.Equals("vtubestudio", System.StringComparison.InvariantCultureIgnoreCase) && ColorUtility.TryParseHtmlString("#" + VTS_TWITCH_USERNAME_DEFAULT_COLOR, out Color vtsOfficialColor))
        {
            return vtsOfficialColor;
        }

        // Special case for users without a chat color, where we assign a consisten one for them
        if (colorString == null || StringHelper.IsNullOrEmptyOrWhitespace(colorString))
        {
            return getPresetForUserThatDoesNotHaveColorSet(userName);
        }

        // Default case where color is a valid string in "hex triplet format used in HTML and CSS" https://docs.unity3d.com/ScriptReference/ColorUtility.TryParseHtmlString.html
        if (userName != null && ColorUtility.TryParseHtmlString(colorString, out Color newUserTextColor))
        {
            return getFixedChatColor(newUserTextColor);
        }

        // Final case where chat color can't be determined from provided string value (e.g. issue with twitch)
        return DefaultUserColorStatic;
    }

    /// <summary>
    /// A colour close to a preset's NormalColor is replaced by that preset's DarkModeColor.
    /// Otherwise it is lightened: scaled by 1.31, clamped to 1, then mixed 70/30 with white. E.g. a
    /// channel of 0.5 becomes 0.655, then 0.7585.
    /// </summary>
    private static Color getFixedChatColor(Color color)
    {
        foreach (TwitchColorPreset preset in ColorPresetsStatic)
        {
            if (almostSameColor(color, preset.NormalColor))
            {
                return preset.DarkModeColor;
            }
        }

        color *= 1.31f;

        color.r = color.r >= 1f ? 1f : color.r;
        color.g = color.g >= 1f ? 1f : color.g;
        color.b = color.b >= 1f ? 1f : color.b;
        color.a = color.a >= 1f ? 1f : color.a;

        color = color * 0.7f + Color.white * 0.3f;

        return color;
    }

    /// <summary>
    /// Always gives the same preset for a given name. It appends "vts", takes the MD5 hash string,
    /// and uses the character code at index 3 modulo the preset count. ColorPresetsStatic must be
    /// non-empty.
    /// </summary>
    private static Color getPresetForUserThatDoesNotHaveColorSet(string userName)
    {
        if (userName == null)
        {
            userName = string.Empty;
        }

        userName += "vts";

        string md5str = HashHelper.ComputeMD5Hash(userName);

        int seed = md5str[3];

        if (seed <= 0)
            seed = -seed;

        int prestCount = ColorPresetsStatic.Count;
        int returnPresetInt = seed % prestCount;

        return ColorPresetsStatic[returnPresetInt].DarkModeColor;
    }

    /// <summary>
    /// Colours count as the same when equal, or when the summed absolute difference of red, green
    /// and blue is under the threshold; alpha is ignored.
    /// </summary>
    private static bool almostSameColor(Color c1, Color c2)
    {
        if (c1 == c2)
            return true;

        float backupEpsilon = 0.04705882352941176470588235294118f;

        float distance = Mathf.Abs(c1.r - c2.r) + Mathf.Abs(c1.g - c2.g) + Mathf.Abs(c1.b - c2.b);

        if (distance < backupEpsilon)
            return true;

        return false;
    }

    [System.Serializable]
    public struct TwitchColorPreset
    {
        public string Name;
        public Color NormalColor;

        public Color DarkModeColor;
        public Color LightModeColor;
    }
}
