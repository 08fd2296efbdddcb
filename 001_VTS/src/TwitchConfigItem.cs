/*
 * Drives the Twitch integration panel: the on/off toggle, account name, token validity, connection
 * status, and a menu that opens each Twitch feature's config. On desktop, Start schedules a
 * one-time restore of the saved on state and a status refresh every second from
 * TwitchInteraction's connection state. On other platforms Awake destroys the panel. A short
 * cooldown after account actions blocks the whole panel, and the login blocker stays up until
 * account info is shown.
 */
using Lean.Gui;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TwitchConfigItem : MonoBehaviour
{
    /// <summary>
    /// ToggledOnOff saves to config only once this is set, so toggle changes before the delayed
    /// restore are not persisted.
    /// </summary>
    private static bool initialized = false;
    private static bool on = false;

    public TwitchInteraction TwitchManager;
    public TwitchOAuthResponseListener TwitchOauth;
    public TwitchProfilePicFetcher ProfilePicFetcherTwitch;

    public TextMeshProUGUI TwitchAccountNameText;
    public TextMeshProUGUI AccountLoginValidText;
    public TextMeshProUGUI TwitchStatusText;

    public LeanToggle TwitchLoginOnOffToggle;
    public GameObject TwitchClickBlockerLogin;
    public GameObject TwitchClickBlockerAll;

    public GameObject TwitchVerifiedBadge;

    public Animator TwitchProfileAnimator;
    private static TwitchConfigItem _instance;

    /// <summary>
    /// Resets the on flag and blanks the account details. Off desktop, the panel deactivates and
    /// destroys itself and returns before touching any UI references.
    /// </summary>
    private void Awake()
    {
        _instance = this;

        on = false;

        if (!PlatformHelper.IsDesktop)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }

        TwitchAccountNameText.text = "-";
        AccountLoginValidText.text = "Valid for: -";

        TwitchStatusText.text = "Disconnected.";
        TwitchVerifiedBadge.SetActive(false);

        TwitchClickBlockerLogin.SetActive(true);
    }

    /// <summary>
    /// The first status refresh runs at 0.19 s, before the saved state is restored at 0.38 s.
    /// </summary>
    private void Start()
    {
        if (PlatformHelper.IsDesktop)
        {
            Debug.Log($"{TwitchInteraction.LOG_TAG} Loading Twitch integration version 2.");

            Invoke("turnOnDelayedIfTokenExistsAndTwitchLeftOn", 0.38f);
            InvokeRepeating("updateUIState", 0.19f, 1f);
        }
    }

    /// <summary>
    /// Turns Twitch back on only if it was saved as on and a stored token longer than 6 characters
    /// exists. With a token but saved off, only user info is loaded. If saved on without a token,
    /// the saved flag is rewritten to off.
    /// </summary>
    private void turnOnDelayedIfTokenExistsAndTwitchLeftOn()
    {
        bool twitchStateThatWasLeftOn = ConfigManager.GetBool(ConfigManager.C_TWITCH_INTERACTION_ON, false);

        bool shouldBeOn = PlatformHelper.IsDesktop && twitchStateThatWasLeftOn;

        string twitchVTSAuth = PlayerPrefs.GetString(TwitchOAuthCredentials.CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY, string.Empty);

        bool accountTokenFileExists = twitchVTSAuth != null && !StringHelper.IsNullOrEmptyOrWhitespace(twitchVTSAuth) && twitchVTSAuth.Length > 6;

        if (shouldBeOn && accountTokenFileExists)
        {
            on = true;
            TwitchLoginOnOffToggle.TurnOn();
        }
        else if (accountTokenFileExists)
        {
            TwitchManager.OnlyLoadUserInfo();
        }

        if (twitchStateThatWasLeftOn != shouldBeOn)
        {
            ConfigManager.SetBool(ConfigManager.C_TWITCH_INTERACTION_ON, shouldBeOn);
        }

        initialized = true;
    }

    public static TwitchConfigItem Instance()
    {
        return _instance;
    }

    /// <summary>
    /// Takes the new toggle value, saves it once initialized, logs in or out through TwitchManager,
    /// then refreshes the status text.
    /// </summary>
    public void ToggledOnOff(bool newOn)
    {
        on = newOn;

        if (initialized)
        {
            ConfigManager.SetBool(ConfigManager.C_TWITCH_INTERACTION_ON, on);
        }

        TwitchManager.LogInOut(on);

        updateUIState();
    }

    public void RequestToken()
    {
        TwitchOauth.StartOAuthTokenRequest();
    }

    /// <summary>
    /// Tears down in order: profile animation and picture, disconnect, token removal, then resets
    /// the texts and shows the login blocker. The toggle is turned off last, and only if it was on.
    /// </summary>
    public void RemoveLoginAccount()
    {
        Debug.Log($"{TwitchInteraction.LOG_TAG} Removing local Twitch user.");

        TwitchProfileAnimator.SetTrigger("delete");

        ProfilePicFetcherTwitch.ResetProfilePic();

        TwitchManager.DisconnectCurrentUser();

        // Token file removal/deletion
        TwitchOAuthCredentials.ClearToken();

        // UI

        TwitchAccountNameText.text = "-";
        AccountLoginValidText.text = L.GetString("valid_for_empty");

        TwitchStatusText.text = L.GetString("disconnected_k_generic");
        TwitchVerifiedBadge.SetActive(false);

        TwitchClickBlockerLogin.SetActive(true);

        if (TwitchLoginOnOffToggle.On)
        {
            TwitchLoginOnOffToggle.TurnOff();
        }
    }

    /// <summary>
    /// Starts the UI cooldown, then shows name, ID and days left; dividing seconds by 86400
    /// truncates, e.g. 200000 s shows 2 days.
    /// </summary>
    public void SetUserInfoFromCurrentValidOAuth()
    {
        InteractedWithCooldownUI();

        TwitchAccountNameText.text = TwitchOAuthCredentials.userName + " (" + TwitchOAuthCredentials.userID + ")";
        AccountLoginValidText.text = string.Format(L.GetString("valid_for_days_tw"), TwitchOAuthCredentials.remainingTimeInSeconds / 86400L);

        TwitchClickBlockerLogin.SetActive(false);
    }

    public void GotBroadcasterType(TwitchBroadcasterType broadcasterType)
    {
        bool showPartnerBadge = broadcasterType == TwitchBroadcasterType.Partner;
        TwitchVerifiedBadge.SetActive(showPartnerBadge);
    }

    /// <summary>
    /// Same display as SetUserInfoFromCurrentValidOAuth, but without starting the cooldown.
    /// </summary>
    public void UserHasLoggedIn()
    {
        TwitchAccountNameText.text = TwitchOAuthCredentials.userName + " (" + TwitchOAuthCredentials.userID + ")";
        AccountLoginValidText.text = string.Format(L.GetString("valid_for_days_tw"), TwitchOAuthCredentials.remainingTimeInSeconds / 86400L);

        TwitchClickBlockerLogin.SetActive(false);
    }

    /// <summary>
    /// While false, updateUIState blocks the whole panel.
    /// </summary>
    private static bool buttonCooldownOver = true;

    /// <summary>
    /// Locks the panel for 2.11 s. A second call before then schedules another reset, and the first
    /// pending reset can still unlock the panel early.
    /// </summary>
    public void InteractedWithCooldownUI()
    {
        buttonCooldownOver = false;
        Invoke("resetUICooldown", 2.11f);
        updateUIState();
    }

    private void resetUICooldown()
    {
        buttonCooldownOver = true;
        updateUIState();
    }

    /// <summary>
    /// The panel accepts input only when disconnected, fully connected or failed, and only once the
    /// cooldown is over. While connecting, or with only chat connected, the click blocker covers
    /// it.
    /// </summary>
    private void updateUIState()
    {
        TwitchConnectionState twitchState = TwitchManager.GetState();

        bool interactable = twitchState is TwitchConnectionState.Disconnected or TwitchConnectionState.BothConnected or TwitchConnectionState.ConnectionFailed;

        if (!buttonCooldownOver)
            interactable = false;

        TwitchClickBlockerAll.SetActive(!interactable);

        switch (twitchState)
        {
            case TwitchConnectionState.Disconnected:
                {
                    TwitchStatusText.text = L.GetString("disconnected_k_generic");
                    break;
                }
            case TwitchConnectionState.Connecting:
                {
                    TwitchStatusText.text = L.GetString("twitch_int_state_auth_done");
                    break;
                }
            case TwitchConnectionState.ChatClientConnected:
                {
                    TwitchStatusText.text = L.GetString("twitch_int_state_chat_connected");
                    break;
                }
            case TwitchConnectionState.BothConnected:
                {
                    TwitchStatusText.text = L.GetString("connected_k_generic");
                    break;
                }
            case TwitchConnectionState.ConnectionFailed:
                {
                    TwitchStatusText.text = L.GetString("connection_failed_k_generic");
                    break;
                }
        }
    }

    /// <summary>
    /// Identifies this menu's answer in OnItemSelectionEventOver.
    /// </summary>
    private string twitchFeatureConfigSelectedEventID = ItemSelectionWindow.EventID("TwitchConfigFeatureSelected");

    private static string getEntryString(string line1, string line2)
    {
        string sz100 = $"<size=101%>{line1 ?? string.Empty}</size>";
        string sz80 = $"<size=73%>{line2 ?? string.Empty}</size>";

        return sz100 + "\n" + sz80;
    }

    /// <summary>
    /// Lists three features in fixed order; their positions are the selectedID values handled in
    /// OnItemSelectionEventOver.
    /// </summary>
    public void ShowConfig()
    {
        List<ItemSelectionWindowEntry> items = new List<ItemSelectionWindowEntry>();

        items.Add(new ItemSelectionWindowEntry()
        {
            title = getEntryString(L.GetString("twitch_ft_emote_dropper_sel_1").EmphasisNonBold(), L.GetString("twitch_ft_emote_dropper_sel_2")),
            selectable = true,
            preSelected = false
        });

        items.Add(new ItemSelectionWindowEntry()
        {
            title = getEntryString(L.GetString("twitch_ft_message_fly_sel_1").EmphasisNonBold(), L.GetString("twitch_ft_message_fly_sel_2")),
            selectable = true,
            preSelected = false
        });

        items.Add(new ItemSelectionWindowEntry()
        {
            title = getEntryString(L.GetString("twitch_ft_hotkeys_sel_1").EmphasisNonBold(), L.GetString("twitch_ft_hotkeys_sel_2")),
            selectable = true,
            preSelected = false
        });

        string bigText = L.GetString("twitch_integration_select_feature");

        ItemSelectionWindow.Instance().ShowForResult(twitchFeatureConfigSelectedEventID, bigText, items, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    /// <summary>
    /// Ignores results for other event IDs and cancelled selections. selectedID 0 opens the emote
    /// dropper config, 1 the chat scroll config and 2 the hotkey trigger config.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (eventID.Equals(twitchFeatureConfigSelectedEventID))
        {
            if (success)
            {
                if (selectedID == 0)
                {
                    Debug.Log($"{TwitchInteraction.LOG_TAG} Showing config for Twitch Emote Dropper.");
                    TwitchDropper.Instance().ShowConfig();
                }
                else if (selectedID == 1)
                {
                    Debug.Log($"{TwitchInteraction.LOG_TAG} Showing config for Twitch Chat Scroll.");
                    TwitchChatFly.Instance().ShowConfig();
                }
                else if (selectedID == 2)
                {
                    Debug.Log($"{TwitchInteraction.LOG_TAG} Showing config for Twitch Hotkey Triggers.");
                    TwitchHotkeyTriggerConfig.Instance().ShowGlobalTwitchHotkeyConfig();
                }
                else if (selectedID == 3)
                {
                    Debug.Log($"{TwitchInteraction.LOG_TAG} Showing config for Twitch Viewer Spawner.");
                    TwitchViewerSpawner.Instance().ShowConfig();
                }
            }
        }
    }

    /// <summary>
    /// Reflects the last toggle or restore state, not whether the connection succeeded.
    /// </summary>
    public static bool IsOn()
    {
        return on;
    }
}
