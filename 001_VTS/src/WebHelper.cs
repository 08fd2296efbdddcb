/*
 * Opens web links either at once or after a yes/no question. AskBeforeOpen normalizes the link,
 * stores it under an event ID built from its MD5 hash, and asks through the selection window found
 * in Awake. OnItemSelectionEventOver later opens the stored link if the answer succeeded.
 */
using System.Collections.Generic;
using UnityEngine;
using Michsky.UI.Heat;

public class WebHelper : MonoBehaviour {
    public const string DocumentationURL = "https://docs.example/documentation/";

    static ItemSelectionWindow itemSelectionWindow;
    static Dictionary<string, string> urlsToOpenEventIDs = new Dictionary<string, string>();
    
    void Awake () {
        itemSelectionWindow = FindFirstObjectByType<ItemSelectionWindow>();
    }

    public void OpenURL (string urlToOpen) {
        Open(urlToOpen);
    }
    
    public static void Open (string urlToOpen) {
        Application.OpenURL(urlToOpen);
    }
    
    public void OpenDocumentationInBrowser () {
        Open(DocumentationURL);
    }

    public static void AskBeforeOpen (string urlToOpen, bool isTwitterID) {
        string test_url = null;
        if (urlToOpen == null ||
            StringHelper.IsNullOrEmptyOrWhitespace(urlToOpen))
            return;
        
        urlToOpen = urlToOpen.Trim();
        if (isTwitterID && urlToOpen.Length >= 2){
            if (urlToOpen.StartsWith("@")) {
                urlToOpen = urlToOpen.Remove(0, 1);
            }
            if (urlToOpen.StartsWith("@")) {
                urlToOpen = urlToOpen.Remove(0, 1);
            }
            if (urlToOpen.StartsWith("@")) {
                urlToOpen = urlToOpen.Remove(0, 1);
            }
            urlToOpen = $"https://twitter.com/{urlToOpen}";

            if (urlToOpen.Length > 4)
                test_url = urlToOpen.Trim();
        } else {
            if (urlToOpen.Length > 4)
                test_url = urlToOpen.Trim();
        }
       
        // Inputs of four characters or fewer are dropped without asking.
        if (test_url == null || test_url.Length <= 4)
            return;

        string eventID = ItemSelectionWindow.EventID($"URLToOpen_{HashHelper.ComputeMD5Hash(test_url)}");
        // Equal links hash to the same ID, so asking twice keeps a single entry.
        if (!urlsToOpenEventIDs.ContainsKey(eventID)) {
            urlsToOpenEventIDs.Add(eventID, test_url);
        }

        string message = $"{L.GetString("open_url_in_browser_are_you_sure_m")}\n\n{StringHelper.EmphasisNonBold(test_url)}";
        itemSelectionWindow.ShowForResult(
            eventID,
            message,
            null,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO
        );
    }

    /// <summary>
    /// Opens the link stored for this event ID only when success is true and that link is longer
    /// than four characters.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString) {
        if (success && eventID != null &&
            urlsToOpenEventIDs.ContainsKey(eventID)) {
            string url = urlsToOpenEventIDs[eventID];
            if (url != null &&
                !StringHelper.IsNullOrEmptyOrWhitespace(url) &&
                url.Length > 4)
                Application.OpenURL(url);
        }
    }
} //EOC
