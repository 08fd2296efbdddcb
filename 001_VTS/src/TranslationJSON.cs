using System.Collections.Generic;

/// <summary>
/// A translation file as JSON: each string key with its translated text.
/// </summary>
public class TranslationJSON
{
    public Dictionary<string, string> translations;
}
