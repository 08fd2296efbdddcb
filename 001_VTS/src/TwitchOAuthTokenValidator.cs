/*
 * Checks an OAuth token against the Twitch validation endpoint and acts on the result. A token
 * with more than 24 whole hours left is stored together with its user info, after which the config
 * item and the profile picture fetcher are refreshed; a shorter or non-positive lifetime triggers
 * the invalid-credentials warning instead. On an HTTP error the response body is logged. At most
 * once, and only early after startup on desktop, a body mentioning 401 turns Twitch interaction
 * off, clears the token and disables auto-login. The deserialized response is returned, or null
 * after a WebException; other exceptions are not caught.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;


/* Handles validation of a Twitch OAuth token via the Twitch API */
public static class TwitchOAuthTokenValidator
{
    /// <summary>
    /// Matched as text inside the error body, not against the HTTP status code.
    /// </summary>
    private const int ERROR_CODE_INVALID_AUTH = 401;

    /// <summary>
    /// Only ever set to true, so the invalid-auth reset below runs at most once per process.
    /// </summary>
    private static bool hasShownAuthError = false;

    public static async Task<TwitchValidateResponse> ValidateOAuthAsync(string oauthToken)
    {
        // A null token is replaced by a fixed placeholder, so censoring and the header still get a
        // string and the request is still sent.
        oauthToken = oauthToken == null ? "0000000000000000" : oauthToken;
        string oauthTokenCensored = StringHelper.Censor(oauthToken);
        Debug.Log(Logs.twitchInteractionLog + " Attempting to validated token " + oauthTokenCensored + ". Contacting Twitch token validation API...");

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(TwitchOAuthCredentials.VALIDATE_URL);
        request.Method = "GET";
        request.Accept = "application/vnd.twitchtv.v5+json";

        // Sent with the "OAuth" scheme, together with the app's client ID.
        request.Headers["Authorization"] = "OAuth " + oauthToken;
        request.Headers["Client-ID"] = TwitchOAuthCredentials.appClientID;

        try
        {
            // wait for response
            using (WebResponse res = await request.GetResponseAsync())
            using (Stream stream = res.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                // read result & deserialize it into an object I can read my properties from
                string stringResult = await reader.ReadToEndAsync();
                // Json.NET returns null for an empty or "null" body, which the else branch logs.
                TwitchValidateResponse response = JsonConvert.DeserializeObject<TwitchValidateResponse>(stringResult);
                if (response != null)
                {
                    Debug.Log(Logs.twitchInteractionLog + " Validated token " + oauthTokenCensored + " for user \"" + response.Login + "\" (" + response.UserID + ")");

                    long validForSeconds = response.ValidForSeconds;
                    // -0 equals 0, so only a positive lifetime counts as valid.
                    bool isValid = validForSeconds > -0;

                    TimeSpan tokenTimespan = TimeSpan.FromSeconds(validForSeconds);
                    // Example: 90000 seconds is 25 whole hours, which passes the strictly-greater
                    // check against 24, and 1.04 days is logged as 2; exactly 86400 seconds is 24
                    // hours and is treated as expired.
                    double tokenTimespanDays = Math.Ceiling(tokenTimespan.TotalDays);
                    int timespanTotalHours = (int)tokenTimespan.TotalHours;
                    int minimumHoursUntilConsideredValid = 24;
                    bool hasEnoughTimeLeft = isValid && timespanTotalHours > minimumHoursUntilConsideredValid;

                    Debug.Log(Logs.twitchInteractionLog + " Twitch token is considered valid if it has more than " + minimumHoursUntilConsideredValid + " hours left.");
                
                    if (hasEnoughTimeLeft)
                    {
                        Debug.Log(string.Format("{0} Valid for {1} seconds ({2} days). Ready to connect to Twitch APIs.", Logs.twitchInteractionLog, validForSeconds, tokenTimespanDays ));
                    }

                    else
                    {
                        Debug.Log(string.Format("{0} Token has expired ({1} hours is less than required {2} hours). Please get a new one.", Logs.twitchInteractionLog, timespanTotalHours, minimumHoursUntilConsideredValid));
                    }

                    if (hasEnoughTimeLeft)
                    {
                        TwitchOAuthCredentials.SetFromValidatedToken(oauthToken, response);
                        TwitchConfigItem.Instance().SetUserInfoFromCurrentValidOAuth();
                        // Runs after SetFromValidatedToken because the fetch reads the token and
                        // user ID from TwitchOAuthCredentials.
                        SingletonMonoBehaviour<TwitchProfilePicFetcher>.Instance().TryToGetTwitchProfilePicForCurrentOAuthUser();
                    }
                
                    else
                    {
                        TwitchInteraction.Instance().WarnUserTwitchCredentialsInvalidated();
                    }
                }
            
                else
                {
                    Debug.LogError(Logs.twitchInteractionLog + " Token deserialization failed.");
                }

                // Returned even when too little time is left, so callers have to check
                // ValidForSeconds themselves.
                return response;
            }
        }

        // eligant way to get exception but also Web Response
        catch (WebException wex)
        {
            // Response is null when no HTTP reply arrived, such as on a connection failure; that
            // case returns null without logging.
            HttpWebResponse errorResponse = wex.Response as HttpWebResponse;

            if (errorResponse != null)
            {
                using (Stream stream = errorResponse.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string errorMessage = await reader.ReadToEndAsync();
                    Debug.LogError(Logs.twitchInteractionLog + " Error while trying to validate Twitch OAuth token. Reason: " + errorMessage);

                    // user most likely has no valid token and thinks that's ok - only show the warning when we have not recently
                    // shown a different one and when this is a random fallback call some later point in time
                    if (errorMessage != null 
                        && errorMessage.Contains(ERROR_CODE_INVALID_AUTH.ToString(), StringComparison.OrdinalIgnoreCase)
                        && PlatformHelper.IsDesktop
                        && !hasShownAuthError 
                        && Time.time < 21f)
                    {
                        // Reached only when the body contains "401", the platform is desktop, the
                        // reset has not run yet and Time.time is under 21 seconds since startup.
                        hasShownAuthError = true;

                        // show warning to user
                        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("twitch_auth_invalid_reconnect"));

                        // toggle off & remove saved token
                        ConfigManager.SetBool(ConfigManager.C_TWITCH_INTERACTION_ON, false);
                        TwitchOAuthCredentials.ClearToken();

                        // turn off auto login
                        TwitchConfigItem twitchConfigItem = TwitchConfigItem.Instance();
                        // Each link is null-checked, and the toggle is switched off only when it
                        // is currently on.
                        if (twitchConfigItem != null && twitchConfigItem.TwitchLoginOnOffToggle != null && twitchConfigItem.TwitchLoginOnOffToggle.On)
                        {
                            Debug.LogWarning(Logs.twitchInteractionLog + " Invalid Twitch auth token. Removing auto-login. You will have to log in again.");
                            twitchConfigItem.TwitchLoginOnOffToggle.TurnOff();
                        }
                    }
                }
            }

            return null;
        }
    }
}
