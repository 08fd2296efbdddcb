using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///   - Maintains syhstactic sugar and helper method conventions used in the application.
///   - This class should maintain a low profile: it should be helpful doesn't force anything to happen.
/// </summary>
public static class StringHelper
{
    public const string SIGN_MAX = "▲";
    public const string SIGN_MIN = "▼";
    public const string SIGN_AVG = "■";
    public const string SIGN_STAR_A = "★";
    public const string UNDERLINE_START_TAG = "<u>";


    public const string UNDERLINE_END_TAG = "</u>";

    public const string APP_NAME = "VTube Studio";

    public static string Arrow(Direction arrowDirection, bool bold = true, int sizeBetweenZeroAndThousand = 100)
    {
        string ret;
        switch (arrowDirection)
        {
            case Direction.Left:
                ret = ARROW_LEFT;
                break;
            case Direction.Right:
                ret = ARROW_RIGHT;
                break;
            case Direction.Top:
                ret = ARROW_UP;
                break;
            case Direction.Bottom:
                ret = ARROW_DOWN;
                break;
            // Unknown directions fall back to the up arrow.
            default:
                ret = ARROW_UP;
                break;
        }

        if (sizeBetweenZeroAndThousand != 100)
        {
            // The bold tag sits inside the size tag. Size 100 skips wrapping because 100% is the
            // unmodified size.
            return SizePercent(bold ? $"<b>{ret}</b>" : ret, sizeBetweenZeroAndThousand);
        }

        return !bold ? ret : $"<b>{ret}</b>";
    }

    public static string Arrow(Direction arrowDirection, bool bold, Color color) => GetInColor(Arrow(arrowDirection, bold), color);

    /// <summary>
    ///   Returns "s" if count != 1, otherwise returns string.Empty.
    ///   <para />
    ///   That way, we can freely do "arm" and "feet" in code instead of relying on nested if statement. Yay generics
    /// </summary>
    public static string Plural(this int count) => count != 1 ? "s" : string.Empty;

    private const string allRandomChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    private static System.Random random = new System.Random();
    private static readonly RandomNumberGenerator secureRandom = RandomNumberGenerator.Create();
    private const string emailRegex = @"^[a-zA-Z0-9.!#$%&'*+-/=?^_`{|}~]+@[a-zA-Z0-9-]+(?:\.[a-zA-Z0-9-]+)*$";

    #region Static String(s)

    // ATTENTION: If you edit these, update the google doc! This is for translation support.
    public const string COLON = ":";
    public const string THREE_DOTS = "...";
    public const string MIDDLE_DOT = "•";
    public const string QUESTIONMARK = "?";
    public const string EMPTY_STRING = "";
    public const string ONE_SPACE = " ";
    public const string TEN_PERCENT_SPACE = "<size=10%> </size>";
    public const string HALF_SPACE = "<size=50%> </size>";
    public const string TWO_SPACES = "  ";
    public const string THREE_SPACES = "   ";
    public const string FOUR_SPACES = "    ";
    public const string FIVE_SPACES = "     ";
    public const string PERCENT_SIGN = "%";
    public const string WARNING_SIGN = "⚠";
    public const string ARROW_UP = "↑";
    public const string ARROW_DOWN = "↓";
    public const string ARROW_LEFT = "←";
    public const string ARROW_RIGHT = "→";
    public const string ARROW_EMOJI_RIGHT = "➡️";
    public const string ARROW_EMOJI_LEFT = "⬅️";
    public const string SOUND_NOTE_A = "♫";
    public const string SOUND_NOTE_B = "♬";
    public const string MULTIPLICATION_SIGN = "×";
    public const string TMP_NEWLINE_BR = "<br>";

    #endregion

    #region Static Helper Methods

    /// <summary>
    ///   Basically replacing ZeroWidthSpace with this when parsing inputted text from user.
    /// </summary>
    public static string ZeroSizeDot() => SizePercent(".", 0);

    /// <summary>
    ///   Modifies an input string to end with the zero size dot invisible character.
    /// </summary>
    public static string AddZeroSizeDotAtEnd(string stringToModify_CanBeNull) =>
        stringToModify_CanBeNull + SizePercent(".", 0);


    public static string Emphasis(IFormattable text) => $"<color=#FF00AA><b>{text.ToString()}</b></color>";

    /// <summary>
    ///   Color the given text. For example, colors the string text given to colorToSet color.
    /// </summary>
    public static string GetInColor(this string text, Color colorToSet, bool includeAlpha = false)
    {
        // Null yields an empty string rather than an empty colour tag.
        if (text == null) return string.Empty;

        // With alpha the hex is RRGGBBAA, without it RRGGBB.
        string colorInHTMLFormat = includeAlpha ? ColorUtility.ToHtmlStringRGBA(colorToSet) : ColorUtility.ToHtmlStringRGB(colorToSet);

        return $"<color=#{colorInHTMLFormat}>{text}</color>";
    }

    public static string GetInColor(int integerToShowInColor, Color colorToSet, bool includeAlpha = false)
        => GetInColor(integerToShowInColor.ToString(), colorToSet, includeAlpha);

    public static string GetWithAlphaModified(this string text, float alpha)
    {
        // Scaling truncates before clamping. Example: alpha 0.5 gives 127, written as "7F"; values
        // above 1 become FF and negatives 00.
        int alphaAsInt = ((int)(alpha * 255f)).ClampBetween(0, 255);
        string alphaAsHex = alphaAsInt.ToString("X2"); // int to hex with 2 char padding. source https://stackoverflow.com/questions/1415844/how-to-convert-int-to-hex-values
        // The closing tag sets alpha back to FF rather than to whatever alpha was in effect
        // before.
        return $@"<alpha=#{alphaAsHex}>{text}<alpha=#FF>";
    }

    /// <summary>
    ///   Bolds string text parameter.
    /// </summary>
    public static string Bold(string text) => "<b>" + text + "</b>";

    /// <summary>
    ///   Emphasizes string text parameter. <para />
    ///   Emphasize means, bold + give color. <para />
    /// </summary>
    public static string Emphasis(string text) => "<color=#FF00AA><b>" + text + "</b></color>";

    /// <summary>
    ///   Emphasizes string text parameter without making it bold. Give the text contrasting color.  <para />
    /// </summary>
    public static string EmphasisNonBold(this string text) => "<color=#FF00AA>" + text + "</color>";


    /// <summary>
    ///   Emphasizes string text parameter with contrasting color, A=half  <para />
    /// </summary>
    public static string EmphasisTranspA(string text) => $"<color=#FF00AA8A>{text}</color>";

    public static string EmphasisNonBold(int integerNumberToEmph) => EmphasisNonBold(integerNumberToEmph.ToString());

    public static string GetInSquareBrackets(string text) => "[" + text + "]";

    public static string DarkEmphasis(string text) => "<color=#AA1155>" + text + "</color>";

    public static string EmphAppName() => Emphasis(APP_NAME);

    #endregion

    #region String, Object length and other checks

    public static bool IsNotNullOrEmpty(this string s) => !string.IsNullOrEmpty(s);

    /// <summary>
    ///   Indicates whether a specified string is null, empty, or consists only of white-space characters, or is a string of specified number of characters.
    ///   <seealso cref="IsNullOrEmpty(string)" />
    ///   <seealso cref="IsNullOrEmptyOrWhitespace(string)" />
    /// </summary>
    /// <param name="theString"></param>
    /// <param name="atLeastXChars"></param>
    public static bool IsNonEmptyString(string theString, int atLeastXChars = 0)
    {
        // Whitespace-only strings fail. atLeastXChars counts the untrimmed length, so "  a "
        // passes a minimum of 4.
        if (theString == null || theString.IsNullOrEmptyOrWhitespace()) return false;

        if (atLeastXChars > 0 && theString.Length < atLeastXChars) return false;

        return true;
    }

    /// <summary>
    ///   Indicates whether a specified string is null or empty.
    /// </summary>
    public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

    ///  <summary>
    /// Indicates whether a specified string is null, empty, or consists only of white-space characters.
    ///  </summary>
    public static bool IsNullOrEmptyOrWhitespace(this string s) => string.IsNullOrEmpty(s) || string.IsNullOrEmpty(s.Trim());

    public static List<string> SplitIntoStringList(string stringToSplit, char splitCharacter, bool trimEach)
    {
        List<string> result = new List<string>();
        if (stringToSplit == null || stringToSplit.IsNullOrEmptyOrWhitespace())
            return result;

        // Empty entries are dropped before trimming, so a whitespace-only entry survives as ""
        // when trimEach is set. Example: "a, ,b" split on ',' gives "a", "", "b".
        string[] split = stringToSplit.Split(new[] {splitCharacter}, StringSplitOptions.RemoveEmptyEntries);
        if (split == null || split.Length == 0)
            return result;

        result = new List<string>(split);
        if (trimEach)
        {
            for (int i = 0; i < result.Count; i++)
            {
                result[i] = result[i].Trim();
            }
        }

        return result;
    }

    /// <summary>
    /// Trim and toLowerInvariant a string, within a single method to convenience.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string TrimAndLower(this string s) => s?.Trim().ToLowerInvariant();

    /// <summary>
    ///   Returns true  if the pattern string exists in a text string  "ignoring" characters in between the searched for letters. <para />
    ///   Returns true, if the pattern is empty or whitespace (test true for empty pattern always.).
    ///   <para />
    ///   Example: checkedString: "   abcdefghijk    " , pattern " a m";
    ///   Returns true, due to "a" exists in checkedString and a < m and "m" exists in checkedString.
    ///   Or just: "a km".
    ///   Spaces in front or after the pattern string is ignores. <para />
    ///   <seealso cref="CheckPattern_Simple" /> for the simpler version that ignores character order.
    /// </summary>
    /// <param name="str"></param>
    /// <param name="pattern"></param>
    public static bool CheckPattern_Complex(this string str, string pattern)
    {
        if (pattern.IsNullOrEmpty() || pattern.Trim().IsNullOrEmpty()) return true; // empty input pattern always matches.


        pattern = pattern.Trim();
        str = str.Trim();

        int patternLength = pattern.Length;
        int searchStrLength = str.Length;
        if (searchStrLength < patternLength) // shorter search string cannot match longer string, ofc.
            return false;

        // Each pattern character must be found after the previous match, so this tests for an
        // in-order subsequence. A repeated letter in the pattern needs a repeated letter in str.
        // Interior spaces are not trimmed and must be matched like any other character. The search
        // is case-sensitive, unlike CheckPattern_Simple.
        int nextStringStart = 0;
        foreach (char patternChar in pattern)
        {
            int index = str.IndexOf(patternChar, nextStringStart);
            if (index == -1)
                return false;

            if (index >= 0)
            {
                nextStringStart = index + 1;
            }
        }

        return true;
    }


    /// <summary>
    /// Wraps a string into size tag.<para />
    /// Default for unmodified text size is 100. <para />
    /// Value of 50 would render font half of the default size. Value of 200 would render font x2 size.
    /// 0 would effectively hide the text. Can use this to hide 1-liner separators with word wrap in text labels.
    /// </summary>
    /// <param name="stringToChangeSizeOf"></param>
    /// <param name="newSizeBetweenZeroAndThousand"></param>
    public static string SizePercent(this string stringToChangeSizeOf, int newSizeBetweenZeroAndThousand)
    {
        if (stringToChangeSizeOf == null)
            return string.Empty;

        // Sizes are clamped to 0..1000 percent, and 0 renders the text invisible while it stays in
        // the string.
        return "<size=" + newSizeBetweenZeroAndThousand.ClampBetween(0, 1000) + "%>" + stringToChangeSizeOf + "</size>";
    }


    /// <summary>
    /// Test whether email adress is received in parameter in correct format.
    /// </summary>
    /// <param name="emailCheckText"></param>

    public static bool IsEmail(string emailCheckText)
    {
        if (emailCheckText == null || emailCheckText.IsNullOrEmptyOrWhitespace()) return false;


        emailCheckText = emailCheckText.Trim();

        if (Regex.IsMatch(emailCheckText, emailRegex))
        {
            try
            {
                // MailAddress throws on input it cannot parse, and the catch turns that into
                // false. The Address comparison also rejects input that parses to a different
                // address than the text given.
                var mailAddress = new MailAddress(emailCheckText);
                bool isEmail = mailAddress.Address.Equals(emailCheckText.Trim()) && !emailCheckText.EndsWith(".");
                return isEmail;
            }
            catch
            {
                return false;
            }
        }

        return false;
    }

    public static string GetInQuotes(this string stringToQuote) => stringToQuote == null ? "\"\"" : "\"" + stringToQuote + "\"";

    /// <summary>
    ///   Parse from 3rd party sources to protect TMPro from rich text injection. <para />
    ///   This can be used by input text box which is rich text enabled,
    ///   in camera component to protect against loading user created camera with malicious rich text.
    ///   Fonts match whatsoever. <para />
    ///   General idea is: <para />
    ///   "This is texted typed into raw text box." <para />
    ///   becomes <para />
    ///   "<noparse>This is texted typed into raw text box.</noparse>" <para />
    /// </summary>
    /// <param name="text"></param>
    public static string SanitizeTMPInputFromAPI(string text)
    {
        // we want to start with only one </noparse>, whether it's one of many or none.
        text = Regex.Replace(text.Trim(), "<noparse>", "", RegexOptions.IgnoreCase);
        text = Regex.Replace(text.Trim(), "</noparse>", "", RegexOptions.IgnoreCase);
        // Whole opening and closing tags are removed first, then any leftover bare "noparse", so
        // the input cannot close the wrapper early. Stripping the bare word first would turn
        // "</noparse>" into "</>". Example: "a</NoParse><b>x" becomes "<noparse>a<b>x</noparse>".
        string inner = text.Trim();
        while (Regex.IsMatch(inner, "noparse", RegexOptions.IgnoreCase))
            inner = Regex.Replace(inner, "noparse", "", RegexOptions.IgnoreCase);
        text = "<noparse>" + inner + "</noparse>";

        return text;
    }

    /// <summary>
    /// returns string empty if the input string is null or empty or whitespace. Otherwise it returns the input string.
    /// </summary>
    /// <param name="inputString"></param>
    /// <param name="trimInput"></param>
    /// <returns></returns>
    internal static string EmptyIfNullOrEmptyOrWhitespace(string inputString, bool trimInput = false)
    {
        if (inputString == null || inputString.IsNullOrEmptyOrWhitespace())
            return string.Empty;
        return trimInput ? inputString.Trim() : inputString;
    }

    ///<summary>
    ///   Returns true if the <paramref name="str"/> provided contains every space-separated part of <paramref name="pattern"/>.
    ///   <para />
    ///   Returns true, if the pattern is empty.
    ///   <para />
    ///   Ordering does not matter.
    ///   <para />
    ///   Spaces in front or after the pattern string is trimmed away, because we don't want to search for spaces.
    ///   <para />
    /// </summary>
    /// <param name="str"></param>
    /// <param name="pattern"></param>
    public static bool CheckPattern_Simple(this string str, string pattern)
    {
        if (pattern.IsNullOrEmpty() || pattern.Trim().IsNullOrEmpty()) return true; // empty input pattern always matches.

        pattern = pattern.Trim().ToLowerInvariant();
        str = str.Trim().ToLowerInvariant();

        // Runs of spaces act as one separator. Each word only has to be a substring, in any order,
        // and two words may match the same region: "ab abc" matches "xabcx".
        List<string> separated = new Regex(" +").Split(pattern).ToList();
        foreach (string patt in separated)
        {
            string thePatternToLookFor = patt.Trim();
            if (false == thePatternToLookFor.IsNotNullOrEmpty())
                continue;

            if (!str.Contains(thePatternToLookFor)) return false;
        }

        return true;
    }
    
    /// <summary>
    ///   Listify a list of strings.
    ///   <para />
    ///   one, two, three
    /// </summary>
    public static string CommaList(List<string> items, string separator = ", ", string before = "", string after = "")
    {
        string printedString = before;
        bool firstItem = true;
        foreach (string item in items)
        {
            if (firstItem)
            {
                printedString += item;
                firstItem = false;
            }
            else
            {
                printedString += separator + item;
            }
        }

        return printedString + after;
    }

    /// <summary>
    /// Listify a list of strings but if the list has more than X items, the list prints some amount (+7) (how ever many remain)
    /// </summary>
    /// <param name="items"></param>
    /// <param name="maxItemsToShow"></param>
    /// <param name="beforeText"></param>
    /// <param name="returnIfListEmpty"></param>
    /// <param name="commaOverride"></param>
    /// <param name="plusColorOverride"></param>
    /// <returns></returns>
    public static string CommaListPlusAfter(
        List<string> items,
        int maxItemsToShow,
        string beforeText = null,
        string returnIfListEmpty = null,
        string commaOverride = null,
        Color? plusColorOverride = null)
    {
        if (items == null || items.Count == 0)
        {
            returnIfListEmpty = returnIfListEmpty == null ? string.Empty : returnIfListEmpty;
            return returnIfListEmpty;
        }

        var comma = ", ";
        if (commaOverride != null) comma = commaOverride;
        beforeText = beforeText == null ? string.Empty : beforeText;
        // A maximum of 0 or less is raised to 1, so at least one item is always listed. Example:
        // 10 items with max 3 give "a, b, c (+7)".
        maxItemsToShow = maxItemsToShow.ClampBetween(1, int.MaxValue);

        int allItemsCount = items.Count;
        // An empty after string is passed, so no "(+n)" suffix appears when everything fits.
        if (allItemsCount <= maxItemsToShow) return CommaList(items, comma, beforeText);

        List<string> mainStringItemsList = items.Take(maxItemsToShow).ToList();
        int amountOfItemsToShow = mainStringItemsList.Count;
        int howManyItemsRemainUnprinted = allItemsCount - amountOfItemsToShow;
        string plusString = $" (+{howManyItemsRemainUnprinted})";
        // The suffix is coloured with the alpha of the override colour included.
        string finalPlusString = plusColorOverride == null || plusColorOverride.HasValue is false ? plusString : GetInColor(plusString, plusColorOverride.Value, true);
        string theStr = CommaList(mainStringItemsList, comma, beforeText, finalPlusString);
        return theStr;
    }

    public static int VerifyPort(string portString, string defaultPort)
    {
        int min = 0;
        int max = 65535;
        int invalid = -1;
        int number = invalid;
        // Valid ports are 1 to 65535; 0 is excluded because min is an exclusive bound. defaultPort
        // is checked against the same range, and -1 means neither string gave a valid port.
        if (portString != null && int.TryParse(portString, out number) && number > min && number <= max)
            return number;
        number = invalid;
        if (defaultPort != null && int.TryParse(defaultPort, out number) && number > min && number <= max)
            return number;
        return invalid;
    }

    public static void SetTextAlpha(TextMeshProUGUI textField, float alpha)
    {
        if (textField != null)
        {
            // Color is a struct; the copy must be written back to color or the change is lost.
            var color = textField.color;
            color.a = Mathf.Clamp01(alpha);
            textField.color = color;
        }
    }

    /// <summary>
    ///   Returns the absolute path part of the given file path, read as a URI. <para />
    ///   <seealso cref="NormalizeSlashes" />
    /// </summary>
    /// <param name="filePath"></param>
    public static string FormatPath(string filePath) => new Uri(filePath).AbsolutePath;

    /// <param name="checkType"></param> c# enum value given by the user for string comparison.
    /// <param name="trim"></param> pass "true" to trim both given strings before performing string comparison.
    /// <param name="stringToCheck"></param> The string to inspect whether it ends with anyOfThese parameters' strings.
    /// <param name="anyOfThese"></param> An array of string.
    /// <returns></returns>
    public static bool EndsWithAny(StringComparison checkType, bool trim, string stringToCheck, params string[] anyOfThese)
    {
        if (stringToCheck == null || anyOfThese == null || stringToCheck.IsNullOrEmptyOrWhitespace() || anyOfThese.Length == 0)
            return false;

        foreach (string endsWith in anyOfThese)
        {
            // With trim set, both the checked string and each suffix are trimmed.
            if (trim ? stringToCheck.Trim().EndsWith(endsWith.Trim(), checkType) : stringToCheck.EndsWith(endsWith, checkType))
                return true;
        }

        return false;
    }

    public static string FormatSecondsToHourMinuteSecond(int seconds)
    {
        int newSeconds = seconds.ClampBetween(0, int.MaxValue);
        var t = TimeSpan.FromSeconds(newSeconds);
        // "hh" is the hours component of the TimeSpan, so whole days are dropped. Example: 90000 s
        // (25 h) is shown as "01:00:00". Negative input is clamped to 0 first.
        return t.ToString(@"hh\:mm\:ss");
    }


    /// <summary>
    ///   extension Mentod to perform Replace Once:
    ///   In a certain string instance, perform the first string occurrence replace.
    /// </summary>
    /// <param name="text"></param>
    /// <param name="search"></param>
    /// <param name="replace"></param>
    /// <returns></returns>
    public static string ReplaceFirst(this string text, string search, string replace)
    {
        // The search ignores case and the replacement is inserted as given: "Foo foo" with "foo"
        // replaced by "x" gives "x foo".
        int pos = text.IndexOf(search, StringComparison.InvariantCultureIgnoreCase);
        if (pos < 0)
        {
            return text;
        }

        return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
    }


    public static string ReplaceNewlinesWithSingleSpace(this string text)
    {
        if (text == null)
        {
            return null;
        }

        // A run of mixed CR and LF collapses to one space: "a\r\n\r\nb" gives "a b". Null is
        // passed through as null.
        return Regex.Replace(text, @"[\r\n]+", " ");
    }

    /// <summary>
    ///   "Blanks" out the end of the text.
    ///   <para />
    ///   Repeats the censor message x times
    ///   <para />
    ///   Returns the beginning of the original string as is. <para />
    /// </summary>
    /// /// <param name="stringToCensor"></param> The string to be "Blanked" out.
    /// <param name="censor"></param> What we replace things with, i.e. "*"
    /// <param name="allowedChars"></param> Strings of up to this many characters are returned uncensored.
    /// <param name="percentCensor"></param> 'X' percent. e.g. 0.667 means, blur last 66.7% of given string.
    /// <returns></returns>
    public static string Censor(string stringToCensor, string censor = "*", int allowedChars = 0, float percentCensor = 0.75f)
    {
        if (stringToCensor.IsNullOrEmptyOrWhitespace())
            return string.Empty;

        int stringLength = stringToCensor.Length;
        percentCensor = percentCensor.ClampBetween(0f, 1f);
        // allowedChars is compared with the whole length, not with the visible part.
        if (stringToCensor.Length <= allowedChars)
            return stringToCensor;


        // Rounding up means any nonzero percentage hides at least one character. Example: a
        // 10-char string with percentCensor 0.667 gives ceil(6.67) = 7, so "abc" is followed by 7
        // censor strings.
        int amountOfBlurs = (int)Math.Ceiling(stringLength * percentCensor);
        int startPositionForUnblurred = stringLength - amountOfBlurs;

        return stringToCensor.Substring(0, startPositionForUnblurred) + string.Concat(Enumerable.Repeat(censor, amountOfBlurs));
    }

    public static bool IsBasicLetter(char c) => IsLowercaseLatinLetter(c) || IsUppercaseLatinLetter(c);

    public static bool IsLowercaseLatinLetter(char c) => 'a' <= c && c <= 'z';

    public static bool IsUppercaseLatinLetter(char c) => 'A' <= c && c <= 'Z';

    public static bool OnlyHexCharsInString(string test) => Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");

    public static bool ContainsMatchInsensitive(this string searchInThis, string forThis)
    {
        if (searchInThis.IsNullOrEmpty() && forThis.IsNullOrEmpty()) return true;

        if (searchInThis.IsNullOrEmpty() && forThis.IsNotNullOrEmpty()) return false;

        // Only forThis is trimmed; searchInThis is searched as given.
        return searchInThis.ToLowerInvariant().Contains(forThis.Trim().ToLowerInvariant());
    }


    /// <summary>
    ///   Exactly eq match, case sensitive check. Spaces in front and afterwards trimmed away.
    /// </summary>
    /// <param name="string1"></param>
    /// <param name="string2"></param>
    public static bool ExactMatchCaseSensitiveTrimmed(this string string1, string string2)
    {
        if (string1 == null && string2 == null) return true;

        if (string1 == null || string2 == null) return false;

        // InvariantCulture comparison is case-sensitive.
        return string1.Trim().Equals(string2.Trim(), StringComparison.InvariantCulture);
    }

    /// <summary>
    ///   Overwrites text with "natural" blurring using provided "natural blur characters" (words) that look like text, after x amount of characters. <para />
    /// </summary>
    /// <param name="stringToCensor"></param> The string to be "Blanked" out.
    /// <param name="useThisToCensor"></param> What we replace things with, i.e. "*"
    /// <param name="censorAfter"></param> How many characters we allow unblurred up toa
    /// <param name="cutOffAfter"></param> Max blurred leftover of the "effective characters" text.
    /// <param name="cutOffString"></param> Max blurred leftover of the "effective characters" text.
    /// <returns></returns>
    public static string CensorAfterXChars(this string stringToCensor, string useThisToCensor, int censorAfter, int cutOffAfter = int.MaxValue, string cutOffString = "...")
    {
        if (stringToCensor == null || stringToCensor.IsNullOrEmptyOrWhitespace())
            return string.Empty;

        int stringLength = stringToCensor.Length;


        if (stringLength <= censorAfter)
        {
            if (stringToCensor.Length > cutOffAfter)
            {
                stringToCensor = stringToCensor.Substring(0, cutOffAfter) + cutOffString;
            }

            return stringToCensor;
        }

        int amountOfBlurs = stringLength - censorAfter;
        int startPositionForUnblurred = censorAfter;


        var beginning = stringToCensor.Substring(0, startPositionForUnblurred);


        beginning += string.Concat(Enumerable.Repeat(useThisToCensor, amountOfBlurs));
        // The cut-off is applied after censoring, and cutOffString is appended beyond it. The
        // result can therefore be cutOffAfter plus the length of cutOffString. Example:
        // "secretpassword" with "*", censorAfter 3 and cutOffAfter 8 gives "sec*****...".
        if (beginning.Length > cutOffAfter)
        {
            beginning = beginning.Substring(0, cutOffAfter) + cutOffString;
        }

        return beginning;
    }

    /// <summary>
    ///   sort given list of string by their length in element order.
    /// </summary>
    /// <param name="strings"></param>
    /// <returns></returns>
    public static List<string> SortByLength(List<string> strings)
    {
        if (strings == null) return new List<string>();

        // OrderBy is stable, so strings of equal length keep their input order. A new list is
        // returned and the input is untouched.
        return strings.OrderBy(x => x.Length).ToList();
    }

    /// <summary>
    ///   sort given list of string by their length in element order.
    /// </summary>
    /// <param name="strings"></param>
    /// <returns></returns>
    public static string[] SortByLength(string[] strings)
    {
        if (strings == null) return new string[0];

        return SortByLength(strings.ToList()).ToArray();
    }

    /// <summary>
    ///   sort given list of string in alphabethical order.
    /// </summary>
    /// <param name="stringList"></param>
    public static void SortAlphabetically(this List<string> stringList)
    {
        // stringList is passed by value, so a null list stays null for the caller; the assignment
        // has no outside effect.
        if (stringList == null)
        {
            stringList = new List<string>();
            return;
        }

        // Sorting is in place and uses the default comparer for the current culture.
        stringList.Sort();
    }

    /// <summary>
    /// This is an iterator, so nothing runs until enumeration. The ArgumentException is raised
    /// then, and a null or empty string yields a single empty string before chunkLength is checked.
    /// The last chunk may be shorter: "abcde" by 2 gives "ab", "cd", "e".
    /// </summary>
    public static IEnumerable<string> SplitBy(this string str, int chunkLength)
    {
        if (String.IsNullOrEmpty(str))
        {
            yield return String.Empty;
            yield break;
        }

        if (chunkLength < 1)
        {
            throw new ArgumentException();
        }

        for (int i = 0; i < str.Length; i += chunkLength)
        {
            if (chunkLength + i > str.Length)
                chunkLength = str.Length - i;

            yield return str.Substring(i, chunkLength);
        }
    }

    public static List<string> GetStringListUniqueCaseInsensitive(this List<string> stringList)
    {
        List<string> uniqueNames = new List<string>();
        if (stringList != null && stringList.HasItems())
        {
            List<string> lowercaseNames = new List<string>();
            foreach (var V in stringList)
            {
                string lowercaseVName = V.ToLower();
                // The first spelling seen is kept and later case variants are dropped: "Arm",
                // "arm", "Leg" gives "Arm", "Leg". ToLower uses the current culture.
                if (false == lowercaseNames.Contains(lowercaseVName))
                {
                    uniqueNames.Add(V);
                    lowercaseNames.Add(lowercaseVName);
                }
            }
        }

        return uniqueNames;
    }

    public static string OnOff(this bool on, bool uppercase = false)
    {
        if (uppercase)
        {
            return on ? "On" : "Off";
        }

        return on ? "on" : "off";
    }

    public static string GetHumanReadableFileSizeFromBytes(long sizeBytes)
    {
        if (sizeBytes <= 1024L)
        {
            return "1 kb";
        }
        else if (sizeBytes <= 1048576L)
        {
            // The truncated size always gets 1 added. Example: 1500 bytes is 1.46 KB, truncated to
            // 1 and reported as "2 KB". Anything up to 1024 bytes, including zero or negative
            // sizes, is reported as "1 kb".
            string str = ((int)((float)sizeBytes / 1024f) + 1).ToString() + " KB";
            return str;
        }
        else
        {
            string str = ((int)((float)sizeBytes / 1048576f) + 1).ToString() + " MB";
            return str;
        }
    }

    /// <param name="URL"></param>
    /// <returns>true if valid twitter URL, and string result twitter name. if string result is null, URL passed wasn't a valid twitter url.</returns>
    public static Tuple<bool, string> GetTwitterNameFromURL(string URL)
    {
        if (URL != null && false == URL.IsNullOrEmptyOrWhitespace())
        {
            URL = URL.Trim();

            // A bare "twitter.com/..." gets a scheme so the pattern below can match it.
            if (URL.ToLower().StartsWith("twitter.com/"))
            {
                URL = "https://" + URL;
            }

            string pattern = @"http(?:s)?:\/\/(?:www\.)?twitter\.com\/(?<twittername>[a-zA-Z0-9_]+)";
            var match = Regex.Match(URL, pattern);
            if (match.Success)
            {
                string twittername = match.Groups["twittername"].Value;
                twittername = twittername.Trim();
                // Names shorter than 3 characters are rejected, so "twitter.com/ab" returns false.
                if (twittername.Length >= 3)
                {
                    return new Tuple<bool, string>(true, twittername);
                }
            }
        }

        return new Tuple<bool, string>(false, null);
    }

    public static string GetUnderlinedText(string textToUnderline)
    {
        if (textToUnderline == null) return string.Empty;

        return UNDERLINE_START_TAG + textToUnderline + UNDERLINE_END_TAG;
    }

    public static string GetTextAsLink(string textToReturnAsLink)
    {
        string linkBlue = "5544EE";
        if (textToReturnAsLink == null) return string.Empty;

        return $"<color=#{linkBlue}>" + GetUnderlinedText(textToReturnAsLink) + "</color>";
    }

    /// <summary>
    /// source?.IndexOf yields int?, and a null compared with &gt;= 0 is false, so a null source
    /// returns false.
    /// </summary>
    public static bool Contains(this string source, string toCheck, StringComparison comp) => source?.IndexOf(toCheck, comp) >= 0;

    public static bool ContainsCaseInsensitive(this string source, string toCheck) => source?.IndexOf(toCheck, StringComparison.InvariantCultureIgnoreCase) >= 0;

    private static char NextRandomChar()
    {
        byte[] buffer = new byte[1];
        // Rejection sampling keeps every character equally likely. allRandomChars has 62 entries,
        // so limit is 256 - 256 % 62 = 248. Bytes 248 to 255 are drawn again, which leaves exactly
        // 4 byte values per character. Without the retry, the first 8 characters would come up
        // more often.
        int limit = 256 - 256 % allRandomChars.Length;
        do
        {
            secureRandom.GetBytes(buffer);
        } while (buffer[0] >= limit);

        return allRandomChars[buffer[0] % allRandomChars.Length];
    }

    /// <summary>
    ///   Returns a string of characters that are ASCII for alphabet letters or numbers 0-9.
    /// </summary>
    public static string GetRandomString(int randomStringLength)
    {
        // Lengths below 1 become 1 and lengths above 1024 become 1024, so asking for 0 still
        // yields one character. Repeat is used only as a counter; its element is ignored and every
        // character comes from NextRandomChar.
        randomStringLength = randomStringLength.ClampBetween(1, 1024);
        return new string(Enumerable.Repeat(allRandomChars, randomStringLength)
            .Select(s => NextRandomChar()).ToArray());
    }

    /// <summary>
    /// Returns a random string with length of random length between parameters given.
    /// </summary>
    /// <param name="minLen"></param>
    /// <param name="maxLen"></param>
    public static string GetRandomStringWithRandomLengthBetween(int minLen, int maxLen)
    {
        if (minLen < 0 || maxLen < 0 || maxLen < minLen)
            return string.Empty;


        // Random.Next excludes its upper bound, hence maxLen + 1. The length comes from
        // System.Random, while each character still comes from the cryptographic generator.
        int len = random.Next(minLen, maxLen + 1);
        return new string(Enumerable.Range(0, len).Select(a => NextRandomChar()).ToArray());
    }

    public static string ReturnStringOrGetEmptyStringIfNullOrWhitespace(string stringToCheck, bool alsoTrim = false)
    {
        if (stringToCheck == null || stringToCheck.IsNullOrEmptyOrWhitespace())
            return string.Empty;

        return alsoTrim ? stringToCheck.Trim() : stringToCheck;
    }

    public static string CombineStringList(
        List<string> allStrings,
        string returnThisIfListEmpty = "",
        string surroundElementsWith = "\"",
        string divider = ", ",
        string frontOverride = null,
        string backOverride = null)
    {
        if (allStrings == null || allStrings.IsEmpty()) return returnThisIfListEmpty;
        List<string> withBs = new List<string>();
        foreach (var a in allStrings.ToList())
        {
            // An override replaces the surround string on its own side only. With the defaults,
            // "a" and "b" give "\"a\", \"b\"".
            withBs.Add((frontOverride == null ? surroundElementsWith : frontOverride) + a + (backOverride == null ? surroundElementsWith : backOverride));
        }

        // Aggregate throws on an empty sequence; the IsEmpty check above prevents that.
        return withBs.Aggregate((a, b) => a + divider + b);
    }

    public static string ShowFirstXAndLastY(string stringToCensor, int firstX, int lastY)
    {
        if (firstX < 0 || lastY < 0 || stringToCensor == null) return string.Empty;

        // firstX and lastY must each be at most the string length, or Substring throws. When
        // firstX + lastY exceeds the length, the two parts overlap and characters repeat. Example:
        // "abcdef" with 2 and 2 gives "ab...ef".
        var begin = stringToCensor.Substring(0, firstX);
        var end = stringToCensor.Substring((stringToCensor.Length - lastY));
        var showing = begin + THREE_DOTS + end;
        return showing;
    }

    public static string NormalizeSlashes(string stringToNormalize) => stringToNormalize?.Replace(@"\", @"/");

    /// <summary>
    ///   Determines whether this instance ends trimmed and lower with the string specified in value.
    /// </summary>
    /// <returns><c>true</c> if this instance ends with the specified value; otherwise, <c>false</c>.</returns>
    /// <param name="thisString">This string.</param>
    /// <param name="endsWith"></param>
    public static bool EndsWithTrimmedCaseInsensitive(string thisString, string endsWith)
    {
        if (thisString == null || endsWith == null || endsWith.IsNullOrEmptyOrWhitespace()
                               || thisString.IsNullOrEmptyOrWhitespace())
            return false;

        // Both strings are trimmed before the suffix test.
        return thisString.TrimAndLower().EndsWith(TrimAndLower(endsWith), StringComparison.InvariantCultureIgnoreCase);
    }

    public static string GetRandomStringFromList(this List<string> stringList) => stringList[RandomHelper.RandomIntInclusive(0, stringList.Count - 1)];


    public static bool StringContainsAnyStringInList(List<string> stringList, string stringToCheck, bool caseSensitive)
    {
        if (stringList == null || stringList.Count <= 0 || stringToCheck == null)
            return false;

        // This calls the Contains(string, StringComparison) extension defined in this class.
        return stringList.Any(str => stringToCheck.Contains(str, caseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase));
    }

    public static string RepeatString(string stringToRepeat, int repeatXTimes, string separator = "")
    {
        string ret = string.Empty;

        if (repeatXTimes <= 0 || stringToRepeat == null || separator == null) return ret;

        for (int i = 0; i < repeatXTimes; i++)
        {
            ret += stringToRepeat;
            if (i < (repeatXTimes - 1))
                ret += separator;
        }

        return ret;
    }

    /// <summary>
    ///   An inline Eq for string compare.
    ///   <para />
    ///   compare these two strings with the invariant culture, ignoring case.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool EQ(this string a, string b) => a.Equals(b, StringComparison.InvariantCultureIgnoreCase);

    /// <summary>
    /// Return string that has the Uppercase 
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string FirstLetterUppercase(this string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }
        else
        {
            // Only the first character changes, using the current culture; the rest is left as is.
            return char.ToUpper(input[0]) + input.Substring(1);
        }
    }

    public static string YesNo(this bool yes, bool lowercase = false)
        => lowercase ? yes ? "yes" : "no" : yes ? "Yes" : "No";
    public static string Enabled(bool enabled, bool lowercase = false) => lowercase ? enabled ? "enabled" : "disabled" : enabled ? "Enabled" : "Disabled";

    public static string WarnMaybe(string text, bool addWarning, bool emphasisForWarningSign)
    {
        if (text == null) text = string.Empty;
        if (emphasisForWarningSign)
            return addWarning ? Emphasis(WARNING_SIGN) + " " + text : text;
        return addWarning ? WARNING_SIGN + " " + text : text;
    }

    /// <summary>
    /// Get smaller length substring of the input string, if the input string has more characters than REF maxChars
    /// </summary>
    /// <param name="stringToShorten"></param>
    /// <param name="maxChars"></param>
    /// <returns></returns>
    public static string ShortenIfLongerThan(this string stringToShorten, int maxChars)
    {
        if ((stringToShorten == null) || maxChars <= 0)
            return string.Empty;

        maxChars = maxChars.ClampBetween(1, int.MaxValue);
        if (stringToShorten.Length <= maxChars)
            return stringToShorten;
        // No ellipsis is added; the text is cut at maxChars.
        return stringToShorten.Substring(0, maxChars);
    }

    public static string EllipsisIfLongerThan(string inputString, int ellipsisIfLongerThanThis, string ellipsis = "...")
    {
        if (!string.IsNullOrEmpty(inputString))
        {
            // The ellipsis is appended, so the result is longer than the threshold by the ellipsis
            // length.
            if (inputString.Length > ellipsisIfLongerThanThis)
                return inputString.Substring(0, ellipsisIfLongerThanThis) + ellipsis;
            else
            {
                return inputString;
            }
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Optionally trims at the end first, removes given string from the end if the string ends with it, then optionally trims at the end. This trimming does not destroy internal string integrity.
    /// </summary>
    /// <param name="stringToRemoveFrom"></param>
    /// <param name="removeAtEnd"></param>
    /// <param name="caseSensitive"></param>
    /// <param name="trimEndBefore"></param>
    /// <param name="trimEndAfter"></param>
    /// <returns></returns>
    public static string RemoveFromEndIfEndsWith(
        string stringToRemoveFrom,
        string removeAtEnd,
        bool caseSensitive = false,
        bool trimEndBefore = true,
        bool trimEndAfter = true)
    {
        if (stringToRemoveFrom == null)
        {
            return string.Empty;
        }
        else if (removeAtEnd == null || removeAtEnd.IsNullOrEmptyOrWhitespace())
        {
            // A null, empty or whitespace-only suffix removes nothing; only the optional end trim
            // applies.
            return trimEndAfter ? stringToRemoveFrom.TrimEnd() : stringToRemoveFrom;
        }
        else
        {
            if (trimEndBefore)
                stringToRemoveFrom = stringToRemoveFrom.TrimEnd();

            // Only one occurrence is removed. "file.txt.txt" minus ".txt" gives "file.txt".
            // trimEndBefore lets "a.png  " match ".png".
            if (stringToRemoveFrom.EndsWith(removeAtEnd, caseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase))
            {
                stringToRemoveFrom = stringToRemoveFrom.Substring(0, stringToRemoveFrom.Length - removeAtEnd.Length);
            }

            return trimEndAfter ? stringToRemoveFrom.TrimEnd() : stringToRemoveFrom;
        }
    }

    public static bool TryContainsMatchInsensitive(this string searchInThis, string forThis, out string beforeMatch, out string matched, out string afterMatch)
    {
        beforeMatch = string.Empty;
        matched = string.Empty;
        afterMatch = string.Empty;


        if (string.IsNullOrEmpty(searchInThis))
            return string.IsNullOrEmpty(forThis);
        if (string.IsNullOrEmpty(forThis))
            return true;

        int start = 0;
        int length = forThis.Length;
        while (length > 0 && char.IsWhiteSpace(forThis[start]))
        {
            start++;
            length--;
        }

        while (length > 0 && char.IsWhiteSpace(forThis[start + length - 1]))
        {
            length--;
        }

        // A whitespace-only needle counts as a match, and all three outputs stay empty.
        if (length == 0)
            return true;

        var indexSpecifier = StringComparison.InvariantCultureIgnoreCase;

        // The needle is trimmed by index range, and the full trimmed needle is what gets searched
        // for. matched is cut from searchInThis, so it keeps the haystack's casing. Example:
        // "Hello World" with " world " gives before "Hello ", matched "World", after "".
        int index = searchInThis.IndexOf(forThis.Substring(start, length), indexSpecifier);
        if (index < 0)
            return false;

        beforeMatch = searchInThis.Substring(0, index);
        matched = searchInThis.Substring(index, length);
        afterMatch = searchInThis.Substring(index + length);

        return true;
    }

    public static string GetInSizeZeroAndTransparent(string v)
    {
        // Both zero size and a fully transparent colour are applied, so the text is hidden either
        // way.
        return v == null ? string.Empty : $"<size=0><color=#00000000>" + v + "</color></size>";
    }

    #endregion
}
