/*
 * Compares Application.version with the version found in a download-link title on the project
 * page, and only logs the outcome. When checkForUpdate is set and the device is not a smartphone,
 * Start picks the platform name and starts GetRequest. GetRequest waits 6 seconds, downloads the
 * page and passes the HTML to OnProjectPageGETSuccess. That method lowercases the HTML, extracts
 * the version with a regex, turns underscores into dots and compares the result with the running
 * version.
 */
using System.Collections;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

public class UpdateChecker : MonoBehaviour
{

    private const string LOG_TAG = "[UpdateChecker]";
    private const string projectWebsite = "https://downloads.example/vtube-studio";
    private const string macOS_name = "macOS";
    private const string windows_name = "Windows";
    private const string app_name = "VTubeStudio";
    private string platformName;
    private const string fileExtension = ".zip";
    private const string before = "title=\"";
    private const string after = "\"";

    private string version;

    public InfoWindowNamespace.InfoWindow infoWindow;

    public bool checkForUpdate = false;


    void Start()
    {
        version = Application.version;
        if (PlatformHelper.IsSmartphone || !checkForUpdate)
        {
            Debug.Log(LOG_TAG + " You are currently on version, v" + version);
            return;
        }

        // Any platform other than Mac uses "windows" in the search pattern.
        platformName = PlatformHelper.IsMac ? macOS_name.ToLower() : windows_name.ToLower();

        StartCoroutine(GetRequest(projectWebsite));
    }


    void OnProjectPageGETSuccess(string html)
    {

        html = html.ToLowerInvariant();

        string beforeCleaned = before + app_name + "_" + platformName + "_";

        beforeCleaned = beforeCleaned.ToLowerInvariant();
        string afterCleaned = (fileExtension + after).ToLowerInvariant();

        // The capture takes exactly five characters between the prefix and the closing ".zip"
        // quote. For example, title="vtubestudio_windows_1_2_3.zip" gives "1_2_3", which becomes
        // version "1.2.3"; longer versions such as 1_10_2 do not match.
        Regex regex = new Regex(beforeCleaned + "(?<version>.{5})" + afterCleaned);
        Match match = regex.Match(html);

        if (match.Success)
        {
            string newVersionFromWeb = match.Groups["version"].Value.Replace('_', '.');
            // Equal strings skip the Version parse; otherwise both strings must parse as
            // System.Version for the comparison below.
            if (!newVersionFromWeb.Equals(version))
            {
                Version myVersion = new Version(version);
                Version webVersion = new Version(newVersionFromWeb);

                if (myVersion < webVersion)
                {
                    Debug.Log(LOG_TAG + " Update available: v" + newVersionFromWeb + " (you are on v" + version + ")");
                }
                else
                { // my version is above web version (supporter features enabled)
                    Debug.Log(LOG_TAG + " You are on version v" + version + ", which is newer than the current " +
                            " public version v" + newVersionFromWeb);
                }
            }
            else
            {
                Debug.Log(LOG_TAG + " You are on the newest version, v" + version);
            }
        }
        else
        {
            Debug.LogError(LOG_TAG + " Could not extract version number from project page.");
        }

    }

    IEnumerator GetRequest(string uri)
    {
        // Waits 6 seconds after Start before requesting the page.
        yield return new WaitForSeconds(6);

        // The using block disposes the request after its result has been read.
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest == null ||
                webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogWarning(LOG_TAG + " Tried to reach project page to check for new version but request failed.");
            }
            else
            {
                OnProjectPageGETSuccess(webRequest.downloadHandler.text);
            }
        }
    }
}
