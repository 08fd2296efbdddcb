/*
 * Runs the browser-based OAuth sign-in. It builds an authorize URL carrying a fresh state
 * challenge, opens it in the system browser, then serves a local HttpListener until a request
 * arrives whose query holds both an access token and a matching state. StartOAuthTokenRequest
 * drives openTwitchOAuthPage, which awaits runOAuthResponseListenerForRedirectResponseURL, which
 * in turn awaits the request loop in handleIncomingConnections. The static volatile runListener
 * flag and the state string are shared by those steps and by Cancel, which stops the listener so a
 * pending wait ends and the loop returns null. An accepted token is stored and passed on to
 * TwitchOAuthTokenValidator.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using UnityEngine;

public class TwitchOAuthResponseListener : MonoBehaviour
{
    /// <summary>
    /// Replaced with a new instance on every sign-in attempt and closed once the request loop
    /// returns.
    /// </summary>
    private HttpListener listener;

    /// <summary>
    /// True only while the request loop should keep serving; cleared by an accepted token, by
    /// Cancel, or just before a new listener is started.
    /// </summary>
    private static volatile bool runListener;
    /// <summary>
    /// Set just before the authorize URL is built and reset to null after one successful match, so
    /// the same state cannot be accepted twice.
    /// </summary>
    private static volatile string stateChallengeLocal;

    /// <summary>
    /// Fire-and-forget entry point: being async void, it cannot be awaited, and an exception
    /// escaping the awaited work is not returned to the caller.
    /// </summary>
    public async void StartOAuthTokenRequest()
    {
        await this.openTwitchOAuthPage();
        await Task.Yield();
    }

    private async Task openTwitchOAuthPage()
    {
        // Fetched before the URL is built so the value sent in the query is the same one checked
        // when the redirect comes back.
        TwitchOAuthResponseListener.stateChallengeLocal = TwitchOAuthCredentials.GetStateForRequest();

        string verificationURL = "https://id.twitch.tv/oauth2/authorize?response_type=token" +
                                 "&client_id=" + TwitchOAuthCredentials.appClientID +
                                 "&redirect_uri=" + TwitchOAuthCredentials.GetRedirectURL(true) +
                                 "&state=" + TwitchOAuthResponseListener.stateChallengeLocal +
                                 "&force_verify=" + TwitchOAuthCredentials.GetForceVerify() +
                                 "&scope=" + TwitchOAuthCredentials.GetScopeURLString();

        Debug.Log(Logs.twitchInteractionLog + " Calling verification URL: " + verificationURL);
        Application.OpenURL(verificationURL);

        // run a listener waiting for a redirect url response
        string redirectURL = "http://localhost:9696/";
        // Resolves once the request loop ends; null means the wait was cancelled.
        TwitchOAuthResponse response = await this.runOAuthResponseListenerForRedirectResponseURL(redirectURL);

        // we have a response and it has a token, get that token
        if (response != null && response.Token != null && !StringHelper.IsNullOrEmptyOrWhitespace(response.Token) && response.Token.Length > 6)
        {
            Debug.Log(Logs.twitchInteractionLog + " Got OAuth token: " + StringHelper.Censor(response.Token) + "  -  Will now be validated.");

            // The token is stored before validation, and the validator's result is not checked
            // here.
            TwitchOAuthCredentials.OAuthToken = response.Token;
            await TwitchOAuthTokenValidator.ValidateOAuthAsync(response.Token);
        }

        else
        {
            Debug.Log(Logs.twitchInteractionLog + " No valid OAuth token received. Keeping old one if present.");
        }
    }

    private async Task<TwitchOAuthResponse> runOAuthResponseListenerForRedirectResponseURL(string url)
    {
        Debug.Log(string.Format("{0} Starting local OAuth redirect webserver on port {1}.", Logs.twitchInteractionLog, TwitchOAuthCredentials.redirectPort));

        // close old listener if there was one that hasn't closed properly last time
        if (this.listener != null && runListener)
        {
            this.listener.Stop();
        }

        // Clearing the flag lets a loop still waiting on the old listener return null when it
        // wakes, and the yields and 130 ms delay give it a chance to do so before a new listener
        // takes the same prefix.
        runListener = false;
        await Task.Yield();
        await Task.Delay(130);
        await Task.Yield();

        this.listener = new HttpListener();
        // HttpListener prefixes must end with a slash, which the passed URL does.
        listener.Prefixes.Add(url);
        listener.Start();

        Debug.Log(Logs.twitchInteractionLog + " Local webserver started on " + url + "  -  Waiting for user to authenticate to trigger Twitch OAuth response.");

        TwitchOAuthResponse response = await this.handleIncomingConnections();

        // Runs for both outcomes; after Cancel the listener has already been stopped.
        listener.Close();

        return response;
    }

    private async Task<TwitchOAuthResponse> handleIncomingConnections()
    {
        // Set here rather than earlier, so the clearing done before this listener started only
        // affected the old loop.
        runListener = true;
        // If Cancel clears the flag while a request is being handled, the loop ends and this empty
        // object with a null Token is returned, which the caller treats as no token.
        TwitchOAuthResponse responseObject = new TwitchOAuthResponse();

        // keep on handling requests until a valid token was received or the listener was cancelled
        while (runListener)
        {
            HttpListenerContext ctx = null;

            // Stopping or closing the listener makes the pending wait throw; the exception is
            // logged and the flag check below decides whether to leave.
            try
            {
                // Will wait here until we hit the "authentication passed" redirect URL with the OAUTH token
                ctx = await this.listener.GetContextAsync();
            }
            catch
            {
                Debug.Log(Logs.twitchInteractionLog + " OAuth response listener server process aborted.");
            }

            if (runListener == false)
            {
                return null;
            }

            var req = ctx.Request;
            var resp = ctx.Response;
            bool hasReceievedValidRedirectResponse = false;

            // authentication passed
            if (req.HttpMethod == "GET")
            {
                // Any path containing this text matches, not only an exact path.
                if (req.Url.AbsolutePath.Contains("/auth"))
                {
                    if (req.RawUrl != null && req.RawUrl.Length <= 1024)
                    {
                        // Example: "/auth?oauth=access_token=abc&state=xyz" becomes the segments
                        // "oauth=access_token=abc" and "state=xyz". SingleOrDefault below throws
                        // InvalidOperationException if more than one segment matches.
                        string[] url = req.RawUrl.Replace("/auth?", "").Replace("&", "|").Split('|');

                        string token = url.SingleOrDefault(x => x.Contains("oauth=access_token="));
                        string state = url.SingleOrDefault(x => x.Contains("state="));

                        if (token != null && state != null)
                        {
                            // check for state challenge string
                            string stateChallengeReceived = state.Replace("state=", "").Trim();
                            if (TwitchOAuthResponseListener.stateChallengeLocal != null &&
                                TwitchOAuthResponseListener.stateChallengeLocal.Equals(stateChallengeReceived, StringComparison.OrdinalIgnoreCase))
                            {
                                TwitchOAuthResponseListener.stateChallengeLocal = null;

                                responseObject = new TwitchOAuthResponse
                                {
                                    Token = token.Replace("oauth=access_token=", "").Trim()
                                };

                                // we're done with auth, stop the listener
                                hasReceievedValidRedirectResponse = true;
                                // Ends the loop after this request's reply has been written.
                                TwitchOAuthResponseListener.runListener = false;
                                Debug.Log(Logs.twitchInteractionLog + " State challenge passed. Recived request containing token from local redirect server.");
                            }

                            else
                            {
                                Debug.Log(Logs.twitchInteractionLog + " Invalid state challenge string. Expected: \"" +
                                          TwitchOAuthResponseListener.stateChallengeLocal + "\", got: \"" +
                                          stateChallengeReceived + "\".");
                            }
                        }

                        // we have no state challenge string
                        else if (state == null)
                        {
                            Debug.Log(Logs.twitchInteractionLog + " Recived request containing token from local redirect server but no state challenge string.");
                        }

                        // we have no token
                        else
                        {
                            // State without a token: the done page served below answers this
                            // request, and the loop keeps waiting.
                            Debug.Log(Logs.twitchInteractionLog + " Recived request from Twitch OAuth service, reading token using local JS redirect site.");
                        }
                    }

                    else
                    {
                        Debug.Log(Logs.twitchInteractionLog + " Recived invalid request from Twitch OAuth service.");
                    }
                }
            }

            // An accepted token gets an empty body; every other request, including non-GET
            // requests and other paths, gets the done page.
            byte[] outBuffer = Encoding.UTF8.GetBytes(hasReceievedValidRedirectResponse ? string.Empty : OAuthDonePage.Instance.GetPage());
            resp.ContentType = "text/html";
            resp.ContentEncoding = Encoding.UTF8;
            // Set to the UTF-8 byte count, which can exceed the character count.
            resp.ContentLength64 = outBuffer.Length;
            await resp.OutputStream.WriteAsync(outBuffer, 0, outBuffer.Length);
            resp.Close();
            ctx = null;
        }

        return responseObject;
    }

    public void Cancel()
    {
        // Stop runs only while the loop is active and makes its pending wait throw; the flag is
        // cleared either way.
        if (this.listener != null && runListener)
        {
            Debug.Log(Logs.twitchInteractionLog + " Stopped waiting for OAuth response.");
            this.listener.Stop();
        }

        runListener = false;
    }

    private void OnDestroy()
    {
        // Keeps the listener from outliving this component.
        this.Cancel();
    }
}
