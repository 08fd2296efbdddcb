/*
 * Downloads a broadcaster's cheermotes from the Twitch Helix API and finds cheer words in chat
 * messages, mapping each one to an image URL. DownloadCheermotesFor starts the GetCheermoteListNow
 * coroutine. That coroutine fills the static prefix dictionary with the entries that pass
 * isValidAndShouldBeAdded. GetAllCheermoteURLs splits a message on spaces and resolves each word
 * in one of two ways: through the word cache, or through the regex, the prefix dictionary and
 * getCheermoteURLForValue. It then stamps every result with the message's bit total. Messages can
 * only match after a download has filled the dictionary; until then every call returns the shared
 * empty list.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

public class TwitchCheermotes : SingletonMonoBehaviour<TwitchCheermotes>
{
#pragma warning disable 0414

    private const string LOG_TAG = "[TwitchCheermotes]";
    /// <summary>
    /// Placeholder added after each prefix in the editor-only example string;
    /// printAllCheermoteExampleString later swaps it for a bit count. It holds only letters and
    /// underscores, so Regex.Matches treats it as literal text.
    /// </summary>
    private const string CHEERMOTE_REPLACE_TEST = "AAA__CHEERMOTE__TEST__VAL";
    /// <summary>
    /// Shared empty result for every no-cheermote case. The same instance goes to all callers, so
    /// it must stay empty.
    /// </summary>
    private static readonly List<TwitchCheermoteInMessage> NO_CHEERMOTES_LIST = new List<TwitchCheermoteInMessage>();

    // "TEST23", "test23" & "Test23" are all different cheermotes.

    const string cheermoteRegexPattern = "^(?<emote>[A-Za-z]+)(?<value>[0-9]+)$";

    /// <summary>
    /// Built in Awake from cheermoteRegexPattern, so GetAllCheermoteURLs needs this component to
    /// have woken first. The anchored pattern needs the whole word to be letters then digits:
    /// "Cheer100" matches as emote "Cheer" with value "100", while "Cheer100!" and "100Cheer"
    /// don't.
    /// </summary>
    private static Regex cheermoteRegex;

    /// <summary>
    /// Maps an exact word such as "Cheer100" to its resolved URL and bit value. GetAllCheermoteURLs
    /// fills it the first time a word resolves, and it only grows. GetCheermoteListNow clears the
    /// prefix dictionary but not this cache, so cached words keep their URL across reloads.
    /// </summary>
    [SerializeField]
    private SerializableDictionary<string/*cheermoteMessageString*/, Tuple<string/*resultCheermoteUrl*/, long/*value*/>> globalCheermoteURLCache = new SerializableDictionary<string, Tuple<string, long>>();

    /// <summary>
    /// Holds the last raw response body when debug is set.
    /// </summary>
    [SerializeField]
    private string rawCheermoteJSONDebug = string.Empty;

    /// <summary>
    /// Enables per-word logging in GetAllCheermoteURLs and keeps the raw JSON in
    /// rawCheermoteJSONDebug.
    /// </summary>
    private static bool debug = true;

    /// <summary>
    /// Editor-only string holding every loaded prefix, each followed by the placeholder and a
    /// space; null until a download finishes in the editor.
    /// </summary>
    private static string allCheermotesString = null;

    /// <summary>
    /// Bit count that printAllCheermoteExampleString puts after each prefix; values of 1 or less
    /// are treated as 1.
    /// </summary>
    [SerializeField]
    private int allCheermotesBitExample = 0;

    // More info: https://dev.twitch.tv/docs/api/reference#get-cheermotes
    private static readonly List<string> SUPPORTED_CHEERMOTE_TYPES = new List<string>
    {
        // Info from twitch docs:
        // * global cheers have type global_first_party and global_third_party
        // * partner channel custom cheers have type channel_custom
        // * sponsored cheers have type sponsored

        "global_first_party",
        "global_third_party",
        "channel_custom",
        "sponsored",
    };

    /// <summary>
    /// Blocks overlapping downloads. It is reset by the requestOver timer 6.43 s after a download
    /// starts, not when the coroutine ends.
    /// </summary>
    private bool cheermoteRequestActive = false;

    /// <summary>
    /// Maps each prefix to its cheermote and is rebuilt by each download; being static, it is
    /// shared by all instances. Lookups use the default ordinal comparer, which is case-sensitive.
    /// </summary>
    private static readonly Dictionary<string, Cheermote> cheermotePrefixDictionary = new Dictionary<string, Cheermote>();

    private void Awake()
    {
        cheermoteRegex = new Regex(cheermoteRegexPattern);

        SingletonMonoBehaviour<TwitchCheermotes>.InitializeSingleton(this);
    }

    /// <summary>
    /// Starts a cheermote download for a broadcaster ID only when the ID, the app client ID and the
    /// OAuth token are all non-blank and no download is in flight. Otherwise it does nothing and
    /// reports nothing.
    /// </summary>
    public void DownloadCheermotesFor(string userID)
    {
        if (userID != null && !StringHelper.IsNullOrEmptyOrWhitespace(userID) && TwitchOAuthCredentials.OAuthToken != null && !StringHelper.IsNullOrEmptyOrWhitespace(TwitchOAuthCredentials.appClientID)
            && !StringHelper.IsNullOrEmptyOrWhitespace(TwitchOAuthCredentials.OAuthToken) && !cheermoteRequestActive)
        {
            cheermoteRequestActive = true;
            StartCoroutine(GetCheermoteListNow(userID));
            // Lets a new request through after 6.43 s, whether this one is still running, done or
            // failed early; calls within that window are dropped.
            Invoke("requestOver", 6.43f);
        }
    }

    private void requestOver()
    {
        cheermoteRequestActive = false;
    }

    /// <summary>
    /// Coroutine that fetches the cheermote list, filters it and fills cheermotePrefixDictionary.
    /// Every early exit leaves the dictionary empty, because it is cleared before the request is
    /// sent.
    /// </summary>
    private IEnumerator GetCheermoteListNow(string twitchUserID)
    {
        Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Getting cheermotes for Twitch user ID " + twitchUserID + ".");

        string getCheermoteListURL = "https://api.twitch.tv/helix/bits/cheermotes?broadcaster_id=" + twitchUserID;

        // Cleared up front, so during the request and after any failure GetAllCheermoteURLs finds
        // no cheermotes.
        cheermotePrefixDictionary.Clear();

        using (UnityWebRequest webRequest = UnityWebRequest.Get(getCheermoteListURL))
        {
            // When this returns false the request is never sent and the coroutine stops with the
            // dictionary empty.
            if (!TwitchOAuthCredentials.SetTwitchAuthForRequest(webRequest))
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} Failed to get cheermotes for user: authorization not set up.");
                yield break;
            }

            // Suspends the coroutine until the response arrives; the using block disposes the
            // request on every exit path, including the yield breaks.
            yield return webRequest.SendWebRequest();

            // Any non-success result or missing body ends the download.
            if (webRequest.result != UnityWebRequest.Result.Success || webRequest.downloadHandler == null || webRequest.downloadHandler.text == null)
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} Failed to get cheermotes for user: API web request failed.");
                yield break;
            }

            string cheermoteJSON = webRequest.downloadHandler.text;
            int length = cheermoteJSON.Length;

            // A super short response such as this means no cheermotes:
            // {"data":[],"template":"https://d3aqoihi2n8ty8.cloudfront.net/actions/{prefix_lower}/{theme}/{animation}/{id}/{scale}","tiers":["min_bits","id","color","images","can_cheer","show_in_bits_card"]}
            bool mayHaveCheermotes = cheermoteJSON.Length > 22 && cheermoteJSON.Contains("prefix");
            // Cheap check before parsing: a body of 22 characters or fewer, or one with no
            // "prefix" text anywhere, cannot list a cheermote.
            if (!mayHaveCheermotes)
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} User has no cheermotes: request response length was {length} character{StringHelper.Plural(length)}.");
                yield break;
            }

            GetCheermotesResponse cheermoteList = null;
            try
            {
                // Parse errors are swallowed and treated like an empty list, so malformed JSON is
                // logged as "no cheermotes" rather than thrown.
                cheermoteList = JsonConvert.DeserializeObject<GetCheermotesResponse>(cheermoteJSON);
            }
            catch
            {
                cheermoteList = null;
            }

            if (cheermoteList == null || cheermoteList.Listings == null || cheermoteList.Listings.Length == 0)
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} User has no cheermotes: no cheermotes in deserialized JSON.");
                yield break;
            }

            // The raw body is kept only after a successful parse with at least one listing.
            if (debug)
            {
                rawCheermoteJSONDebug = cheermoteJSON == null ? "NULL" : cheermoteJSON;
            }

            // Only entries passing isValidAndShouldBeAdded are kept, keyed by their exact prefix.
            foreach (Cheermote cheer in cheermoteList.Listings)
            {
                if (isValidAndShouldBeAdded(cheer))
                {
                    string cheermoteName = cheer.Prefix;
                    cheermotePrefixDictionary.Add(cheermoteName, cheer);
                }
            }
        }

        // Test code for editor:

        if (Application.isEditor)
        {
            // Rebuilt after each successful load in the editor: each prefix, then the placeholder,
            // then a space, in dictionary enumeration order.
            allCheermotesString = string.Empty;
            foreach (KeyValuePair<string, Cheermote> kvp in cheermotePrefixDictionary)
            {
                allCheermotesString += kvp.Key + CHEERMOTE_REPLACE_TEST + " ";
            }
        }

        // End test code.

        int totalCheermotes = cheermotePrefixDictionary.Count;

        Debug.Log($"{TwitchInteraction.LOG_TAG} Found {totalCheermotes} cheermote{StringHelper.Plural(totalCheermotes)} for Twitch user ID " + twitchUserID + ".");
    }

    /// <summary>
    /// Accepts a cheermote only if it has a non-blank prefix and type, at least two tiers, and a
    /// type listed in SUPPORTED_CHEERMOTE_TYPES, and only if every tier passes the checks below. A
    /// single bad tier rejects the whole cheermote.
    /// </summary>
    private bool isValidAndShouldBeAdded(Cheermote cheermote)
    {
        if (cheermote == null || cheermote.Prefix == null || StringHelper.IsNullOrEmptyOrWhitespace(cheermote.Prefix)
            || cheermote.Tiers == null || cheermote.Tiers.Length <= 1
            || cheermote.Type == null || StringHelper.IsNullOrEmptyOrWhitespace(cheermote.Type))
        {
            return false;
        }

        if (!SUPPORTED_CHEERMOTE_TYPES.Contains(cheermote.Type))
        {
            return false;
        }

        foreach (Tier tier in cheermote.Tiers)
        {
            // Each tier must be cheerable and have MinBits above zero and a non-blank ID. All four
            // image dictionaries (dark and light, animated and static) must also be present.
            if (tier == null || !tier.CanCheer || tier.MinBits <= 0 || tier.Id == null
                || StringHelper.IsNullOrEmptyOrWhitespace(tier.Id) || tier.Images == null || tier.Images.Dark == null || tier.Images.Light == null
                || tier.Images.Dark.Animated == null || tier.Images.Dark.Static == null || tier.Images.Light.Animated == null || tier.Images.Light.Static == null)
            {
                return false;
            }

            // Check URLs are somewhat valid for one quality level just to be safe

            if (!tier.Images.Dark.Animated.TryGetValue("4", out var qualityUrl1) || qualityUrl1 == null || StringHelper.IsNullOrEmptyOrWhitespace(qualityUrl1) || qualityUrl1.Length <= 5)
            {
                return false;
            }

            // This check and the one above test only scale key "4", and only in the dark theme.
            // That is the key getCheermoteURLForValue reads from dark animated, so that lookup
            // cannot miss for an accepted tier. The light dictionaries only need to exist.
            if (!tier.Images.Dark.Static.TryGetValue("4", out var qualityUrl2) || qualityUrl2 == null || StringHelper.IsNullOrEmptyOrWhitespace(qualityUrl2) || qualityUrl2.Length <= 5)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns one entry for each space-separated word that resolves to a cheermote, in message
    /// order. Each entry carries the total bits of all words found. Words are tried first in
    /// globalCheermoteURLCache, then through the regex and the prefix lookup. Messages of one
    /// character or less and blank messages return the shared NO_CHEERMOTES_LIST.
    /// </summary>
    public List<TwitchCheermoteInMessage> GetAllCheermoteURLs(string message)
    {
        if (message == null || message.Length <= 1 || StringHelper.IsNullOrEmptyOrWhitespace(message))
        {
            return NO_CHEERMOTES_LIST;
        }

        // Checked before the cache, so even cached words are not returned while no cheermotes are
        // loaded, for example during a reload.
        if (cheermotePrefixDictionary == null || cheermotePrefixDictionary.Count <= 0)
            return NO_CHEERMOTES_LIST;

        if (debug)
        {
            Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Checking message for cheermotes: \"" + message + "\".");
        }

        List<TwitchCheermoteInMessage> retVal = new List<TwitchCheermoteInMessage>();

        long totalBits = 0;

        // Splits only on spaces; tabs and newlines stay inside words, and Trim later removes them
        // only at word ends.
        string[] words = message.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        if (words == null || words.Length == 0)
            return NO_CHEERMOTES_LIST;

        int totalCheermotesFound = 0;

        foreach (string word in words)
        {
            if (debug)
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Checking word for cheermotes: \"" + word + "\".");
            }

            // A single character cannot be letters followed by digits, so such words are skipped.
            if (word == null || word.Length <= 1)
            {
                continue;
            }

            string trimmedWord = word.Trim();

            // A cache hit skips the regex and the tier lookup; the stored bit value is reused, not
            // recomputed.
            if (globalCheermoteURLCache.TryGetValue(trimmedWord, out Tuple<string, long> cachedCheermoteData) && cachedCheermoteData != null && cachedCheermoteData.Item1 != null)
            {
                string actualWordWeFound = trimmedWord;

                retVal.Add(new TwitchCheermoteInMessage() { CheermoteInMessage = actualWordWeFound, CheermoteURL = cachedCheermoteData.Item1 });

                totalBits += cachedCheermoteData.Item2;

                if (debug)
                {
                    Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Got cheermote from cache: \"" + actualWordWeFound + "\".");
                }

                totalCheermotesFound += 1;

                continue;
            }

            if (cheermoteRegex.Match(trimmedWord) is var match && match.Success)
            {
                // Both groups must capture at least one character for the anchored pattern to
                // succeed; e.g. "Kappa250" yields "Kappa" and "250".
                string cheermoteEmoteName = match.Groups["emote"].Value;
                string cheermoteEmoteValue = match.Groups["value"].Value;

                bool valid = cheermoteEmoteName != null && cheermoteEmoteValue != null && cheermoteEmoteName.Length > 0 && cheermoteEmoteValue.Length > 0;
                cheermoteEmoteName = valid ? cheermoteEmoteName.Trim() : string.Empty;
                cheermoteEmoteValue = valid ? cheermoteEmoteValue.Trim() : string.Empty;

                // TryParse fails on digit strings beyond the range of long, such as
                // "Cheer99999999999999999999", so such words are skipped rather than overflowing.
                if (valid && long.TryParse(cheermoteEmoteValue, out long cheermoteValue))
                {
                    // By the way - twitch calculates the cheermote value like this:
                    // cheermote result = cheer_count mod pow (10, floor ( log10 (cheer_count ) ) )
                    // e.g. 1245 cheer count with emote1 = emote11245 = cheer count of 245
                    // So it's safe to assume we don't need to calculate here and can just parse integer

                    string cheermoteName = cheermoteEmoteName.Trim();

                    // Exact, case-sensitive prefix lookup: "cheer100" does not match a "Cheer"
                    // prefix.
                    if (cheermotePrefixDictionary != null && cheermotePrefixDictionary.Count > 0 && cheermotePrefixDictionary.TryGetValue(cheermoteName, out Cheermote cheermote))
                    {
                        string correctCheermoteURLObtained = getCheermoteURLForValue(cheermoteValue, cheermote);

                        // Null here means the value is zero or below every tier's MinBits, e.g.
                        // "Cheer0", so the word is not counted.
                        if (correctCheermoteURLObtained != null && correctCheermoteURLObtained.Length >= 5)
                        {
                            string actualWordWeFound = trimmedWord;

                            retVal.Add(new TwitchCheermoteInMessage() { CheermoteInMessage = actualWordWeFound, CheermoteURL = correctCheermoteURLObtained });

                            // Adds the number as written, e.g. "Cheer100 Cheer50" totals 150.
                            totalBits += cheermoteValue;

                            if (debug)
                            {
                                Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Got cheermote (uncached): \"" + actualWordWeFound + "\".");
                            }

                            totalCheermotesFound += 1;

                            // Stored only the first time a word resolves; later occurrences are
                            // served from the cache at the top of the loop.
                            if (!globalCheermoteURLCache.ContainsKey(actualWordWeFound))
                            {
                                if (debug)
                                {
                                    Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Put cheermote in cache: \"" + actualWordWeFound + "\".");
                                }

                                globalCheermoteURLCache.Add(actualWordWeFound, new Tuple<string, long>(correctCheermoteURLObtained, cheermoteValue));
                            }
                        }
                    }
                }
            }
        }

        // Every entry gets the same message-wide total, e.g. both entries from "Cheer100 Cheer50"
        // get 150.
        foreach (TwitchCheermoteInMessage tcim in retVal)
        {
            tcim.TotalBitsFoundInMessage = totalBits;
        }

        if (debug)
        {
            Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Message cheermote parsing done. Found: {totalCheermotesFound}. Cache size: {globalCheermoteURLCache.Count}. Returned list:");

            foreach (TwitchCheermoteInMessage tcim in retVal)
            {
                Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG}       \"{tcim.CheermoteInMessage}\" => \"{tcim.CheermoteURL}\".");
            }
        }

        // When nothing matched, the shared empty list is returned instead of the new one.
        return totalCheermotesFound == 0 ? NO_CHEERMOTES_LIST : retVal;
    }

    /// <summary>
    /// Picks the dark animated scale-"4" URL of a tier for a bit value. Every tier with MinBits at
    /// most the value overwrites url, so the last such tier in array order wins. E.g. with tiers 1,
    /// 100 and 1000 and a value of 250, tier 1 sets url, tier 100 replaces it and tier 1000 is
    /// skipped, giving tier 100's image. Returns null when the value is zero or less, or below
    /// every tier.
    /// </summary>
    private string getCheermoteURLForValue(long cheermoteValue, Cheermote cheermoteObject)
    {
        if (cheermoteValue <= 0 || cheermoteObject == null || cheermoteObject.Tiers.Length == 0)
        {
            return null;
        }

        string url = null;

        long minimumBits = -1;

        foreach (Tier singleTier in cheermoteObject.Tiers)
        {
            // This tier's value is usually lower than the next one, and intended cheermoteValue is between this tier and the next

            int tierMinBits = singleTier.MinBits;

            if (tierMinBits <= cheermoteValue && tierMinBits > minimumBits)
            {
                // Indexing cannot throw for cheermotes from the prefix dictionary, because
                // isValidAndShouldBeAdded required key "4" in each tier's dark animated images.
                url = singleTier.Images.Dark.Animated["4"];
            }
        }

        return url;
    }

    ///// Editor only /////

    [EditorCools.Button]
    private void printAllCheermoteExampleString()
    {
        // Inspector button that logs one chat line using every loaded cheermote once; it only runs
        // in play mode in the editor and otherwise logs an error.
        if (Application.isEditor && Application.isPlaying)
        {
            int startingBitCost = allCheermotesBitExample <= 1 ? 1 : allCheermotesBitExample;

            // Total is the placeholder count times the per-cheer bits, e.g. three prefixes at 100
            // give 300; it is 0 when no download has filled the string.
            int totalBitCost = allCheermotesString == null ? 0 : Regex.Matches(allCheermotesString, CHEERMOTE_REPLACE_TEST).Count * startingBitCost;

            string result = allCheermotesString == null ? "NULL" : allCheermotesString.Replace(CHEERMOTE_REPLACE_TEST, startingBitCost.ToString());

            Debug.Log($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Printing example cheermote message for total bit cost \"{totalBitCost} bits\" with all available cheermotes...");
            Debug.Log($"{result ?? ""}");
        }
        else
        {
            Debug.LogError($"{TwitchInteraction.LOG_TAG} {LOG_TAG} Cannot print cheermote example message when app is not running or running in a build. Editor-only.");
        }
    }
    ///// Editor only (end) /////

    public class GetCheermotesResponse
    {
        // {"data":[
        // {"prefix":"cheertestonly","tiers":[{"min_bits":1,"id":"1","color":"#979797","images":{"dark":{"animated":{"1":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.11.gif","1.5":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.22.gif","2":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.53.gif","3":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.64.gif","4":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.75.gif"},"static":{"1":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.11.png","1.5":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.22.png","2":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.53.png","3":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.64.png","4":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.75.png"}},"light":{"animated":{"1":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.11.gif","1.5":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.22.gif","2":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.53.gif","3":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.64.gif","4":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.75.gif"},"static":{"1":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.11.png","1.5":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.22.png","2":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.53.png","3":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.64.png","4":"https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.75.png"}}},"can_cheer":true,"show_in_bits_card":true}],"type":"channel_custom","order":1,"last_updated":"2019-10-13T00:58:36Z","is_charitable":false}],"template":"https://d3aqoihi2n8ty8.cloudfront.net/actions/{prefix_lower}/{theme}/{animation}/{id}/{scale}","tiers":["min_bits","id","color","images","can_cheer","show_in_bits_card"]}

        // Real example in readable format:
        // {
        //      "data": [{
        //                  "prefix": "cheertestonly",
        //                  "tiers": [{
        //                            "min_bits": 1,
        //                            "id": "1",
        //                            "color": "#979797",
        //                            "images": {
        //                                        "dark": {
        //                                                "animated": {
        //                                                            "1": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.11.gif",
        //                                                            "1.5": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.22.gif",
        //                                                            "2": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.53.gif",
        //                                                            "3": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.64.gif",
        //                                                            "4": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/animated/1/1.75.gif"
        //                                                             },
        //                                                 "static": {
        //                                                            "1": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.11.png",
        //                                                            "1.5": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.22.png",
        //                                                            "2": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.53.png",
        //                                                            "3": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.64.png",
        //                                                            "4": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/dark/static/1/1.75.png"
        //                                                            }
        //                                                 },
        //                                        "light": {
        //                                                "animated": {
        //                                                            "1": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.11.gif",
        //                                                            "1.5": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.22.gif",
        //                                                            "2": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.53.gif",
        //                                                            "3": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.64.gif",
        //                                                            "4": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/animated/1/1.75.gif"
        //                                                            },
        //                                                 "static": {
        //                                                            "1": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.11.png",
        //                                                            "1.5": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.22.png",
        //                                                            "2": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.53.png",
        //                                                            "3": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.64.png",
        //                                                            "4": "https://d3aqoihi2n8ty8.cloudfront.net/actions/cheertestonly/light/static/1/1.75.png"
        //                                                        }
        //                                                }
        //                                    },
        //                            "can_cheer": true,
        //                            "show_in_bits_card": true
        //                            }
        //                ],
        //                "type": "channel_custom",
        //                "order": 1,
        //                "last_updated": "2019-10-13T00:58:36Z",
        //                "is_charitable": false
        //                }
        // ],
        // "template": "https://d3aqoihi2n8ty8.cloudfront.net/actions/{prefix_lower}/{theme}/{animation}/{id}/{scale}",
        // "tiers": ["min_bits", "id", "color", "images", "can_cheer", "show_in_bits_card"]
        //}

        [JsonProperty(PropertyName = "data")]
        public Cheermote[] Listings { get; protected set; }
    }

    public class GetBitsLeaderboardResponse
    {
        [JsonProperty(PropertyName = "data")]
        public Listing[] Listings { get; protected set; }

        [JsonProperty(PropertyName = "date_range")]
        public DateRange DateRange { get; protected set; }

        [JsonProperty(PropertyName = "total")]
        public int Total { get; protected set; }
    }

    public class DateRange
    {
        [JsonProperty(PropertyName = "started_at")]
        public DateTime StartedAt { get; protected set; }

        [JsonProperty(PropertyName = "ended_at")]
        public DateTime EndedAt { get; protected set; }
    }

    /// <summary>
    /// One listing from the response's data array; kept listings are looked up by Prefix, and Type
    /// must be one of SUPPORTED_CHEERMOTE_TYPES.
    /// </summary>
    public class Cheermote
    {
        [JsonProperty(PropertyName = "prefix")]
        public string Prefix { get; protected set; }

        [JsonProperty(PropertyName = "tiers")]
        public Tier[] Tiers { get; protected set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; protected set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; protected set; }

        [JsonProperty(PropertyName = "last_updated")]
        public DateTime LastUpdated { get; protected set; }

        [JsonProperty(PropertyName = "is_charitable")]
        public bool IsCharitable { get; protected set; }
    }

    /// <summary>
    /// Image URLs for one theme, keyed by scale strings such as "1", "1.5" or "4".
    /// </summary>
    public class ImageList
    {
        [JsonProperty(PropertyName = "animated")]
        public Dictionary<string, string> Animated { get; protected set; }

        [JsonProperty(PropertyName = "static")]
        public Dictionary<string, string> Static { get; protected set; }
    }

    public class Images
    {
        [JsonProperty(PropertyName = "dark")]
        public ImageList Dark { get; protected set; }

        [JsonProperty(PropertyName = "light")]
        public ImageList Light { get; protected set; }
    }

    public class Listing
    {
        [JsonProperty(PropertyName = "user_id")]
        public string UserId { get; protected set; }

        [JsonProperty(PropertyName = "user_login")]
        public string UserLogin { get; protected set; }

        [JsonProperty(PropertyName = "user_name")]
        public string UserName { get; protected set; }

        [JsonProperty(PropertyName = "rank")]
        public int Rank { get; protected set; }

        [JsonProperty(PropertyName = "score")]
        public int Score { get; protected set; }
    }

    /// <summary>
    /// One bit threshold of a cheermote; getCheermoteURLForValue chooses among tiers by MinBits,
    /// and only tiers with CanCheer set pass validation.
    /// </summary>
    public class Tier
    {
        [JsonProperty(PropertyName = "min_bits")]
        public int MinBits { get; protected set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; protected set; }

        [JsonProperty(PropertyName = "color")]
        public string Color { get; protected set; }

        [JsonProperty(PropertyName = "images")]
        public Images Images { get; protected set; }

        [JsonProperty(PropertyName = "can_cheer")]
        public bool CanCheer { get; protected set; }

        [JsonProperty(PropertyName = "show_in_bits_card")]
        public bool ShowInBitsCard { get; protected set; }
    }

    /// <summary>
    /// Result for one matched word: the word as written, its image URL and the bit total of the
    /// whole message.
    /// </summary>
    public class TwitchCheermoteInMessage
    {
        public long TotalBitsFoundInMessage;
        public string CheermoteInMessage;
        public string CheermoteURL;
    }
}
