using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TwitchLib.Api.Helix.Models.Users.GetUsers;

/// <summary>
/// Fetches the signed-in user's profile picture and starts downloads of badges, cheer emotes,
/// rewards and power-ups. The volatile flag prevents overlapping fetches.
/// </summary>
public class TwitchProfilePicFetcher : SingletonMonoBehaviour<TwitchProfilePicFetcher>
{
    private TwitchLib.Unity.Api twitchAPI;
    private Texture twitchProfilePicTexture;
    private volatile bool profilePicFetchOngoing;
    public RawImage ProfileImage;
    public Texture NoProfileImageSetTexture;

    void Awake()
    {
        SingletonMonoBehaviour<TwitchProfilePicFetcher>.InitializeSingleton(this);
    }

    public void TryToGetTwitchProfilePicForCurrentOAuthUser()
    {
        // A call made while a fetch is running is dropped whole, including the badge, cheermote,
        // reward and power-up downloads and the auto login below.
        if (profilePicFetchOngoing)
        {
            Debug.Log(Logs.twitchInteractionLog + " Cannot get Twitch user profile pic: Previous profile pic request still ongoing.");
            return;
        }

        // if no valid oauth token set, can't get profile image
        if (TwitchOAuthCredentials.OAuthToken == null || TwitchOAuthCredentials.OAuthToken.Length < 6)
        {
            Debug.Log(Logs.twitchInteractionLog + " Cannot get Twitch user profile pic: OAuth token invalid.");
            this.ResetProfilePic();
            profilePicFetchOngoing = false;
            return;
        }

        profilePicFetchOngoing = true;
        // A new client is built for each fetch, so it always carries the current client ID and
        // token.
        this.twitchAPI = new TwitchLib.Unity.Api();
        this.twitchAPI.Settings.ClientId = TwitchOAuthCredentials.appClientID;
        this.twitchAPI.Settings.AccessToken = TwitchOAuthCredentials.OAuthToken;

        Debug.Log(Logs.twitchInteractionLog + " Getting user profile pic for user \"" + TwitchOAuthCredentials.userName + "\" (Twitch ID: " + TwitchOAuthCredentials.userID + ")");

        // The downloads below start at once and do not wait for this coroutine.
        StartCoroutine(this.GetChannelProfilePicByUserID(TwitchOAuthCredentials.userID));

        // download badges info
        SingletonMonoBehaviour<TwitchChannelBadges>.Instance().DownloadBadgesFor(TwitchOAuthCredentials.userID);

        // Download cheermote info
        SingletonMonoBehaviour<TwitchCheermotes>.Instance().DownloadCheermotesFor(TwitchOAuthCredentials.userID);

        // Download current redeem list if there is any
        SingletonMonoBehaviour<TwitchRedeemController>.Instance().GetTwitchRedeems_Login();

        // Download current power-up list if there is any
        SingletonMonoBehaviour<TwitchPowerupController>.Instance().GetTwitchPowerUps_Login();

        // auto-log in if requested
        TwitchInteraction.Instance().AutoLogInIfRequested();
    }

    private IEnumerator GetChannelProfilePicByUserID(string userID)
    {
        GetUsersResponse getUsersResponse = null;
        yield return this.twitchAPI.InvokeAsync(this.twitchAPI.Helix.Users.GetUsersAsync(new System.Collections.Generic.List<string>() { userID }),
            (response) => getUsersResponse = response);

        // did we get a profile picture URL?
        bool gotProfileInfoSuccessfully = false;
        string profilePictureURL = string.Empty;

        // If we got a proper response, see if there's a profile picture URL coming back from twitch
        if (getUsersResponse != null && getUsersResponse.Users != null && getUsersResponse.Users.Length > 0)
        {
            var userInfo = getUsersResponse.Users[0];
            // The broadcaster type is only updated when the user also has a profile image URL.
            if (userInfo != null && userInfo.ProfileImageUrl != null && userInfo.ProfileImageUrl.IsNotNullOrEmpty())
            {
                TwitchOAuthCredentials.SetBroadcasterType(userInfo.BroadcasterType ?? string.Empty);
                profilePictureURL = userInfo.ProfileImageUrl;
                gotProfileInfoSuccessfully = true;
            }
        }

        // get the profile pic for the user and set it on the image
        if (gotProfileInfoSuccessfully)
        {
            Debug.Log(Logs.twitchInteractionLog + " Downloading profile picture at URL: " + profilePictureURL);
            StartCoroutine(this.GetProfilePicAtURLAndSetOnUI(profilePictureURL));
        }

        // no profile picture URL set
        else
        {
            Debug.Log(Logs.twitchInteractionLog + " Failed to get profile info for user.");
            // The guard is released here because no download coroutine will clear it.
            profilePicFetchOngoing = false;

            // if we had a twitch profile picture set before but this user has none, reset profile pic
            if (this.twitchProfilePicTexture != null)
            {
                this.ResetProfilePic();
            }
        }
    }

    // remove profile pic
    public void ResetProfilePic()
    {
        // if this is a different object, destroy old texture
        if (this.twitchProfilePicTexture != null && this.twitchProfilePicTexture != this.NoProfileImageSetTexture)
        {
            Destroy(this.twitchProfilePicTexture);
            this.ProfileImage.texture = this.NoProfileImageSetTexture;
        }
    }

    private IEnumerator GetProfilePicAtURLAndSetOnUI(string profilePictureURL)
    {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(profilePictureURL);
        yield return www.SendWebRequest();

        try
        {
            if (www == null || www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(Logs.twitchInteractionLog + " Error while downloading Twitch profile picture at URL: " + profilePictureURL + "  -  Error was: " + www.error);
            }

            // no error
            else
            {
                // if there was a twitch profile picture already, remove it first.
                if (this.twitchProfilePicTexture != null)
                {
                    // The previous download is destroyed before being replaced so its memory is
                    // freed.
                    Destroy(this.twitchProfilePicTexture);
                }

                // display new profile picture
                this.twitchProfilePicTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                this.ProfileImage.texture = this.twitchProfilePicTexture;
            }
        }

        catch
        {
            Debug.LogError(Logs.twitchInteractionLog + " Error while downloading or decoding Twitch profile picture at URL: " + profilePictureURL);
        }

        // Placed after the try/catch so the guard is released on success, on error and on
        // exception.
        profilePicFetchOngoing = false;
    }
}
