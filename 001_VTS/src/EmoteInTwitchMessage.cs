/*
 * Holds one emote found in a Twitch chat message (its number, name, image URL, character index and
 * name length) and loads the emote's image as a coroutine. DownloadEmote first checks a static
 * list of locally registered fake emotes whose identifier equals the URL, then the image cache,
 * and only then sends a web request. DownloadedAndReady and EmoteImage are the result: they are
 * reset at the start of each run and set only on success. The static helpers fill the fake emote
 * list, pick a random entry from it and find which of its identifiers appear as words in a
 * message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class EmoteInTwitchMessage
{
    // CACHED
    static List<CachedImageNormalOrAnimated> fakeEmotes = new List<CachedImageNormalOrAnimated>();

    public EmoteInTwitchMessage(int emoteNumberInMessage, string emoteName, string emoteURL, int emoteIndexInMessage, int emoteNameLength)
    {
        EmoteNumberInMessage = emoteNumberInMessage;
        EmoteName = emoteName;
        EmoteURL = emoteURL;
        EmoteIndexInMessage = emoteIndexInMessage;
        EmoteNameLength = emoteNameLength;

        DownloadedAndReady = false;
        EmoteImage = null;
    }


    // public: 

    public int EmoteNumberInMessage { get; private set; }

    public string EmoteName { get; private set; }

    public string EmoteURL { get; private set; }

    public int EmoteIndexInMessage { get; private set; }

    public int EmoteNameLength { get; private set; }

    public bool DownloadedAndReady { get; private set; }

    public CachedImageNormalOrAnimated EmoteImage { get; private set; }


    // other:

    public IEnumerator DownloadEmote()
    {
        // Cleared first so that an early exit or a failed download leaves the emote marked as not
        // ready.
        EmoteImage = null;
        DownloadedAndReady = false;

        // INVALID

        if (EmoteURL == null || StringHelper.IsNullOrEmptyOrWhitespace(EmoteURL))
            yield break;


        // FAKE EMOTES

        foreach (var fakeEmote in fakeEmotes)
        {
            // For fake emotes the URL field carries the identifier, so a match skips the network
            // entirely.
            if (fakeEmote.Identifier.Equals(EmoteURL))
            {
                EmoteImage = fakeEmote;
                DownloadedAndReady = true;
                yield break;
            }
        }


        // DOWNLOAD EMOTE

        // start downloading
        bool hasCached = CachedImageNormalOrAnimated.HasValidInCache(EmoteURL);
        // The request is created even when the image is cached, but it is only sent when it is
        // not.
        var www = UnityWebRequestTexture.GetTexture(EmoteURL);

        // get response
        if (!hasCached)
            yield return www.SendWebRequest();

        // if failed
        if (!hasCached && (www == null || www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError))
        {
            Debug.Log("[TwitchInteraction] Emote download error: " + www.error);
            yield break;
        }

        // With a cached image no handler is passed, so CreateOrGetCached must supply the image
        // from its cache.
        var handler = hasCached ? null : ((DownloadHandlerTexture)(www.downloadHandler));
        var cachedEmote = CachedImageNormalOrAnimated.CreateOrGetCached(EmoteURL, handler);

        // A null or invalid result leaves DownloadedAndReady false, the same as a failed download.
        if (cachedEmote != null && cachedEmote.valid)
        {
            EmoteImage = cachedEmote;
            DownloadedAndReady = true;
        }
    }


    // STATIC FUNCTIONS:

    // fake emote shit

    public static CachedImageNormalOrAnimated GetRandomFakeEmote()
    {
        if (fakeEmotes == null || fakeEmotes.Count == 0)
            return null;

        return ListHelper.RandomItem(fakeEmotes);
    }

    public static void AddFakeEmote(CachedImageNormalOrAnimated fakeEmoteToAdd)
    {
        if (fakeEmotes == null || fakeEmoteToAdd == null)
            return;

        fakeEmotes.Add(fakeEmoteToAdd);
    }

    /// <summary>
    /// Built once, on the first call that gets past the early return, from the fake emotes
    /// registered at that moment.
    /// </summary>
    public static List<string> fakeEmoteNames = null;
    public static List<string> GetContainedFakeEmotes(string message)
    {
        List<string> containedFakeEmotes = new List<string>();

        // Messages of two characters or fewer always give an empty list.
        if (fakeEmotes == null || fakeEmotes.Count <= 0 || message == null || message.Length <= 2)
            return containedFakeEmotes;

        // cache fake emote names:
        if (fakeEmoteNames == null)
        {
            fakeEmoteNames = new List<string>();

            foreach (CachedImageNormalOrAnimated fakeEmote in fakeEmotes)
            {
                fakeEmoteNames.Add(fakeEmote.Identifier);
            }
        }
        string[] splitBySpaces = null;

        // split message by spaces:
        splitBySpaces = message.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (splitBySpaces == null || splitBySpaces.Length == 0)
            return containedFakeEmotes; // invalid


        foreach (string textOrEmote in splitBySpaces)
        {
            // Matching is exact and case-sensitive on each whitespace-separated word, and repeated
            // words are each added, so "x foo foo" with "foo" registered gives two entries.
            bool thisMessageContainedFakeEmote = fakeEmoteNames.Contains(textOrEmote.Trim());

            if (thisMessageContainedFakeEmote)
                containedFakeEmotes.Add(textOrEmote.Trim());
        }

        return containedFakeEmotes;
    }
}
