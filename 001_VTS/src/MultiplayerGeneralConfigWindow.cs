/*
 * Keeps the VNet multiplayer and sound settings as properties and lets the user edit them in a
 * settings window. Start loads each value from ConfigManager, clamps the rate limits and volumes,
 * and logs them. ShowWindow marks the window open and builds a MultiSelectionWindowRequest with
 * one entry per setting, each carrying its config key as generic data. MultiSelectWindowEvent
 * receives toggles and value changes from that window and routes them through setConfigBool or
 * setConfigFloat, which update the property and persist it, with sound settings going through
 * SoundGeneralSettings. Closing calls HideWindow, which clears the open flag and uses the collab
 * control window reference that Start stores, so Start must have run first.
 */
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Json;
using Mirror;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MultiplayerGeneralConfigWindow : SingletonMonoBehaviour<MultiplayerGeneralConfigWindow>
{
    /// <summary>
    /// Bounds in MB/s for both file rate limits, used three times: to clamp loaded values, as the
    /// entries' slider range, and again on every value change. A stored 0.05 becomes 0.1 and 15
    /// becomes 10.
    /// </summary>
    private const float MIN_FILE_ULDL_RATE_LIMIT_MB_S = 0.1f;
    private const float MAX_FILE_ULDL_RATE_LIMIT_MB_S = 10f;

    /// <summary>
    /// Static, so IsShown can answer without an instance; together with the next two flags it
    /// describes the single open window session, set in ShowWindow and reset in HideWindow.
    /// </summary>
    private static bool shown = false;
    /// <summary>
    /// Set by setConfigFloat when either rate-limit value changes, so HideWindow logs the final
    /// limits once per session rather than on every slider step.
    /// </summary>
    private static bool changedUploadDownloadBandwidthRateLimits = false;
    /// <summary>
    /// Holds the ShowWindow argument until HideWindow, which clears it so a later close does not
    /// reopen the collab control window.
    /// </summary>
    private static bool showCollabControlWindowWhenDone = false;

    /// <summary>
    /// Request for the most recently built window; MultiSelectWindowEvent ignores events while it
    /// is null, that is before the first ShowWindow.
    /// </summary>
    private MultiSelectionWindowRequest multiplayerConfigRequest = null;
    /// <summary>
    /// Cached in Start and dereferenced in HideWindow, so closing the window before Start has run
    /// would fail.
    /// </summary>
    private static CollabControlWindow collabControlWindow;

    /// <summary>
    /// Current value of each setting, readable by other code but changed only inside this class,
    /// either at Start or through the window callbacks.
    /// </summary>
    public bool Config_RememberParticipantPositions { get; private set; }
    public bool Config_AllowDraggedItems { get; private set; }
    public bool Config_DetailedLogs { get; private set; }
    public bool Config_ShowNotifications { get; private set; }
    public bool Config_AskBeforLoadingModel { get; private set; }
    public bool Config_AllowCrossPinning { get; private set; }
    public bool Config_FileRateLimitOn_Upload { get; private set; }
    public float Config_FileRateLimitValue_Upload { get; private set; }
    public bool Config_FileRateLimitOn_Download { get; private set; }
    public float Config_FileRateLimitValue_Download { get; private set; }
    public bool Config_VNetSoundOn_Send { get; private set; }
    public int Config_VNetSoundVolume_Send { get; private set; }
    public bool Config_VNetSoundOn_Receive { get; private set; }
    public int Config_VNetSoundVolume_Receive { get; private set; }

    public void Awake()
    {
        InitializeSingleton(this);
    }

    public void Start()
    {
        collabControlWindow = SingletonMonoBehaviour<CollabControlWindow>.Instance();

        Config_RememberParticipantPositions = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_REMEMBER_PARTICIPANT_POS);
        Config_AllowDraggedItems = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_DRAGGED_ITEMS);
        Config_DetailedLogs = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_DETAILED_LOGS);
        Config_ShowNotifications = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_SHOW_NOTIFICATIONS);
        Config_AskBeforLoadingModel = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_ASK_BEFORE_LOADING_MODEL);
        Config_AllowCrossPinning = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_ALLOW_CROSS_PINNING);
        Config_FileRateLimitOn_Upload = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_F_UL_RATE_LIMIT_ON_OFF);
        // The 4f fallback matches the entry's SetDefaultValue(4f); the clamp pulls an out-of-range
        // stored value back inside 0.1..10, so a stored 12 is read as 10.
        Config_FileRateLimitValue_Upload = ConfigManager.GetFloat(ConfigManager.C_MULTIPLAYER_F_UL_RATE_LIMIT_VALUE, 4f).ClampBetween(MIN_FILE_ULDL_RATE_LIMIT_MB_S, MAX_FILE_ULDL_RATE_LIMIT_MB_S);
        Config_FileRateLimitOn_Download = ConfigManager.GetBool(ConfigManager.C_MULTIPLAYER_F_DL_RATE_LIMIT_ON_OFF);
        Config_FileRateLimitValue_Download = ConfigManager.GetFloat(ConfigManager.C_MULTIPLAYER_F_DL_RATE_LIMIT_VALUE, 4f).ClampBetween(MIN_FILE_ULDL_RATE_LIMIT_MB_S, MAX_FILE_ULDL_RATE_LIMIT_MB_S);
        Config_VNetSoundOn_Send = ConfigManager.GetBool(ConfigManager.C_AUDIO_VNET_SEND_ON_OFF, true);
        // Volumes are integer percentages clamped to 0..100; send falls back to 100 and receive to
        // 80, the same defaults the window entries use.
        Config_VNetSoundVolume_Send = ConfigManager.GetInt(ConfigManager.C_AUDIO_VNET_SEND_VOLUME, 100).ClampInt_0_100();
        Config_VNetSoundOn_Receive = ConfigManager.GetBool(ConfigManager.C_AUDIO_VNET_RECEIVE_ON_OFF, true);
        Config_VNetSoundVolume_Receive = ConfigManager.GetInt(ConfigManager.C_AUDIO_VNET_RECEIVE_VOLUME, 80).ClampInt_0_100();

        // Copies the loaded choice into VNet's static flag; setConfigBool repeats this on every
        // toggle so the two stay in step.
        VNet.DETAILED_LOG = Config_DetailedLogs;

        // Just print startup state of config settings
        Debug.Log("[VNet] VNet Config - Remember participant model positions (per model): " + Config_RememberParticipantPositions.OnOff());
        Debug.Log("[VNet] VNet Config - Allow uploading dragged-in items to VNet (drag&drop): " + Config_AllowDraggedItems.OnOff());
        Debug.Log("[VNet] VNet Config - Detailed VNet logs: " + Config_DetailedLogs.OnOff());
        Debug.Log("[VNet] VNet Config - Show VNet notifications: " + Config_ShowNotifications.OnOff());
        Debug.Log("[VNet] VNet Config - Ask before loading models if you're in a collab: " + Config_AskBeforLoadingModel.OnOff());
        Debug.Log("[VNet] VNet Config - Send sound via VNet: " + Config_VNetSoundOn_Send.OnOff() + ", volume: " + Config_VNetSoundVolume_Send);
        Debug.Log("[VNet] VNet Config - Receive sound via VNet: " + Config_VNetSoundOn_Receive.OnOff() + ", volume: " + Config_VNetSoundVolume_Receive);

        // Rate limits get their own log line because HideWindow reuses it when they change.
        logRateLimit();
    }

    public void ShowWindow(bool openSessionControlWindowAfterClosing)
    {
        // A second open while shown is set is refused, leaving the running session's flags and
        // request untouched.
        if (shown)
        {
            Debug.LogError("[VNet] Cannot currently open VNet general config window. Window is already open.");

            return;
        }

        showCollabControlWindowWhenDone = openSessionControlWindowAfterClosing;

        // Starts each session with a clean change flag, so only edits made in this session trigger
        // the closing log.
        changedUploadDownloadBandwidthRateLimits = false;
        shown = true;

        initializeConfigWindow();
    }

    public void HideWindow()
    {
        // Ends the session: logs rate limits only if one changed, clears the open flag, and
        // reopens the collab control window at most once per ShowWindow.
        if (changedUploadDownloadBandwidthRateLimits)
        {
            logRateLimit();
        }

        changedUploadDownloadBandwidthRateLimits = false;
        shown = false;

        if (showCollabControlWindowWhenDone)
        {
            showCollabControlWindowWhenDone = false;

            collabControlWindow.Show();
        }
    }

    private void logRateLimit()
    {
        Debug.Log("[VNet] VNet Config - File upload/download bandwidth rate limits. " +
            "Upload: " + Config_FileRateLimitOn_Upload.OnOff() + ", (" + Config_FileRateLimitValue_Upload + " MB/s). " +
            "Download: " + Config_FileRateLimitOn_Download.OnOff() + ", (" + Config_FileRateLimitValue_Download + " MB/s). ");
    }

    public static bool IsShown()
    {
        return shown; 
    }

    /// <summary>
    /// Builds and shows the settings window. Each entry's generic data is the ConfigManager key
    /// that MultiSelectWindowEvent later reads to decide which setting a change belongs to.
    /// </summary>
    private void initializeConfigWindow()
    {
        Debug.Log("[VNet] VNet Config - Opening general config window.");

        // Reloads the sound values from SoundGeneralSettings so the entries start from what it
        // currently holds, not from what Start read earlier.
        Config_VNetSoundOn_Send = SoundGeneralSettings.GetVNetSoundOn_Send();
        Config_VNetSoundVolume_Send = SoundGeneralSettings.GetVNetSoundVolume_Send();
        Config_VNetSoundOn_Receive = SoundGeneralSettings.GetVNetSoundOn_Receive();
        Config_VNetSoundVolume_Receive = SoundGeneralSettings.GetVNetSoundVolume_Receive();

        multiplayerConfigRequest = new MultiSelectionWindowRequest();

        // No resorting and no cancel button; changes are applied as they happen in
        // MultiSelectWindowEvent, not when the window closes.
        multiplayerConfigRequest.AllowedItems = MultiSelectionWindowRequest.INFINITE_ITEMS_ACTIVE_ALLOWED;
        multiplayerConfigRequest.ShowHelp = false;
        multiplayerConfigRequest.ShowFreezeModelButton = false;
        multiplayerConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        multiplayerConfigRequest.ExplanationString = L.GetString("coll_multipl_settings_t");
        multiplayerConfigRequest.HelpString = null;
        multiplayerConfigRequest.HideCancelButton = true;

        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("coll_cnf_in_remember_model_pos"))
           .SetHelpLine(L.GetString("coll_cnf_ex_remember_model_pos"))
           .SetInitiallyOn(Config_RememberParticipantPositions).SetCurrentlyOn(Config_RememberParticipantPositions)
           .SetGenericData(ConfigManager.C_MULTIPLAYER_REMEMBER_PARTICIPANT_POS);

        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("coll_cnf_in_dragged_items"))
           .SetHelpLine(L.GetString("coll_cnf_ex_dragged_items"))
           .SetInitiallyOn(Config_AllowDraggedItems).SetCurrentlyOn(Config_AllowDraggedItems)
           .SetGenericData(ConfigManager.C_MULTIPLAYER_DRAGGED_ITEMS);

        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("coll_cnf_in_detailed_logs"))
           .SetHelpLine(L.GetString("coll_cnf_ex_detailed_logs"))
           .SetInitiallyOn(Config_DetailedLogs).SetCurrentlyOn(Config_DetailedLogs)
           .SetGenericData(ConfigManager.C_MULTIPLAYER_DETAILED_LOGS);

        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("coll_cnf_in_show_notifs"))
           .SetHelpLine(L.GetString("coll_cnf_ex_show_notifs"))
           .SetInitiallyOn(Config_ShowNotifications).SetCurrentlyOn(Config_ShowNotifications)
           .SetGenericData(ConfigManager.C_MULTIPLAYER_SHOW_NOTIFICATIONS);

        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("coll_setting_show_model_load_warning_m"))
           .SetHelpLine(L.GetString("coll_setting_show_model_load_warning_e"))
           .SetInitiallyOn(Config_AskBeforLoadingModel).SetCurrentlyOn(Config_AskBeforLoadingModel)
           .SetGenericData(ConfigManager.C_MULTIPLAYER_ASK_BEFORE_LOADING_MODEL);

        // On/off-plus-value entries carry only the on/off key; setConfigFloat maps that same key
        // to the matching value key when the number changes, so the two switch branches share one
        // identifier.
        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("coll_setting_upload_rate_limit_m"))
           .SetSecondLine(L.GetString("limit_in_mb_s"))
           .SetHelpLine(L.GetString("coll_setting_ratelim_file_help"))
           .SetInitiallyOn(Config_FileRateLimitOn_Upload).SetCurrentlyOn(Config_FileRateLimitOn_Upload)
           .SetCurrentValue(Config_FileRateLimitValue_Upload).SetInitialValue(Config_FileRateLimitValue_Upload).SetDefaultValue(4f)
           .SetMinValue(MIN_FILE_ULDL_RATE_LIMIT_MB_S).SetMaxValue(MAX_FILE_ULDL_RATE_LIMIT_MB_S)
           .SetGenericData(ConfigManager.C_MULTIPLAYER_F_UL_RATE_LIMIT_ON_OFF);

        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("coll_setting_download_rate_limit_m"))
           .SetSecondLine(L.GetString("limit_in_mb_s"))
           .SetHelpLine(L.GetString("coll_setting_ratelim_file_help"))
           .SetInitiallyOn(Config_FileRateLimitOn_Download).SetCurrentlyOn(Config_FileRateLimitOn_Download)
           .SetCurrentValue(Config_FileRateLimitValue_Download).SetInitialValue(Config_FileRateLimitValue_Download).SetDefaultValue(4f)
           .SetMinValue(MIN_FILE_ULDL_RATE_LIMIT_MB_S).SetMaxValue(MAX_FILE_ULDL_RATE_LIMIT_MB_S)
           .SetGenericData(ConfigManager.C_MULTIPLAYER_F_DL_RATE_LIMIT_ON_OFF);

        // Volume entries accept only whole numbers from 0 to 100, and both their toggle and their
        // value are saved through SoundGeneralSettings rather than ConfigManager.
        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("sfx_sound_vnet_on_off_a"))
           .SetSecondLine(L.GetString("sfx_volume_multiplier_g"))
           .SetHelpLine(L.GetString("sfx_vnet_sound_reduction_a"))
           .SetInitiallyOn(Config_VNetSoundOn_Send).SetCurrentlyOn(Config_VNetSoundOn_Send)
           .SetCurrentValue(Config_VNetSoundVolume_Send).SetInitialValue(Config_VNetSoundVolume_Send).SetDefaultValue(100)
           .SetOnlyIntegers(true).SetMinValue(0).SetMaxValue(100)
           .SetGenericData(ConfigManager.C_AUDIO_VNET_SEND_ON_OFF);

        multiplayerConfigRequest.AddNewItemWithIDFromBuilder()
           .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
           .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
           .SetFirstLine(L.GetString("sfx_sound_vnet_on_off_b"))
           .SetSecondLine(L.GetString("sfx_volume_multiplier_g"))
           .SetHelpLine(L.GetString("sfx_vnet_sound_reduction_b"))
           .SetInitiallyOn(Config_VNetSoundOn_Receive).SetCurrentlyOn(Config_VNetSoundOn_Receive)
           .SetCurrentValue(Config_VNetSoundVolume_Receive).SetInitialValue(Config_VNetSoundVolume_Receive).SetDefaultValue(80)
           .SetOnlyIntegers(true).SetMinValue(0).SetMaxValue(100)
           .SetGenericData(ConfigManager.C_AUDIO_VNET_RECEIVE_ON_OFF);

        // The window reports back through MultiSelectWindowEvent; this method returns without
        // waiting for a result.
        MultiSelectionWindow.GetInstance().ShowForResult(multiplayerConfigRequest);
    }

    // Callback notification from the multiplayer settings window
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        // Drops events whose id is not an entry of the current request, e.g. events from another
        // request shown in the same window.
        if (multiplayerConfigRequest == null ||
            !multiplayerConfigRequest.TryGetData(id, out MultiSelectionItemData data)) return;

        switch (interaction.InteractionType)
        {
            case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
                // GenericData is the config key string set in initializeConfigWindow; the cast
                // throws if an entry stored another type.
                string configIDtogOnOff = (string)data.GenericData;
                bool togOnOff = data.CurrentlyOn;

                setConfigBool(configIDtogOnOff, togOnOff);
                break;
            case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
                string configIDvalChanged = (string)data.GenericData;
                // For value changes the same on/off key is passed on; setConfigFloat turns it into
                // the value key.
                float valChanged = data.CurrentValue;

                setConfigFloat(configIDvalChanged, valChanged);
                break;
            case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                Debug.Log("[VNet] VNet Config - Closing general config window.");

                HideWindow();

                break;
            // Cancel is handled like Done, so the open flag is cleared whichever way the window
            // closes.
            case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                Debug.Log("[VNet] VNet Config - Closing general config window.");

                HideWindow();

                break;
        }
    }

    /// <summary>
    /// Matches the key against each known setting, logs the new value, updates the property and
    /// persists it. A null or unknown key is logged as an error and changes nothing.
    /// </summary>
    private void setConfigBool(string configID, bool newValue)
    {
        if (configID == null)
        {
            Debug.LogError("[VNet] VNet Config - Invalid Config ID. Null not allowed.");

            return;
        }

        if (configID.Equals(ConfigManager.C_MULTIPLAYER_REMEMBER_PARTICIPANT_POS))
        {
            Debug.Log("[VNet] VNet Config - Remember participant model positions (per model): " + newValue.OnOff());

            Config_RememberParticipantPositions = newValue;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_REMEMBER_PARTICIPANT_POS, newValue);
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_DRAGGED_ITEMS))
        {
            Debug.Log("[VNet] VNet Config - Allow uploading dragged-in items to VNet (drag&drop): " + newValue.OnOff());

            Config_AllowDraggedItems = newValue;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_DRAGGED_ITEMS, newValue);
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_DETAILED_LOGS))
        {
            Debug.Log("[VNet] VNet Config - Detailed VNet logs: " + newValue.OnOff());

            Config_DetailedLogs = newValue;
            // Applied to VNet immediately so detailed logging switches on or off without a
            // restart.
            VNet.DETAILED_LOG = Config_DetailedLogs;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_DETAILED_LOGS, newValue);
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_SHOW_NOTIFICATIONS))
        {
            Debug.Log("[VNet] VNet Config - Show VNet notifications: " + newValue.OnOff());

            Config_ShowNotifications = newValue;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_SHOW_NOTIFICATIONS, newValue);
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_ASK_BEFORE_LOADING_MODEL))
        {
            Debug.Log("[VNet] VNet Config - Ask before loading models if you're in a collab: " + newValue.OnOff());

            Config_AskBeforLoadingModel = newValue;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_ASK_BEFORE_LOADING_MODEL, newValue);
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_ALLOW_CROSS_PINNING))
        {
            Debug.Log("[VNet] VNet Config - Allow cross-pinning (pining items to other VNet users): " + newValue.OnOff());

            Config_AllowCrossPinning = newValue;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_ALLOW_CROSS_PINNING, newValue);
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_F_UL_RATE_LIMIT_ON_OFF))
        {
            Debug.Log("[VNet] VNet Config - File upload rate limit on: " + newValue.OnOff());

            Config_FileRateLimitOn_Upload = newValue;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_F_UL_RATE_LIMIT_ON_OFF, newValue);
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_F_DL_RATE_LIMIT_ON_OFF))
        {
            Debug.Log("[VNet] VNet Config - File download rate limit on: " + newValue.OnOff());

            Config_FileRateLimitOn_Download = newValue;
            ConfigManager.SetBool(ConfigManager.C_MULTIPLAYER_F_DL_RATE_LIMIT_ON_OFF, newValue);
        }
        else if (configID.Equals(ConfigManager.C_AUDIO_VNET_SEND_ON_OFF))
        {
            Debug.Log("[VNet] VNet Config - Send sound via VNet: " + newValue.OnOff());

            Config_VNetSoundOn_Send = newValue;
            // The sound toggle is saved together with the current volume, since
            // SoundGeneralSettings takes both at once.
            SoundGeneralSettings.SetVNetSendSound(newValue, Config_VNetSoundVolume_Send);
        }
        else if (configID.Equals(ConfigManager.C_AUDIO_VNET_RECEIVE_ON_OFF))
        {
            Debug.Log("[VNet] VNet Config - Receive sound via VNet: " + newValue.OnOff());

            Config_VNetSoundOn_Receive = newValue;
            SoundGeneralSettings.SetVNetReceiveSound(newValue, Config_VNetSoundVolume_Receive);
        }
        else
        {
            Debug.LogError("[VNet] VNet Config - Invalid Config ID: \"" + configID + "\".");

            return;
        }
    }

    /// <summary>
    /// Handles value changes from OnOffValue entries, keyed by the entry's on/off key. Rate limits
    /// go to ConfigManager under the value key; volumes go to SoundGeneralSettings with the current
    /// toggle state. A null or unknown key is logged and ignored.
    /// </summary>
    private void setConfigFloat(string configID, float newValue)
    {
        if (configID == null)
        {
            Debug.LogError("[VNet] VNet Config - Invalid Config ID. Null not allowed.");

            return;
        }

        if (configID.Equals(ConfigManager.C_MULTIPLAYER_F_UL_RATE_LIMIT_ON_OFF))
        {
            // Clamped again even though the slider has the same range, so a value from any source
            // stays inside 0.1..10 MB/s.
            newValue = newValue.ClampBetween(MIN_FILE_ULDL_RATE_LIMIT_MB_S, MAX_FILE_ULDL_RATE_LIMIT_MB_S);

            Config_FileRateLimitValue_Upload = newValue;
            ConfigManager.SetFloat(ConfigManager.C_MULTIPLAYER_F_UL_RATE_LIMIT_VALUE, newValue);

            // Marks the session so HideWindow logs the new limits once on close.
            changedUploadDownloadBandwidthRateLimits = true;
        }
        else if (configID.Equals(ConfigManager.C_MULTIPLAYER_F_DL_RATE_LIMIT_ON_OFF))
        {
            newValue = newValue.ClampBetween(MIN_FILE_ULDL_RATE_LIMIT_MB_S, MAX_FILE_ULDL_RATE_LIMIT_MB_S);

            Config_FileRateLimitValue_Download = newValue;
            ConfigManager.SetFloat(ConfigManager.C_MULTIPLAYER_F_DL_RATE_LIMIT_VALUE, newValue);

            changedUploadDownloadBandwidthRateLimits = true;
        }
        else if (configID.Equals(ConfigManager.C_AUDIO_VNET_SEND_ON_OFF))
        {
            // Slider values arrive as floats; rounding then clamping turns 72.6 into 73 and 150
            // into 100.
            int newIntValue = Mathf.RoundToInt(newValue).ClampInt_0_100();

            Config_VNetSoundVolume_Send = newIntValue;

            // Passes the existing on/off state so only the volume changes.
            SoundGeneralSettings.SetVNetSendSound(Config_VNetSoundOn_Send, newIntValue);
        }
        else if (configID.Equals(ConfigManager.C_AUDIO_VNET_RECEIVE_ON_OFF))
        {
            int newIntValue = Mathf.RoundToInt(newValue).ClampInt_0_100();

            Config_VNetSoundVolume_Receive = newIntValue;

            SoundGeneralSettings.SetVNetReceiveSound(Config_VNetSoundOn_Receive, newIntValue);
        }
        else
        {
            Debug.LogError("[VNet] VNet Config - Invalid Config ID: \"" + configID + "\".");

            return;
        }
    }
}
