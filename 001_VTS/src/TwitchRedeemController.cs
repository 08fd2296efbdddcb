/*
 * Fetches the broadcaster's custom channel-point rewards from the Twitch Helix API, caches them in
 * a static dictionary keyed by trimmed, lowercased reward ID, and lets the user pick one from a
 * modal list. Both public fetch methods set the pullingRedeems flag and start the
 * getRedeemsForUser coroutine, which clears the flag on every exit path. The blocking variant
 * polls that flag to drive a progress window. SelectTwitchRedeem builds one window entry per
 * cached reward and stores the caller's callback in static fields. OnItemSelectionEventOver later
 * maps the chosen index back to a reward and clears that state. In the editor, a fake response and
 * a fake redemption event can stand in for real Twitch traffic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EditorCools;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// This script handles getting the Twitch channel point redeems of the user and selecting one of them.
/// </summary>
public class TwitchRedeemController : SingletonMonoBehaviour<TwitchRedeemController>
{
    public const string LOG_TAG = "[TwitchRedeems]";

    /// <summary>
    /// Static ID that tags this controller's selection window request, so OnItemSelectionEventOver
    /// can ignore results coming from other selection windows.
    /// </summary>
    private static string EventID_SelectRedeem = ItemSelectionWindow.EventID("TwitchRedeemSelected");
    /// <summary>
    /// Set by SelectTwitchRedeem and reset to null after one result is handled, so a handled result
    /// cannot fire the same callback again.
    /// </summary>
    private static Action<bool, CustomReward> currentRedeemSelectionCallback = null;
    /// <summary>
    /// Holds rewards in the same order as the window entries, so the selected entry index doubles
    /// as an index into this list; it is null when no selection is pending.
    /// </summary>
    private static List<CustomReward> redeemsForCallback = null;

    public bool useFakeResponseInEditor;
    public bool failFakeResponseInEditor;
    /// <summary>
    /// Guards against overlapping fetches: it is set true before the coroutine starts and set false
    /// on every return path of getRedeemsForUser.
    /// </summary>
    [SerializeField] private volatile bool pullingRedeems = false;
    /// <summary>
    /// Holds the last response body that deserialized into at least one reward, visible in the
    /// inspector through SerializeField.
    /// </summary>
    [SerializeField] private string rawJSONDebug = string.Empty;
    /// <summary>
    /// Static cache keyed by reward ID after TrimAndLower. It is only cleared and refilled after a
    /// response deserializes into at least one reward, so a failed fetch leaves earlier entries in
    /// place.
    /// </summary>
    private static Dictionary<string, CustomReward> channelRedeems = new Dictionary<string, CustomReward>();

    #region Singleton
    void Awake() => SingletonMonoBehaviour<TwitchRedeemController>.InitializeSingleton(this);
    #endregion Singleton

    // gets custom channel point reward redeems using the user's access token
    public void GetTwitchRedeems_Login()
    {
        // A second call while a fetch is running returns without doing anything.
        if (pullingRedeems)
            return;
        pullingRedeems = true;
        StartCoroutine(getRedeemsForUser(TwitchOAuthCredentials.userID));
    }

    // gets custom channel point reward redeems using the user's access token
    // fancy blocking async call, with progress bar
    [Button]
    public async void GetTwitchRedeems_Blocking(Action<bool, int> doneGotNumRedeems)
    {
        // Returns while a fetch is running, and in that case doneGotNumRedeems is never invoked.
        if (pullingRedeems)
            return;
        pullingRedeems = true;

        ProgressWindow p = ProgressWindow.Instance();
        p.StartProgressWindow(null, ProgressWindow.ProgressWindowType.Normal, null);
        p.SetProgress(0.1f);

        StartCoroutine(getRedeemsForUser(TwitchOAuthCredentials.userID));

        // The progress bar advances 0.1 per 0.1 s tick: 0.1, 0.2 … 0.8 over at most 0.8 s. If the
        // fetch takes longer, the window stays open at that progress until the fetch has finished.
        int steps = 8;
        for (int i = 0; i < steps; i = i + 1)
        {
            await AsyncHelper.WaitSecondsAsync(0.1f);
            p.SetProgress(0.1f + i * 0.1f);
            // Ends the loop early once the coroutine has cleared the flag, so a fast fetch does
            // not wait out all eight ticks.
            if (!pullingRedeems)
                i = steps;
        }
        // Keeps polling every 0.1 s until the coroutine reports it has finished, however long that
        // takes.
        while (pullingRedeems)
            await AsyncHelper.WaitSecondsAsync(0.1f);
        // Short pauses let the bar visibly reach 0.99 and then 1 before the window closes.
        await AsyncHelper.WaitSecondsAsync(0.03f);
        p.SetProgress(0.99f);
        await AsyncHelper.WaitSecondsAsync(0.03f);
        p.SetProgress(1f);
        await AsyncHelper.WaitSecondsAsync(0.07f);
        p.QuitProgressWindow();

        // Success means at least one reward is cached. Because failed fetches keep older entries,
        // a failure after an earlier success still reports the old count.
        doneGotNumRedeems?.Invoke(channelRedeems.Count > 0, channelRedeems.Count);
    }

    /// <summary>
    /// Shows a modal window with a list of button that are created out of available Twitch redeems.
    /// Callback is invoked when operation is done. Invoked regardless of if user selected a redeem.
    /// </summary>
    public void SelectTwitchRedeem(Action<bool, CustomReward> selectedRedeemCallback)
    {
        // Fails fast outside play mode, on non-desktop platforms, with an empty cache or with no
        // callback; the null-conditional invoke covers the null-callback case.
        if (!Application.isPlaying || !PlatformHelper.IsDesktop || channelRedeems.Count <= 0 || selectedRedeemCallback == null)
        {
            selectedRedeemCallback?.Invoke(false, null);
            return;
        }

        ItemSelectionWindow sw = ItemSelectionWindow.Instance();
        List<ItemSelectionWindowEntry> ent = new List<ItemSelectionWindowEntry>();
        // Replaced on each call, so only the latest window's list is used to resolve a selection.
        redeemsForCallback = new List<CustomReward>();
        foreach (var channelRedeem in channelRedeems)
        {
            CustomReward redeem = channelRedeem.Value;

            string imgUrlToUse = string.Empty;
            // Later assignments win, so the largest non-empty size is kept and a custom Image
            // overrides DefaultImage. For example, with Image null and all three default URLs set,
            // the 4x default URL is used.
            if (redeem.DefaultImage != null && redeem.DefaultImage.Url1x.IsNotNullOrEmpty())
                imgUrlToUse = redeem.DefaultImage.Url1x;
            if (redeem.DefaultImage != null && redeem.DefaultImage.Url2x.IsNotNullOrEmpty())
                imgUrlToUse = redeem.DefaultImage.Url2x;
            if (redeem.DefaultImage != null && redeem.DefaultImage.Url4x.IsNotNullOrEmpty())
                imgUrlToUse = redeem.DefaultImage.Url4x;
            // overrides defaults
            if (redeem.Image != null && redeem.Image.Url1x.IsNotNullOrEmpty())
                imgUrlToUse = redeem.Image.Url1x;
            if (redeem.Image != null && redeem.Image.Url2x.IsNotNullOrEmpty())
                imgUrlToUse = redeem.Image.Url2x;
            if (redeem.Image != null && redeem.Image.Url4x.IsNotNullOrEmpty())
                imgUrlToUse = redeem.Image.Url4x;

            // Whitespace-only URLs count as no image.
            bool hasImgUrl = !imgUrlToUse.IsNullOrEmptyOrWhitespace();
            Color bckgCol;
            // Accepts HTML colour strings such as "#00E5CB"; a missing or unparseable value falls
            // back to white.
            if (redeem.BackgroundColor != null && ColorUtility.TryParseHtmlString(redeem.BackgroundColor, out Color hexCol))
                bckgCol = hexCol;
            else
                bckgCol = Color.white;

            int maxChars = 64; // 50 is max, but a compromise at 64
            string titleStr = (redeem.Title == null || redeem.Title.IsNullOrEmptyOrWhitespace()) ?
                string.Empty : redeem.Title;
            // Passes the title through StringHelper with 64 as both length limits and "..." as the
            // ending string; the second fake reward's title is longer than this.
            titleStr = StringHelper.CensorAfterXChars(titleStr, "*", maxChars, maxChars, "...");

            // Negative costs are shown as 0; the upper bound Int32.MaxValue leaves any
            // non-negative cost unchanged.
            int cost = MathExtensions.ClampBetween(redeem.Cost, 0, Int32.MaxValue);
            string enabledStr = L.YesNoLocalized(redeem.IsEnabled);
            string pausedStr = L.YesNoLocalized(redeem.IsPaused);
            // The localized format string receives enabled, paused and cost as arguments 0, 1 and
            // 2, in that order.
            string infoStr = string.Format(L.GetString("redeem_info_twitch_m"),
                StringHelper.EmphasisNonBold(enabledStr),
                StringHelper.EmphasisNonBold(pausedStr),
                StringHelper.EmphasisNonBold(cost.ToString()));

            // The title gets extra leading spaces only when an image URL exists, so only entries
            // with an icon have their text shifted. selfDownloadingURL is passed as is, even when
            // empty.
            ItemSelectionWindowEntry entr = new ItemSelectionWindowEntry()
            {
                title = (hasImgUrl ? "             " : string.Empty) + " " + titleStr,
                subTitle = StringHelper.SizePercent(infoStr, 117),
                selectable = true,
                preSelected = false,
                selfDownloadingURL = imgUrlToUse,
                iconBackgroundColor = bckgCol
            };
            ent.Add(entr);

            redeemsForCallback.Add(redeem);
        }
        // Stored only after the entry list is complete, for OnItemSelectionEventOver to call when
        // the window closes.
        currentRedeemSelectionCallback = selectedRedeemCallback;

        sw.ShowForResult(EventID_SelectRedeem,
            L.GetString("please_select_twitch_redeem_m"), ent, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Receives results for any selection window but only handles those tagged with
    /// EventID_SelectRedeem. On success, selectedID is an index into redeemsForCallback, which
    /// mirrors the entry order built in SelectTwitchRedeem; on failure, the callback gets null.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (eventID.Equals(EventID_SelectRedeem))
        {
            if (success)
            {
                CustomReward selected = redeemsForCallback[selectedID];
                currentRedeemSelectionCallback?.Invoke(success, selected);
            }
            else
                currentRedeemSelectionCallback?.Invoke(success, null);
            // Both static fields are reset after the callback runs, so the next SelectTwitchRedeem
            // starts with fresh state.
            currentRedeemSelectionCallback = null;

            redeemsForCallback.Clear();
            redeemsForCallback = null;
        }
    }

    /// <summary>
    /// Gets a list of the Twitch redeems available for the specified Twitch user ID.
    /// This requires OAuth to be authenticated.
    /// </summary>
    private IEnumerator getRedeemsForUser(string twitchUserID)
    {
        Debug.Log($"{LOG_TAG} Getting Twitch redeems for user with ID {twitchUserID}.");
        string url = $"https://api.twitch.tv/helix/channel_points/custom_rewards?broadcaster_id={twitchUserID}";
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            // If auth setup reports failure, the request is never sent and the flag is cleared
            // before leaving.
            bool successFromAuthSetUp = TwitchOAuthCredentials.SetTwitchAuthForRequest(www);
            if (!successFromAuthSetUp)
            {
                Debug.Log($"{LOG_TAG} Failed to get Twitch redeems for user: authorization not set up.");
                pullingRedeems = false;
                yield break;
            }
            // UnityWebRequest.timeout is in seconds, so a stalled request aborts after 12 s and
            // takes the failure branch below.
            www.timeout = 12;

            // Fake mode needs both the inspector flag and the editor; in a build the real request
            // is sent.
            bool isTestingFake = useFakeResponseInEditor && Application.isEditor;
            if (isTestingFake)
                yield return new WaitForSeconds(0.57134f);
            else
                yield return www.SendWebRequest();

            // These checks only apply to a real request; in fake mode the request object was never
            // sent.
            if (!isTestingFake && (www.result != UnityWebRequest.Result.Success || www.downloadHandler == null || www.downloadHandler.text == null))
            {
                Debug.Log($"{LOG_TAG} Failed to get Twitch redeems for user: API web request failed. ");
                pullingRedeems = false;
                yield break;
            }

            // With failFakeResponseInEditor set, getTestData returns the error body instead of the
            // two-reward sample.
            string result = isTestingFake ? getTestData(!failFakeResponseInEditor) : www.downloadHandler.text;

            int length = result.Length;
            // Cheap pre-check before deserializing: a body of 22 characters or fewer, or one
            // without the is_user_input_required key that the sample reward objects carry, is
            // treated as no rewards. The fake 403 error body ends here for lack of that key.
            if (length <= 22 || !result.Contains("is_user_input_required"))
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} User has no redeems: request response length was {length} character{length.Plural()}.");
                pullingRedeems = false;
                yield break;
            }

            GetCustomRewardsResponse twitchInfo = null;
            // Any deserialization exception is swallowed and handled like an empty result.
            try { twitchInfo = JsonConvert.DeserializeObject<GetCustomRewardsResponse>(result); }
            catch { twitchInfo = null; }
            if (twitchInfo == null || twitchInfo.Data == null || twitchInfo.Data.Length == 0)
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} User has no redeems: no redeems in deserialized JSON.");
                pullingRedeems = false;
                yield break;
            }
            rawJSONDebug = result != null ? result : "NULL";

            // The cache is rebuilt from scratch only at this point, after a response with at least
            // one reward.
            channelRedeems.Clear();
            int addedRedeems = 0;
            foreach (var item in twitchInfo.Data)
            {
                // Rewards without an ID are skipped, so addedRedeems can be smaller than
                // Data.Length.
                if (item.Id != null && !channelRedeems.ContainsKey(item.Id))
                {
                    // Keys are normalized with TrimAndLower so HasRedeem can match IDs regardless
                    // of surrounding whitespace or case.
                    channelRedeems.Add(item.Id.TrimAndLower(), item);
                    addedRedeems = addedRedeems + 1;
                }
            }

            Debug.Log($"{LOG_TAG} Got {addedRedeems} channel{(isTestingFake ? " fake " : " ")}redeem{addedRedeems.Plural()} for user with Twitch ID {twitchUserID}.");
            pullingRedeems = false;
            yield break;
        }
    }


    /// <summary>
    /// Looks up a reward ID in the cache using the same TrimAndLower normalization as the keys. A
    /// null ID returns false, as does any ID not loaded by the last successful fetch.
    /// </summary>
    public bool HasRedeem(string redeemID)
    {
        if (redeemID == null)
            return false;
        return channelRedeems.ContainsKey(redeemID.TrimAndLower());
    }

    /// <summary>
    /// Editor-only test that builds a channel-point redemption event whose reward ID and title
    /// match the first fake reward, then injects it into TwitchEventSub. It does nothing unless
    /// fake responses are enabled, the editor is in play mode and a TwitchEventSub instance exists.
    /// </summary>
    [Button]
    void sendTestRedeem()
    {
        if (!useFakeResponseInEditor || !Application.isEditor || !Application.isPlaying || TwitchEventSub.Instance() == null)
            return;
        TwitchEventSub es = TwitchEventSub.Instance();
        TwitchEventSubPayloads.ChannelPointRedeemedObject payload = new TwitchEventSubPayloads.ChannelPointRedeemedObject();
        payload.eventType_internal = TwitchEventSubEventType.Channel_ChannelPointsCustomRewardRedemption_Add;
        payload.payload = new TwitchEventSubPayloads.ChannelPointRedeemedObject.PayloadObject();
        payload.payload.@event = new TwitchEventSubPayloads.ChannelPointRedeemedObject.PayloadObject.EventInfoObject();
        payload.payload.@event.reward = new TwitchEventSubPayloads.RewardObject();
        TwitchEventSubPayloads.ChannelPointRedeemedObject.PayloadObject.EventInfoObject thisEvent = payload.payload.@event;
        thisEvent.user_name = "sample_streamer";
        thisEvent.user_id = "100000001";
        thisEvent.reward.id = "92af127c-7326-4483-a52b-b0da0be61c01";
        thisEvent.reward.title = "game analysis";
        es.InjectTwitchEvent_TEST_IN_EDITOR_ONLY(payload);
    }

    /// <summary>
    /// Returns the canned response used in fake mode: a two-reward list when isAffiliate is true,
    /// otherwise a 403 error body without reward data. The second reward has a title longer than 64
    /// characters, is paused and has per-stream limits set, which exercises the title shortening
    /// and the info line.
    /// </summary>
    string getTestData(bool isAffiliate)
    {
        string noAffiliate = @"{""error"":""Forbidden"",""status"":403,""message"":""The broadcaster must have partner or affiliate status.""}";

        string testDataAffiliate = @"
            {
              ""data"": [
                {
                  ""broadcaster_name"": ""sample_streamer"",
                  ""broadcaster_login"": ""sample_streamer"",
                  ""broadcaster_id"": ""100000001"",
                  ""id"": ""92af127c-7326-4483-a52b-b0da0be61c01"",
                  ""image"": null,
                  ""background_color"": ""#00E5CB"",
                  ""is_enabled"": true,
                  ""cost"": 50000,
                  ""title"": ""game analysis"",
                  ""prompt"": """",
                  ""is_user_input_required"": false,
                  ""max_per_stream_setting"": {
                    ""is_enabled"": false,
                    ""max_per_stream"": 0
                  },
                  ""max_per_user_per_stream_setting"": {
                    ""is_enabled"": false,
                    ""max_per_user_per_stream"": 0
                  },
                  ""global_cooldown_setting"": {
                    ""is_enabled"": false,
                    ""global_cooldown_seconds"": 0
                  },
                  ""is_paused"": false,
                  ""is_in_stock"": true,
                  ""default_image"": {
                    ""url_1x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-1.png"",
                    ""url_2x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-2.png"",
                    ""url_4x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-4.png""
                  },
                  ""should_redemptions_skip_request_queue"": false,
                  ""redemptions_redeemed_current_stream"": null,
                  ""cooldown_expires_at"": null
                },
                {
                  ""broadcaster_name"": ""sample_streamer"",
                  ""broadcaster_login"": ""sample_streamer"",
                  ""broadcaster_id"": ""100000001"",
                  ""id"": ""17326e1ff-aa35-98bc-cc21-8994abf7331e"",
                  ""image"": null,
                  ""background_color"": ""#00E5CB"",
                  ""is_enabled"": true,
                  ""cost"": 100,
                  ""title"": ""cool redeem that has a very long name, too long for the button, test test test test test test test test test test"",
                  ""prompt"": """",
                  ""is_user_input_required"": false,
                  ""max_per_stream_setting"": {
                    ""is_enabled"": true,
                    ""max_per_stream"": 3
                  },
                  ""max_per_user_per_stream_setting"": {
                    ""is_enabled"": false,
                    ""max_per_user_per_stream"": 0
                  },
                  ""global_cooldown_setting"": {
                    ""is_enabled"": true,
                    ""global_cooldown_seconds"": 10
                  },
                  ""is_paused"": true,
                  ""is_in_stock"": true,
                  ""default_image"": {
                    ""url_1x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-1.png"",
                    ""url_2x"": ""https://static-cdn.jtvnw.net/custom-reward-images/default-2.png"",
                    ""url_4x"": ""https://upload.wikimedia.org/wikipedia/commons/thumb/d/d3/Twitch_Glitch_Logo_Purple.svg/1200px-Twitch_Glitch_Logo_Purple.svg.png""
                  },
                  ""should_redemptions_skip_request_queue"": false,
                  ""redemptions_redeemed_current_stream"": null,
                  ""cooldown_expires_at"": null
                }
              ]
            }
            ";
        return isAffiliate ? testDataAffiliate : noAffiliate;
    }
}
