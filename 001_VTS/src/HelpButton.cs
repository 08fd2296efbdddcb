using System;
using System.Collections.Generic;
using DG.Tweening;
using InfoWindowNamespace;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Help icon that opens the info window with a text and an optional link. It hides itself whenever
/// no usable help text is set.
/// </summary>
public class HelpButton : MonoBehaviour
{
    private const string LOG_TAG = "[SimpleHelpButton]";

    public bool UseSimpleHelp = false;
    public bool SimpleStringIsLocalizationID = false;
    public string SimpleHelp_String;
    public string SimpleHelp_URL;
    public bool AskBeforeOpeningLink = false;
    string currentHelpString = null;
    string currentHelpLink = null;
    
    public void Start()
    {
        if (UseSimpleHelp)
        {
            // Create the SIMPLE help.
            string helpString = SimpleHelp_String;
            string helpLink = SimpleHelp_URL;
                
            // A text of one character or only whitespace counts as unset, the same rule stringSet
            // applies.
            if (helpString != null && !helpString.IsNullOrEmptyOrWhitespace() && helpString.Length > 1)
            {
                helpString = SimpleStringIsLocalizationID ? L.GetString(SimpleHelp_String) : helpString; // Check if the string is a localization ID and get the localized string
                
                // Check for invalid localization ID
                if (SimpleStringIsLocalizationID)
                {
                    // See if the text is invalid.
                    if (helpString == null || SimpleHelp_String == null || helpString.Length <= 1 || helpString.IsNullOrEmptyOrWhitespace() || helpString.Equals(SimpleHelp_String, StringComparison.InvariantCultureIgnoreCase)) // If the string is the same as the ID, either the localization is missing or the ID has been mistyped
                    {
                        // A lookup that returns the ID itself, compared ignoring case, is taken as
                        // a missing or mistyped localization entry. It is logged and the button
                        // stays hidden.
                        Debug.LogError($"{LOG_TAG} Help button has invalid localization ID set: \"{(SimpleHelp_String == null ? "NULL" : SimpleHelp_String)}\"");
                        helpString = null; // No information available for this string ID
                    }
                }
            }
            else
            {
                helpString = null;
            }
            
            if (helpLink != null && !helpLink.IsNullOrEmptyOrWhitespace() && helpLink.Length > 1)
            {
                // This is a simple string, we don't need to load it from a ScriptData or a Dictionary, the URL link is already here.
            }
            else
            {
                helpLink = null; // This is a secondary optional value. If it's invalid we just don't use it instead.
            }

            // SetHelp deactivates this object when helpString ended up null, so an invalid ID
            // hides the button.
            SetHelp(helpString, helpLink);

            // Add listener events on the button (THIS SCRIPT has to be on the button, if you want to have scrollrects or scrollbars or the like you should work around this)
            if (stringSet(helpString))
            {
                // The listener is only added when text exists, and it goes on a Button on this
                // same object. A Button anywhere else gets no click handler.
                Button b = GetComponent<Button>();
                if (b != null)
                {
                    b.onClick.AddListener(SimpleHelp_ButtonClicked);
                }
            }
        }
    }

    bool allowClicking = true;
    /// <summary>
    /// Called again at runtime to swap the help content. It also clears any pending click lock.
    /// </summary>
    public void SetHelp(string helpString, string helpLink)
    {
        allowClicking = true;
        currentHelpString = helpString;
        currentHelpLink = helpLink;
        gameObject.SetActive(stringSet(currentHelpString));
    }
    public void ShowHelpIfNotNull()
    {
        if (!allowClicking)
        {
            return;
        }
        
        // Ignores repeat clicks for 0.45 seconds so a double click opens the info window only
        // once.
        allowClicking = false;
        Invoke(nameof(setAllowClickingTrue), 0.45f);

        if (stringSet(currentHelpString))
        {
            // A link that fails the stringSet rule is passed as null, so the window shows text
            // only.
            string url = stringSet(currentHelpLink) ? currentHelpLink : null;
            InfoWindow.Instance()
                .ShowInfo(currentHelpString, url, false, false, askBeforeOpeningLink: AskBeforeOpeningLink);
        }
    }

    void setAllowClickingTrue()
    {
        allowClicking = true;
    }

    bool stringSet(string stringToCheck)
    {
        // Needs at least two characters that are not all whitespace.
        return stringToCheck != null && stringToCheck.Length > 1 && !stringToCheck.IsNullOrEmptyOrWhitespace();
    }

    public void SimpleHelp_ButtonClicked()
    {
        ShowHelpIfNotNull();
    }
}
