/*
 * Keeps a static reference to the most recently awakened instance. It builds the page shown after
 * an OAuth connection by filling placeholders in a text asset with the app name and localized
 * strings.
 */
using LeTai.TrueShadow;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class OAuthDonePage : MonoBehaviour
{
    public TextAsset AuthReturnPage;
    public static OAuthDonePage Instance;

    private void Awake()
    {
        Instance = this;
    }

    public string GetPage()
    {
        // Each Replace returns a new string, and a placeholder that is absent from the asset
        // leaves the text unchanged.
        return AuthReturnPage.text.
            Replace("VTS_STRING_APP_NAME", "VTube Studio").
            Replace("VTS_STRING_SUCCESSFULLY_CONNECTED", L.GetString("twitch_connect_twitch_success")).
            Replace("VTS_STRING_CLOSE_TAB_AND_RETURN_VTS", L.GetString("twitch_close_tab_return_vts")).
            Replace("VTS_STRING_REVOKE_ACCESS", L.GetString("twitch_revoke_access_settings"));
    }
}
