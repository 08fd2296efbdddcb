/*
 * Downloads a Twitch channel's subscriber badge images and keeps them as sprites in a static cache
 * keyed "sub_" plus the badge version id. DownloadBadgesFor checks credentials and a request flag,
 * then starts GetBadgesNow, which calls the Helix chat badges endpoint, picks the "subscriber" set
 * and downloads each version not yet cached, one after another. GetSubBadgeWithID returns a sprite
 * only once its download produced a 72×72 texture. OnDestroy destroys the downloaded textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;


public class TwitchChannelBadges : SingletonMonoBehaviour<TwitchChannelBadges>
{
    /// <summary>
    /// This is the deserialized shape of the badges API response: a "data" array of badge sets.
    /// </summary>
    public class GetChannelChatBadgesResponse
    {
        [JsonProperty(PropertyName = "data")]
        public BadgeEmoteSet[] EmoteSet { get; protected set; }
    }

    /// <summary>
    /// A badge set has an id such as "subscriber" and its versions, one per badge tier or variant.
    /// </summary>
    public class BadgeEmoteSet
    {
        [JsonProperty(PropertyName = "set_id")]
        public string SetId { get; protected set; }

        [JsonProperty(PropertyName = "versions")]
        public BadgeVersion[] Versions { get; protected set; }
    }

    /// <summary>
    /// A single badge version with its id and image URLs at three scales. Only the 4x URL is used
    /// here.
    /// </summary>
    public class BadgeVersion
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; protected set; }

        [JsonProperty(PropertyName = "image_url_1x")]
        public string ImageUrl1x { get; protected set; }

        [JsonProperty(PropertyName = "image_url_2x")]
        public string ImageUrl2x { get; protected set; }

        [JsonProperty(PropertyName = "image_url_4x")]
        public string ImageUrl4x { get; protected set; }
    };

    /// <summary>
    /// This is a cache entry. downloaded, downloadedTexture and preparedSprite are all set only
    /// after a successful 72×72 download.
    /// </summary>
    [Serializable]
    private class CachedTwitchBadge
    {
        public string rawID;
        public string vtsID;
        public string maxURL;

        public bool downloaded;
        public Texture2D downloadedTexture;
        public Sprite preparedSprite;
    }

    private const string SUB_BADGE_PREFIX = "sub";

    /// <summary>
    /// The cache is static, so it is shared across instances and survives this object, and badges
    /// from every requested channel accumulate in it.
    /// </summary>
    [SerializeField]
    private static SerializableDictionary<string, CachedTwitchBadge> subBadgeCache = new SerializableDictionary<string, CachedTwitchBadge>();

    /// <summary>
    /// While this is true, further DownloadBadgesFor calls are ignored.
    /// </summary>
    private bool badgeRequestActive = false;

    private void Awake()
    {
        InitializeSingleton(this);
    }

    /// <summary>
    /// Starts a request only for a non-blank user id, a non-blank client id and OAuth token, and no
    /// active request.
    /// </summary>
    public void DownloadBadgesFor(string userID)
    {
        if (userID != null && !StringHelper.IsNullOrEmptyOrWhitespace(userID) &&
            TwitchOAuthCredentials.OAuthToken != null && !StringHelper.IsNullOrEmptyOrWhitespace(TwitchOAuthCredentials.appClientID) && !StringHelper.IsNullOrEmptyOrWhitespace(TwitchOAuthCredentials.OAuthToken) &&
            !badgeRequestActive)
        {
            badgeRequestActive = true;
            StartCoroutine(GetBadgesNow(userID));
            // The flag is cleared by a timer 18.24 seconds later, not when the coroutine ends, so
            // a second request within that window is dropped even if the first has already
            // finished.
            Invoke(nameof(requestOver), 18.24f);
        }
    }
    private void requestOver()
    {
        badgeRequestActive = false;
    }

    private IEnumerator GetBadgesNow(string twitchUserID)
    {
        const string LOG_TAG = "[TwitchInteraction]";
        Debug.Log(LOG_TAG + " Getting channel badges for Twitch user ID " + twitchUserID + ".");


        // Initiate webrequest for the channel's chat badges
        string url = "https://api.twitch.tv/helix/chat/badges?broadcaster_id=" + twitchUserID;
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            // If the auth headers cannot be applied, the coroutine stops before any request is
            // sent.
            if (!TwitchOAuthCredentials.SetTwitchAuthForRequest(webRequest))
            {
                Debug.Log(LOG_TAG + " Failed to get badges for user: authorization not set up.");
                yield break;
            }

            // Wait for response
            yield return webRequest.SendWebRequest();
            // A failed request or a missing body ends the coroutine without touching the cache.
            if (webRequest.result != UnityWebRequest.Result.Success || webRequest.downloadHandler == null || webRequest.downloadHandler.text == null)
            {
                Debug.Log(LOG_TAG + " Failed to get badges for user: API web request failed.");
                yield break;
            }


            // Deserialize the received json
            string badgeJson = webRequest.downloadHandler.text;
            int responseLength = badgeJson.Length;
            // Short bodies are treated as having no badges. For example, an empty {"data":[]} has
            // 11 characters, which is at most 22, so it stops here before deserializing.
            if (badgeJson.Length <= 22 || !badgeJson.Contains("set_id"))
            {
                Debug.Log(LOG_TAG + " User has no badges: badge request response length was " + responseLength + " character" + StringHelper.Plural(responseLength) + ".");
                yield break;
            }
            GetChannelChatBadgesResponse response = null;
            try
            {
                response = JsonConvert.DeserializeObject<GetChannelChatBadgesResponse>(badgeJson);
            }
            catch
            {
                response = null;
            }
            // The current Twitch API docs say there might be more to life than a simple array of arrays, but
            // for now the broadcaster badge free-cheese-burgers are 100% what we are after:
            if (response == null || response.EmoteSet == null || response.EmoteSet.Length <= 0)
            {
                Debug.Log(LOG_TAG + " User has no badges: no badges in deserialized json.");
                yield break;
            }


            // Go over the badges and look for sub badges
            foreach (BadgeEmoteSet set in response.EmoteSet)
            {
                // Only the set whose id is "subscriber", compared ignoring case, is used. Other
                // badge sets are skipped.
                if (set != null && set.SetId != null && set.Versions != null && set.Versions.Length > 0 && set.SetId.Equals("subscriber", StringComparison.InvariantCultureIgnoreCase)) 
                {
                    foreach (BadgeVersion vers in set.Versions)
                    {
                        // Versions without an id or a 4x image URL are skipped.
                        if(vers.Id != null && vers.ImageUrl4x != null) 
                        {
                            // Prepare
                            string cachedVtsId = SUB_BADGE_PREFIX + "_" + vers.Id;
                            string maxURL = vers.ImageUrl4x;
                            // The entry is added to the cache before its download starts. Because
                            // of that, any key already present, whether pending, failed or done,
                            // is never downloaded again. Each download is yielded, so they run one
                            // after another.
                            CachedTwitchBadge newBadge = new CachedTwitchBadge();
                            newBadge.rawID = vers.Id;
                            newBadge.vtsID = cachedVtsId;
                            newBadge.maxURL = maxURL;
                            newBadge.downloaded = false;
                            newBadge.downloadedTexture = null;
                            newBadge.preparedSprite = null;
                           

                            // Should we download it?
                            if(!subBadgeCache.ContainsKey(cachedVtsId))
                            {
                                // Add it as pending until downloaded
                                subBadgeCache.Add(cachedVtsId, newBadge);

                                // Start the download
                                yield return downloadBadge(newBadge);
                            }
                        }
                    }
                }
            }
        }

        // Report
        int numPrepared = 0;
        // The count covers every prepared entry in the shared cache, including badges from earlier
        // channels, not just this user's badges.
        foreach (KeyValuePair<string, CachedTwitchBadge> pair in subBadgeCache)
        {
            if(pair.Value != null && pair.Value.downloaded && pair.Value.downloadedTexture != null && pair.Value.preparedSprite != null)
            {
                numPrepared++;
            }
        }
        Debug.Log(LOG_TAG + " " + "Downloaded and prepared " + numPrepared + " sub " + "badge" + StringHelper.Plural(numPrepared) + " for Twitch user ID " + twitchUserID + ".");
    }

    /// <summary>
    /// Does nothing for a null entry, an entry without a URL, or one that is already downloaded.
    /// </summary>
    private IEnumerator downloadBadge(CachedTwitchBadge newBadge)
    {
        if (newBadge == null || newBadge.maxURL == null || newBadge.downloaded) { yield break; }

        UnityWebRequest www = UnityWebRequestTexture.GetTexture(newBadge.maxURL);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success) 
        {
            Debug.LogError("[TwitchInteraction] Failed to get badge: " + newBadge.maxURL);
            yield break; 
        }

        Texture2D newTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
        newTexture.filterMode = FilterMode.Bilinear;
        newTexture.wrapMode = TextureWrapMode.Clamp;
        // Only 72×72 images are accepted. Any other size leaves downloaded false and both the
        // texture and the sprite null, and the entry stays in the cache.
        const int EXPECTED_SIZE = 72;

        // Save it and prepare it
        bool done = newTexture.width == EXPECTED_SIZE && newTexture.height == EXPECTED_SIZE;
        newBadge.downloaded = done;
        newBadge.downloadedTexture = done ? newTexture : null;

        // Turn it into an ui element
        if(newBadge.downloaded)
        {
            // Pixels per unit is 72 × 0.42 = 30.24, so the 72-pixel badge is about 2.38 units
            // wide, with its pivot at the center.
            float defaultPPUResize = EXPECTED_SIZE * 0.42f;
            newBadge.preparedSprite = Sprite.Create(newTexture, new Rect(0, 0, newTexture.width, newTexture.height), new Vector2(0.5f, 0.5f), defaultPPUResize);
        }
        else
        {
            newBadge.preparedSprite = null;
        }
    }

    /// <summary>
    /// For example, id "12" looks up "sub_12". The lookup returns null for a blank id, an unknown
    /// id, or a badge whose download failed or is still pending.
    /// </summary>
    public static Sprite GetSubBadgeWithID(string id)
    {
        if(id == null || StringHelper.IsNullOrEmptyOrWhitespace(id)) { return null; }
        string cacheKey = SUB_BADGE_PREFIX + "_" + id;

        CachedTwitchBadge cachedVersion;
        if (subBadgeCache.TryGetValue(cacheKey, out cachedVersion) && cachedVersion != null && cachedVersion.downloaded &&
            cachedVersion.downloadedTexture != null && cachedVersion.preparedSprite != null)
        {
            // Return the sprite
            return cachedVersion.preparedSprite;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Destroys the textures held by every cache entry. The cache itself is static and is not
    /// cleared here.
    /// </summary>
    private void OnDestroy()
    {
        foreach(KeyValuePair<string, CachedTwitchBadge> pair in subBadgeCache)
        {
            if(pair.Value != null && pair.Value.downloadedTexture != null)
            {
                Destroy(pair.Value.downloadedTexture);
            }
        }
    }
}
