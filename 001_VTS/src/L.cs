using System;
using System.Numerics;
using System.Collections.Generic;
using UnityEngine;

using CatJson;

using System.IO;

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
