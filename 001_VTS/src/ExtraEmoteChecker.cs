/*
 * Downloads extra Twitch chat emote lists from FFZ, 7TV and BTTV for one Twitch user ID, then
 * finds those emotes in chat messages. InitializeForTwitchID resets the counters and the shared
 * table, then starts a coroutine. The coroutine fetches up to six lists in a fixed order, one
 * request at a time, and hands each response to ExtraEmoteJSONDeserializer through
 * extractEmotesFor. Parsed emotes go into a static name-keyed dictionary, so the static GetEmotes
 * can look up chat words without an instance. A failed request skips only its own list, and the
 * others still load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public class ExtraEmoteChecker : SingletonMonoBehaviour<ExtraEmoteChecker> {
    /// <summary>
    /// Shared by all instances and keyed by exact, case-sensitive emote name. When a later list
    /// holds an emote with the same name as an earlier one, the later emote replaces the earlier
    /// entry.
    /// </summary>
    private static Dictionary<string, ExtraEmote> emotes = new Dictionary<string, ExtraEmote>();

    /// <summary>
    /// Sum of the per-list counts below. Each count is the size of the list the deserializer
    /// returned, so entries later rejected or overwritten in the table still count, and the total
    /// can exceed the number of table entries.
    /// </summary>
    [SerializeField] private int extraEmotesTotal;

    [SerializeField] private int emotesBTTVUser;
    [SerializeField] private int emotesBTTVGlobal;
    [SerializeField] private int emotes7TVUser;
    [SerializeField] private int emotes7TVGlobal;
    [SerializeField] private int emotesFFZUser;
    [SerializeField] private int emotesFFZGlobal;

    /// <summary>
    /// When set, every request uses a fixed ID instead of the given one. Awake clears it, so a
    /// value set in the inspector before play has no effect; only setting it afterwards does.
    /// </summary>
    [SerializeField] private bool testInvalidID;

    public const String LOG_TAG = "[TwitchInteraction] [ExtraEmoteChecker]";


    /// <summary>
    /// Returned whenever nothing matches. It is one shared instance, so a caller that adds to it
    /// would change every later empty result.
    /// </summary>
    private static readonly List<ExtraEmote> EMPTY_EMOTE_LIST = new List<ExtraEmote>();


    private void Awake()
    {
        testInvalidID = false;
        InitializeSingleton(this);
    }


    /// <summary>
    /// Starts a fresh load. The old table is cleared at once, so GetEmotes finds nothing until the
    /// new lists arrive. Each bool turns off both the global and the user list of its source.
    /// </summary>
    public void InitializeForTwitchID(String twitchID, bool addBTTV, bool add7TV, bool addFFZ)
    {
        if (twitchID == null)
        {
            // A null ID becomes "0" so the user URLs can still be built; the global lists do not
            // use the ID.
            twitchID = "0";
        }

        if (testInvalidID)
        {
            twitchID = "999999999";
        }

        Debug.Log(LOG_TAG + " Requesting list of added Twitch emotes for user ID " + twitchID + " from BTTV, 7TV and FFZ.");

        clearEmotes();

        this.extraEmotesTotal = 0;
        this.emotesBTTVUser = 0;
        this.emotesBTTVGlobal = 0;
        this.emotes7TVUser = 0;
        this.emotes7TVGlobal = 0;
        this.emotesFFZUser = 0;
        this.emotesFFZGlobal = 0;
        // This only starts the coroutine and returns; no request has been sent yet when
        // InitializeForTwitchID returns.
        getUserEmoteList(twitchID, addBTTV, add7TV, addFFZ);
    }


    private void getUserEmoteList(String twitchID, bool addBTTV, bool add7TV, bool addFFZ)
    {
        StartCoroutine(startUserEmoteListWebRequest(twitchID, addBTTV, add7TV, addFFZ));
    }


    /// <summary>
    /// Requests run strictly one after another: each yield on SendWebRequest resumes only when that
    /// request has finished. Each list is added to the table right after it arrives, so GetEmotes
    /// can already match emotes from early lists while later ones are still loading. The
    /// end-of-frame waits push each step to a later frame.
    /// </summary>
    private IEnumerator startUserEmoteListWebRequest(String twitchID, bool addBTTV, bool add7TV, bool addFFZ)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Local tally; extraEmotesTotal is set from it only at the end, so that field stays 0
        // while downloads run.
        int totalExtraEmotes = 0;

        // #### FFZ ####
        if (addFFZ)
        {
            // FFZ Global
            yield return new WaitForEndOfFrame();
            String url = "https://api.betterttv.net/3/cached/frankerfacez/emotes/global";
            Debug.Log(LOG_TAG + " Requesting list of FFZ emotes (global): " + url);

            UnityWebRequest webRequest = UnityWebRequest.Get(url);

            yield return webRequest.SendWebRequest();

            // Any result other than Success, whether a connection, protocol or data-processing
            // error, skips just this list and leaves its counter at 0.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(LOG_TAG + " Error while requesting global emotes from FFZ. Skipping.");
            }
            else
            {
                String responseTextJson = webRequest.downloadHandler.text;
                // false marks this as a global list; the deserializer then flags its emotes as
                // allowed for local-only use.
                int numEmotes = extractEmotesFor(responseTextJson, EmoteSource.SRC_FFZ, false);
                emotesFFZGlobal = numEmotes;
                totalExtraEmotes += numEmotes;
                Debug.Log(LOG_TAG + " Got " + numEmotes + " global emote" + StringHelper.Plural(numEmotes) + " from FFZ.");
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " FFZ turned off. Skipping downloading global emotes from FFZ.");
        }
        
        if (addFFZ)
        {
            // FFZ Personal
            yield return new WaitForEndOfFrame();
            // Same handling as the global list, but built from the Twitch ID and parsed with
            // userEmotes true.
            String url = "https://api.betterttv.net/3/cached/frankerfacez/users/twitch/" + twitchID;
            Debug.Log(LOG_TAG + " Requesting list of FFZ emotes (user): " + url);

            UnityWebRequest webRequest = UnityWebRequest.Get(url);

            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(LOG_TAG + " Error while requesting user emotes from FFZ. Do you have an account there? Skipping.");
            }
            else
            {
                String responseTextJson = webRequest.downloadHandler.text;
                int numEmotes = extractEmotesFor(responseTextJson, EmoteSource.SRC_FFZ, true);
                emotesFFZUser = numEmotes;
                totalExtraEmotes += numEmotes;
                Debug.Log(LOG_TAG + " Got " + numEmotes + " user emote" + StringHelper.Plural(numEmotes) + " from FFZ.");
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " FFZ turned off. Skipping downloading user emotes from FFZ.");
        }


        // #### 7TV ####
        if (add7TV)
        {
            // 7TV Global
            yield return new WaitForEndOfFrame();
            String url = "https://7tv.io/v3/emote-sets/global";
            Debug.Log(LOG_TAG + " Requesting list of 7TV emotes (global): " + url);

            UnityWebRequest webRequest = UnityWebRequest.Get(url);

            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(LOG_TAG + " Error while requesting global emotes from 7TV. Skipping.");
            }
            else
            {
                String responseTextJson = webRequest.downloadHandler.text;
                int numEmotes = extractEmotesFor(responseTextJson, EmoteSource.SRC_7TV, false);
                emotes7TVGlobal = numEmotes;
                totalExtraEmotes += numEmotes;
                Debug.Log(LOG_TAG + " Got " + numEmotes + " global emote" + StringHelper.Plural(numEmotes) + " from 7TV.");
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " 7TV turned off. Skipping downloading global emotes from 7TV.");
        }

        if (add7TV)
        {
            // 7TV Personal
            yield return new WaitForEndOfFrame();
            String platform = "twitch";
            String url = "https://7tv.io/v3/users/" + platform + "/" + twitchID;
            Debug.Log(LOG_TAG + " Requesting list of 7TV emotes (user): " + url);

            UnityWebRequest webRequest = UnityWebRequest.Get(url);

            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(LOG_TAG + " Error while requesting user emotes from 7TV. Do you have an account there? Skipping.");
            }
            else
            {
                String responseTextJson = webRequest.downloadHandler.text;
                int numEmotes = extractEmotesFor(responseTextJson, EmoteSource.SRC_7TV, true);
                emotes7TVUser = numEmotes;
                totalExtraEmotes += numEmotes;
                Debug.Log(LOG_TAG + " Got " + numEmotes + " user emote" + StringHelper.Plural(numEmotes) + " from 7TV.");
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " 7TV turned off. Skipping downloading user emotes from 7TV.");
        }


        // #### BTTV ####
        if (addBTTV)
        {
            // BTTV Global
            yield return new WaitForEndOfFrame();
            // BTTV lists load after FFZ and 7TV, so a BTTV emote replaces an FFZ or 7TV emote of
            // the same name. The BTTV user list is last of all and wins every clash.
            String url = "https://api.betterttv.net/3/cached/emotes/global";

            UnityWebRequest webRequest = UnityWebRequest.Get(url);
            Debug.Log(LOG_TAG + " Requesting list of BTTV emotes (global): " + url);

            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(LOG_TAG + " Error while requesting global emotes from BTTV. Skipping.");
            }
            else
            {
                String responseTextJson = webRequest.downloadHandler.text;
                int numEmotes = extractEmotesFor(responseTextJson, EmoteSource.SRC_BTTV, false);
                emotesBTTVGlobal = numEmotes;
                totalExtraEmotes += numEmotes;
                Debug.Log(LOG_TAG + " Got " + numEmotes + " global emote" + StringHelper.Plural(numEmotes) + " from BTTV.");
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " BTTV turned off. Skipping downloading global emotes from BTTV.");
        }

        if (addBTTV)
        {
            // BTTV Personal
            yield return new WaitForEndOfFrame();
            String url = "https://api.betterttv.net/3/cached/users/twitch/" + twitchID;

            UnityWebRequest webRequest = UnityWebRequest.Get(url);
            Debug.Log(LOG_TAG + " Requesting list of BTTV emotes (user): " + url);

            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(LOG_TAG + " Error while requesting user emotes from BTTV. Do you have an account there? Skipping.");
            }
            else
            {
                String responseTextJson = webRequest.downloadHandler.text;
                int numEmotes = extractEmotesFor(responseTextJson, EmoteSource.SRC_BTTV, true);
                emotesBTTVUser = numEmotes;
                totalExtraEmotes += numEmotes;
                Debug.Log(LOG_TAG + " Got " + numEmotes + " user emote" + StringHelper.Plural(numEmotes) + " from BTTV.");
            }
        }
        else
        {
            Debug.Log(LOG_TAG + " BTTV turned off. Skipping downloading user emotes from BTTV.");
        }

        this.extraEmotesTotal = totalExtraEmotes;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Debug.Log(LOG_TAG + " Done downloading extra emote lists. Total extra emotes: " + totalExtraEmotes);
    }


    private static void clearEmotes()
    {
        emotes.Clear();
    }


    /// <summary>
    /// Ignores null emotes and those with a null or empty name or ID. Otherwise the emote is stored
    /// under its name, replacing any existing entry, so the table keeps one emote per name: the
    /// last one added.
    /// </summary>
    private static void addOrReplaceEmote(ExtraEmote extraEmote)
    {
        if (extraEmote != null && extraEmote.Name != null && extraEmote.ID != null && extraEmote.Name.Length > 0 && extraEmote.ID.Length > 0)
        {
            if (emotes.ContainsKey(extraEmote.Name))
            {
                emotes[extraEmote.Name] = extraEmote;
            }
            else
            {
                emotes.Add(extraEmote.Name, extraEmote);
            }
        }
    }


    /// <summary>
    /// Splits the message on plain spaces only, dropping empty pieces, and looks up each trimmed
    /// word by exact case. A word used twice yields its emote twice, in message order. For example,
    /// with Abc known and allowed, "Abc hi  Abc" gives two entries. Emotes that fail
    /// AllowedByUserSettings for the requesting feature are left out.
    /// </summary>
    public static List<ExtraEmote> GetEmotes(String chatMessage, FeatureThatUsesTwitchEmotes requestingFeature)
    {
        if (chatMessage == null || chatMessage.Length == 0)
        {
            return EMPTY_EMOTE_LIST;
        }

        String[] messageWords = chatMessage.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        if (messageWords == null || messageWords.Length == 0)
        {
            return EMPTY_EMOTE_LIST;
        }

        List<ExtraEmote> usedEmotes = new List<ExtraEmote>();
        foreach (String messageWord in messageWords)
        {
            ExtraEmote foundEmote;
            // Trim strips tabs or line breaks left at the ends of a word, since Split cut only on
            // spaces.
            bool exists = emotes.TryGetValue(messageWord.Trim(), out foundEmote);
            
            bool emoteValid = exists && foundEmote != null && foundEmote.AllowedByUserSettings(requestingFeature);

            if (emoteValid)
            {
                usedEmotes.Add(foundEmote);
            }
        }

        if (usedEmotes.Count == 0)
        {
            return EMPTY_EMOTE_LIST;
        }

        return usedEmotes;
    }


    /// <summary>
    /// Inside this method, emotes is the parsed list returned by the deserializer, not the static
    /// table; addOrReplaceEmote is what writes to the table. Text shorter than 16 characters
    /// returns 0 without parsing.
    /// </summary>
    private int extractEmotesFor(String jsonText, EmoteSource source, bool userEmotes)
    {
        if (jsonText == null || jsonText.Length < 16)
        {
            return 0;
        }

        List<ExtraEmote> emotes = ExtraEmoteJSONDeserializer.GetEmotes(jsonText, source, userEmotes);
        // The count is taken before addOrReplaceEmote filters or merges anything, which is why the
        // per-list counters can be larger than what the table gains.
        int numEmotes = emotes.Count;

        if (numEmotes > 0)
        {
            foreach (ExtraEmote emote in emotes)
            {
                addOrReplaceEmote(emote);
            }
        }

        return numEmotes;
    }
}
