using UnityEngine;
using UnityEngine.Networking;

public static class TwitchOAuthCredentials
{
    // For storing token. Current token setup only has one config.
    public static string CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY = "oauth_token_vts_twitch_a"; // **_a suffix just to avoid any potential conflicts with files stored from previous versions in the future

    // Authorization Protocol Config
    public const string authorizationURL = "https://id.twitch.tv/oauth2/authorize";
    public const int redirectPort = 9696; // This should match the Twitch console configuration
    public const string redirectURL = "http://localhost:9696/"; // This should match the Twitch console configuration
    public const string validationURL = "https://id.twitch.tv/oauth2/validate";
    public static string VALIDATE_URL = validationURL;
    public const string responseType = "token";

    // We get a client-id and client-secret from the Twitch app developer console when registering this application.
    public const string appClientID = "YOUR_TWITCH_CLIENT_ID";

    // Request scopes with some extra ones we don't currently use.
    public static readonly string[] scopeList = {

        // misc info / scopes
        "user_read",
        "user:read:chat",  // "Read incoming chat messages." Used for emote dropper (doesn't need permission but still needs this scope)
        "user:read:email",

        "bits:read", // Needed to detect bits redemptions.

        "channel:read:hype_train", // Used for hype train events display.
        "channel:read:subscriptions", // Needed to let certain users use emote dropper always (without Pro)
        "chat:read", // "user:read:chat" is a duplicate of this. keep both nonetheless

        "user:read:broadcast", // Currently unused.

        "channel:read:ads", // needed to check ad schedule and potentially remind user. is also needed for "watch ad for 10s after chat warning"
        "moderator:read:shoutouts", // For the Shoutout Event Sub

        // subs and followers
        "moderator:read:followers", // For new follower hotkey triggers, if wanted
        "moderation:read", // Needed for moderator:read:__ scopes above.

        "channel:read:predictions", // For EventSub
        "channel:manage:predictions",
        "channel:read:redemptions",
    };

    // Token Values
	public static string OAuthToken;
    public static string userName;
    public static string userID;
    public static long remainingTimeInSeconds = -1;
    public static bool tokenConfirmedValid = false;

    /// <summary>
    /// All five must hold. SetFromValidatedToken sets tokenConfirmedValid only when the other four
    /// also pass, and ClearToken resets them all.
    /// </summary>
    public static bool OAuthReady()
    {
        return !string.IsNullOrEmpty(OAuthToken) 
            && !string.IsNullOrEmpty(userName)
            && !string.IsNullOrEmpty(userID)
            && remainingTimeInSeconds > 0
            && tokenConfirmedValid;
	}

    public static string GetScopeURLString()
    {
        // Scopes are joined with spaces and then URL-escaped as a single query value.
        return UnityWebRequest.EscapeURL(string.Join(" ", scopeList));
    }

    public static string GetForceVerify()
    {
        return "true"; // "true" means it forces allow or cancel every time the authorization is done
    }

    public static string GetStateForRequest()
    {
        int stateLength = 16; // Chose length to be relatively short yet still secure.
		string randomStr = StringHelper.GetRandomString(stateLength);
        return randomStr;
	}

    public static string GetRedirectURL(bool doEncode)
    {
        string redirectURIString = redirectURL + "auth?"; // fine to always have trailing slash.
        if (doEncode)
        {
            return UnityWebRequest.EscapeURL(redirectURIString);
        }
        return redirectURIString;
    }

    public static void SetFromValidatedToken(string token, TwitchValidateResponse validateResponse)
    {
        OAuthToken = token;
        userName = validateResponse.Login;

        // from the body
        userID = validateResponse.UserID;

        remainingTimeInSeconds = validateResponse.ValidForSeconds;
        bool valid_a = remainingTimeInSeconds > 0;
        // Validation needs an expiry above zero and a non-empty token, login and user ID. Any one
        // that is empty marks the token invalid.
        bool valid_b = !string.IsNullOrEmpty(OAuthToken) && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userID);
        tokenConfirmedValid = valid_a && valid_b;

        // The token is saved only after validation succeeds, so a rejected token never replaces
        // the one already stored.
        if (tokenConfirmedValid)
        {
            PlayerPrefs.SetString(CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY, OAuthToken);
            PlayerPrefs.Save();
        }
    }

    #region Subscriber Emotes

    public static TwitchBroadcasterType broadcasterType = TwitchBroadcasterType.Regular;

    private const string BROADCASTER_TYPE_AFFILIATE = "affiliate";
    private const string BROADCASTER_TYPE_PARTNER = "partner";

    /// <summary>
    /// This is set in TwitchPackageHelper.cs.
    /// </summary>
    /// <param name="broadcasterTypeString">The string of broadcaster type that was gotten.</param>
    public static void SetBroadcasterType(string broadcasterTypeString)
    {
        // With no token, the type stays Regular whatever string is passed in. A late answer after
        // logout therefore cannot upgrade the account.
        if (OAuthToken == null || StringHelper.IsNullOrEmptyOrWhitespace(OAuthToken))
        {
            broadcasterType = TwitchBroadcasterType.Regular;
			return;
		}

        // Null is turned into an empty string before matching, so it falls to the default Regular
        // case.
        broadcasterTypeString = broadcasterTypeString ?? string.Empty;

        // Matching ignores case and surrounding spaces, so " Partner " maps to Partner. Any
        // unknown value maps to Regular.
        switch (StringHelper.TrimAndLower(broadcasterTypeString))
        {
            case BROADCASTER_TYPE_AFFILIATE:
                {
                    broadcasterType = TwitchBroadcasterType.Affiliate;
                    broadcasterTypeString = "Twitch Affiliate";
                    break;
                }
            case BROADCASTER_TYPE_PARTNER:
                {
                    broadcasterType = TwitchBroadcasterType.Partner;
                    broadcasterTypeString = "Twitch Partner";
                    break;
                }
            default:
            case "":
                {
                    broadcasterType = TwitchBroadcasterType.Regular;
                    broadcasterTypeString = "Twitch Streamer (default)";
                    break;
                }
        }

        Debug.Log($"{TwitchInteraction.LOG_TAG} Broadcaster type for Twitch account \"{userName}\": {broadcasterTypeString}");

        TwitchConfigItem.Instance().GotBroadcasterType(broadcasterType);
    }

    #endregion

    #region Token Modification

    private static bool notifyUserTokenInvalidated = false;

    public static void ClearToken() // Just clears texts and PlayerPrefs data.
    {
        OAuthToken = string.Empty;
        userName = string.Empty;
        userID = string.Empty;

        remainingTimeInSeconds = -1;
        tokenConfirmedValid = false;

        broadcasterType = TwitchBroadcasterType.Regular;

        PlayerPrefs.DeleteKey(CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY);
        PlayerPrefs.Save();
    }

    public static void ClearTokenAndNotifyCleared() // should only be called when WE think credentials are invalid. User clicking "Log Out" from config will not trigger notifyUserTokenInvalidated.
    {
        if (PlayerPrefs.HasKey(CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY))
        {
            string st = PlayerPrefs.GetString(CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY);
			// The user is warned only when a real token of more than 3 characters was stored.
			// Clearing an empty or blank key gives no warning.
			if (st != null && st.Length > 3 && !StringHelper.IsNullOrEmptyOrWhitespace(st))
            {
				// This flag is never set back to false here. Once set,
				// ShouldNotifyUserThatOkenWasClearedOnStartup keeps returning true.
				notifyUserTokenInvalidated = true;
			}
		}
		ClearToken();
    }

    public static bool ShouldNotifyUserThatOkenWasClearedOnStartup()
    {
        return notifyUserTokenInvalidated;
    }

    public static bool SetTwitchAuthForRequest(UnityWebRequest webRequest)
    {
        // Headers are set only when both the token and the client ID are non-blank. A false return
        // means the request went out without auth.
        if (webRequest != null 
            && OAuthToken != null 
            && !StringHelper.IsNullOrEmptyOrWhitespace(OAuthToken) 
            && !StringHelper.IsNullOrEmptyOrWhitespace(appClientID))
        {
			webRequest.SetRequestHeader("Authorization", "Bearer " + OAuthToken);
			webRequest.SetRequestHeader("Client-ID", appClientID);
			return true;
		}
        return false;
	}


    public static void SetJSONContentType(UnityWebRequest request)
    {
        if (request != null)
        {
			request.SetRequestHeader("Content-Type", "application/json");
		}
	}

	#endregion
}

public class TwitchOAuthResponse
{
    public string Token { get; set; }
}
