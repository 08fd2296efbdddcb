/*
 * Fetches the signed-in broadcaster's custom power-ups from the Twitch Helix API and keeps them in
 * a static dictionary keyed by trimmed, lowercased ID. Both fetch entry points start the same
 * coroutine, and a volatile busy flag keeps a second fetch from starting while one runs. The
 * blocking variant drives a progress window until the coroutine clears that flag, then reports the
 * cached count. Selection builds an item-selection window from the cache and stores a callback
 * plus a list in the same order as the window entries; the window's result event resolves both and
 * clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class TwitchPowerupController : SingletonMonoBehaviour<TwitchPowerupController>
{
    public const string LOG_TAG = "[TwitchPowerups]";

    /// <summary>
    /// When true in the editor only, the coroutine skips the network call and parses built-in test
    /// JSON after a short delay.
    /// </summary>
    public bool useFakeResponseInEditor = false;

    /// <summary>
    /// With emulation active, swaps the successful test body for a forbidden-error body, which has
    /// no "data" field and so ends as "no power-ups".
    /// </summary>
    public bool failFakeResponseInEditor = false;

    /// <summary>
    /// Set by the entry points and cleared on every exit path of the coroutine; callers poll it to
    /// learn that the fetch has finished.
    /// </summary>
    [SerializeField]
    private volatile bool pullingPowerUps = false;

    /// <summary>
    /// Static, so the cache is shared by every instance and survives between fetches; it is cleared
    /// only when a new response parses with at least one entry.
    /// </summary>
    private static Dictionary<string, CustomPowerUp> channelPowerUps = new Dictionary<string, CustomPowerUp>();

    private void Awake()
    {
        InitializeSingleton(this);
    }

    public void GetTwitchPowerUps_Login()
    {
        // A second call during a running fetch returns silently without starting another request.
        if (pullingPowerUps) return;
        pullingPowerUps = true;

        StartCoroutine(getPowerUpsForUser(TwitchOAuthCredentials.userID));
    }

    /// <summary>
    /// If a fetch is already running, this returns at once and the callback is never invoked.
    /// </summary>
    public async void GetTwitchPowerUps_Blocking(Action<bool, int> doneGotNumPowerUps)
    {
        if (pullingPowerUps) return;
        pullingPowerUps = true;

        ProgressWindow progWind = ProgressWindow.Instance();
        progWind.StartProgressWindow();
        progWind.SetProgress(0.1f);
        StartCoroutine(getPowerUpsForUser(TwitchOAuthCredentials.userID));

        // The progress bar advances by time, not by real progress: with i from 0 to 7 it shows
        // 0.1, 0.2 … 0.8 over roughly 0.8 s, and jumps out early once the flag clears.
        int steps = 8;
        for (int i = 0; i < steps; ++i)
        {
            await AsyncHelper.WaitSecondsAsync(0.1f);
            progWind.SetProgress(0.1f + i * 0.1f);
            if (!pullingPowerUps) i = steps;
        }
        while (pullingPowerUps) await AsyncHelper.WaitSecondsAsync(0.1f);
        // After the wait loop the fetch is done, so the bar is stepped to 0.99 and then 1 with
        // short pauses before the window closes.
        await AsyncHelper.WaitSecondsAsync(0.03f);
        progWind.SetProgress(0.99f);
        await AsyncHelper.WaitSecondsAsync(0.03f);
        progWind.SetProgress(1f);
        await AsyncHelper.WaitSecondsAsync(0.07f);

        progWind.QuitProgressWindow();
        // The result is read from the shared cache once the fetch has finished; a failed or empty
        // fetch reports whatever the previous fetch left, possibly zero.
        doneGotNumPowerUps?.Invoke(channelPowerUps.Count > 0, channelPowerUps.Count);
    }

    //+++++
    // Item selection window for powerups.
    private static string EventID_SelectPowerUp = ItemSelectionWindow.EventID("TwitchPowerUpSelected");
    /// <summary>
    /// Held between opening the selection window and its result event, since the window reports
    /// back through a separate method rather than this call.
    /// </summary>
    private static Action<bool, CustomPowerUp> currentPowerUpSelectionCallback = null;
    /// <summary>
    /// Same order as the window entries, so the selected entry index maps straight to a power-up
    /// here.
    /// </summary>
    private static List<CustomPowerUp> powerUpsForCallback = null;
    public void SelectTwitchPowerUp(Action<bool, CustomPowerUp> selectedPowerUpCallback)
    {
        // Outside play mode, off desktop, with an empty cache or with no callback, the call ends
        // at once and reports failure with a null power-up.
        if (!Application.isPlaying || !PlatformHelper.IsDesktop || channelPowerUps.Count <= 0 || selectedPowerUpCallback == null)
        {
            selectedPowerUpCallback?.Invoke(false, null);
            return;
        }

        ItemSelectionWindow iswInst = ItemSelectionWindow.Instance();
        List<ItemSelectionWindowEntry> isw_Entries = new List<ItemSelectionWindowEntry>();

        powerUpsForCallback = new List<CustomPowerUp>();
        foreach (KeyValuePair<string, CustomPowerUp> p in channelPowerUps)
        {
            CustomPowerUp powerUp = p.Value;
            string urlToUse = string.Empty;
            // Later checks overwrite earlier ones, so the largest available size wins and a custom
            // image beats the default one: with a null Image and a default image holding only 1x
            // and 2x, the 2x URL is used.
            if (powerUp.DefaultImage != null && StringHelper.IsNotNullOrEmpty(powerUp.DefaultImage.Url1x))
            {
                urlToUse = powerUp.DefaultImage.Url1x;
            }
            if (powerUp.DefaultImage != null && StringHelper.IsNotNullOrEmpty(powerUp.DefaultImage.Url2x))
            {
                urlToUse = powerUp.DefaultImage.Url2x;
            }
            if (powerUp.DefaultImage != null && StringHelper.IsNotNullOrEmpty(powerUp.DefaultImage.Url4x))
            {
                urlToUse = powerUp.DefaultImage.Url4x;
            }
            if (powerUp.Image != null && StringHelper.IsNotNullOrEmpty(powerUp.Image.Url1x))
            {
                urlToUse = powerUp.Image.Url1x;
            }
            if (powerUp.Image != null && StringHelper.IsNotNullOrEmpty(powerUp.Image.Url2x))
            {
                urlToUse = powerUp.Image.Url2x;
            }
            if (powerUp.Image != null && StringHelper.IsNotNullOrEmpty(powerUp.Image.Url4x))
            {
                urlToUse = powerUp.Image.Url4x;
            }

            // Whether a URL was found decides below if the title gets leading padding.
            bool hasIcon = !StringHelper.IsNullOrEmptyOrWhitespace(urlToUse);

            // White is used when the colour string is missing or cannot be parsed as an HTML
            // colour such as "#9147FF".
            Color powerUpBG = Color.white;
            if (powerUp.BackgroundColor != null && 
                ColorUtility.TryParseHtmlString(powerUp.BackgroundColor, out Color customBG))
            {
                powerUpBG = customBG;
            }

            // Blank or whitespace titles become empty, and names are passed through a censoring
            // helper with 64 as its character limit and "..." as its suffix.
            int charLimit = 64;
            string powerUpName = (powerUp.Title == null || StringHelper.IsNullOrEmptyOrWhitespace(powerUp.Title)) ? string.Empty : powerUp.Title;
            powerUpName = StringHelper.CensorAfterXChars(powerUpName, "*", charLimit, charLimit, "...");
            // A negative bit cost is shown as 0.
            int bitCost = powerUp.Bits.ClampBetween(0, int.MaxValue); 
            string enabled = L.YesNoLocalized(powerUp.IsEnabled);
            string paused = L.YesNoLocalized(powerUp.IsPaused);
            string info = string.Format(L.GetString("redeem_info_twitch_m"), enabled.EmphasisNonBold(), paused.EmphasisNonBold(), bitCost.ToString().EmphasisNonBold());

            // The run of spaces before the name leaves room for the icon drawn over the title when
            // an icon URL exists.
            ItemSelectionWindowEntry entry = new ItemSelectionWindowEntry
            {
                title = (hasIcon ? "             " : string.Empty) + " " + powerUpName,
                subTitle = info.SizePercent(117),
                selectable = true,
                preSelected = false,
                selfDownloadingURL = urlToUse,
                iconBackgroundColor = powerUpBG,
            };

            isw_Entries.Add(entry);
            powerUpsForCallback.Add(powerUp);
        }

        // Stored only after every entry is built, just before the window is shown.
        currentPowerUpSelectionCallback = selectedPowerUpCallback;
        iswInst.ShowForResult(EventID_SelectPowerUp,
                              L.GetString("please_select_twitch_powerup_m"), 
                              isw_Entries, 
                              ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Ignores events from other selection windows by comparing the event ID; on success the
    /// selected index picks from the parallel list.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (eventID.Equals(EventID_SelectPowerUp))
        {
            if (success)
            {
                CustomPowerUp powerUp = powerUpsForCallback[selectedID];
                currentPowerUpSelectionCallback?.Invoke(success, powerUp);
            }
            else
            {
                currentPowerUpSelectionCallback?.Invoke(success, null);
            }

            // Resetting both fields means each window result is delivered once and a fresh
            // selection rebuilds the list.
            currentPowerUpSelectionCallback = null;
            powerUpsForCallback.Clear();
            powerUpsForCallback = null;
        }
    }
    //-----

    private IEnumerator getPowerUpsForUser(string twitchUserID)
    {
        Debug.Log($"{LOG_TAG} Getting Twitch power-ups for user with ID {twitchUserID}.");

        string query = $"https://api.twitch.tv/helix/bits/custom_power_ups?broadcaster_id={twitchUserID}";

        using UnityWebRequest uwr = UnityWebRequest.Get(query);

        // Without usable credentials the flag is cleared and the coroutine ends without touching
        // the cache.
        if (!TwitchOAuthCredentials.SetTwitchAuthForRequest(uwr))
        {
            Debug.Log($"{LOG_TAG} Failed to get Twitch power-ups for user: authorization not set up.");
            pullingPowerUps = false;
            yield break;
        }

        // Seconds before the request is aborted and counted as failed.
        uwr.timeout = 12;

        // Emulation also requires running in the editor, so the flag has no effect in builds.
        bool emulateRequest = useFakeResponseInEditor && Application.isEditor;

        if (emulateRequest) yield return new WaitForSeconds(0.57134f);
        else yield return uwr.SendWebRequest();
        // && binds tighter than ||, so emulation alone enters this branch; otherwise the request
        // must have succeeded with text.
        if (emulateRequest || uwr.result == UnityWebRequest.Result.Success && uwr.downloadHandler != null && uwr.downloadHandler.text != null)
        {
            string jsonResponse = emulateRequest ? getTestData(!failFakeResponseInEditor) : uwr.downloadHandler.text;
            int len = jsonResponse.Length;
            // Bodies of 10 characters or fewer, or without "data", count as no power-ups; these
            // exits leave the previous cache in place.
            if (jsonResponse.Length <= 10 || !jsonResponse.Contains("data"))
            {
                Debug.Log($"{LOG_TAG} User has no power-ups: request response length was {len} character{len.Plural()}.");
                pullingPowerUps = false;
                yield break;
            }

            GetCustomPowerUpsResponse response = null;
            // Malformed JSON is swallowed and treated the same as an empty data array.
            try { response = JsonConvert.DeserializeObject<GetCustomPowerUpsResponse>(jsonResponse); }
            catch { response = null; }
            if (response == null || response.Data == null || response.Data.Length == 0)
            {
                Debug.Log($"{LOG_TAG} User has no power-ups: no power-ups in deserialized JSON.");
                pullingPowerUps = false;
                yield break;
            }

            // Kept in a serialized field only so the last parsed body can be inspected.
            rawJSONDebug = jsonResponse ?? "NULL";
            // Cleared only here, after a parse that yielded entries, so a failed fetch never
            // empties a populated cache.
            channelPowerUps.Clear();
            int count = 0;
            foreach (CustomPowerUp p in response.Data)
            {
                // Entries without an ID are skipped, and the counter tracks only entries actually
                // added.
                if (p.Id != null && !channelPowerUps.ContainsKey(p.Id))
                {
                    channelPowerUps.Add(StringHelper.TrimAndLower(p.Id), p);
                    ++count;
                }
            }

            Debug.Log($"{LOG_TAG} Got {count} channel{(!emulateRequest ? " " : " fake ")}power-up{count.Plural()} for user with Twitch ID {twitchUserID}.");
            pullingPowerUps = false;
        }
        else
        {
            Debug.Log($"{LOG_TAG} Failed to get Twitch power-ups for user: API web request failed. ");
            pullingPowerUps = false;
        }
    }

    /// <summary>Check if the user that is currently signed in or mapped has a specific power up.</summary>
    public bool HasPowerUp(string powerUpID)
    {
        // Normalizes the ID the same way as the cache keys, so case and surrounding whitespace do
        // not matter.
        return powerUpID != null && channelPowerUps.ContainsKey(StringHelper.TrimAndLower(powerUpID));
    }

    /// <summary>
    /// Returns fixed JSON for editor emulation: a forbidden error when access is false, otherwise
    /// two sample power-ups with differing enabled, paused and cost values and one overlong title.
    /// </summary>
    private string getTestData(bool hasPowerUpAccess)
    {
        string resp403 = @"{""error"":""Forbidden"",""status"":403,""message"":""The broadcaster does not have access to Custom Power-ups.""}";
        string respOkay = @"
            {
              ""data"": [
                {
                  ""broadcaster_name"": ""sample_streamer"",
                  ""broadcaster_login"": ""sample_streamer"",
                  ""broadcaster_id"": ""123456789"",
                  ""id"": ""92af127c-7326-4483-a52b-b0da0be61c01"",
                  ""image"": null,
                  ""background_color"": ""#00E5CB"",
                  ""is_enabled"": true,
                  ""bits"": 500,
                  ""title"": ""Fake Power-up One"",
                  ""prompt"": """",
                  ""is_user_input_required"": false,
                  ""max_per_stream_setting"": { ""is_enabled"": false, ""max_per_stream"": 0 },
                  ""max_per_user_per_stream_setting"": { ""is_enabled"": false, ""max_per_user_per_stream"": 0 },
                  ""global_cooldown_setting"": { ""is_enabled"": false, ""global_cooldown_seconds"": 0 },
                  ""is_paused"": false,
                  ""is_in_stock"": true,
                  ""default_image"": {
                    ""url_1x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-1.png"",
                    ""url_2x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-2.png"",
                    ""url_4x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-4.png""
                  },
                  ""redemptions_redeemed_current_stream"": null,
                  ""cooldown_expires_at"": null
                },
                {
                  ""broadcaster_name"": ""sample_streamer"",
                  ""broadcaster_login"": ""sample_streamer"",
                  ""broadcaster_id"": ""123456789"",
                  ""id"": ""17326e1f-aa35-98bc-cc21-8994abf7331e"",
                  ""image"": null,
                  ""background_color"": ""#9147FF"",
                  ""is_enabled"": false,
                  ""bits"": 1000,
                  ""title"": ""Fake Power-up Two with a very long name test test test test test test test test"",
                  ""prompt"": """",
                  ""is_user_input_required"": false,
                  ""max_per_stream_setting"": { ""is_enabled"": true, ""max_per_stream"": 3 },
                  ""max_per_user_per_stream_setting"": { ""is_enabled"": false, ""max_per_user_per_stream"": 0 },
                  ""global_cooldown_setting"": { ""is_enabled"": true, ""global_cooldown_seconds"": 10 },
                  ""is_paused"": true,
                  ""is_in_stock"": true,
                  ""default_image"": {
                    ""url_1x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-1.png"",
                    ""url_2x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-2.png"",
                    ""url_4x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-4.png""
                  },
                  ""redemptions_redeemed_current_stream"": null,
                  ""cooldown_expires_at"": null
                }
              ]
            }
            ";

        string output;
        if (!hasPowerUpAccess)
        {
            output = resp403;
        }
        else
        {
            output = respOkay;
        }

        return output;
    }

    // For viewing debug JSON.
    [SerializeField]
    private string rawJSONDebug = string.Empty;
}
