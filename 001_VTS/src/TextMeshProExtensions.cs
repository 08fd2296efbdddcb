using System;
using System.Reflection;
using TMPro;
using UnityEngine;

public static class TextMeshProExtensions
{
    /// <summary>
    /// Sets the regex for validating users input.
    /// </summary>
    /// <param name="tmpInput">TMP input component.</param>
    /// <param name="regex">Validation regex. If not set or null, an empty regex is used.</param>
    public static void SetRegexForValidation(this TMP_InputField tmpInput, string regex)
    {
		// A null or whitespace-only pattern becomes the empty string.
		if(regex == null || regex.IsNullOrEmptyOrWhitespace())
		{
			regex = string.Empty;
		}

        // The content type is set to Custom first, so the Regex validation set next applies to
        // this field.
        tmpInput.contentType = TMP_InputField.ContentType.Custom;
        tmpInput.characterValidation = TMP_InputField.CharacterValidation.Regex;
        BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;
        // The regex is kept in a private field, so it is written by reflection. The type lookup
        // throws if TextMeshPro's type cannot be found.
        Type t = Type.GetType("TMPro.TMP_InputField, Unity.TextMeshPro", true, true);
        FieldInfo regexField = t.GetField("m_RegexValue", bindingFlags);
        regexField.SetValue(tmpInput, regex);
    }
}
