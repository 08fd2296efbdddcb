using System;
using System.Numerics;
using System.Collections.Generic;
using UnityEngine;


using System.IO;
using System.Globalization;
using System.Linq;

#if PLATFORM_STANDALONE_WIN
#endif


using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

[Serializable]
public class AllStringsJSON
{
    public string[] strings;
}

public class AvailableLanguage
{
    public List<string> language { get; set; }
    public string languageName { get; set; }
    public string languageNameEnglish { get; set; }
    public string translatedBy { get; set; }
    public string translatedPercent { get; set; }
    public string fileName { get; set; }

    public AvailableLanguage(List<string> language, string languageName, string languageNameEnglish, string translatedBy, string translatedPercent, string fileName)
    {
        this.language = language;
        this.languageName = languageName;
        this.languageNameEnglish = languageNameEnglish;
        this.translatedBy = translatedBy;
        this.translatedPercent = translatedPercent;
        this.fileName = fileName;
    }
}

/// <summary>
/// Localisation: strings come from the language files ("VTS Community Localization - [Language].csv",
/// one key,"text" row each) in the Language folder of the data folder; the language is the config's
/// main language (ConfigManager.C_MAIN_LANGUAGE), English if none is set. A key with no text in the
/// language or in English is returned as it is. A file describes its language in the rows
/// language_name, language_codes, translated_by and translated_percent.
/// </summary>
public class L : MonoBehaviour
{
    private const string LANGUAGE_FOLDER_NAME = "Language";
    private const string CONFIG_KEY_MAIN_LANGUAGE = "vts_main_language";
    private const string FILE_PREFIX = "VTS Community Localization - ";
    private const string DEFAULT_LANGUAGE = "English";
    private const string KEY_LANGUAGE_NAME = "language_name";
    private const string KEY_LANGUAGE_CODES = "language_codes";
    private const string KEY_TRANSLATED_BY = "translated_by";
    private const string KEY_TRANSLATED_PERCENT = "translated_percent";

    public static CultureInfo culture = CultureInfo.InvariantCulture;
    public static bool debugLogGetStringRequests = false;

    private static Dictionary<string, string> strings;
    private static Dictionary<string, string> englishStrings;
    private static List<AvailableLanguage> availableLanguages;
    private static string currentLanguage;
    private static string loadedFolder;

    private void Awake()
    {
        LoadLanguage();
    }

    private static void LoadLanguage()
    {
        availableLanguages = new List<AvailableLanguage>();
        strings = new Dictionary<string, string>();
        englishStrings = new Dictionary<string, string>();
        currentLanguage = FileBasedPrefs.GetString(CONFIG_KEY_MAIN_LANGUAGE, DEFAULT_LANGUAGE);
        if (string.IsNullOrWhiteSpace(currentLanguage))
        {
            currentLanguage = DEFAULT_LANGUAGE;
        }

        string currentFile = null;
        string folder = languageFolder();
        loadedFolder = folder;
        if (Directory.Exists(folder))
        {
            foreach (string file in Directory.GetFiles(folder, FILE_PREFIX + "*.csv", SearchOption.AllDirectories).OrderBy(f => Path.GetFileNameWithoutExtension(f) != FILE_PREFIX + DEFAULT_LANGUAGE))
            {
                string englishName = Path.GetFileNameWithoutExtension(file).Replace(FILE_PREFIX, string.Empty).Trim();
                Dictionary<string, string> fileStrings = ReadLanguageFile(file);
                if (englishName == DEFAULT_LANGUAGE)
                {
                    englishStrings = fileStrings;
                }
                if (string.Equals(englishName, currentLanguage, StringComparison.OrdinalIgnoreCase))
                {
                    strings = fileStrings;
                    currentFile = file;
                }
                fileStrings.TryGetValue(KEY_LANGUAGE_NAME, out string languageName);
                fileStrings.TryGetValue(KEY_LANGUAGE_CODES, out string codes);
                fileStrings.TryGetValue(KEY_TRANSLATED_BY, out string translatedBy);
                fileStrings.TryGetValue(KEY_TRANSLATED_PERCENT, out string translatedPercent);
                List<string> codeList = new List<string>((codes ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
                availableLanguages.Add(new AvailableLanguage(codeList, languageName ?? englishName, englishName, translatedBy ?? string.Empty, translatedPercent ?? string.Empty, Path.GetFileName(file)));
            }
        }

        if (currentFile == null)
        {
            currentLanguage = DEFAULT_LANGUAGE;
            strings = englishStrings;
        }
        Debug.Log($"[LOC] Language: {currentLanguage} ({strings.Count} strings, {availableLanguages.Count} languages available).");
    }

    private static Dictionary<string, string> ReadLanguageFile(string file)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(file))
        {
            int comma = line.IndexOf(',');
            if (comma <= 0)
            {
                continue;
            }
            string value = line.Substring(comma + 1).Trim();
            if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
            {
                value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
            }
            result[line.Substring(0, comma).Trim()] = value.Replace("\\n", "\n");
        }
        return result;
    }

    private static string languageFolder()
    {
        return Path.Combine(PlatformHelper.IsSmartphone ? Application.persistentDataPath : Application.streamingAssetsPath, LANGUAGE_FOLDER_NAME);
    }

    /// <summary>
    /// Loads on first use, and again when the app runs on another data folder.
    /// </summary>
    private static void EnsureLoaded()
    {
        if (strings == null || loadedFolder != languageFolder())
        {
            LoadLanguage();
        }
    }

    public static string GetString(string key, params object[] args)
    {
        EnsureLoaded();
        if (debugLogGetStringRequests)
        {
            Debug.Log("[LOC] GetString: " + key);
        }
        if (key == null)
        {
            return string.Empty;
        }
        if (!strings.TryGetValue(key, out string text) && !englishStrings.TryGetValue(key, out text))
        {
            text = key;
        }
        if (args == null || args.Length == 0)
        {
            return text;
        }
        try
        {
            return string.Format(text, args);
        }
        catch (FormatException)
        {
            return text;
        }
    }

    public static string YesNoLocalized(bool yes)
    {
        return GetString(yes ? "general_yes" : "general_no");
    }

    public static string CurrentLanguage()
    {
        EnsureLoaded();
        return currentLanguage;
    }

    public static bool IsJapanese()
    {
        return CurrentLanguage() == "Japanese";
    }

    public static List<AvailableLanguage> FullListOfAvailableLanguages()
    {
        EnsureLoaded();
        return new List<AvailableLanguage>(availableLanguages);
    }

    /// <summary>
    /// With no language files there is no list to check against, so any non-empty name counts.
    /// </summary>
    public static bool IsRealLanguage(string languageNameEnglish)
    {
        List<AvailableLanguage> languages = FullListOfAvailableLanguages();
        if (languages.Count == 0)
        {
            return !string.IsNullOrWhiteSpace(languageNameEnglish);
        }
        return languages.Exists(l => string.Equals(l.languageNameEnglish, languageNameEnglish, StringComparison.OrdinalIgnoreCase));
    }

    public static string GetLanguageLocalized(string languageNameEnglish)
    {
        AvailableLanguage language = FullListOfAvailableLanguages().Find(l => string.Equals(l.languageNameEnglish, languageNameEnglish, StringComparison.OrdinalIgnoreCase));
        return language != null ? language.languageName : languageNameEnglish;
    }
}
