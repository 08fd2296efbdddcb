/*
 * Drives one translation row in the parameter editor. Init fills the row from a language
 * identifier and a stored translation. It shows either the matched language's name or a dimmed
 * placeholder, and colors the text field by whether a language matched. When editing ends,
 * DoneModifyingText normalizes the typed text, writes it back into the field without raising
 * change events, and tells the owning ParamEditorWidget, which then reads GetCurrentText from
 * every row. Init must run before DoneModifyingText, because Init is where the parent widget is
 * stored.
 */
using System.Collections.Generic;
using InfoWindowNamespace;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationLineUI : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every row. It is built on the first Init and reused by all later rows,
    /// so the placeholder is composed only once.
    /// </summary>
    private static string NO_LANG_SELECTED_STRING = null;

    public TextMeshProUGUI LanguageName;
    public TextMeshProUGUI TranslationPlaceholder;

    public TMP_InputField TranslationInput;

    public Image TextFieldBackground;
    public Outline TextFieldOutline;

    public Color ColorSelected_FieldBackground;
    public Color ColorUnselected_FieldBackground;

    public Color ColorSelected_FieldOutline;
    public Color ColorUnselected_FieldOutline;

    /// <summary>
    /// Set by Init, and decides which of the selected or unselected color pairs
    /// setStyleDependingOnLanguageState applies.
    /// </summary>
    bool hasSelectedLanguage = false;

    /// <summary>
    /// Cached result of the last getLanguageStringToShow call. The parent widget puts it at the
    /// head of the delete-language prompt.
    /// </summary>
    string languageNameFormatted = string.Empty;
    string currentText = string.Empty;

    ParamEditorWidget parentWidget;

    public void Init(string selectedLanguageID, string defaultTranslation, string currentTranslation, ParamEditorWidget widget)
    {
        // This is the color codes for the hidden variable color of the other UI windows.
        if(NO_LANG_SELECTED_STRING == null)
            NO_LANG_SELECTED_STRING = StringHelper.GetWithAlphaModified(L.GetString("loc_no_lang_selected_m"), 0.57f);

        parentWidget = widget;

        if(defaultTranslation == null)
            defaultTranslation = string.Empty;
        if(currentTranslation == null)
            currentTranslation = string.Empty;

        // Stored trimmed, so a stored value of " Hallo " is shown and reported as "Hallo".
        currentText = currentTranslation.Trim();

        // Cleared on each Init, so a row that is initialized again carries no earlier placeholder
        // text.
        TranslationPlaceholder.text = string.Empty;
        TranslationInput.text = currentText;

        List<AvailableLanguage> knownLanguages = L.FullListOfAvailableLanguages();

        AvailableLanguage selectedLanguage = null;
        // Searched only for a non-blank ID. The scan has no break, so if several entries match,
        // the last one wins. With no match, selectedLanguage stays null and the row shows the
        // placeholder.
        if(selectedLanguageID != null && !StringHelper.IsNullOrEmptyOrWhitespace(selectedLanguageID))
        {
            foreach(AvailableLanguage possibleOption in knownLanguages)
            {
                if(possibleOption != null && possibleOption.languageNameEnglish != null)
                {
                    if(StringHelper.EQ(possibleOption.languageNameEnglish, selectedLanguageID))
                    {
                        selectedLanguage = possibleOption;
                    }
                }
            }
        }

        LanguageName.text = getLanguageStringToShow(selectedLanguage);
        hasSelectedLanguage = (selectedLanguage != null);

        setStyleDependingOnLanguageState();
    }

    void setStyleDependingOnLanguageState()
    {
        TextFieldBackground.color = hasSelectedLanguage ? ColorSelected_FieldBackground : ColorUnselected_FieldBackground;
        TextFieldOutline.effectColor = hasSelectedLanguage ? ColorSelected_FieldOutline : ColorUnselected_FieldOutline;
    }

    string getLanguageStringToShow(AvailableLanguage language)
    {
        // A null language or a blank English name falls back to two spaces plus the placeholder.
        // Otherwise the native name is followed by two spaces and the English name in parentheses
        // with reduced alpha.
        if(language == null || language.languageNameEnglish == null || StringHelper.IsNullOrEmptyOrWhitespace(language.languageNameEnglish))
            languageNameFormatted = "  " + NO_LANG_SELECTED_STRING;
        else
            languageNameFormatted = language.languageName + "  " + StringHelper.GetWithAlphaModified("(" + language.languageNameEnglish + ")", 0.62f);

        return languageNameFormatted;
    }

    public void DoneModifyingText(string newText)
    {
        // The text is run through StringHelper before it is stored. SetTextWithoutNotify then
        // shows the stored form without firing the input field's change events again.
        currentText = StringHelper.EmptyIfNullOrEmptyOrWhitespace(newText, true);

        TranslationInput.SetTextWithoutNotify(currentText);
        parentWidget.LineDoneEditingText(this);
    }

    public string GetLanguageNameFormatted()
    {
        return languageNameFormatted;
    }

    public string GetCurrentText()
    {
        return currentText;
    }
}
