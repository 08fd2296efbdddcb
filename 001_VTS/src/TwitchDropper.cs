using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The Twitch emote dropper: emotes from chat fall over the scene as drops. Who may drop, how many and how often
/// come from the dropper's config keys.
/// </summary>
public class TwitchDropper : SingletonMonoBehaviour<TwitchDropper>
{
    public const string LOG_TAG = "[TwitchDropper]";

    public RectTransform DropParent;
    public GameObject ConfigWindow;

    private void Awake()
    {
        SingletonMonoBehaviour<TwitchDropper>.InitializeSingleton(this);
    }

    public static bool IsOn()
    {
        return ConfigManager.GetBool(ConfigManager.C_TW_F_DROPPER_ONOFF);
    }

    /// <summary>
    /// Same rule as the chat overlay: "require you/mod/VIP" lets only those drop; otherwise "require subscribe"
    /// adds subscribers to them.
    /// </summary>
    public static bool UserCanUse(bool isMe, bool isMod, bool isVIP, bool isSubscriber)
    {
        bool isMeOrModOrVIP = isMe || isMod || isVIP;
        if (ConfigManager.GetBool(ConfigManager.C_TW_F_DROPPER_REQUIRE_YOU_MOD_VIP))
        {
            return isMeOrModOrVIP;
        }
        return !ConfigManager.GetBool(ConfigManager.C_TW_F_DROPPER_REQUIRE_SUBSCRIBE) || isSubscriber || isMeOrModOrVIP;
    }

    public static int GetAllowedPerMessage()
    {
        return ConfigManager.GetInt(ConfigManager.C_TW_F_DROPPER_PER_MESSAGE_LIMIT, 3);
    }

    public static int GetTotalAllowed()
    {
        return ConfigManager.GetInt(ConfigManager.C_TW_F_DROPPER_TOTAL_LIMIT, 50);
    }

    public static bool RollIfDrop()
    {
        return Random.Range(0f, 100f) < ConfigManager.GetFloat(ConfigManager.C_TW_F_DROPPER_DROP_CHANCE_PERCENT, 100f);
    }

    /// <summary>
    /// The emote name filter lists names (separated by commas or spaces) that never drop.
    /// </summary>
    public static bool IsAllowedByFilter(string emoteName)
    {
        string filter = ConfigManager.GetString(ConfigManager.C_TW_F_DROPPER_EMOTE_NAME_FILTER);
        return filter == null || !filter.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Contains(emoteName);
    }

    public static void RemoveAllDrops()
    {
        TwitchDrop.RemoveAll();
    }

    public void Show(bool on, bool showConfig, bool notify)
    {
        if (!on)
        {
            RemoveAllDrops();
        }
        if (notify)
        {
            Debug.Log(LOG_TAG + " Emote dropper is now " + StringHelper.OnOff(on, uppercase: false) + ".");
        }
        if (showConfig)
        {
            ShowConfig();
        }
    }

    public void ShowConfig()
    {
        ConfigWindowController.Instance()?.Hide();
        if (ConfigWindow != null)
        {
            ConfigWindow.SetActive(true);
        }
    }

    public void DropImage(string url)
    {
        StartCoroutine(downloadAndDrop(url));
    }

    public void DropImage(ExtraEmote emote)
    {
        StartCoroutine(downloadAndDrop(emote.URL));
    }

    private IEnumerator downloadAndDrop(string url)
    {
        CachedImageNormalOrAnimated image = null;
        if (CachedImageNormalOrAnimated.HasValidInCache(url))
        {
            image = CachedImageNormalOrAnimated.CreateOrGetCached(url, null);
        }
        else
        {
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(LOG_TAG + " Emote download error: " + www.error);
                yield break;
            }
            image = CachedImageNormalOrAnimated.CreateOrGetCached(url, (DownloadHandlerTexture)www.downloadHandler);
        }
        if (image != null && image.valid && IsOn())
        {
            TwitchDrop.Spawn(image, DropParent);
        }
    }
}
