/*
 * Turns Twitch chat commands and EventSub notifications into hotkey executions on the main model
 * and on Live2D item models, with a cooldown per hotkey and an optional undo once that cooldown
 * ends. Model loads, model config changes and scene item changes rebuild twitchTriggerableHotkeys
 * together with lookup sets of text keywords, keyword lengths, redeem IDs and power-up IDs. Event
 * handlers match incoming events against that list and call triggerNow, which checks cooldowns,
 * records ResetInfo, runs the hotkey through HotkeyManager and may queue a cooldown. Update drains
 * the chat queue, advances cooldowns and runs resets when they expire. Two MultiSelectionWindow
 * dialogs edit per-hotkey trigger settings and the global switches; the static
 * currentlyConfiguring fields are only valid between ShowConfigForHotkey and closedConfigWindow.
 * "Load VTS Model" hotkeys use a separate timed countdown that loads the previous model back,
 * optionally behind a cancelable prompt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Singleton MonoBehaviour. Awake registers the instance and Start resolves collaborators into
/// static fields. Much of the state is static, so the static accessors HotkeyConfigIsOpen and IsOn
/// can read it without going through the instance.
/// </summary>
public class TwitchHotkeyTriggerConfig : SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>
{
    //STATE
    #region State

    [SerializeField]
    private List<TwitchActivatableHotkey> twitchTriggerableHotkeys = new List<TwitchActivatableHotkey>();
    /// <summary>
    /// Hotkeys whose cooldown is running. An entry is the TwitchActivatableHotkey object that was
    /// triggered, so once the list is rebuilt it differs from the object now in
    /// twitchTriggerableHotkeys; triggerNow and the dialog therefore look entries up by
    /// ActivationID. PassedCooldownSeconds grows each frame until it reaches
    /// Triggers.CooldownSeconds, and then checkHotkeyCooldowns removes the entry.
    /// </summary>
    [SerializeField]
    private List<TwitchActivatableHotkey> hotkeyCooldowns = new List<TwitchActivatableHotkey>();

    //Referenced From Other Classes
    private static bool configOpenForAHotkey = false;
    /// <summary>
    /// Global switch for the whole feature, loaded from ConfigManager in Start and again when the
    /// global dialog opens. Every EventSub handler and IRC_GotTwitchChatMessage returns early while
    /// it is false, and triggerNow refuses to run unless its caller forces it.
    /// </summary>
    private static bool featureOn = true;
    /// <summary>
    /// Only adds Debug.Log output for each chat message and Twitch event; whether hotkeys trigger
    /// does not depend on it.
    /// </summary>
    private static bool logTwitchChat = false;
    /// <summary>
    /// Written only by TwitchStatusChanged, which sets it when both Twitch connections report
    /// ready. Update drains the chat queue only while it is true.
    /// </summary>
    private static bool twitchConnected = false;
    /// <summary>
    /// A ConcurrentQueue lets IRC_GotTwitchChatMessage enqueue from any thread while
    /// checkTwitchMessageQueue dequeues on the frame loop, with no explicit lock.
    /// </summary>
    private static ConcurrentQueue<ParsedTwitchMessage> chatMessageQueue = new ConcurrentQueue<ParsedTwitchMessage>();
    /// <summary>
    /// Decides whether TurnedOnOffByHotkey shows a pushdown when a hotkey switches the feature on
    /// or off.
    /// </summary>
    private static bool showFeatureToggleNotifications = true;

    //Everything else
    private static HotkeyEntry currentlyConfiguringHotkeyEntry = null;
    /// <summary>
    /// Activation ID of the hotkey open in the per-hotkey dialog, always built against the current
    /// main model (Main_&lt;ModelID&gt;_&lt;HotkeyID&gt;). The progress bar and the cancel button
    /// use it to find this hotkey's running cooldown.
    /// </summary>
    private static string currentlyConfiguringActivationID = null;
    /// <summary>
    /// Display name used in the dialog explanation; an empty string when the hotkey has no usable
    /// name.
    /// </summary>
    private static string currentlyConfiguringHotkeyName = string.Empty;
    /// <summary>
    /// Handle to the on/off row of the per-hotkey dialog. updateNumberOfActiveTriggers replaces its
    /// first text line with the active-trigger count, and does nothing while this is null.
    /// </summary>
    private static MultiSelectionItemData onOffItem_CurrentHotkey = null;
    /// <summary>
    /// Handle to the redeem row, kept so selectedRedeem can change the button text after the user
    /// picks a reward.
    /// </summary>
    private static MultiSelectionItemData redeemItem_CurrentHotkey = null;
    /// <summary>
    /// Handle to the power-up row, kept so selectedPowerUp can change its button text.
    /// </summary>
    private static MultiSelectionItemData powerUpItem_CurrentHotkey = null;
    /// <summary>
    /// Handle to the feature switch in the global dialog, so TurnedOnOffByHotkey can move the
    /// toggle while that dialog is open.
    /// </summary>
    private static MultiSelectionItemData onOffItem_Global = null;
    /// <summary>
    /// Non-null while the per-hotkey dialog is open. ShowConfigForHotkey refuses to open a second
    /// dialog while it is set, and HotkeyChanged_CancelCooldown does nothing during that time.
    /// </summary>
    private static MultiSelectionWindowRequest triggerConfigRequest = null;
    /// <summary>
    /// Non-null while the global dialog is open; ShowGlobalTwitchHotkeyConfig opens nothing while
    /// it is set.
    /// </summary>
    private static MultiSelectionWindowRequest globalTwitchTriggerConfigRequest = null;
    /// <summary>
    /// True when the config window was visible before the per-hotkey dialog opened;
    /// closedConfigWindow then shows the config window again.
    /// </summary>
    private static bool showConfigWhenDone = false;
    /// <summary>
    /// False when no active hotkey has at least one text keyword. checkTwitchMessageQueue then
    /// skips matching, and it stops draining after the first message of the frame.
    /// </summary>
    private static bool textTriggersExist = false;
    /// <summary>
    /// Distinct lengths of all text keywords. A chat message whose trimmed, lowercased length is
    /// not in this set is rejected before any hotkey is scanned. Example: keywords !dance and !wave
    /// give {6, 5}, so a four-character message is dropped at once.
    /// </summary>
    private static HashSet<int> textTriggerLengths = new HashSet<int>();
    /// <summary>
    /// Trimmed, lowercased IDs of rewards that some active redeem trigger names.
    /// TwitchEventReceived_ChannelRedeem returns early for any reward not in this set.
    /// </summary>
    private static HashSet<string> redeemIDsWithHotkeys = new HashSet<string>();
    /// <summary>
    /// Trimmed, lowercased power-up IDs with an active trigger; TwitchEventReceived_ChannelPowerUp
    /// filters on it the same way.
    /// </summary>
    private static HashSet<string> powerUpIDsWithHotkeys = new HashSet<string>();
    /// <summary>
    /// IDs of users who followed during this session. A repeat follow only fires hotkeys that allow
    /// repeated follows. The set is cleared entirely once it passes 8,000 entries.
    /// </summary>
    private static HashSet<string> followerIDs = new HashSet<string>();
    /// <summary>
    /// Hotkey whose text-trigger user restriction editor is open. It is set when the editor is
    /// requested and cleared when the trigger dialog reopens, when the wait gives up, or when the
    /// editor could not be opened.
    /// </summary>
    private HotkeyEntry hotkeyThatTextTriggerUserConfigIsBeingShownFor = null;
    /// <summary>
    /// Number of 0.03-second polling ticks spent waiting for the selection window to become ready
    /// after the restriction editor closes; it drives the progress bar and the give-up limit.
    /// </summary>
    private int textTriggerHideTimeCounter = 0;

    /// <summary>
    /// Snapshot made by fillResetInfo just before a triggered hotkey runs. It holds what resetNow
    /// needs to undo the hotkey after its cooldown. Only the field that matches the hotkey's action
    /// is read.
    /// </summary>
    [Serializable]
    private class ResetInfo
    {
        /// <summary>
        /// Set after ExecuteHotkey to whether this activation may be undone. The CooldownRelevant_
        /// methods clear it when the same state is changed by other means, so the reset does not
        /// overwrite that change.
        /// </summary>
        public bool ResetThisActivationAfterCooldown = false;

        /// <summary>
        /// Model position captured before a MoveModel hotkey ran; resetNow moves the model back
        /// here.
        /// </summary>
        public ModelPosition ResetTo_ModelPos;

        /// <summary>
        /// The hotkey's file value, taken as the expression to remove or the item scene to
        /// deactivate on reset.
        /// </summary>
        public String TurnOff_Expression;
        public String TurnOff_ItemScene;
        /// <summary>
        /// Twitch feature that the hotkey toggled; on reset resetNow toggles it once more.
        /// </summary>
        public TwitchFeatureToggleType TurnOff_TwitchFeature;

        /// <summary>
        /// Effect preset that was active before the hotkey ran. An empty string means none was
        /// active, and resetNow then clears the effect values instead of loading a preset.
        /// </summary>
        public String ResetTo_EffectPreset;
    }

    /// <summary>
    /// State of the pending switch back to the previous model after a Load VTS Model hotkey fires.
    /// loadModelAfterCooldown is non-null only while such a countdown is pending.
    /// </summary>
    [Serializable]
    private class OutstandingModelLoad
    {
        /// <summary>
        /// Prompt shown during the countdown. It is null when the prompt is hidden by setting,
        /// could not be shown, or was answered.
        /// </summary>
        public YesNoImageRequest ActiveRequest = null;
        public String ModelToResetToName = null;
        public ModelLoadPositionType ModelLoadType;
        /// <summary>
        /// A value of -1 marks unset. autoResetToModel sets Total and Remaining to the cooldown
        /// seconds and Elapsed to 0. Update then adds Time.deltaTime to Elapsed and recomputes
        /// Remaining, clamped at 0. Only the log uses these numbers; the switch itself is timed by
        /// Invoke.
        /// </summary>
        public float ModelResetTimeTotal = -1.0f;
        public float ModelResetTimeElapsed = -1.0f;
        public float ModelResetTimeRemaining = -1.0f;
        /// <summary>
        /// Model ID handed to VTubeStudioModelLoader when the countdown fires; resetModelCountdown
        /// does nothing while it is null.
        /// </summary>
        public String ModelToResetToModelID = "";
    }

    /// <summary>
    /// One active Twitch-triggerable hotkey on one specific loaded model, created during the list
    /// rebuild. It bundles the model, the hotkey entry, its trigger settings, parsed keywords, the
    /// running cooldown time and the reset snapshot.
    /// </summary>
    [Serializable]
    private class TwitchActivatableHotkey
    {
        /// <summary>
        /// Log label of the form "&lt;model name&gt;       &lt;hotkey name&gt;", followed by "
        /// [Item]" for item models.
        /// </summary>
        public String Name;
        /// <summary>
        /// Key that identifies this hotkey on this model instance across list rebuilds; see
        /// SetActivationID.
        /// </summary>
        public String ActivationID;
        public bool IsMainModel;
        public String ItemInstanceUUID;
        public VTubeStudioModel Model;
        public HotkeyEntry Hotkey;
        public TwitchTriggers Triggers;
        /// <summary>
        /// True when the text trigger is on and its text is not blank. Matching still requires
        /// TextTriggers to contain the message.
        /// </summary>
        public bool HasTextTrigger;
        /// <summary>
        /// Seconds elapsed in the current cooldown; triggerNow sets it to 0 when a cooldown starts.
        /// </summary>
        public float PassedCooldownSeconds = 0.0f;
        /// <summary>
        /// Lowercased keywords without duplicates. The set is empty, never null, after a rebuild
        /// when no text trigger applies.
        /// </summary>
        public HashSet<string> TextTriggers;
        /// <summary>
        /// Replaced by fillResetInfo each time triggerNow gets past the cooldown check.
        /// </summary>
        public ResetInfo Reset;

        /// <summary>
        /// Builds a key that is unique per model instance and hotkey:
        /// Main_&lt;ModelID&gt;_&lt;HotkeyID&gt; for the main model and
        /// Item_&lt;ItemInstanceUUID&gt;_&lt;HotkeyID&gt; for items. The same hotkey on two item
        /// instances therefore has separate cooldowns. Model and Hotkey must already be set. For
        /// items the UUID is also stored, which unloaded() uses to drop that item's cooldowns.
        /// </summary>
        internal void SetActivationID()
        {
            ActivationID = IsMainModel ? "Main_" + Model.ModelJSON.ModelID : "Item_" + Model.ModelJSON.ItemSettings.ItemInfo.ItemInstanceUUID;
            ActivationID += "_" + Hotkey.HotkeyID;
            if (!IsMainModel)
            {
                ItemInstanceUUID = Model.ModelJSON.ItemSettings.ItemInfo.ItemInstanceUUID;
            }
        }

        /// <summary>
        /// ID the dialog uses to find a cooldown for a hotkey, always computed against the current
        /// main model. The dialog's lookups only consider main-model entries. If the model or the
        /// hotkey is missing, a fixed placeholder is returned; it starts with Main_ but carries no
        /// model or hotkey ID.
        /// </summary>
        public static String GetActivationIDForHotkeyInMainModel(HotkeyEntry hotkeyEntry)
        {
            VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
            if (mainModel != null && hotkeyEntry != null)
            {
                return "Main_" + mainModel.ModelJSON.ModelID + "_" + hotkeyEntry.HotkeyID;
            }
            return "Main_InvalidHotkeyOrMainModel";
        }
    }

    /// <summary>
    /// Bounds and defaults for the per-hotkey sliders. Cooldown runs from 1 to 600 seconds with a
    /// default of 30. The gift-sub range is 1–100. The bit range is 1–3,000, and a bit range whose
    /// max sits at 3,000 is treated as open-ended by TwitchEventReceived_Cheer.
    /// </summary>
    public static class TwitchTriggerDefaults
    {
        internal static readonly MinMaxDefault MIN_MAX_DEFAULT_COOLDOWN = new MinMaxDefault(1, 600, 30);

        internal static readonly MinMax MIN_MAX_GIFTSUB_TRIGGER = new MinMax(1, 100);
        internal static readonly MinMax DEFAULT_GIFTSUB_TRIGGER = new MinMax(1, 100);
        internal static readonly float DEFAULT_GIFTSUB_REQUIRED_RANGE = 0f;

        /// <summary>
        /// Upper end of the bit slider; the same number doubles as the marker for an unlimited
        /// range.
        /// </summary>
        internal static readonly MinMax MIN_MAX_BIT_TRIGGER = new MinMax(1, 3_000);
        internal static readonly MinMax DEFAULT_BIT_TRIGGER = new MinMax(1, 100);
        internal static readonly float DEFAULT_BIT_REQUIRED_RANGE = 0f;
    }

    #endregion State

    //Constants
    #region Constants
    public const String LOG_TAG = "[TwitchHotkeys]";
    public const String TWITCH_HOTKEY_HELP_URL = "https://docs.example/wiki/Twitch-Hotkey-Triggers";
    /// <summary>
    /// TimeSpan custom format in which the escaped colon gives minutes:seconds, so 95 seconds
    /// prints as 01:35. The 600-second cooldown cap keeps the value below one hour.
    /// </summary>
    private const String TIME_FORMAT_MM_SS = "mm\\:ss";
    /// <summary>
    /// Defaults used when ConfigManager has no stored value for these keys.
    /// </summary>
    public const bool DEFAULT_ON_OFF = true;
    public const bool DEFAULT_LOG_TWITCH_CHAT = false;
    public const bool DEFAULT_SHOW_NOTIFICATIONS = true;
    #endregion Constants

    //References
    #region References
    private static InfoWindowNamespace.InfoWindow infoWindow;
    private static TwitchRedeemController redeemController;
    private static TwitchPowerupController powerUpController;
    private static MultiSelectionWindow multiSelectionWindow;
    private static VTubeStudioModelSelection modelSelectionBar;
    private static HotkeyManager hotkeyManager;
    private static Live2DItemManager live2DItemManager;
    private static ConfigTab_Hotkeys hotkeyConfigTab;
    #endregion References

    //Fields
    #region Fields
    [SerializeField]
    private OutstandingModelLoad loadModelAfterCooldown;
    private bool temporarilyDoNotCancelModelLoadCooldown = false;

    public Texture2D TwitchIconTexture;
    public RectTransform TwitchConnectionUI;
    public TwitchInteraction twitchInteraction;
    public TransformController TransformController;
    public ItemController ItemManager;
    public Color CooldownBarColor;
    public Color ResetBarColor;
    #endregion Fields

    //Startup
    #region Startup
    private void Awake()
    {
        // Registering in Awake lets other components call Instance() from their own Start.
        InitializeSingleton(this);
    }

    void Start()
    {
        // Collaborators are looked up in Start, which Unity runs after Awake, so the other
        // singletons are registered by then. The found objects are kept in static fields.
        infoWindow = InfoWindowNamespace.InfoWindow.Instance();
        redeemController = SingletonMonoBehaviour<TwitchRedeemController>.Instance();
        powerUpController = SingletonMonoBehaviour<TwitchPowerupController>.Instance();
        multiSelectionWindow = MultiSelectionWindow.GetInstance();
        modelSelectionBar = GameObject.FindFirstObjectByType<VTubeStudioModelSelection>();
        hotkeyConfigTab = GameObject.FindFirstObjectByType<ConfigTab_Hotkeys>();

        hotkeyManager = GameObject.FindFirstObjectByType<HotkeyManager>();
        live2DItemManager = GameObject.FindFirstObjectByType<Live2DItemManager>();

        // The three global settings are restored from ConfigManager here and re-read each time the
        // global dialog opens.
        featureOn = ConfigManager.GetBool(ConfigManager.C_TW_F_TRIGGERS_ONOFF, DEFAULT_ON_OFF);
        logTwitchChat = ConfigManager.GetBool(ConfigManager.C_TW_F_TRIGGERS_LOG_CHAT, DEFAULT_LOG_TWITCH_CHAT);
        showFeatureToggleNotifications = ConfigManager.GetBool(ConfigManager.C_TW_F_TRIGGERS_SHOW_NOTIFICATIONS, DEFAULT_SHOW_NOTIFICATIONS);

        // The log states the logging setting only as it stands at startup.
        if (featureOn && logTwitchChat)
        {
            Debug.Log(LOG_TAG + " Twitch chat logging is on. While your account is connected and you're logged in, Twitch chat messages and events (sub, follow, etc.) will be logged.");
        }
        else
        {
            Debug.Log(LOG_TAG + " Twitch chat logging is off.");
        }
    }
    #endregion Startup

    //Update
    #region Update
    //Update
    void Update()
    {
        // On platforms without Twitch support nothing advances: queued messages, cooldowns and the
        // model countdown numbers stay as they are.
        if (!PlatformHelper.SupportsTwitch)
        {
            return;
        }
        if (twitchConnected)
        {
            // Chat matching runs on the frame loop, so the hotkeys it triggers are executed on the
            // same thread as the rest of Update.
            checkTwitchMessageQueue();
        }
        if (hotkeyCooldowns.Count > 0)
        {
            // Skipped when no cooldown is running, which avoids two list passes per frame.
            checkHotkeyCooldowns();
        }
        // Only refreshes the numbers used by logModelResetRepeatedly; the actual model switch is
        // scheduled with Invoke in autoResetToModel.
        if (loadModelAfterCooldown != null)
        {
            loadModelAfterCooldown.ModelResetTimeElapsed += Time.deltaTime;
            loadModelAfterCooldown.ModelResetTimeRemaining = (loadModelAfterCooldown.ModelResetTimeTotal - loadModelAfterCooldown.ModelResetTimeElapsed).ClampBetween(0f, float.MaxValue);
        }
    }

    /// <summary>
    /// Adds the frame time to every running cooldown and removes the ones that reached their
    /// length. The first pass only detects expiry. The second pass iterates a ToList copy so
    /// entries can be removed from hotkeyCooldowns during the loop. Example: CooldownSeconds 30
    /// with 29.99 passed and a 0.02-second frame gives 30.01, so the entry is removed in this
    /// frame.
    /// </summary>
    private void checkHotkeyCooldowns()
    {
        float deltaTime = Time.deltaTime;
        bool aCooldownHasTimedOut = false;

        // If any cooldowns have timed out then run 2nd pass
        foreach (TwitchActivatableHotkey hotkeyCooldown in hotkeyCooldowns)
        {
            hotkeyCooldown.PassedCooldownSeconds += deltaTime;
            // The clamped difference is at most 0 exactly when PassedCooldownSeconds has reached
            // CooldownSeconds, the same test the second pass filters on.
            if ((hotkeyCooldown.Triggers.CooldownSeconds - hotkeyCooldown.PassedCooldownSeconds).ClampBetween(0f, float.MaxValue) <= 0f)
            {
                aCooldownHasTimedOut = true;
            }
        }
        var hotkeysToReset = default(List<TwitchActivatableHotkey>);
        if (aCooldownHasTimedOut)
        {
            hotkeysToReset = new List<TwitchActivatableHotkey>();
            // Only expired entries are taken, so cooldowns still running keep their accumulated
            // time.
            foreach (var hotkeyCooldownToRemove in hotkeyCooldowns.Where(timerToCheck => timerToCheck.Triggers.CooldownSeconds <= timerToCheck.PassedCooldownSeconds).ToList())
            {
                // Also reset, if that needs to happen
                if (hotkeyCooldownToRemove.Triggers.ResetActive && hotkeyCooldownToRemove.Reset.ResetThisActivationAfterCooldown)
                {
                    hotkeysToReset.Add(hotkeyCooldownToRemove);
                }
                hotkeyCooldowns.Remove(hotkeyCooldownToRemove);
            }
        }
        // Run the resets for those hotkeys outside the loop
        if (hotkeysToReset?.Count > 0)
        {
            foreach (var hotkeyToReset in hotkeysToReset)
            {
                resetNow(hotkeyToReset);
            }
        }
    }

    /// <summary>
    /// Takes queued chat messages one at a time while connected. It stops for this frame when the
    /// queue is empty or a dequeued message is invalid; the invalid message is dropped. When no
    /// text triggers exist it also stops right after the first message, leaving later ones for the
    /// next frames. Each message is logged first when logging is on, then matched whole against
    /// every hotkey's keyword set.
    /// </summary>
    private void checkTwitchMessageQueue()
    {
        // The connection flag is re-checked on every iteration.
        while (twitchConnected)
        {
            ParsedTwitchMessage twitchChatMessage;
            // TryDequeue does not block; false means the queue is empty at this moment.
            bool gotMessageFromQueue = chatMessageQueue.TryDequeue(out twitchChatMessage);
            if (!gotMessageFromQueue || !twitchChatMessage.IsValid)
            {
                return;
            }

            if (logTwitchChat)
            {
                // Role tags that are printed in front of the sender name when chat logging is on.
                String artistString = twitchChatMessage.IsArtist ? "[Art]" : "";
                String modString = twitchChatMessage.IsMod ? "[Mod]" : "";
                String vipString = twitchChatMessage.IsVIP ? "[VIP]" : "";
                String youString = twitchChatMessage.IsBroadcaster ? "[You]" : "";
                String subString = twitchChatMessage.IsSub ? "[Sub]" : "";
                string bitString = twitchChatMessage.Bits > 0 ? $", message had {twitchChatMessage.Bits} bits" : "";
                string joined = youString + modString + subString + artistString + vipString;
                // Keeps exactly one space on each side of the tags. With no tags the text reads
                // "from Name"; with tags it reads "from [Mod][Sub] Name".
                if (StringHelper.IsNullOrEmptyOrWhitespace(joined))
                {
                    joined = " ";
                }
                else
                {
                    joined = " " + joined + " ";
                }

                String subMonths = "(subbed for " + twitchChatMessage.SubMonths + " months" + bitString + ")";
                Debug.Log(LOG_TAG + " Got chat message from" + joined + twitchChatMessage.DisplayName + " " + subMonths + ": \"" + twitchChatMessage.Message + "\"");
            }

            if (!textTriggersExist)
            {
                return;
            }
            // Trimmed and lowercased to match how keywords are stored during the rebuild.
            String lowerMessage = StringHelper.TrimAndLower(twitchChatMessage.Message);
            // Quick filter: the message must be non-empty, not only whitespace, and have a length
            // that some keyword has. Only the whole message counts as a command, so "!dance
            // please" does not match the keyword !dance.
            bool hasSeriousTriggerWord = lowerMessage != null && lowerMessage.Length >= 1 && textTriggerLengths.Contains(lowerMessage.Length) && !StringHelper.IsNullOrEmptyOrWhitespace(lowerMessage);
            if (hasSeriousTriggerWord)
            {
                // ToList copies twitchTriggerableHotkeys first, so changes made to that list while
                // hotkeys run do not affect this enumeration. Each matching hotkey is checked and
                // fired on its own.
                var triggeredHotkeys = twitchTriggerableHotkeys.ToList().Where(th => th.HasTextTrigger && th.TextTriggers.Contains(lowerMessage));
                foreach (TwitchActivatableHotkey hotkeyCommandTriggered in triggeredHotkeys)
                {
                    bool userIsAuthorized = true;
                    // The role and user check applies only when the hotkey has a user restriction
                    // turned on; otherwise anyone may trigger it.
                    if (hotkeyCommandTriggered.Triggers.UseTextTriggerUserTypeRestriction)
                    {
                        userIsAuthorized = checkIfUserCanTrigger(twitchChatMessage, hotkeyCommandTriggered);
                    }

                    if (userIsAuthorized)
                    {
                        // Null user fields become the text NULL so the trigger log can always
                        // print them.
                        String userName = twitchChatMessage.UserName == null ? "NULL" : twitchChatMessage.UserName;
                        String userID = twitchChatMessage.UserID == null ? "NULL" : twitchChatMessage.UserID;
                        triggerNow(hotkeyCommandTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.ChatCommand, userName: userName, userID: userID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides whether the sender matches any allowed group or list of a hotkey's restriction. Any
    /// missing message field, trigger object, restriction object or list returns false, even when a
    /// role flag would match. Role flags are checked as independent alternatives. The ID and name
    /// lists are compared against the sender's trimmed, lowercased value with an ordinal
    /// case-insensitive comparison, so a list entry Viewer_1 allows a sender named viewer_1.
    /// </summary>
    private bool checkIfUserCanTrigger(ParsedTwitchMessage message, TwitchActivatableHotkey hotkey)
    {
        if (message == null || message.UserID == null || message.UserName == null || hotkey.Triggers == null
          || hotkey.Triggers.RestrictTextTriggerTo == null || hotkey.Triggers.RestrictTextTriggerTo.UserIDs == null || hotkey.Triggers.RestrictTextTriggerTo.UserNames == null)
        {
            return false;
        }
        // With the restriction turned off every sender is allowed.
        if (!hotkey.Triggers.UseTextTriggerUserTypeRestriction)
        {
            return true;
        }
        TwitchTriggerRestriction restrictions = hotkey.Triggers.RestrictTextTriggerTo;
        if (restrictions.Allowed_You && message.IsBroadcaster)
        {
            return true;
        }
        if (restrictions.Allowed_Mods && message.IsMod)
        {
            return true;
        }
        if (restrictions.Allowed_Subs && message.IsSub)
        {
            return true;
        }
        if (restrictions.Allowed_VIPs && message.IsVIP)
        {
            return true;
        }
        if (restrictions.Allowed_Artists && message.IsArtist)
        {
            return true;
        }
        // A list only counts when its Allowed_ switch is on and it is non-empty; empty sender IDs
        // or names are never compared.
        if (message.UserID.Length > 0 && restrictions.Allowed_UserIDs && restrictions.UserIDs.Count > 0 && restrictions.UserIDs.Contains(StringHelper.TrimAndLower(message.UserID), StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }
        if (message.UserName.Length > 0 && restrictions.Allowed_UserNames && restrictions.UserNames.Count > 0 && restrictions.UserNames.Contains(StringHelper.TrimAndLower(message.UserName), StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }
        return false;
    }

    #endregion Update

    //Config Window Sub-Dialog
    #region Config Window Sub-Dialog
    public void ShowConfigForHotkey(HotkeyEntry hotkeyEntry)
    {
        // Opens the per-hotkey Twitch trigger dialog. It hides the config window and the model
        // bar, stores the hotkey in the static currentlyConfiguring fields that every row callback
        // reads, and adds one row per setting filled with the current values. It warns when the
        // account is not connected or the feature is off, then shows the window and fills in the
        // active-trigger count. Only one such dialog can be open at a time.
        if (!PlatformHelper.SupportsTwitch)
        {
            return;
        }
        // A dialog is already open; the request is ignored rather than replacing the open dialog's
        // state.
        if (triggerConfigRequest != null)
        {
            return;
        }
        // Remembers whether the config window was visible so closedConfigWindow can show it again.
        showConfigWhenDone = ConfigWindowController.IsConfigWindowVisible();
        if (showConfigWhenDone)
        {
            ConfigWindowController.Instance().Hide();
        }
        // The model selection bar is hidden immediately before the dialog appears.
        if (modelSelectionBar.IsModelSelectionBarVisible())
        {
            modelSelectionBar.HideModelBarImmediately();
        }

        // This state must be set before the window is shown, because row callbacks and the
        // progress bar callback read it as soon as the window is live.
        configOpenForAHotkey = true;
        currentlyConfiguringHotkeyEntry = hotkeyEntry;
        currentlyConfiguringActivationID = TwitchActivatableHotkey.GetActivationIDForHotkeyInMainModel(hotkeyEntry);
        // A name that is null or only whitespace becomes an empty string, which
        // updateNumberOfActiveTriggers later shows as a no-name placeholder.
        currentlyConfiguringHotkeyName = hotkeyEntry.Name == null || StringHelper.IsNullOrEmptyOrWhitespace(hotkeyEntry.Name) ? String.Empty : hotkeyEntry.Name;

        triggerConfigRequest = new MultiSelectionWindowRequest();
        triggerConfigRequest.IconTextureAboveList = new Tuple<Texture2D, bool, bool>(TwitchIconTexture, true, false);
        triggerConfigRequest.AllowedItems = -1;
        triggerConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        triggerConfigRequest.HideCancelButton = true;
        triggerConfigRequest.ShowHelp = true;
        triggerConfigRequest.HelpString = L.GetString("hotkey_twitch_main_help");
        triggerConfigRequest.HelpURL = TWITCH_HOTKEY_HELP_URL;
        // The count of active triggers starts as 0 here and is replaced by
        // updateNumberOfActiveTriggers right after the window is shown.
        triggerConfigRequest.ExplanationString = string.Format(L.GetString("hotkey_twitch_name_set"),
                                                               currentlyConfiguringHotkeyName,
                                                               StringHelper.Emphasis("0"));
        triggerConfigRequest.TopButtonText = L.GetString("m_general_test");
        // The top Test button runs clickedTopButton, which fires this hotkey through the normal
        // trigger path.
        triggerConfigRequest.MainTopButtonClickedCallback = clickedTopButton;
        // Closing the window in any way runs closedConfigWindow, which clears all dialog state.
        triggerConfigRequest.WindowClosedCallback = closedConfigWindow;
        triggerConfigRequest.ShowTopButton = true;
        triggerConfigRequest.DeactivateSecondaryBackground = true;
        triggerConfigRequest.HasTopOnOffIndicator = true;
        triggerConfigRequest.HideFilterField = true;
        // The top indicator reads the hotkey's main Active switch through
        // onOffTopIndicatorCallback.
        triggerConfigRequest.TopOnOffIndicatorCallback = onOffTopIndicatorCallback;
        // Progress bar A shows the running cooldown of this hotkey. The first callback refreshes
        // the bar; the second cancels the cooldown when the user clicks it.
        triggerConfigRequest.ProgressBarA = new MultiSelectionWindowFillBarConfig(true, true, callback_SetNewCooldownProgressNow, callback_UserClickedCancelCooldown);
        triggerConfigRequest.ProgressBarB = null;

        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SectionDivider_______________________________________________________________________________________("Config: On/Off")
                            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
                            .SetFirstLine(L.GetString("on_off_general_m"));
        // The handle to this row is kept because its first line is later replaced with the
        // active-trigger count.
        onOffItem_CurrentHotkey = triggerConfigRequest.AddNewItemWithIDFromBuilder()
                                          .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                                          .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                          .SetFirstLine(L.GetString("general_active"))
                                          .SetOnOffCallback(twitchHotkeyModified_OnOff)
                                          .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.Active)
                                          .SetInitiallyOn(hotkeyEntry.TwitchTriggers.Active);

        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SectionDivider_______________________________________________________________________________________("Config: General ")
                            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
                            .SetFirstLine(L.GetString("general_config_ms"));
        // Cooldown row: an on/off switch with a value limited to 1–600 seconds (default 30).
        // twitchHotkeyModified_Cooldown stores both values when the slider is released.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffValue)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("cooldown_general_m"))
                            .SetSecondLine(L.GetString("cooldown_explanation_m"))
                            .SetValueChangedCallback(twitchHotkeyModified_Cooldown)
                            .SetMinValue(TwitchTriggerDefaults.MIN_MAX_DEFAULT_COOLDOWN.Min)
                            .SetMaxValue(TwitchTriggerDefaults.MIN_MAX_DEFAULT_COOLDOWN.Max)
                            .SetDefaultValue(TwitchTriggerDefaults.MIN_MAX_DEFAULT_COOLDOWN.Default)
                            .SetInitialValue(hotkeyEntry.TwitchTriggers.CooldownSeconds)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.CooldownActive)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.CooldownActive);
        // The supported actions are listed in the help text, the same list the reset warning
        // shows.
        String resetSupportedHotkeyString = getResetSupportedHotkeyString();
        // Reset-after-cooldown row. Its help text lists the actions that resetNow can undo.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                            .SetFirstLine(L.GetString("tw_hk_reset_after_secs_1"))
                            .SetSecondLine(L.GetString("tw_hk_reset_after_secs_2"))
                            .SetHelpLine(L.GetString("tw_hk_reset_after_secs_3") + "\n\n" + L.GetString("tw_hk_reset_after_secs_4") + "\n" + StringHelper.EmphasisNonBold(resetSupportedHotkeyString))
                            .SetHelpURLMoreInfo(TWITCH_HOTKEY_HELP_URL)
                            .SetOnOffCallback(twitchHotkeyModified_ResetAfterCooldownIsOver)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.ResetActive)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.ResetActive);
        // Controls whether autoResetToModel shows the cancelable countdown prompt for Load VTS
        // Model hotkeys.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                            .SetFirstLine(L.GetString("tw_hk_reset_hide_notifications_1"))
                            .SetHelpLine(L.GetString("tw_hk_reset_hide_notifications_2"))
                            .SetHelpURLMoreInfo(TWITCH_HOTKEY_HELP_URL)
                            .SetOnOffCallback(twitchHotkeyModified_HideModelResetDialog)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.HideModelResetDialog)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.HideModelResetDialog);

        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SectionDivider_______________________________________________________________________________________("Config: Triggers")
                            .SetRequestType(MultiSelectionRequestUIEntryType.SectionTitleSpecial)
                            .SetSectionTitleType(MultiSelectionItemSectionDividerType.Default)
                            .SetFirstLine(L.GetString("general_twitch_triggers"));
        //Sub Trigger
        bool isGiftSubTriggerActive = hotkeyEntry.TwitchTriggers.Active_GiftSubTrigger;
        // The gift-sub range uses whole numbers within 1–100, and its max is not treated as
        // infinite.
        MinMaxValues giftSubRange = hotkeyEntry.TwitchTriggers.Trigger_GiftSubTrigger;
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_giftsub_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_amount_within_range_m"))
                            .SetOnlyIntegers(true)
                            .SetMinValue(TwitchTriggerDefaults.MIN_MAX_GIFTSUB_TRIGGER.Min)
                            .SetMaxValue(TwitchTriggerDefaults.MIN_MAX_GIFTSUB_TRIGGER.Max)
                            .SetCurrentRange(giftSubRange.Min, giftSubRange.Max)
                            .SetInitialRange(giftSubRange.Min, giftSubRange.Max)
                            .SetInitiallyOn(isGiftSubTriggerActive)
                            .SetCurrentlyOn(isGiftSubTriggerActive)
                            .SetRangeMaxConsideredInfinite(false)
                            .SetDefaultRange(TwitchTriggerDefaults.DEFAULT_GIFTSUB_TRIGGER.Min, TwitchTriggerDefaults.DEFAULT_GIFTSUB_TRIGGER.Max)
                            .SetRequiredRangeMinimum(TwitchTriggerDefaults.DEFAULT_GIFTSUB_REQUIRED_RANGE)
                            .SetRangeChangedCallback(twitchHotkeyModified_SubTrigger);
        //Bit Trigger
        bool isBitTriggerActive = hotkeyEntry.TwitchTriggers.Active_BitTrigger;
        MinMaxValues bitRange = hotkeyEntry.TwitchTriggers.Trigger_BitTrigger;
        // The bit range is marked open-ended at its max of 3,000, which TwitchEventReceived_Cheer
        // mirrors by ignoring the range when Max equals that cap.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffRange)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_bit_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_amount_within_range_m"))
                            .SetOnlyIntegers(true)
                            .SetMinValue(TwitchTriggerDefaults.MIN_MAX_BIT_TRIGGER.Min)
                            .SetMaxValue(TwitchTriggerDefaults.MIN_MAX_BIT_TRIGGER.Max)
                            .SetCurrentRange(bitRange.Min, bitRange.Max)
                            .SetInitialRange(bitRange.Min, bitRange.Max)
                            .SetInitiallyOn(isBitTriggerActive)
                            .SetCurrentlyOn(isBitTriggerActive)
                            .SetRangeMaxConsideredInfinite(true)
                            .SetDefaultRange(TwitchTriggerDefaults.DEFAULT_BIT_TRIGGER.Min, TwitchTriggerDefaults.DEFAULT_BIT_TRIGGER.Max)
                            .SetRequiredRangeMinimum(TwitchTriggerDefaults.DEFAULT_BIT_REQUIRED_RANGE)
                            .SetRangeChangedCallback(twitchHotkeyModified_BitTrigger);
        //Redeem Trigger
        bool redeemTriggerActive = hotkeyEntry.TwitchTriggers.Active_RedeemTrigger;
        // The button shows the saved reward name, a red "missing" marker if the reward is not
        // found, or a prompt when none is set.
        var redeemButtonText = getRedeemButtonText(hotkeyEntry.TwitchTriggers.Trigger_Redeem_ID, hotkeyEntry.TwitchTriggers.Trigger_Redeem_Name);
        // The handle is kept so selectedRedeem can change the button text after a reward is
        // picked.
        redeemItem_CurrentHotkey = triggerConfigRequest.AddNewItemWithIDFromBuilder()
                                           .SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
                                           .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                           .SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
                                           .SetInitiallyOn(redeemTriggerActive)
                                           .SetCurrentlyOn(redeemTriggerActive)
                                           .SetFirstLine(L.GetString("tw_hk_redeem_trigger_1"))
                                           .SetSecondLine(L.GetString("tw_hk_redeem_trigger_2"))
                                           .SetGenericButtonText(redeemButtonText)
                                           .SetDefaultText(string.Empty)
                                           .SetGenericButtonCallback(twitchHotkeyModified_RedeemButtonClicked)
                                           .SetOnOffCallback(twitchHotkeyModified_RedeemToggled);
        //PowerUp Trigger
        bool powerUpTriggerActive = hotkeyEntry.TwitchTriggers.Active_PowerUpTrigger;
        var powerUpButtonText = getPowerUpButtonText(hotkeyEntry.TwitchTriggers.Trigger_PowerUp_ID, hotkeyEntry.TwitchTriggers.Trigger_PowerUp_Name);
        // Same layout as the redeem row, but backed by the power-up controller and the PowerUp
        // fields.
        powerUpItem_CurrentHotkey = triggerConfigRequest.AddNewItemWithIDFromBuilder()
                                           .SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
                                           .SetInfoType(MultiSelectionRequestUIInfoType.None)
                                           .SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
                                           .SetInitiallyOn(powerUpTriggerActive)
                                           .SetCurrentlyOn(powerUpTriggerActive)
                                           .SetFirstLine(L.GetString("tw_hk_powerup_trigger_1"))
                                           .SetSecondLine(L.GetString("tw_hk_powerup_trigger_2"))
                                           .SetGenericButtonText(powerUpButtonText)
                                           .SetDefaultText(string.Empty)
                                           .SetGenericButtonCallback(twitchHotkeyModified_PowerUpButtonClicked)
                                           .SetOnOffCallback(twitchHotkeyModified_PowerUpToggled);
        //Text Trigger
        bool textTriggerIsActive = hotkeyEntry.TwitchTriggers.Active_TextCommandTrigger;
        // The stored trigger text is shortened if it is longer than 10,000 characters before it is
        // placed in the text field.
        var shortenedTextCommandTrigger = StringHelper.ShortenIfLongerThan(hotkeyEntry.TwitchTriggers.Trigger_TextCommandTrigger, 10_000);
        // Text trigger row: the help text describes space-separated, case-insensitive keywords,
        // which the rebuild splits and lowercases.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffText)
                            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
                            .SetFirstLine(L.GetString("tw_hk_text_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_text_trigger_2"))
                            .SetHelpLine(L.GetString("tw_hk_text_trigger_3") + " " + L.GetString("space_sep_g") + " " + L.GetString("string_m_case_insensitive"))
                            .SetHelpURLMoreInfo(TWITCH_HOTKEY_HELP_URL)
                            .SetCurrentText(shortenedTextCommandTrigger)
                            .SetTextChangedCallback(twitchHotkeyModified_TextTriggerTextChanged)
                            .SetOnOffCallback(twitchHotkeyModified_TextTriggerOnOff)
                            .SetInitiallyOn(textTriggerIsActive)
                            .SetCurrentlyOn(textTriggerIsActive);
        // The button summarizes who may use the text command; see
        // getTwitchTextUserRestrictionButtonText.
        var userTypeButtonText = getTwitchTextUserRestrictionButtonText(hotkeyEntry.TwitchTriggers);
        // The switch toggles the restriction on or off, and the button opens the user type editor.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffGenericButton)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_text_trigger_restriction_1"))
                            .SetSecondLine(L.GetString("tw_hk_text_trigger_restriction_2"))
                            .SetGenericButtonText(userTypeButtonText)
                            .SetGenericButtonCallback(twitchHotkeyModified_ShowUserTypeSelection)
                            .SetOnOffCallback(twitchHotkeyModified_TextTriggerRestrictionOnOff)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.UseTextTriggerUserTypeRestriction)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.UseTextTriggerUserTypeRestriction);

        //Sub Only Trigger
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_text_sub_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_text_sub_trigger_2"))
                            .SetOnOffCallback(twitchHotkeyModified_SubTriggerOnOff)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.Active_SubTrigger)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.Active_SubTrigger);
        //Follow
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_follow_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_follow_trigger_2"))
                            .SetOnOffCallback(twitchHotkeyModified_FollowTriggerOnOff)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.Active_FollowTrigger)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.Active_FollowTrigger);
        //Allow Repeated Follows
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_repeat_follow_a_1"))
                            .SetSecondLine(L.GetString("tw_hk_repeat_follow_a_2"))
                            .SetOnOffCallback(twitchHotkeyModified_AllowRepeatedFollows)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.AllowRepeatedFollow)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.AllowRepeatedFollow);
        //Raid Trigger
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_raid_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_raid_trigger_2"))
                            .SetOnOffCallback(twitchHotkeyModified_RaidTriggerOnOff)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.Active_RaidTrigger)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.Active_RaidTrigger);
        //Shoutout Trigger
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_shoutout_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_shoutout_trigger_2"))
                            .SetOnOffCallback(twitchHotkeyModified_ShoutoutTriggerOnOff)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.Active_ShoutoutTrigger)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.Active_ShoutoutTrigger);
        //Ad Started Trigger
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
                            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                            .SetInfoType(MultiSelectionRequestUIInfoType.None)
                            .SetFirstLine(L.GetString("tw_hk_adbreak_trigger_1"))
                            .SetSecondLine(L.GetString("tw_hk_adbreak_trigger_2"))
                            .SetOnOffCallback(twitchHotkeyModified_AdbreakTriggerOnOff)
                            .SetInitiallyOn(hotkeyEntry.TwitchTriggers.Active_AdbreakTrigger)
                            .SetCurrentlyOn(hotkeyEntry.TwitchTriggers.Active_AdbreakTrigger);

        // Shows a Yes/No prompt over the dialog when the account is not fully connected or the
        // feature is globally off. line1 gathers one sentence per problem, line3 picks a matching
        // suggestion, and a combined suggestion replaces it when both apply. Answering Yes goes to
        // the Twitch connection UI.
        bool isTwitchAccountConnected = twitchInteraction.GetState() == TwitchConnectionState.BothConnected;
        if (!isTwitchAccountConnected || !featureOn)
        {
            String line1 = "";
            String line2 = L.GetString("hotkey_twitch_not_logged_in_info");
            String line3 = "";
            if (!isTwitchAccountConnected)
            {
                line1 += L.GetString("login_mm_1") + " ";
                line3 = L.GetString("login_mm_2");
            }
            if (!featureOn)
            {
                line1 += L.GetString("hotkey_twitch_global_turned_off") + " ";
                line3 = L.GetString("login_mm_3");
            }
            if (!isTwitchAccountConnected && !featureOn)
            {
                line3 = L.GetString("login_mm_4");
            }
            var prompString = StringHelper.SizePercent(line1 + "\n\n" + line2, 102) + "\n\n\n" + StringHelper.EmphasisNonBold(StringHelper.SizePercent(line3, 123));
            SingletonMonoBehaviour<YesNo>.Instance().Ask(selectedLogInToTwitchYesOrNo, prompString);
        }

        // The window is shown after any prompt is queued, and the count update runs once the
        // window's UI exists.
        multiSelectionWindow.ShowForResult(triggerConfigRequest);
        updateNumberOfActiveTriggers();
    }

    /// <summary>
    /// Refreshes progress bar A for the hotkey being edited and hides the bar when it has no
    /// running cooldown. Example: a 30-second cooldown with 12.4 seconds passed has 17.6 remaining,
    /// giving progress 1 − 17.6/30 ≈ 0.41. The whole-second values 30 and 12 produce the texts
    /// "00:18" remaining and "00:12  /  00:30".
    /// </summary>
    private void callback_SetNewCooldownProgressNow(GenericFillBar fillBar)
    {
        bool hotkeyCurrentlyHasCooldown = false;
        foreach (var entry in hotkeyCooldowns)
        {
            // Only main-model entries are compared, because the activation ID was built from the
            // main model.
            if (entry.IsMainModel && StringHelper.EQ(entry.ActivationID, currentlyConfiguringActivationID))
            {
                hotkeyCurrentlyHasCooldown = true;

                var cooldown = (entry.Triggers.CooldownSeconds - entry.PassedCooldownSeconds).ClampBetween(0f, float.MaxValue);
                // Keeps the remaining time from exceeding the total, so the computed progress
                // stays at or above 0 before the clamp.
                if (entry.Triggers.CooldownSeconds < cooldown)
                {
                    cooldown = entry.Triggers.CooldownSeconds;
                }
                // Adds the reset symbol and text only while this activation is still marked to be
                // undone.
                string resetStr = entry.Reset != null && entry.Triggers.ResetActive && entry.Reset.ResetThisActivationAfterCooldown ? StringHelper.EmphasisNonBold("♻ " + L.GetString("m_reset_after_c_cooldown") + "    ") : "";

                // triggerNow only adds an entry whose CooldownSeconds was above 0, which keeps the
                // divisor non-zero for entries it created.
                var mappedProgress = (1.0f - (cooldown / entry.Triggers.CooldownSeconds)).Clamp01();
                fillBar.SetProgress(mappedProgress);
                fillBar.SetColor(CooldownBarColor);

                // Truncation to whole seconds keeps the mm:ss texts steady between frames.
                int totalCooldown = (int)entry.Triggers.CooldownSeconds;
                int passedCooldown = (int)entry.PassedCooldownSeconds;

                TimeSpan remainingTime = TimeSpan.FromSeconds(totalCooldown - passedCooldown);
                TimeSpan totalTime = TimeSpan.FromSeconds((int)totalCooldown);
                TimeSpan passedTime = TimeSpan.FromSeconds((int)passedCooldown);

                fillBar.SetTextA(string.Format(L.GetString("on_cooldown_tw_m"), StringHelper.Bold(remainingTime.ToString(TIME_FORMAT_MM_SS))));
                fillBar.SetTextB(resetStr + StringHelper.Bold(passedTime.ToString(TIME_FORMAT_MM_SS)) + "  /  " + StringHelper.Bold(totalTime.ToString(TIME_FORMAT_MM_SS)));
            }
        }
        // The bar is shown only while a matching cooldown exists.
        fillBar.SetVisible(hotkeyCurrentlyHasCooldown);
    }

    /// <summary>
    /// Click handler of the progress bar; it ends this hotkey's cooldown at once.
    /// </summary>
    private void callback_UserClickedCancelCooldown()
    {
        cancelCooldownForCurrentlyConfiguringHotkey();
    }

    /// <summary>
    /// Removes this hotkey's running cooldown. If the activation was due to be undone, the reset
    /// runs first so the effect is not left in place. triggerNow does not add a second entry with
    /// an ActivationID already present, so at most one entry is found.
    /// </summary>
    private void cancelCooldownForCurrentlyConfiguringHotkey()
    {
        var cooldownToRemove = default(TwitchActivatableHotkey);
        foreach (var entry in hotkeyCooldowns)
        {
            if (entry.IsMainModel && StringHelper.EQ(entry.ActivationID, currentlyConfiguringActivationID))
            {
                cooldownToRemove = entry;
            }
        }
        if (cooldownToRemove != null)
        {
            if (cooldownToRemove.Triggers.ResetActive && cooldownToRemove.Reset.ResetThisActivationAfterCooldown)
            {
                resetNow(cooldownToRemove);
            }
            hotkeyCooldowns.Remove(cooldownToRemove);
        }
    }

    //We must access via callbacks or else the user setting may not update before the window is closed.
    private void twitchHotkeyModified_OnOff(MultiSelectionItem item, bool isOn)
    {
        // Each row callback follows the same pattern: write one TwitchTriggers field of the edited
        // entry, log the change with getLogInfoForHotkey, then call saveModel so the hotkey tab is
        // notified and the count refreshes.
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active = isOn;
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch triggers for hotkey turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Changes are ignored while the slider is dragged; only the release stores the value.
    /// Switching the cooldown off ends any running cooldown at once, including its pending reset.
    /// </summary>
    private void twitchHotkeyModified_Cooldown(MultiSelectionItem item, GenericSlider slider, bool dragging, bool isOn, float value)
    {
        if (dragging)
        {
            return;
        }

        if (!isOn && !dragging)
        {
            cancelCooldownForCurrentlyConfiguringHotkey();
        }
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Cooldown seconds turned " + StringHelper.OnOff(isOn, false) + ", value set to " + value + " seconds " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.CooldownActive = isOn;
        currentlyConfiguringHotkeyEntry.TwitchTriggers.CooldownSeconds = value;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Switching the reset either way clears the pending reset on any running cooldown of this
    /// hotkey, so a cooldown started earlier will not undo its activation. Switching it on for an
    /// action that resetNow cannot undo, or with no action set, shows an info window listing the
    /// supported actions; the setting is still stored.
    /// </summary>
    private void twitchHotkeyModified_ResetAfterCooldownIsOver(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Reset after cooldown turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.ResetActive = isOn;

        // The ID is built against the main model, so only main-model cooldowns of this hotkey are
        // affected.
        foreach (var hotkey in hotkeyCooldowns.Where(hotkey => StringHelper.EQ(TwitchActivatableHotkey.GetActivationIDForHotkeyInMainModel(currentlyConfiguringHotkeyEntry), hotkey.ActivationID)))
        {
            hotkey.Reset.ResetThisActivationAfterCooldown = false;
        }

        // A hotkey without an action counts as unsupported, and its action is shown as none.
        if (currentlyConfiguringHotkeyEntry.Hotkey == null || !isResetSupportedHotkeyAction(currentlyConfiguringHotkeyEntry.Hotkey.Action))
        {
            if (isOn)
            {
                String chosenAction = L.GetString("general_none_m");
                if (currentlyConfiguringHotkeyEntry.Hotkey != null)
                {
                    chosenAction = HotkeyStringHelper.GetLocalizedHotkeyAction(currentlyConfiguringHotkeyEntry.Hotkey.Action);
                }
                string resetSupportedHotkeyString = getResetSupportedHotkeyString();
                string message = StringHelper.SizePercent(L.GetString("tw_hk_reset_not_supported_x") + "  " + StringHelper.EmphasisNonBold("\"" + chosenAction + "\"") + "\n\n", 107);
                message += L.GetString("tw_hk_reset_after_secs_3") + "\n\n" + L.GetString("tw_hk_reset_after_secs_4") + "\n" + StringHelper.EmphasisNonBold(resetSupportedHotkeyString);
                infoWindow.ShowInfo(message, TWITCH_HOTKEY_HELP_URL, false, true, -1, "m_inf_b_1");
            }
        }
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Only stores the flag; autoResetToModel reads it the next time a Load VTS Model hotkey fires.
    /// </summary>
    private void twitchHotkeyModified_HideModelResetDialog(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Will " + (isOn ? "hide" : "show") + " model reset dialog when triggering \"Load VTS Model\" hotkey with timed reset " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.HideModelResetDialog = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Slider drags are ignored until release. Switch state and range are then stored together,
    /// with the range as a new MinMaxValues built from the slider's float ends.
    /// </summary>
    private void twitchHotkeyModified_SubTrigger(MultiSelectionItem item, MinMaxSlider slider, bool dragging, bool isOn, float min, float max)
    {
        if (dragging)
        {
            return;
        }

        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch sub trigger turned " + StringHelper.OnOff(isOn, false) + ", min/max values set to [" + min + "/" + max + "] subs " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_GiftSubTrigger = isOn;
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_GiftSubTrigger = new MinMaxValues(min, max);
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Same pattern as the gift-sub row. A max at the slider cap is stored as 3,000, which the
    /// cheer handler reads as unlimited.
    /// </summary>
    private void twitchHotkeyModified_BitTrigger(MultiSelectionItem item, MinMaxSlider slider, bool dragging, bool isOn, float min, float max)
    {
        if (dragging)
        {
            return;
        }

        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch bit trigger turned " + StringHelper.OnOff(isOn, false) + ", min/max values set to [" + min + "/" + max + "] bits " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_BitTrigger = isOn;
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_BitTrigger = new MinMaxValues(min, max);
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Only switches the redeem trigger on or off. The chosen reward is changed through the button,
    /// and its name and ID appear in the log as "empty" and -1 when not set.
    /// </summary>
    private void twitchHotkeyModified_RedeemToggled(MultiSelectionItem item, bool isOn)
    {
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_RedeemTrigger = isOn;
        String name = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_Name;
        String id = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_ID;
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        name = name == null || StringHelper.IsNullOrEmptyOrWhitespace(name) ? "empty" : "\"" + name + "\"";
        id = id == null || StringHelper.IsNullOrEmptyOrWhitespace(id) ? "-1" : "\"" + id + "\"";
        Debug.Log(LOG_TAG + " Twitch redeem trigger modified. Trigger is " + StringHelper.OnOff(isOn, false) + ", redeem name is " + name + ", ID is " + id + " " + logInfo);
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// The button's reset part clears the chosen reward. Its main part fetches the channel's
    /// rewards, which needs both connections, and then opens a picker whose result reaches
    /// selectedRedeem.
    /// </summary>
    private void twitchHotkeyModified_RedeemButtonClicked(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            selectedRedeem(true, null);
        }
        else
        {
            if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedButton)
            {
                if (twitchInteraction.GetState() != TwitchConnectionState.BothConnected)
                {
                    SingletonMonoBehaviour<YesNo>.Instance().Ask(selectedLogInToTwitchYesOrNo, L.GetString("twitch_cannot_get_redeems") + "\n\n" + StringHelper.EmphasisNonBold(StringHelper.SizePercent(L.GetString("login_mm_2"), 118)));
                    return;
                }
                // The fetch result comes back through redeemRequestOver.
                SingletonMonoBehaviour<TwitchRedeemController>.Instance().GetTwitchRedeems_Blocking(redeemRequestOver);
            }
        }
    }

    /// <summary>
    /// When no rewards were found, or the account is logged out, an info is shown and
    /// selectedRedeem is called as canceled, so the saved reward stays as it was.
    /// </summary>
    private void redeemRequestOver(bool hasRedeems, int redeemCount)
    {
        if (hasRedeems)
        {
            SingletonMonoBehaviour<TwitchRedeemController>.Instance().SelectTwitchRedeem(selectedRedeem);
        }
        else
        {
            infoWindow.ShowInfo(L.GetString("tw_logged_out_or_no_redeems"), null, false, true, -1, "m_inf_b_1");
            selectedRedeem(false, null);
        }
    }

    /// <summary>
    /// When pressedOK is true and selectedRedeem is null, the reward is cleared; with a reward its
    /// Id and Title are stored and the button text refreshes. When canceled, the fields stay
    /// untouched and only a log line is written. redeemIDsWithHotkeys, which the redeem handler
    /// checks first, is refilled only by the list rebuild.
    /// </summary>
    private void selectedRedeem(bool pressedOK, CustomReward selectedRedeem)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        if (pressedOK)
        {
            if (selectedRedeem == null)
            {
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_ID = string.Empty;
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_Name = string.Empty;
                Debug.Log(LOG_TAG + " Twitch redeem trigger was removed. Redeem name and ID are now empty " + logInfo);
            }
            else
            {
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_ID = selectedRedeem.Id;
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_Name = selectedRedeem.Title;

                Debug.Log(LOG_TAG + " Twitch redeem trigger was selected. Redeem name: \"" + selectedRedeem.Title + "\". Redeem ID: \"" + selectedRedeem.Id + "\" " + logInfo);
            }
            var newText = getRedeemButtonText(currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_ID, currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_Name);
            redeemItem_CurrentHotkey.UIEntryItem.GenericSelectButtonText.SetText(newText);
        }
        else
        {
            var redeemID = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_ID;
            var redeemName = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_Redeem_Name;
            bool redeemIDEmpty = redeemID == null || StringHelper.IsNullOrEmptyOrWhitespace(redeemID);
            bool redeemNameEmpty = redeemName == null || StringHelper.IsNullOrEmptyOrWhitespace(redeemName);
            Debug.Log(LOG_TAG + " Twitch redeem trigger editing canceled. No changes made to redeem trigger. Redeem name: " + (redeemNameEmpty ? "empty" : StringHelper.GetInQuotes(redeemName)) + ", Redeem ID: " + (redeemIDEmpty ? "-1" : StringHelper.GetInQuotes(redeemID)) + " " + logInfo);
        }
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Only the switch is stored. Whether the hotkey matches chat also depends on non-blank text,
    /// which HasTextTrigger checks during the rebuild.
    /// </summary>
    private void twitchHotkeyModified_TextTriggerOnOff(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch chat command trigger turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_TextCommandTrigger = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Null becomes an empty string and outer whitespace is trimmed before storing. Splitting into
    /// keywords and lowercasing happen later, during the rebuild.
    /// </summary>
    private void twitchHotkeyModified_TextTriggerTextChanged(MultiSelectionItem item, String newText)
    {
        newText = newText == null ? string.Empty : newText;
        newText = newText.Trim();
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch chat command trigger set to text \"" + newText + "\" " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_TextCommandTrigger = newText;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Switches the restriction without changing its groups or lists; checkIfUserCanTrigger returns
    /// true for everyone while it is off.
    /// </summary>
    private void twitchHotkeyModified_TextTriggerRestrictionOnOff(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch chat command trigger user type restriction turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.UseTextTriggerUserTypeRestriction = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Follow triggers fire on new followers; repeat follows additionally need AllowRepeatedFollow.
    /// </summary>
    private void twitchHotkeyModified_FollowTriggerOnOff(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch follow trigger turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_FollowTrigger = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Lets a user seen earlier in followerIDs fire this hotkey again on another follow.
    /// </summary>
    private void twitchHotkeyModified_AllowRepeatedFollows(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Allow repeated follow/unfollow for Twitch follow trigger turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.AllowRepeatedFollow = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// The sub trigger fires on every subscription event, with no range or tier check.
    /// </summary>
    private void twitchHotkeyModified_SubTriggerOnOff(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch sub trigger turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_SubTrigger = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Turns this hotkey's raid trigger on or off; TwitchEventReceived_GotRaid fires every hotkey
    /// whose raid trigger is on.
    /// </summary>
    private void twitchHotkeyModified_RaidTriggerOnOff(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch raid trigger turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_RaidTrigger = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Turns this hotkey's shoutout trigger on or off; TwitchEventReceived_ShoutoutGiven fires
    /// every hotkey with it on.
    /// </summary>
    private void twitchHotkeyModified_ShoutoutTriggerOnOff(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch shoutout trigger turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_ShoutoutTrigger = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Turns this hotkey's ad-break trigger on or off; TwitchEventReceived_AdBreakStarted fires
    /// every hotkey with it on.
    /// </summary>
    private void twitchHotkeyModified_AdbreakTriggerOnOff(MultiSelectionItem item, bool isOn)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        Debug.Log(LOG_TAG + " Twitch adbreak trigger turned " + StringHelper.OnOff(isOn, false) + " " + logInfo);
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_AdbreakTrigger = isOn;
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// The reset part replaces the restriction with a fresh TwitchTriggerRestriction but carries
    /// over non-empty user name and ID lists; all other settings come from the new object. The main
    /// part closes this dialog and opens the user type editor for the same hotkey, and this dialog
    /// reopens once the editor is done.
    /// </summary>
    private void twitchHotkeyModified_ShowUserTypeSelection(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            Debug.Log(LOG_TAG + " Reset Twitch text trigger user restriction settings. User IDs and user names were turned off but not reset.");

            TwitchTriggerRestriction resetTo = new TwitchTriggerRestriction();

            // Keep non-empty user name and user ID lists
            if (currentlyConfiguringHotkeyEntry.TwitchTriggers.RestrictTextTriggerTo.UserNames != null &&
                currentlyConfiguringHotkeyEntry.TwitchTriggers.RestrictTextTriggerTo.UserNames.Count > 0)
            {
                resetTo.UserNames = currentlyConfiguringHotkeyEntry.TwitchTriggers.RestrictTextTriggerTo.UserNames;
            }
            if (currentlyConfiguringHotkeyEntry.TwitchTriggers.RestrictTextTriggerTo.UserIDs != null &&
                currentlyConfiguringHotkeyEntry.TwitchTriggers.RestrictTextTriggerTo.UserIDs.Count > 0)
            {
                resetTo.UserIDs = currentlyConfiguringHotkeyEntry.TwitchTriggers.RestrictTextTriggerTo.UserIDs;
            }

            currentlyConfiguringHotkeyEntry.TwitchTriggers.RestrictTextTriggerTo = resetTo;
            // The button label is rebuilt from the new restriction right away.
            item.GetData().UIEntryItem.GenericSelectButtonText.text = getTwitchTextUserRestrictionButtonText(currentlyConfiguringHotkeyEntry.TwitchTriggers);
        }
        else
        {
            if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedButton)
            {
                // Label passed to the editor, made from a shortened form of the hotkey ID.
                String hotkeyID = "TwitchHotkey_" + StringHelper.ShortenIfLongerThan(currentlyConfiguringHotkeyEntry.HotkeyID, 4) + "...";
                // Kept in its own field because closing this dialog ends the currentlyConfiguring
                // state, while the hotkey is needed to reopen the dialog afterwards.
                hotkeyThatTextTriggerUserConfigIsBeingShownFor = currentlyConfiguringHotkeyEntry;
                MultiSelectionWindow.GetInstance().CancelFast(0f);
                String whoCanUseText = L.GetString("user_type_m_can_use");
                bool showSpecialFields = true;
                // A false result means the editor did not open, so nothing waits to reopen this
                // dialog.
                if (!SingletonMonoBehaviour<TwitchUserTypeFilterConfig>.Instance().ConfigureFilter(hotkeyID, hotkeyThatTextTriggerUserConfigIsBeingShownFor.TwitchTriggers.RestrictTextTriggerTo,
                    whoCanUseText, textTriggerUserRestrictionConfigDone, showSpecialFields))
                {
                    hotkeyThatTextTriggerUserConfigIsBeingShownFor = null;
                }
            }
        }
    }

    /// <summary>
    /// Called when the user type editor closes. It shows a saving progress window and polls every
    /// 0.03 seconds until the selection window is ready, so this dialog can be reopened.
    /// </summary>
    private void textTriggerUserRestrictionConfigDone(MultiSelectionWindowCloseType closeType)
    {
        textTriggerHideTimeCounter = 0;
        ProgressWindow.Instance().StartProgressWindow(StringHelper.SizePercent(L.GetString("saving_progress_m"), 114));
        ProgressWindow.Instance().SetProgress(0.13f);
        InvokeRepeating("checkIfTextTriggerUserRestrictionConfigHidden", 0.03f, 0.03f);
    }

    /// <summary>
    /// Gives up after 120 ticks (about 3.6 seconds) or when no main model is loaded, showing only
    /// the config window. Progress is 0.14 + 0.26 × ticks, clamped to 1: tick 1 shows 0.40, tick 3
    /// shows 0.92, and tick 4 onward shows 1.0.
    /// </summary>
    private void checkIfTextTriggerUserRestrictionConfigHidden()
    {
        textTriggerHideTimeCounter++;
        ProgressWindow.Instance().SetProgress(Mathf.Clamp(0.14f + (0.26f * textTriggerHideTimeCounter), 0f, 1f));
        if (VTubeStudioModelLoader.GetMainModel() == null || textTriggerHideTimeCounter > 120)
        {
            CancelInvoke("checkIfTextTriggerUserRestrictionConfigHidden");
            textTriggerHideTimeCounter = 0;
            hotkeyThatTextTriggerUserConfigIsBeingShownFor = null;
            ProgressWindow.Instance().QuitProgressWindow();
            // When it gives up, the trigger dialog is not reopened and the pending hotkey is
            // dropped.
            ConfigWindowController.Instance().Show();
            return;
        }
        if (MultiSelectionWindow.GetInstance().IsReady())
        {
            ProgressWindow.Instance().QuitProgressWindow();
            // Showing the config window first means ShowConfigForHotkey finds it visible, hides it
            // again and sets showConfigWhenDone, so closing the reopened dialog returns to the
            // config window.
            ConfigWindowController.Instance().Show();
            CancelInvoke("checkIfTextTriggerUserRestrictionConfigHidden");
            // The pending hotkey must be read before the field is cleared on the next line.
            ShowConfigForHotkey(hotkeyThatTextTriggerUserConfigIsBeingShownFor);
            hotkeyThatTextTriggerUserConfigIsBeingShownFor = null;
            textTriggerHideTimeCounter = 0;
        }
    }

    /// <summary>
    /// Builds the restriction button label. Each allowed group or non-empty list adds a part
    /// followed by " + ", and the trailing three characters are cut off. With no parts the label
    /// reads nobody. onlyYou stays true only when the broadcaster flag is the single part, and then
    /// a "you only" text replaces the list. Labels longer than 24 characters are sized at 97
    /// percent instead of 99.
    /// </summary>
    private string getTwitchTextUserRestrictionButtonText(TwitchTriggers twitchTriggers)
    {
        string userTypeButtonText = L.GetString("user_type_m_nobody");
        if (twitchTriggers == null || twitchTriggers.RestrictTextTriggerTo == null)
        {
            // The [?] marker stands for missing trigger data instead of a restriction.
            return userTypeButtonText + " " + StringHelper.Emphasis("[?]");
        }
        TwitchTriggerRestriction restrictTextTriggerTo = twitchTriggers.RestrictTextTriggerTo;
        string commaSeparated = string.Empty;
        bool onlyYou = false;
        if (restrictTextTriggerTo.Allowed_You)
        {
            onlyYou = true;
            commaSeparated = commaSeparated + L.GetString("user_type_m_you_short") + " + ";
        }
        if (restrictTextTriggerTo.Allowed_Mods)
        {
            // Any part after the broadcaster's means the label is no longer "you only".
            onlyYou = false;
            commaSeparated = commaSeparated + L.GetString("user_type_m_moderators_short") + " + ";
        }
        if (restrictTextTriggerTo.Allowed_Subs)
        {
            onlyYou = false;
            commaSeparated = commaSeparated + L.GetString("user_type_m_subscribers_short") + " + ";
        }
        if (restrictTextTriggerTo.Allowed_VIPs)
        {
            onlyYou = false;
            commaSeparated = commaSeparated + L.GetString("user_type_m_vips") + " + ";
        }
        if (restrictTextTriggerTo.Allowed_Artists)
        {
            onlyYou = false;
            commaSeparated = commaSeparated + L.GetString("user_type_m_artists") + " + ";
        }
        // A user list counts only when its switch is on and it holds entries; lists are printed
        // space-separated.
        if (restrictTextTriggerTo.Allowed_UserNames && restrictTextTriggerTo.UserNames != null && restrictTextTriggerTo.UserNames.Count > 0)
        {
            onlyYou = false;
            commaSeparated = commaSeparated + TwitchUserTypeFilterConfig.GetSpaceSeparatedStringFromRestrictionList(restrictTextTriggerTo.UserNames) + " + ";
        }
        if (restrictTextTriggerTo.Allowed_UserIDs && restrictTextTriggerTo.UserIDs != null && restrictTextTriggerTo.UserIDs.Count > 0)
        {
            onlyYou = false;
            commaSeparated = commaSeparated + TwitchUserTypeFilterConfig.GetSpaceSeparatedStringFromRestrictionList(restrictTextTriggerTo.UserIDs) + " + ";
        }
        if (commaSeparated == null || StringHelper.IsNullOrEmptyOrWhitespace(commaSeparated) || commaSeparated.Trim().Length <= 0)
        {
            commaSeparated = userTypeButtonText;
        }
        else
        {
            // Removes the final " + " separator, which is three characters long.
            commaSeparated = commaSeparated.Substring(0, commaSeparated.Length - 3);
            if (onlyYou)
            {
                commaSeparated = StringHelper.SizePercent(L.GetString("user_type_m_you_only"), 102);
            }
            int fontSize = commaSeparated.Length > 24 ? 97 : 99;
            commaSeparated = StringHelper.SizePercent(commaSeparated, fontSize);
        }
        return commaSeparated;
    }

    /// <summary>
    /// Returns the trimmed reward name. When the name and ID are both set but the redeem controller
    /// does not report the ID, the name is shown in red with a "missing" marker. When either is
    /// blank, the placeholder prompt is returned.
    /// </summary>
    private string getRedeemButtonText(string redeemID, string redeemName)
    {
        bool hasRedeem = redeemName != null && redeemID != null && !StringHelper.IsNullOrEmptyOrWhitespace(redeemName) && !StringHelper.IsNullOrEmptyOrWhitespace(redeemID);
        bool exists = redeemController.HasRedeem(redeemID) == true;
        if (hasRedeem)
        {
            if (!exists)
            {
                return StringHelper.GetInColor(StringHelper.SizePercent(" [" + L.GetString("general_missing_e") + "]", 86) + "  " + StringHelper.SizePercent(redeemName.Trim(), 105), Colors.Color.RedTextOnBlueButton);
            }
            else
            {
                return redeemName.Trim();
            }
        }
        else
        {
            return L.GetString("tw_hk_redeem_trigger_3");
        }
    }

    /// <summary>
    /// Same rules as getRedeemButtonText, with the power-up controller deciding whether the saved
    /// power-up still exists.
    /// </summary>
    private string getPowerUpButtonText(string powerUpID, string powerUpName)
    {
        bool hasPowerUp = powerUpName != null && powerUpID != null && !StringHelper.IsNullOrEmptyOrWhitespace(powerUpName) && !StringHelper.IsNullOrEmptyOrWhitespace(powerUpID);
        bool exists = powerUpController.HasPowerUp(powerUpID) == true;
        if (hasPowerUp)
        {
            if (!exists)
            {
                return StringHelper.GetInColor(StringHelper.SizePercent(" [" + L.GetString("general_missing_e") + "]", 86) + "  " + StringHelper.SizePercent(powerUpName.Trim(), 105), Colors.Color.RedTextOnBlueButton);
            }
            else
            {
                return powerUpName.Trim();
            }
        }
        else
        {
            return L.GetString("tw_hk_powerup_trigger_3");
        }
    }

    /// <summary>
    /// Only switches the power-up trigger on or off and logs the saved name and ID, with "empty"
    /// and -1 standing in when they are blank.
    /// </summary>
    private void twitchHotkeyModified_PowerUpToggled(MultiSelectionItem item, bool isOn)
    {
        currentlyConfiguringHotkeyEntry.TwitchTriggers.Active_PowerUpTrigger = isOn;
        String name = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_Name;
        String id = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_ID;
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        name = name == null || StringHelper.IsNullOrEmptyOrWhitespace(name) ? "empty" : "\"" + name + "\"";
        id = id == null || StringHelper.IsNullOrEmptyOrWhitespace(id) ? "-1" : "\"" + id + "\"";
        Debug.Log(LOG_TAG + " Twitch power-up trigger modified. Trigger is " + StringHelper.OnOff(isOn, false) + ", power-up name is " + name + ", ID is " + id + " " + logInfo);
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Mirrors the redeem button: the reset part clears the power-up, and the main part fetches
    /// power-ups when connected and opens a picker that calls selectedPowerUp.
    /// </summary>
    private void twitchHotkeyModified_PowerUpButtonClicked(MultiSelectionItem item, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            selectedPowerUp(true, null);
        }
        else
        {
            if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedButton)
            {
                if (twitchInteraction.GetState() != TwitchConnectionState.BothConnected)
                {
                    SingletonMonoBehaviour<YesNo>.Instance().Ask(selectedLogInToTwitchYesOrNo, L.GetString("twitch_cannot_get_powerups") + "\n\n" + StringHelper.EmphasisNonBold(StringHelper.SizePercent(L.GetString("login_mm_2"), 118)));
                    return;
                }
                SingletonMonoBehaviour<TwitchPowerupController>.Instance().GetTwitchPowerUps_Blocking(powerUpRequestOver);
            }
        }
    }

    /// <summary>
    /// When no power-ups were found, an info is shown and selectedPowerUp is called as canceled, so
    /// the saved value stays as it was.
    /// </summary>
    private void powerUpRequestOver(bool hasPowerUps, int powerUpCount)
    {
        if (hasPowerUps)
        {
            SingletonMonoBehaviour<TwitchPowerupController>.Instance().SelectTwitchPowerUp(selectedPowerUp);
        }
        else
        {
            infoWindow.ShowInfo(L.GetString("tw_logged_out_or_no_powerups"), null, false, true, -1, "m_inf_b_1");
            selectedPowerUp(false, null);
        }
    }

    /// <summary>
    /// pressedOK with null clears the power-up; with a pick it stores Id and Title and refreshes
    /// the button. When canceled only a log line is written. powerUpIDsWithHotkeys is refilled only
    /// by the list rebuild.
    /// </summary>
    private void selectedPowerUp(bool pressedOK, CustomPowerUp selectedPowerUp)
    {
        String logInfo = getLogInfoForHotkey(currentlyConfiguringHotkeyEntry);
        if (pressedOK)
        {
            if (selectedPowerUp == null)
            {
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_ID = string.Empty;
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_Name = string.Empty;
                Debug.Log(LOG_TAG + " Twitch power-up trigger was removed. Power-up name and ID are now empty " + logInfo);
            }
            else
            {
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_ID = selectedPowerUp.Id;
                currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_Name = selectedPowerUp.Title;
                Debug.Log(LOG_TAG + " Twitch power-up trigger was selected. Power-up name: \"" + selectedPowerUp.Title + "\". Power-up ID: \"" + selectedPowerUp.Id + "\" " + logInfo);
            }
            var newText = getPowerUpButtonText(currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_ID, currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_Name);
            powerUpItem_CurrentHotkey.UIEntryItem.GenericSelectButtonText.SetText(newText);
        }
        else
        {
            var powerUpID = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_ID;
            var powerUpName = currentlyConfiguringHotkeyEntry.TwitchTriggers.Trigger_PowerUp_Name;
            bool powerUpIDEmpty = powerUpID == null || StringHelper.IsNullOrEmptyOrWhitespace(powerUpID);
            bool redeemNameEmpty = powerUpName == null || StringHelper.IsNullOrEmptyOrWhitespace(powerUpName);
            Debug.Log(LOG_TAG + " Twitch power-up trigger editing canceled. No changes made to power-up trigger. Power-up name: " + (redeemNameEmpty ? "empty" : StringHelper.GetInQuotes(powerUpName)) + ", Power-up ID: " + (powerUpIDEmpty ? "-1" : StringHelper.GetInQuotes(powerUpID)) + " " + logInfo);
        }
        saveModel(currentlyConfiguringHotkeyEntry);
    }

    /// <summary>
    /// Yes closes the open selection window after 0.5 seconds, switches to the General config tab
    /// and shakes the Twitch connection UI once; No does nothing.
    /// </summary>
    private void selectedLogInToTwitchYesOrNo(YesNoResult obj)
    {
        if (obj == YesNoResult.Yes)
        {
            multiSelectionWindow.CancelFast(0.5f);
            SingletonMonoBehaviour<AutoConfigNavigator>.Instance().NavigateTo(AutoConfigNavigator.ConfigTabToSwitchTo.General, TwitchConnectionUI, true, AutoConfigNavigator.ShakeCount.Once);
        }
    }

    /// <summary>
    /// Test button. It finds the active entry in twitchTriggerableHotkeys for this main-model
    /// hotkey, taking the last match, and runs it through triggerNow with the Subscriber reason and
    /// placeholder user, so cooldown and reset rules apply as for a real event. The list holds only
    /// hotkeys that were active at the last rebuild; when no entry is found, a pushdown reports the
    /// trigger as inactive.
    /// </summary>
    private void clickedTopButton()
    {
        bool successfullyTriggered = false;
        if (VTubeStudioModelLoader.GetMainModel() != null && currentlyConfiguringHotkeyEntry != null)
        {
            TwitchActivatableHotkey triggerToTest = null;
            foreach (var hotkeyCommand in twitchTriggerableHotkeys.Where(hotkey => hotkey.Triggers.Active))
            {
                if (hotkeyCommand.IsMainModel && hotkeyCommand.Hotkey != null && StringHelper.EQ(hotkeyCommand.Hotkey.HotkeyID, currentlyConfiguringHotkeyEntry.HotkeyID))
                {
                    triggerToTest = hotkeyCommand;
                }
            }
            if (triggerToTest != null)
            {
                triggerNow(triggerToTest, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.Subscriber, userName: "None", userID: "0");
                successfullyTriggered = true;
            }
        }

        if (!successfullyTriggered)
        {
            Debug.Log(LOG_TAG + " Tried manually activating a Twitch triggered hotkey but Twitch trigger was inactive.");
            SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.CatCancel, L.GetString("tw_hk_trigger_m_inactive"), 0);
        }
    }

    /// <summary>
    /// Disposes the request and clears the dialog state; a second call finds the request null and
    /// returns. The config window is shown again only when it was visible before the dialog opened.
    /// </summary>
    private void closedConfigWindow(MultiSelectionWindowCloseType closeType)
    {
        if (triggerConfigRequest == null)
        {
            return;
        }
        Debug.Log(LOG_TAG + " Closing Twitch hotkey trigger config window.");
        triggerConfigRequest.Dispose();
        triggerConfigRequest = null;
        onOffItem_CurrentHotkey = null;
        redeemItem_CurrentHotkey = null;
        currentlyConfiguringHotkeyName = string.Empty;
        if (showConfigWhenDone)
        {
            ConfigWindowController.Instance().Show();
        }
        configOpenForAHotkey = false;
        currentlyConfiguringHotkeyEntry = null;
        currentlyConfiguringActivationID = null;
    }

    /// <summary>
    /// Read by other classes while the per-hotkey dialog is open; it is true from
    /// ShowConfigForHotkey until closedConfigWindow.
    /// </summary>
    public static bool HotkeyConfigIsOpen() => configOpenForAHotkey;

    /// <summary>
    /// Log suffix with the hotkey's name and ID. A blank name prints as empty quotes, a blank ID as
    /// ID-NULL, and a null entry gives an empty string.
    /// </summary>
    private String getLogInfoForHotkey(HotkeyEntry hotkeyToMakeLogFor)
    {
        if (hotkeyToMakeLogFor == null)
        {
            return string.Empty;
        }
        String hotkeyName = hotkeyToMakeLogFor.Name == null || StringHelper.IsNullOrEmptyOrWhitespace(hotkeyToMakeLogFor.Name) ? "" : hotkeyToMakeLogFor.Name;
        String hotkeyID = hotkeyToMakeLogFor.HotkeyID == null || StringHelper.IsNullOrEmptyOrWhitespace(hotkeyToMakeLogFor.HotkeyID) ? "ID-NULL" : hotkeyToMakeLogFor.HotkeyID;
        return "(Hotkey name: \"" + hotkeyName + "\", Hotkey ID: \"" + hotkeyID + "\")";
    }

    /// <summary>
    /// Passes the changed entry to the hotkey config tab and refreshes the active-trigger count; a
    /// null entry does nothing.
    /// </summary>
    private void saveModel(HotkeyEntry changedHotkey)
    {
        if (changedHotkey != null)
        {
            hotkeyConfigTab.TwitchHotkeyTriggerUpdated(changedHotkey);
            updateNumberOfActiveTriggers();
        }
    }

    /// <summary>
    /// Counts the ten Active_ trigger flags and writes the number into the on/off row and the
    /// window explanation. Example: gift-sub, follow and raid switched on gives 3. It does nothing
    /// unless the dialog is open and its on/off row exists. Names are trimmed and cut after 27
    /// characters with "...".
    /// </summary>
    private void updateNumberOfActiveTriggers()
    {
        if (currentlyConfiguringActivationID != null && currentlyConfiguringHotkeyEntry != null && currentlyConfiguringHotkeyEntry.TwitchTriggers != null
          && onOffItem_CurrentHotkey != null && onOffItem_CurrentHotkey.UIEntryItem != null && onOffItem_CurrentHotkey.UIEntryItem.FirstTextLine != null)
        {
            TwitchTriggers triggers = currentlyConfiguringHotkeyEntry.TwitchTriggers;
            List<bool> activeStates = new List<bool>
            {
                triggers.Active_GiftSubTrigger,
                triggers.Active_BitTrigger,
                triggers.Active_RedeemTrigger,
                triggers.Active_PowerUpTrigger,
                triggers.Active_TextCommandTrigger,
                triggers.Active_SubTrigger,
                triggers.Active_FollowTrigger,
                triggers.Active_RaidTrigger,
                triggers.Active_ShoutoutTrigger,
                triggers.Active_AdbreakTrigger
            };

            // The hotkey's main Active switch is not part of this count; only the individual
            // triggers are.
            int activeCount = activeStates.Count(active => active);
            string text4 = L.GetString("general_triggers_active_m") + " " + StringHelper.EmphasisNonBold(activeCount.ToString());
            onOffItem_CurrentHotkey.UIEntryItem.FirstTextLine.text = text4;

            bool currentlyConfiguringHotkeyNameIsWhitespace = StringHelper.IsNullOrEmptyOrWhitespace(currentlyConfiguringHotkeyName);
            String instanceName = String.Empty;
            if (!currentlyConfiguringHotkeyNameIsWhitespace)
            {
                int maxLength = 27;
                instanceName = currentlyConfiguringHotkeyName.Trim();
                instanceName = StringHelper.CensorAfterXChars(instanceName, "*", maxLength, maxLength, "...");
                instanceName = StringHelper.EmphasisNonBold("\"" + instanceName + "\"");
            }
            else
            {
                instanceName = StringHelper.EmphasisNonBold("\"" + L.GetString("ap_no_name_x") + "\"");
            }
            string numberOfHotkeysActive = StringHelper.EmphasisNonBold(activeCount.ToString());
            multiSelectionWindow.ExplanationText.text = string.Format(L.GetString("hotkey_twitch_name_set"), instanceName, numberOfHotkeysActive);
        }
    }

    /// <summary>
    /// Returns 1 for the top indicator when the edited hotkey's Twitch triggers are on, and 0
    /// otherwise.
    /// </summary>
    private float onOffTopIndicatorCallback()
    {
        if ((currentlyConfiguringActivationID != null && currentlyConfiguringHotkeyEntry == null) || currentlyConfiguringHotkeyEntry.TwitchTriggers == null)
        {
            return 0f;
        }
        return currentlyConfiguringHotkeyEntry.TwitchTriggers.Active ? 1f : 0f;
    }

    #endregion Config Window Sub-Dialog

    //Config Window Global Dialog
    #region Config Window Global Dialog

    public void ShowGlobalTwitchHotkeyConfig()
    {
        // Only one global dialog at a time, and none on platforms without Twitch support.
        if (PlatformHelper.SupportsTwitch && globalTwitchTriggerConfigRequest == null)
        {
            twitchConfigDialog();
        }
    }

    /// <summary>
    /// Builds and shows the global dialog with three switches: feature on/off, chat logging and
    /// toggle notifications. Each value is re-read from ConfigManager so the dialog shows the
    /// stored state, and each switch callback writes back to ConfigManager at once.
    /// </summary>
    public void twitchConfigDialog()
    {
        ConfigWindowController.Instance()?.Hide();
        globalTwitchTriggerConfigRequest = new MultiSelectionWindowRequest();
        globalTwitchTriggerConfigRequest.AllowedItems = -1;
        globalTwitchTriggerConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        globalTwitchTriggerConfigRequest.ShowHelp = true;
        globalTwitchTriggerConfigRequest.OkButtonTextOverride = L.GetString("done_b_1");
        globalTwitchTriggerConfigRequest.HideCancelButton = true;
        globalTwitchTriggerConfigRequest.ShowOnLeft = false;
        globalTwitchTriggerConfigRequest.HideFilterField = true;
        globalTwitchTriggerConfigRequest.HelpURL = TWITCH_HOTKEY_HELP_URL;
        globalTwitchTriggerConfigRequest.HelpString = L.GetString("twitch_ft_hotkeys_sel_2") + "\n\n" + L.GetString("twitch_ft_hotkeys_sel_3");
        globalTwitchTriggerConfigRequest.WindowClosedCallback = globalTwitchTriggerWindowClosed;
        globalTwitchTriggerConfigRequest.ExplanationString = StringHelper.EmphasisNonBold(L.GetString("twitch_ft_hotkeys_sel_1")) + "\n" + L.GetString("twitch_ft_hotkeys_sel_2");

        // Re-reading refreshes the static flag as well as the row's initial state.
        featureOn = ConfigManager.GetBool(ConfigManager.C_TW_F_TRIGGERS_ONOFF, DEFAULT_ON_OFF);
        onOffItem_Global = globalTwitchTriggerConfigRequest.AddNewItemWithIDFromBuilder()
                          .SetFirstLine(L.GetString("general_ft_on"))
                          .SetSecondLine(L.GetString("general_ft_on_e"))
                          .SetHelpLine(L.GetString("twitch_ft_hotkeys_sel_3"))
                          .SetCurrentlyOn(featureOn)
                          .SetInitiallyOn(featureOn)
                          .SetOnOffCallback(featureOnOff)
                          .SetHelpURLMoreInfo(TWITCH_HOTKEY_HELP_URL)
                          .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                          .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);

        logTwitchChat = ConfigManager.GetBool(ConfigManager.C_TW_F_TRIGGERS_LOG_CHAT, DEFAULT_LOG_TWITCH_CHAT);
        globalTwitchTriggerConfigRequest.AddNewItemWithIDFromBuilder()
                          .SetFirstLine(L.GetString("log_twitch_chat_1"))
                          .SetSecondLine(L.GetString("log_twitch_chat_2"))
                          .SetHelpLine(L.GetString("log_twitch_chat_help"))
                          .SetCurrentlyOn(logTwitchChat)
                          .SetInitiallyOn(logTwitchChat)
                          .SetOnOffCallback(twitchLogOnOff)
                          .SetHelpURLMoreInfo(TWITCH_HOTKEY_HELP_URL)
                          .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                          .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);

        showFeatureToggleNotifications = ConfigManager.GetBool(ConfigManager.C_TW_F_TRIGGERS_SHOW_NOTIFICATIONS, DEFAULT_SHOW_NOTIFICATIONS);
        globalTwitchTriggerConfigRequest.AddNewItemWithIDFromBuilder()
                          .SetFirstLine(L.GetString("show_notifications_m_h_1"))
                          .SetHelpLine(L.GetString("show_notifications_m_h_2"))
                          .SetCurrentlyOn(showFeatureToggleNotifications)
                          .SetInitiallyOn(showFeatureToggleNotifications)
                          .SetOnOffCallback(featureNotificationsOnOff)
                          .SetHelpURLMoreInfo(TWITCH_HOTKEY_HELP_URL)
                          .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                          .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark);

        MultiSelectionWindow.GetInstance().ShowForResult(globalTwitchTriggerConfigRequest);
    }

    /// <summary>
    /// Stores the setting at once. Turning it on shows a sample pushdown so the user sees what the
    /// notifications look like.
    /// </summary>
    private void featureNotificationsOnOff(MultiSelectionItem item, bool isOn)
    {
        showFeatureToggleNotifications = isOn;
        ConfigManager.SetBool(ConfigManager.C_TW_F_TRIGGERS_SHOW_NOTIFICATIONS, showFeatureToggleNotifications);

        if (showFeatureToggleNotifications)
        {
            SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.CatWoozy, L.GetString("twitch_hotkey_notification_example"), 980);
        }
    }

    /// <summary>
    /// Takes effect from the next chat message or event, since every log call checks the flag.
    /// </summary>
    private void twitchLogOnOff(MultiSelectionItem item, bool isOn)
    {
        logTwitchChat = isOn;
        ConfigManager.SetBool(ConfigManager.C_TW_F_TRIGGERS_LOG_CHAT, logTwitchChat);
        Debug.Log(LOG_TAG + " Turned " + StringHelper.OnOff(logTwitchChat, false) + " Twitch chat/event logging.");
    }

    /// <summary>
    /// Disposes the request and clears the toggle handle, so TurnedOnOffByHotkey stops updating the
    /// closed dialog, then shows the config window again.
    /// </summary>
    private void globalTwitchTriggerWindowClosed(MultiSelectionWindowCloseType closeType)
    {
        globalTwitchTriggerConfigRequest.Dispose();
        globalTwitchTriggerConfigRequest = null;
        onOffItem_Global = null;
        ConfigWindowController.Instance()?.Show();
    }

    /// <summary>
    /// Reports the feature off on platforms without Twitch support, regardless of the stored
    /// setting.
    /// </summary>
    public static bool IsOn() => PlatformHelper.SupportsTwitch && featureOn;

    /// <summary>
    /// Shared by the dialog switch and TurnedOnOffByHotkey; the item argument is not used, so null
    /// is accepted.
    /// </summary>
    private void featureOnOff(MultiSelectionItem item, bool isOn)
    {
        featureOn = isOn;
        ConfigManager.SetBool(ConfigManager.C_TW_F_TRIGGERS_ONOFF, featureOn);
    }

    /// <summary>
    /// The account counts as connected only when both connections report ready. On disconnect the
    /// pending chat messages are discarded, so they do not trigger hotkeys after a reconnect.
    /// </summary>
    public void TwitchStatusChanged()
    {
        twitchConnected = twitchInteraction.GetState() == TwitchConnectionState.BothConnected;
        if (!twitchConnected && !chatMessageQueue.IsEmpty)
        {
            Debug.Log(LOG_TAG + " Clearing chat message queue.");
            int numMessagesCleared = chatMessageQueue.Count;
            chatMessageQueue.Clear();
            Debug.Log(LOG_TAG + " Cleared " + numMessagesCleared + " items from queue.");
        }
    }

    /// <summary>
    /// Applies an on/off coming from a hotkey, stores it, optionally shows a pushdown with the new
    /// state, and moves the global dialog's toggle if that dialog is open.
    /// </summary>
    public void TurnedOnOffByHotkey(bool on)
    {
        featureOnOff(null, on);
        if (showFeatureToggleNotifications)
        {
            var first = StringHelper.EmphasisNonBold(L.GetString("twitch_ft_hotkeys_sel_1"));
            var stateStr = on ? L.GetString("m_status_on") : L.GetString("m_status_off");
            var infoType = on ? InfoPushdownType.CatWao : InfoPushdownType.CatWoozy;
            SingletonMonoBehaviour<InfoPushdown>.Instance().Push(infoType, first + ":  " + stateStr, 3);
        }
        if (globalTwitchTriggerConfigRequest != null && onOffItem_Global != null && onOffItem_Global.UIEntryItem != null && onOffItem_Global.UIEntryItem.OnOffToggle != null)
        {
            onOffItem_Global.UIEntryItem.OnOffToggle.Set(on);
        }
    }
    #endregion Config Window Global Dialog

    //Twitch Notification Handling
    #region Twitch Notification Handling

    public void ModelLoadStarted(ModelDefinitionJSON modelJSON)
    {
        // Any model load cancels a pending switch back to a previous model. The exception is the
        // load that a Load VTS Model Twitch hotkey starts within 0.4 seconds of firing; there the
        // flag and its timer are cleared instead, so the next load cancels normally.
        if (!PlatformHelper.SupportsTwitch)
        {
            return;
        }

        if (!temporarilyDoNotCancelModelLoadCooldown)
        {
            cancelOngoingModelResetCountdown();
        }
        else
        {
            temporarilyDoNotCancelModelLoadCooldown = false;
            CancelInvoke("modelLoadCancelingPaused");
        }
    }

    /// <summary>
    /// Stops any pending wait to reopen the trigger dialog, then rebuilds the triggerable list for
    /// the newly loaded model.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel vtsModel)
    {
        if (!PlatformHelper.SupportsTwitch)
        {
            return;
        }

        CancelInvoke("checkIfTextTriggerUserRestrictionConfigHidden");
        modelLoadedOrHotkeyUpdated_RecreateHotkeyList();
    }

    /// <summary>
    /// Runs pending resets and drops main-model cooldowns; see unloaded.
    /// </summary>
    public void ModelUnloaded(VTubeStudioModel vtsModel)
    {
        modelUnloaded_CancelCooldowns(vtsModel);
    }

    /// <summary>
    /// The item-scene reset check runs for every item change first. Only Live2D model items that
    /// have a VTubeStudioModel and are not VNet items go further: adding or removing one rebuilds
    /// the list, and removing one drops that item's cooldowns.
    /// </summary>
    public void SceneItemChanged(SceneItem sceneItem, ItemController.ItemAction sceneItemAction)
    {
        cooldownRelevant_ItemWasAddedOrRemoved();

        if (!PlatformHelper.SupportsTwitch || sceneItem == null || sceneItem.ItemInfo == null)
        {
            return;
        }
        if (!sceneItem.ItemInfo.IsModel || sceneItem.ItemInfo.IsAnyVNet())
        {
            return;
        }
        if (sceneItem.GetVTubeStudioModel() == null)
        {
            return;
        }
        if (sceneItem.ItemInfo.AssetType == ItemAssetType.Live2D)
        {
            if (sceneItemAction == ItemController.ItemAction.Added || sceneItemAction == ItemController.ItemAction.Removed)
            {
                modelLoadedOrHotkeyUpdated_RecreateHotkeyList();
            }
            VTubeStudioModel vtsModel = sceneItem.GetVTubeStudioModel();
            if (sceneItemAction == ItemController.ItemAction.Removed)
            {
                unloaded(vtsModel, VTubeStudioModelType.ItemModel);
            }
            return;
        }
    }

    /// <summary>
    /// Rebuilds the list so edits to hotkeys or their triggers reach the keyword, redeem and
    /// power-up lookups.
    /// </summary>
    public void ModelConfigUpdated()
    {
        if (!PlatformHelper.SupportsTwitch)
        {
            return;
        }

        modelLoadedOrHotkeyUpdated_RecreateHotkeyList();
    }

    /// <summary>
    /// Rebuilds the list from scratch: the main model first, then each Live2D item's model, keeping
    /// only hotkeys whose Twitch triggers are on. Along the way it refills textTriggersExist,
    /// textTriggerLengths and the redeem and power-up ID sets. Running cooldowns are not touched;
    /// their entries are old objects that triggerNow finds by ActivationID.
    /// </summary>
    private void modelLoadedOrHotkeyUpdated_RecreateHotkeyList()
    {
        if (!PlatformHelper.SupportsTwitch)
        {
            return;
        }

        // Every lookup built from the list is cleared below before refilling, so removed hotkeys
        // leave no stale keywords or IDs.
        twitchTriggerableHotkeys.Clear();
        List<Tuple<VTubeStudioModel, bool>> twitchPossibleHotkeyHolderModels = new List<Tuple<VTubeStudioModel, bool>>();

        VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
        if (mainModel != null)
        {
            twitchPossibleHotkeyHolderModels.Add(new Tuple<VTubeStudioModel, bool>(mainModel, true));
        }

        // Item models supply their own hotkeys, which run against that item's model.
        List<SceneItem> itemModelsThatMightHoldHotkeys = live2DItemManager.SceneItemController.GetAllLive2DItemsInScene();
        if (itemModelsThatMightHoldHotkeys != null && itemModelsThatMightHoldHotkeys.Count > 0)
        {
            foreach (var itemModelThatMayHoldHotkeys in itemModelsThatMightHoldHotkeys)
            {
                VTubeStudioModel vtsModel = itemModelThatMayHoldHotkeys.GetVTubeStudioModel();
                if (vtsModel != null)
                {
                    twitchPossibleHotkeyHolderModels.Add(new Tuple<VTubeStudioModel, bool>(vtsModel, false));
                }
            }
        }

        textTriggersExist = false;
        textTriggerLengths.Clear();
        redeemIDsWithHotkeys.Clear();
        powerUpIDsWithHotkeys.Clear();
        if (twitchPossibleHotkeyHolderModels != null && twitchPossibleHotkeyHolderModels.Count > 0)
        {
            foreach (var tuples in twitchPossibleHotkeyHolderModels)
            {
                VTubeStudioModel model = tuples.Item1;
                bool isMainModel = tuples.Item2;

                List<HotkeyEntry> hotkeys = model.ModelJSON.Hotkeys;
                if (hotkeys != null && hotkeys.Count > 0)
                {
                    foreach (HotkeyEntry hotkey in hotkeys)
                    {
                        // Hotkeys whose main Twitch switch is off are left out, so no event or
                        // chat command can reach them.
                        if (hotkey != null && hotkey.TwitchTriggers != null && hotkey.TwitchTriggers.Active)
                        {
                            TwitchActivatableHotkey twitchActivatable = new TwitchActivatableHotkey();
                            twitchActivatable.IsMainModel = isMainModel;
                            twitchActivatable.Model = model;
                            twitchActivatable.Hotkey = hotkey;
                            twitchActivatable.Triggers = hotkey.TwitchTriggers;
                            // A text trigger counts only when it is switched on and its text is
                            // not blank.
                            twitchActivatable.HasTextTrigger = hotkey.TwitchTriggers.Active_TextCommandTrigger && hotkey.TwitchTriggers.Trigger_TextCommandTrigger != null && !StringHelper.IsNullOrEmptyOrWhitespace(hotkey.TwitchTriggers.Trigger_TextCommandTrigger);
                            // A reward counts only when it is switched on and both its name and ID
                            // are non-blank.
                            bool redeemTriggerHasName = twitchActivatable.Triggers.Active_RedeemTrigger && twitchActivatable.Triggers.Trigger_Redeem_Name != null && !StringHelper.IsNullOrEmptyOrWhitespace(twitchActivatable.Triggers.Trigger_Redeem_Name) && twitchActivatable.Triggers.Trigger_Redeem_ID != null && !StringHelper.IsNullOrEmptyOrWhitespace(twitchActivatable.Triggers.Trigger_Redeem_ID) && twitchActivatable.Triggers.Trigger_Redeem_Name.Length >= 1 && twitchActivatable.Triggers.Trigger_Redeem_ID.Length >= 1;
                            if (redeemTriggerHasName)
                            {
                                // IDs are trimmed and lowercased so the event handlers can compare
                                // them against the normalized incoming reward ID.
                                String normalizedID = StringHelper.TrimAndLower(twitchActivatable.Triggers.Trigger_Redeem_ID);
                                if (!redeemIDsWithHotkeys.Contains(normalizedID))
                                {
                                    redeemIDsWithHotkeys.Add(normalizedID);
                                }
                            }
                            bool powerUpTriggerHasName = twitchActivatable.Triggers.Active_PowerUpTrigger && twitchActivatable.Triggers.Trigger_PowerUp_Name != null && !StringHelper.IsNullOrEmptyOrWhitespace(twitchActivatable.Triggers.Trigger_PowerUp_Name) && twitchActivatable.Triggers.Trigger_PowerUp_ID != null && !StringHelper.IsNullOrEmptyOrWhitespace(twitchActivatable.Triggers.Trigger_PowerUp_ID) && twitchActivatable.Triggers.Trigger_PowerUp_Name.Length >= 1 && twitchActivatable.Triggers.Trigger_PowerUp_ID.Length >= 1;
                            if (powerUpTriggerHasName)
                            {
                                String normalizedID = StringHelper.TrimAndLower(twitchActivatable.Triggers.Trigger_PowerUp_ID);
                                if (!powerUpIDsWithHotkeys.Contains(normalizedID))
                                {
                                    powerUpIDsWithHotkeys.Add(normalizedID);
                                }
                            }
                            // Always a non-null set, so the chat matcher can call Contains without
                            // a null check.
                            twitchActivatable.TextTriggers = new HashSet<string>();
                            if (twitchActivatable.HasTextTrigger)
                            {
                                // Keywords are split on spaces and tabs with empty entries
                                // dropped, then lowercased, and duplicates are skipped. Example:
                                // "!Dance  !wave !dance" gives {"!dance", "!wave"} and adds
                                // lengths 6 and 5.
                                String[] kws = hotkey.TwitchTriggers.Trigger_TextCommandTrigger.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (String keyword in kws)
                                {
                                    String normalizedKeyword = StringHelper.TrimAndLower(keyword);
                                    if (StringHelper.IsNullOrEmptyOrWhitespace(normalizedKeyword) || twitchActivatable.TextTriggers.Contains(normalizedKeyword))
                                    {
                                        continue;
                                    }
                                    twitchActivatable.TextTriggers.Add(normalizedKeyword);
                                    textTriggersExist = true;
                                    int kwLen = normalizedKeyword.Length;
                                    if (!textTriggerLengths.Contains(kwLen))
                                    {
                                        textTriggerLengths.Add(kwLen);
                                    }
                                }
                            }

                            // Name only serves logging and inspection.
                            string isItem = twitchActivatable.IsMainModel ? "" : "    [Item]";
                            string modelName = model.ModelJSON.Name == null || StringHelper.IsNullOrEmptyOrWhitespace(model.ModelJSON.Name) ? "NoModelName" : model.ModelJSON.Name;
                            string hotkeyName = hotkey.Name == null || StringHelper.IsNullOrEmptyOrWhitespace(hotkey.Name) ? "NoHotekyName" : hotkey.Name;
                            twitchActivatable.Name = modelName + "       " + hotkeyName + isItem;
                            // SetActivationID reads Model and Hotkey, so it has to run after both
                            // are assigned.
                            twitchActivatable.SetActivationID();
                            twitchTriggerableHotkeys.Add(twitchActivatable);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Queues valid messages only while the feature is on; they are processed in Update. Messages
    /// that arrive while it is off are never queued, so switching the feature on later does not
    /// replay them.
    /// </summary>
    public void IRC_GotTwitchChatMessage(ParsedTwitchMessage twitchChatMessage)
    {
        if (!featureOn)
        {
            return;
        }
        if (twitchChatMessage == null || !twitchChatMessage.IsValid)
        {
            return;
        }
        chatMessageQueue.Enqueue(twitchChatMessage);
    }

    /// <summary>
    /// Raids are handled by TwitchEventReceived_GotRaid; this entry point has no body.
    /// </summary>
    public void IRC_GotTwitchRaid(TwitchLib.Client.Events.OnRaidNotificationArgs raidInfo)
    {
    }

    /// <summary>
    /// Records the follower and fires every hotkey with a follow trigger. A user already in
    /// followerIDs counts as a repeat follow, and only hotkeys that allow repeats fire for it.
    /// </summary>
    public void TwitchEventReceived_NewFollower(TwitchEventSubPayloads.ChannelFollowObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null || message.payload.@event.user_id == null)
        {
            return;
        }
        var userInfoObject = message.payload.@event;
        // The ID is trimmed and lowercased so different spellings of the same ID are treated as
        // one follower.
        String followerID = userInfoObject.user_id == null ? "NULL" : StringHelper.TrimAndLower(userInfoObject.user_id);
        String followerName = userInfoObject.user_name == null ? "NULL" : userInfoObject.user_name;

        bool alreadyFollowed = false;
        if (followerIDs.Contains(followerID))
        {
            alreadyFollowed = true;
        }
        else
        {
            followerIDs.Add(followerID);
        }
        // Past 8,000 entries the whole set is cleared, so earlier followers count as new again.
        if (followerIDs.Count > 8_000)
        {
            followerIDs.Clear();
        }

        if (logTwitchChat)
        {
            String alreadyFollowedString = alreadyFollowed ? " This user has already followed you before in this stream." : "";
            Debug.Log(LOG_TAG + " User \"" + userInfoObject.user_name + "\" (ID=" + userInfoObject.user_id + ") followed you on Twitch at time " + userInfoObject.followed_at + " (GMT)." + alreadyFollowedString);
        }

        foreach (TwitchActivatableHotkey hotkeyFollowerTriggered in twitchTriggerableHotkeys)
        {
            if (hotkeyFollowerTriggered.Triggers.Active_FollowTrigger)
            {
                if (!alreadyFollowed || (alreadyFollowed && hotkeyFollowerTriggered.Triggers.AllowRepeatedFollow))
                {
                    triggerNow(hotkeyFollowerTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.NewFollower, userName: followerName, userID: followerID);
                }
            }
        }
    }

    /// <summary>
    /// Every hotkey with the sub trigger fires. Tier and gift status appear only in the log.
    /// </summary>
    public void TwitchEventReceived_UserSubscribed(TwitchEventSubPayloads.ChannelSubscribeObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null)
        {
            return;
        }
        int tier = TwitchEventSubPayloadHelper.GetTwitchSubTier(message.payload.@event.tier);
        TwitchEventSubPayloads.ChannelSubscribeObject.PayloadObject.EventInfoObject userInfoObject = message.payload.@event;
        if (logTwitchChat)
        {
            Debug.Log($"{LOG_TAG} User {userInfoObject.user_name} subscribed to you on Twitch at tier {tier}. Gift sub: {StringHelper.YesNo(userInfoObject.is_gift)}.");
        }

        String subName = userInfoObject.user_name == null ? "NULL" : userInfoObject.user_name;
        String subID = userInfoObject.user_id == null ? "NULL" : userInfoObject.user_id;

        var hotkeysSubbed = twitchTriggerableHotkeys.Where(hotkey => hotkey.Triggers.Active_SubTrigger);
        foreach (TwitchActivatableHotkey hotkeySubTriggered in hotkeysSubbed)
        {
            triggerNow(hotkeySubTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.Subscriber, userName: subName, userID: subID);
        }
    }

    /// <summary>
    /// total is the size of this gift batch, and a hotkey fires when total lies inside its range.
    /// Example: with a range of 5–10, a batch of 7 fires and a batch of 20 does not.
    /// cumulative_total appears only in the log.
    /// </summary>
    public void TwitchEventReceived_GiftSubs(TwitchEventSubPayloads.ChannelSubscriptionGiftObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null)
        {
            return;
        }
        TwitchEventSubPayloads.ChannelSubscriptionGiftObject.PayloadObject.EventInfoObject giftSubInfoObject = message.payload.@event;
        int totalSubs = giftSubInfoObject.total;
        int totalSubsSoFarGiftedByUser = giftSubInfoObject.cumulative_total;
        // Anonymous gifters are passed on as the name Anonymous with ID 0.
        var userName = giftSubInfoObject.is_anonymous ? "Anonymous" : giftSubInfoObject.user_name;
        var userID = giftSubInfoObject.is_anonymous ? "0" : giftSubInfoObject.user_id;
        int subTier = TwitchEventSubPayloadHelper.GetTwitchSubTier(giftSubInfoObject.tier);
        if (logTwitchChat)
        {
            Debug.Log(LOG_TAG + " User " + userName + " gifted " + totalSubs + " tier " + subTier + " Twitch sub" + StringHelper.Plural(totalSubs) + ". " +
                $"Total giftsubs given by this user so far: {totalSubsSoFarGiftedByUser}.");
        }

        var hotkeysGiftTriggered = twitchTriggerableHotkeys.Where(hotkey => hotkey.Triggers.Active_GiftSubTrigger);
        foreach (TwitchActivatableHotkey hotkeyGiftSubTriggered in hotkeysGiftTriggered)
        {
            MinMaxValues range = hotkeyGiftSubTriggered.Triggers.Trigger_GiftSubTrigger;
            if (range.ContainsValue(totalSubs))
            {
                triggerNow(hotkeyGiftSubTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.GiftSubReceived, userName: userName, userID: userID);
            }
        }
    }

    /// <summary>
    /// The user passed to triggerNow is the broadcaster who received the shoutout.
    /// </summary>
    public void TwitchEventReceived_ShoutoutGiven(TwitchEventSubPayloads.ChannelShoutoutCreateObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null)
        {
            return;
        }
        TwitchEventSubPayloads.ChannelShoutoutCreateObject.PayloadObject.EventInfoObject shoutoutInfoObject = message.payload.@event;
        if (logTwitchChat)
        {
            Debug.Log($"{LOG_TAG} Shoutout given to {shoutoutInfoObject.to_broadcaster_user_name} (current viewers: {shoutoutInfoObject.viewer_count}) at Twitch time {shoutoutInfoObject.started_at}.");
        }

        String shoutedName = shoutoutInfoObject.to_broadcaster_user_name == null ? "NULL" : shoutoutInfoObject.to_broadcaster_user_name;
        String shoutedID = shoutoutInfoObject.to_broadcaster_user_id == null ? "NULL" : shoutoutInfoObject.to_broadcaster_user_id;

        var hotkeysShoutoutTriggered = twitchTriggerableHotkeys.Where(hotkey => hotkey.Triggers.Active_ShoutoutTrigger);
        foreach (TwitchActivatableHotkey hotkeyShoutoutTriggered in hotkeysShoutoutTriggered)
        {
            triggerNow(hotkeyShoutoutTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.ShoutoutGiven, userName: shoutedName, userID: shoutedID);
        }
    }

    /// <summary>
    /// Ad breaks have no triggering viewer, so the fixed name None and ID 0 are used.
    /// </summary>
    public void TwitchEventReceived_AdBreakStarted(TwitchEventSubPayloads.ChannelAdBreakBeginObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null)
        {
            return;
        }
        TwitchEventSubPayloads.ChannelAdBreakBeginObject.PayloadObject.EventInfoObject adbreakInfoObject = message.payload.@event;
        if (logTwitchChat)
        {
            String requester = adbreakInfoObject.requester_user_name == null ? "NULL" : adbreakInfoObject.requester_user_name;
            bool automatic = adbreakInfoObject.is_automatic;
            Debug.Log($"{LOG_TAG} Started {adbreakInfoObject.duration_seconds} second ad break. Requested by user {requester}. " +
                $"Automatic: {StringHelper.YesNo(automatic)}. Was started at Twitch time {message.payload.@event.started_at}.");
        }

        var hotkeysAdbreakTriggered = twitchTriggerableHotkeys.Where(hotkey => hotkey.Triggers.Active_AdbreakTrigger);
        foreach (TwitchActivatableHotkey hotkeyAdbreakTriggered in hotkeysAdbreakTriggered)
        {
            triggerNow(hotkeyAdbreakTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.AdBreakStarted, userName: "None", userID: "0");
        }
    }

    /// <summary>
    /// The raider's viewer count appears only in the log; every hotkey with the raid trigger fires
    /// regardless of size.
    /// </summary>
    public void TwitchEventReceived_GotRaid(TwitchEventSubPayloads.ChannelRaidObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null)
        {
            return;
        }
        TwitchEventSubPayloads.ChannelRaidObject.PayloadObject.EventInfoObject raidInfoObject = message.payload.@event;
        if (logTwitchChat)
        {
            String from = raidInfoObject.from_broadcaster_user_name;
            // Clamped to at least 1 for the log text and its plural.
            int viewers = raidInfoObject.viewers.ClampBetween(1, int.MaxValue);
            Debug.Log($"{LOG_TAG} Got raid from user {from} with {viewers} viewer{StringHelper.Plural(viewers)}.");
        }

        String raider = raidInfoObject.from_broadcaster_user_name == null ? "NULL" : raidInfoObject.from_broadcaster_user_name;
        String raiderID = raidInfoObject.from_broadcaster_user_id == null ? "NULL" : raidInfoObject.from_broadcaster_user_id;

        var hotkeysRaidTriggered = twitchTriggerableHotkeys.Where(hotkey => hotkey.Triggers.Active_RaidTrigger);
        foreach (TwitchActivatableHotkey hotkeyRaidTriggered in hotkeysRaidTriggered)
        {
            triggerNow(hotkeyRaidTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.RaidReceived, userName: raider, userID: raiderID);
        }
    }

    /// <summary>
    /// Fires hotkeys whose bit range holds the cheered amount, or whose range is open-ended.
    /// </summary>
    public void TwitchEventReceived_Cheer(TwitchEventSubPayloads.ChannelCheerObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null)
        {
            return;
        }
        TwitchEventSubPayloads.ChannelCheerObject.PayloadObject.EventInfoObject cheerInfoObject = message.payload.@event;
        // Negative bit counts are clamped to 0.
        int numBits = cheerInfoObject.bits.ClampBetween(0, int.MaxValue);
        String cheerMessage = cheerInfoObject.message == null ? "NULL" : cheerInfoObject.message;
        String cheerer = cheerInfoObject.user_name == null ? "NULL" : cheerInfoObject.user_name;
        String cheererID = cheerInfoObject.user_id == null ? "NULL" : cheerInfoObject.user_id;
        bool anonymous = cheerInfoObject.is_anonymous;
        if (logTwitchChat)
        {
            Debug.Log($"{LOG_TAG} User {cheerer} cheered {numBits} bit{StringHelper.Plural(numBits)} with message \"{cheerMessage}\". " +
                $"Anonymous: {StringHelper.YesNo(anonymous)}.");
        }

        var hotkeysCheerTriggered = twitchTriggerableHotkeys.Where(hotkey => hotkey.Triggers.Active_BitTrigger);
        foreach (TwitchActivatableHotkey hotkeyCheerTriggered in hotkeysCheerTriggered)
        {
            MinMaxValues range = hotkeyCheerTriggered.Triggers.Trigger_BitTrigger;
            // When the range max sits at the 3,000 slider cap, the range counts as open-ended, and
            // the hotkey fires without ContainsValue being checked.
            bool isUnlimitedRange = range.Max == TwitchTriggerDefaults.MIN_MAX_BIT_TRIGGER.Max;
            if (isUnlimitedRange || range.ContainsValue(numBits))
            {
                triggerNow(hotkeyCheerTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.CheerReceived, userName: cheerer, userID: cheererID);
            }
        }
    }

    /// <summary>
    /// Logs the redemption when logging is on, then returns early unless some active hotkey names
    /// this reward's normalized ID.
    /// </summary>
    public void TwitchEventReceived_ChannelRedeem(TwitchEventSubPayloads.ChannelPointRedeemedObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null || message.payload.@event.reward == null || message.payload.@event.reward.id == null)
        {
            return;
        }
        TwitchEventSubPayloads.ChannelPointRedeemedObject.PayloadObject.EventInfoObject redeemInfoObject = message.payload.@event;
        String redeemer = redeemInfoObject.user_name == null ? "NULL" : redeemInfoObject.user_name;
        String redeemerID = redeemInfoObject.user_id == null ? "NULL" : redeemInfoObject.user_id;
        String redeemID = redeemInfoObject.reward.id == null ? "NULL" : redeemInfoObject.reward.id;
        String rewardTitle = redeemInfoObject.reward.title == null ? "NULL" : redeemInfoObject.reward.title;
        String normalizedID = StringHelper.TrimAndLower(redeemID);
        if (logTwitchChat)
        {
            Debug.Log(LOG_TAG + " User " + redeemer + " redeemed \"" + rewardTitle + "\" (ID=" + redeemID + ").");
        }
        if (!redeemIDsWithHotkeys.Contains(normalizedID))
        {
            return;
        }

        var hotkeysRedeemTriggered = twitchTriggerableHotkeys.Where(twitchTriggeredHotkey => twitchTriggeredHotkey.Triggers.Active_RedeemTrigger && twitchTriggeredHotkey.Triggers.Trigger_Redeem_ID.Equals(normalizedID));
        foreach (TwitchActivatableHotkey hotkeyRedeemTriggered in hotkeysRedeemTriggered)
        {
            triggerNow(hotkeyRedeemTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.TwitchRedeem, userName: redeemer, userID: redeemerID);
        }
    }

    /// <summary>
    /// An incomplete payload is logged as an error instead of being skipped silently. Matching
    /// otherwise follows the same steps as channel redeems, using the power-up ID set.
    /// </summary>
    public void TwitchEventReceived_ChannelPowerUp(TwitchEventSubPayloads.CustomPowerUpRedeemedObject message)
    {
        if (!featureOn)
        {
            return;
        }
        if (message == null || message.payload == null || message.payload.@event == null || message.payload.@event.custom_power_up == null || message.payload.@event.custom_power_up.id == null)
        {
            Debug.LogError(LOG_TAG + " Received CustomPowerUp redemption event but payload was null or incomplete. Possible schema mismatch between beta and v1 event subscription.");
            return;
        }
        TwitchEventSubPayloads.CustomPowerUpRedeemedObject.PayloadObject.EventInfoObject powerUpInfoObject = message.payload.@event;
        String redeemer = powerUpInfoObject.user_name == null ? "NULL" : powerUpInfoObject.user_name;
        String redeemerID = powerUpInfoObject.user_id == null ? "NULL" : powerUpInfoObject.user_id;
        String redeemID = powerUpInfoObject.custom_power_up.id == null ? "NULL" : powerUpInfoObject.custom_power_up.id;
        String powerUpTitle = powerUpInfoObject.custom_power_up.title == null ? "NULL" : powerUpInfoObject.custom_power_up.title;
        String normalizedID = StringHelper.TrimAndLower(redeemID);
        if (logTwitchChat)
        {
            Debug.Log(LOG_TAG + " User " + redeemer + " redeemed power-up \"" + powerUpTitle + "\" (ID=" + redeemID + ").");
        }
        if (!powerUpIDsWithHotkeys.Contains(normalizedID))
        {
            return;
        }

        var hotkeysRedeemTriggered = twitchTriggerableHotkeys.Where(twitchTriggeredHotkey => twitchTriggeredHotkey.Triggers.Active_PowerUpTrigger && twitchTriggeredHotkey.Triggers.Trigger_PowerUp_ID.Equals(normalizedID));
        foreach (TwitchActivatableHotkey hotkeyRedeemTriggered in hotkeysRedeemTriggered)
        {
            triggerNow(hotkeyRedeemTriggered, triggerEvenIfFeatureIsOff: false, TwitchTriggerReason.TwitchRedeem, userName: redeemer, userID: redeemerID);
        }
    }

    /// <summary>
    /// Chat arrives through IRC_GotTwitchChatMessage; this EventSub chat entry point has no body.
    /// </summary>
    public void TwitchEventReceived_ChatMessage(TwitchEventSubPayloads.ChannelChatMessageObject message)
    {
    }
    #endregion Twitch Notification Handling

    //Trigger Handling
    #region Trigger Handling
    private void triggerNow(TwitchActivatableHotkey twitchTriggeredHotkey, bool triggerEvenIfFeatureIsOff, TwitchTriggerReason triggerReason, String userName, String userID)
    {
        // Runs one triggered hotkey in this order: check inputs and the feature switch, log the
        // reason, stop if a cooldown for this ActivationID is running, start a new cooldown when
        // appropriate, snapshot ResetInfo, set up the model countdown for model-load hotkeys,
        // execute the hotkey, and finally decide whether this activation will be undone.
        HotkeyEntry hotkeyToTrigger = twitchTriggeredHotkey.Hotkey;
        VTubeStudioModel hotkeyModelToTriggerHotkeyOn = twitchTriggeredHotkey.Model;
        // Entries without a hotkey, model, hotkey action data or trigger settings are ignored.
        if (hotkeyToTrigger == null || hotkeyModelToTriggerHotkeyOn == null || hotkeyToTrigger.Hotkey == null || hotkeyToTrigger.TwitchTriggers == null)
        {
            return;
        }
        // The test button and every event pass false, so all current callers are blocked while the
        // feature is off.
        if (!featureOn && !triggerEvenIfFeatureIsOff)
        {
            return;
        }
        if (userName == null)
        {
            userName = string.Empty;
        }
        if (userID == null)
        {
            userID = string.Empty;
        }

        String userChatInfo = "user \"" + userName + "\" (ID=" + userID + ") on Twitch";
        String hotkeyNameLog = hotkeyToTrigger == null || hotkeyToTrigger.Hotkey == null || hotkeyToTrigger.Hotkey.HotkeyName == null || StringHelper.IsNullOrEmpty(hotkeyToTrigger.Hotkey.HotkeyName) ? "\"\"" : "\"" + hotkeyToTrigger.Hotkey.HotkeyName + "\"";
        // The switch only picks the log text. Power-up redemptions also arrive with the
        // TwitchRedeem reason.
        switch (triggerReason)
        {
            case TwitchTriggerReason.Unknown:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": unknown.");
                break;

            case TwitchTriggerReason.TestForced:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": test/forced.");
                break;

            case TwitchTriggerReason.ChatCommand:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": chat command.");
                break;

            case TwitchTriggerReason.NewFollower:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": new follower.");
                break;

            case TwitchTriggerReason.Subscriber:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": new sub or resub.");
                break;

            case TwitchTriggerReason.GiftSubReceived:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": giftsubs received.");
                break;

            case TwitchTriggerReason.TwitchRedeem:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": twitch redeem.");
                break;

            case TwitchTriggerReason.CheerReceived:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": cheer received.");
                break;

            case TwitchTriggerReason.RaidReceived:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": raid received.");
                break;

            case TwitchTriggerReason.AdBreakStarted:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": ad break started.");
                break;

            case TwitchTriggerReason.ShoutoutGiven:
                Debug.Log(LOG_TAG + " Hotkey " + hotkeyNameLog + " triggered by " + userChatInfo + ": shoutout given on your channel.");
                break;
        }

        // True when the per-hotkey dialog is open for a hotkey whose Hotkey matches this one; it
        // is used to give on-screen feedback.
        bool editingThisHotkey = configOpenForAHotkey && hotkeyToTrigger.Hotkey == currentlyConfiguringHotkeyEntry.Hotkey;

        // The match is by ActivationID because, after a rebuild, the entry in hotkeyCooldowns is
        // not the same object as the one being triggered.
        TwitchActivatableHotkey preExistingCooldown = hotkeyCooldowns.Find(new Predicate<TwitchActivatableHotkey>(x => x.ActivationID == twitchTriggeredHotkey.ActivationID));
        bool cooldownTimerIsValueGreaterZero = twitchTriggeredHotkey.Triggers.CooldownSeconds > 0f;
        // A cooldown applies only when it is switched on and longer than 0 seconds.
        bool hasCooldownSeconds = twitchTriggeredHotkey.Triggers.CooldownActive && cooldownTimerIsValueGreaterZero;
        bool shouldStartCooldownFromState = shouldStartCooldown(hotkeyModelToTriggerHotkeyOn, twitchTriggeredHotkey);

        // While the dialog is open for a Load VTS Model hotkey, this flag keeps a cooldown and the
        // model countdown from starting.
        bool isBlockedByEditingConfig = false;
        if (editingThisHotkey)
        {
            if (MiscExtensions.IsModelLoadHotkey(currentlyConfiguringHotkeyEntry.Hotkey.Action))
            {
                Debug.LogError(LOG_TAG + " \"Load VTS Model\" hotkey triggered but Twitch trigger config window is open. Will not execute hotkey.");
                SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.Cat, L.GetString("hotkey_act_block"), 980);
                SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.CatCancel, L.GetString("cannot_right_now_x"), 0);
                isBlockedByEditingConfig = true;
            }
            else
            {
                SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.Cat, L.GetString("hotkey_act_success"), 10);
            }
        }

        // With a cooldown configured: if none is running, a new one starts only when
        // shouldStartCooldown says the hotkey is turning something on; if one is running, the
        // trigger is dropped here before the hotkey runs. Example: an expression toggle that is
        // already on runs and turns the expression off without starting a cooldown, so the next
        // trigger can turn it on again at once.
        if (hasCooldownSeconds)
        {
            if (preExistingCooldown == null)
            {
                if (shouldStartCooldownFromState && !isBlockedByEditingConfig)
                {
                    float cooldownToStart = twitchTriggeredHotkey.Triggers.CooldownSeconds;
                    Debug.Log(LOG_TAG + $" Starting {cooldownToStart} second cooldown for hotkey \"{hotkeyNameLog}\". " +
                    "Reset hotkey afterwards: " + StringHelper.YesNo(twitchTriggeredHotkey.Triggers.ResetActive) + ".");
                    // The same object sits in both lists, so its elapsed time restarts from 0
                    // here.
                    twitchTriggeredHotkey.PassedCooldownSeconds = 0f;
                    hotkeyCooldowns.Add(twitchTriggeredHotkey);
                }
            }
            else
            {
                float secondsRemainingOnCooldown = (preExistingCooldown.Triggers.CooldownSeconds - preExistingCooldown.PassedCooldownSeconds).ClampBetween(0f, float.MaxValue);
                Debug.Log(LOG_TAG + $" Execution of hotkey {hotkeyNameLog} blocked because cooldown is still active for this hotkey. Remaining time (sec.): {secondsRemainingOnCooldown}");
                if (editingThisHotkey)
                {
                    SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.Cat, L.GetString("cannot_trigger_because_cooldown_m"), 300);
                }
                return;
            }
        }

        // Taken before ExecuteHotkey so it records the state that the reset should return to; it
        // also replaces any earlier ResetInfo on this object.
        fillResetInfo(twitchTriggeredHotkey);

        //Special handling for model load hotkeys as the hotkey-load does not complete before countdown triggers
        bool shouldAutoResetToModel = hotkeyToTrigger.Hotkey.Action == HotkeyAction.ChangeVTSModel && hasCooldownSeconds && shouldStartCooldownFromState
          && twitchTriggeredHotkey.Triggers.ResetActive && hotkeyToTrigger.File != null && !StringHelper.IsNullOrEmptyOrWhitespace(hotkeyToTrigger.File)
          && !isBlockedByEditingConfig;

        // Needs a non-blank model file, an active cooldown that actually started, and the reset
        // setting on.
        if (shouldAutoResetToModel)
        {
            // The countdown is given the model that owns the hotkey, which is the model loaded
            // before the hotkey switches away from it.
            autoResetToModel(twitchTriggeredHotkey, hotkeyModelToTriggerHotkeyOn);

            //We need to keep track of the request for the cooldown from this point on, until after the load request is initiated, which may be a bit after VTubeStudioModelLoader has
            //received the model load request
            temporarilyDoNotCancelModelLoadCooldown = true;
            CancelInvoke("modelLoadCancelingPaused");
            // The 0.4-second window restarts on each such trigger; modelLoadCancelingPaused closes
            // it.
            Invoke("modelLoadCancelingPaused", 0.4f);
        }

        // The hotkey is executed against the model that owns it, so item-model hotkeys act on
        // their item.
        hotkeyManager.ExecuteHotkey(hotkeyToTrigger, null, hotkeyModelToTriggerHotkeyOn);

        // Whether this activation is undone is decided only after the hotkey runs: the reset
        // setting must be on and the action must be one that hotkeyTypeCanBeReset accepts. For
        // ChangeVTSModel resetNow does nothing; the model countdown takes care of it.
        bool hasActiveReset = twitchTriggeredHotkey.Triggers.ResetActive;
        bool actuallyReset = hasActiveReset && hotkeyTypeCanBeReset(twitchTriggeredHotkey);
        twitchTriggeredHotkey.Reset.ResetThisActivationAfterCooldown = actuallyReset;
        if (hasActiveReset && !actuallyReset)
        {
            Debug.LogWarning(LOG_TAG + " Hotkey has \"Reset after cooldown\" active but hotkeys of this type don't support resetting. Will ignore.");
        }
    }

    /// <summary>
    /// Closes the window in which ModelLoadStarted leaves the model countdown alone.
    /// </summary>
    private void modelLoadCancelingPaused()
    {
        temporarilyDoNotCancelModelLoadCooldown = false;
    }

    /// <summary>
    /// Decides whether this trigger should start a cooldown, based on the state the hotkey is about
    /// to change. Toggle actions start one only when they turn something on. MoveModel,
    /// ChangeVTSModel and all other actions always start one.
    /// </summary>
    private bool shouldStartCooldown(VTubeStudioModel vtsModel, TwitchActivatableHotkey twitchTriggeredHotkey)
    {
        Hotkey hotkeyFile = twitchTriggeredHotkey.Hotkey.Hotkey;
        switch (hotkeyFile.Action)
        {
            case HotkeyAction.ToggleExpression:
                String expName = hotkeyFile.File;
                if (expName == null || StringHelper.IsNullOrEmptyOrWhitespace(expName))
                {
                    return false;
                }
                // If the hotkey's file names an expression that this model does not have, no
                // cooldown starts.
                bool success = vtsModel.Expressions.TryGetValue(expName, out Live2DExpression exp);
                if (!success)
                {
                    return false;
                }
                // The toggle will switch the expression on exactly when it is not active now.
                bool toggledOn = !(success && vtsModel.ExpressionMixer.CheckExpressionActive(exp));
                return toggledOn;

            case HotkeyAction.MoveModel:
                return true;

            case HotkeyAction.ToggleItemScene:
                String itemScene = hotkeyFile.File;
                if (itemScene == null || StringHelper.IsNullOrEmptyOrWhitespace(itemScene))
                {
                    return false;
                }
                int loadedItemsWithItemScene = ItemManager.GetNumberOfLoadedItemsWithTheGivenItemSceneName(itemScene);
                // No items of this scene are loaded, so the toggle is about to load them.
                return loadedItemsWithItemScene == 0;

            case HotkeyAction.ToggleTwitchFeature:
                // Each supported feature starts a cooldown only when its stored setting is
                // currently off; any other feature type returns false.
                TwitchFeatureToggleType toggledTwitchFeature = HotkeyStringHelper.ParseTwitchToggleType(hotkeyFile.File);
                if (toggledTwitchFeature == TwitchFeatureToggleType.TwitchEmoteDropper)
                {
                    bool isDropperOn = ConfigManager.GetBool(ConfigManager.C_TW_F_DROPPER_ONOFF, false);
                    return !isDropperOn;
                }
                else if (toggledTwitchFeature == TwitchFeatureToggleType.TwitchChatScroll)
                {
                    bool isScrollOn = ConfigManager.GetBool(ConfigManager.C_TW_F_SCROLL_ONOFF, false);
                    return !isScrollOn;
                }
                else if (toggledTwitchFeature == TwitchFeatureToggleType.TwitchHotkeyTriggers)
                {
                    bool isTwHotkeyTriggersOn = ConfigManager.GetBool(ConfigManager.C_TW_F_TRIGGERS_ONOFF, false);
                    return !isTwHotkeyTriggersOn;
                }
                return false;

            case HotkeyAction.LoadEffectPreset:
                String effectPresetName = hotkeyFile.File;
                if (effectPresetName == null || StringHelper.IsNullOrEmptyOrWhitespace(effectPresetName))
                {
                    return false;
                }
                // Loading a preset that is already active starts no cooldown; the comparison is
                // done by StringHelper.EQ.
                String activePresetName = SingletonMonoBehaviour<PostProcessingUICard>.Instance().GetCurrentPreset();
                if (activePresetName != null && !StringHelper.IsNullOrEmpty(activePresetName) && StringHelper.EQ(activePresetName, effectPresetName))
                {
                    return false;
                }
                return true;

            case HotkeyAction.ChangeVTSModel:
                return true;
        }
        return true;
    }

    /// <summary>
    /// Localized list of the actions resetNow can undo, one per line, shown in the dialog's help
    /// and in the warning.
    /// </summary>
    private static String getResetSupportedHotkeyString()
    {
        return L.GetString("change_expression") + "\n" +
              L.GetString("change_item_scene") + "\n" +
              L.GetString("load_effect_preset_hotkey_action") + "\n" +
              L.GetString("move_model_hotkey_action") + "\n" +
              L.GetString("change_vts_model_hotkey_action") + "\n" +
              L.GetString("toggle_twitch_feature_hotkey_action") + "\n";
    }

    /// <summary>
    /// Covers the same six actions for which hotkeyTypeCanBeReset returns true; the dialog uses it
    /// to decide whether to show the warning.
    /// </summary>
    private static bool isResetSupportedHotkeyAction(HotkeyAction hotkeyAction)
    {
        switch (hotkeyAction)
        {
            case HotkeyAction.ToggleExpression:
            case HotkeyAction.ToggleItemScene:
            case HotkeyAction.LoadEffectPreset:
            case HotkeyAction.MoveModel:
            case HotkeyAction.ChangeVTSModel:
            case HotkeyAction.ToggleTwitchFeature:
                return true;
        }
        return false;
    }

    /// <summary>
    /// A main model unload is handled with the MainModel path of unloaded.
    /// </summary>
    private void modelUnloaded_CancelCooldowns(VTubeStudioModel vtsModel)
    {
        unloaded(vtsModel, VTubeStudioModelType.MainModel);
    }

    /// <summary>
    /// For an item model, drops the cooldowns whose stored item UUID matches that item, without
    /// running resets. For the main model, first runs resetNow on every cooldown entry with reset
    /// enabled, then removes all main-model cooldowns.
    /// </summary>
    private void unloaded(VTubeStudioModel vtsModel, VTubeStudioModelType modelType)
    {
        if (vtsModel == null)
        {
            return;
        }
        if (modelType == VTubeStudioModelType.ItemModel)
        {
            // Compared by the item UUID that SetActivationID stored, so other instances of the
            // same item keep their cooldowns.
            hotkeyCooldowns.RemoveAll(x => !x.IsMainModel && vtsModel.ModelJSON != null && vtsModel.ModelJSON.ItemSettings != null && vtsModel.ModelJSON.ItemSettings.ItemInfo != null && x.ItemInstanceUUID == vtsModel.ModelJSON.ItemSettings.ItemInfo.ItemInstanceUUID);
        }
        if (modelType == VTubeStudioModelType.MainModel)
        {
            var mainModelHotkeys = hotkeyCooldowns.Where(x => x.Triggers.ResetActive);
            foreach (TwitchActivatableHotkey fixup in mainModelHotkeys)
            {
                resetNow(fixup);
            }
            hotkeyCooldowns.RemoveAll(x => x.IsMainModel);
        }
    }

    /// <summary>
    /// True for the six actions that resetNow can undo; false for all other actions, for Unset, and
    /// for missing data.
    /// </summary>
    private bool hotkeyTypeCanBeReset(TwitchActivatableHotkey hotkeyToCheck)
    {
        if (hotkeyToCheck == null || hotkeyToCheck.Hotkey == null || hotkeyToCheck.Hotkey.Hotkey == null || hotkeyToCheck.Hotkey.Hotkey.Action == HotkeyAction.Unset)
        {
            return false;
        }

        switch (hotkeyToCheck.Hotkey.Hotkey.Action)
        {
            case HotkeyAction.Unset:
                return false;

            case HotkeyAction.TriggerAnimation:
                return false;

            case HotkeyAction.ChangeIdleAnimation:
                return false;

            case HotkeyAction.ToggleExpression:
                return true;

            case HotkeyAction.RemoveAllExpressions:
                return false;

            case HotkeyAction.MoveModel:
                return true;

            case HotkeyAction.ChangeBackground:
                return false;

            case HotkeyAction.ReloadMicrophone:
                return false;

            case HotkeyAction.ReloadTextures:
                return false;

            case HotkeyAction.CalibrateCam:
                return false;

            case HotkeyAction.ChangeVTSModel:
                return true;

            case HotkeyAction.TakeScreenshot:
                return false;

            case HotkeyAction.ScreenColorOverlay:
                return false;

            case HotkeyAction.RemoveAllItems:
                return false;

            case HotkeyAction.ToggleItemScene:
                return true;

            case HotkeyAction.DownloadRandomWorkshopItem:
                return false;

            case HotkeyAction.ExecuteItemAction:
                return false;

            case HotkeyAction.ArtMeshColorPreset:
                return false;

            case HotkeyAction.ToggleTracker:
                return false;

            case HotkeyAction.ToggleTwitchFeature:
                return true;

            case HotkeyAction.LoadEffectPreset:
                return true;

            case HotkeyAction.ToggleLive2DEditorAPI:
                return false;

            case HotkeyAction.WebItemAction:
                return false;
        }
        return false;
    }

    /// <summary>
    /// Undoes one activation using its ResetInfo snapshot. Main-model hotkeys act on whatever main
    /// model is loaded now, and item hotkeys act on their own model. It does nothing when inputs
    /// are missing, the reset setting is off, or the model is gone.
    /// </summary>
    private void resetNow(TwitchActivatableHotkey hotkeyToReset)
    {
        if (hotkeyToReset == null || hotkeyToReset.Triggers == null || hotkeyToReset.Hotkey == null || hotkeyToReset.Reset == null || !hotkeyToReset.Triggers.ResetActive)
        {
            Debug.LogError(LOG_TAG + " Tried resetting NULL hotkey or hotkey with inactive reset countdown.");
            return;
        }
        HotkeyAction action = hotkeyToReset.Hotkey.Hotkey.Action;
        String actionString = action.ToString();
        String hotkeyName = hotkeyToReset.Hotkey.Name == null || StringHelper.IsNullOrEmptyOrWhitespace(hotkeyToReset.Hotkey.Name) ? "No Name" : hotkeyToReset.Hotkey.Name.Trim();

        // The main model is looked up again because the model stored at trigger time may have been
        // replaced since.
        VTubeStudioModel resettingModel = hotkeyToReset.IsMainModel ? VTubeStudioModelLoader.GetMainModel() : hotkeyToReset.Model;
        if (resettingModel == null)
        {
            Debug.LogError(LOG_TAG + " Tried resetting hotkey but required model is no longer loaded.");
            return;
        }

        Debug.Log(LOG_TAG + " Auto-resetting Twitch-activated hotkey \"" + hotkeyName + "\" of type \"" + actionString + "\" after cooldown (ID=" + hotkeyToReset.Hotkey.HotkeyID + ").");
        switch (action)
        {
            case HotkeyAction.Unset:
                Debug.LogError(LOG_TAG + " Hotkey type unset. Nothing to reset, ignoring.");
                break;

            case HotkeyAction.ToggleExpression:
                // Removes the expression only if this model still has it by the stored name.
                bool foundExpression = resettingModel.Expressions.TryGetValue(hotkeyToReset.Reset.TurnOff_Expression, out Live2DExpression expression);
                if (foundExpression && expression != null)
                {
                    resettingModel.ExpressionMixer.RemoveExpression(expression);
                }
                break;

            case HotkeyAction.MoveModel:
                // Moves the model back with the hotkey's own fade time.
                TransformController.SetPosition(hotkeyToReset.Reset.ResetTo_ModelPos, hotkeyToReset.Hotkey.FadeSecondsAmount);
                break;

            case HotkeyAction.ToggleItemScene:
                String itemSceneName = hotkeyToReset.Reset.TurnOff_ItemScene;
                // Only deactivates when items of that scene are still loaded.
                int loadedItemsWithItemScene = ItemManager.GetNumberOfLoadedItemsWithTheGivenItemSceneName(itemSceneName);
                if (loadedItemsWithItemScene > 0)
                {
                    ItemManager.DeactivateAllItemsWithScene(itemSceneName, false);
                }
                break;

            case HotkeyAction.ToggleTwitchFeature:
                TwitchFeatureToggleType featureType = hotkeyToReset.Reset.TurnOff_TwitchFeature;
                // Calling the toggle once more flips the feature back to the state it had before
                // the hotkey.
                hotkeyManager.ToggleTwitchFeatureNow(featureType);
                break;

            case HotkeyAction.LoadEffectPreset:
                // An empty snapshot means no preset was active before, so the effect values are
                // cleared and the preset is marked inactive instead of loading one.
                String presetToLoad = hotkeyToReset.Reset.ResetTo_EffectPreset;
                if (presetToLoad == null || StringHelper.IsNullOrEmptyOrWhitespace(presetToLoad))
                {
                    SingletonMonoBehaviour<PostProcessingUICard>.Instance().SetValuesOnUI(false);
                    SingletonMonoBehaviour<PostProcessingUICard>.Instance().PresetNoLongerActive();
                }
                else
                {
                    SingletonMonoBehaviour<PostProcessingUICard>.Instance().LoadPresetWithName(presetToLoad, false);
                }
                break;

            case HotkeyAction.ChangeVTSModel:
                //Model load hotkeys are reset by the separate model reset countdown.
                break;

            // Other actions are not undone and only log an error.
            default:
                Debug.LogError(LOG_TAG + " Hotkeys of this type cannot be automatically reset. Ignoring.");
                break;
        }
    }

    /// <summary>
    /// Replaces Reset with a fresh snapshot: current model position, current effect preset (empty
    /// string when null), the hotkey's file taken as both expression and item scene, and the parsed
    /// Twitch feature. ResetThisActivationAfterCooldown starts false; triggerNow sets it after the
    /// hotkey runs.
    /// </summary>
    private void fillResetInfo(TwitchActivatableHotkey twitchTriggeredHotkey)
    {
        twitchTriggeredHotkey.Reset = new ResetInfo();
        twitchTriggeredHotkey.Reset.ResetTo_ModelPos = TransformController.GetCurrentModelPosition();
        twitchTriggeredHotkey.Reset.TurnOff_Expression = twitchTriggeredHotkey.Hotkey.Hotkey.File;
        twitchTriggeredHotkey.Reset.TurnOff_ItemScene = twitchTriggeredHotkey.Hotkey.Hotkey.File;
        twitchTriggeredHotkey.Reset.TurnOff_TwitchFeature = HotkeyStringHelper.ParseTwitchToggleType(twitchTriggeredHotkey.Hotkey.File);
        twitchTriggeredHotkey.Reset.ResetTo_EffectPreset = SingletonMonoBehaviour<PostProcessingUICard>.Instance().GetCurrentPreset();
        if (twitchTriggeredHotkey.Reset.ResetTo_EffectPreset == null)
        {
            twitchTriggeredHotkey.Reset.ResetTo_EffectPreset = string.Empty;
        }
        twitchTriggeredHotkey.Reset.ResetThisActivationAfterCooldown = false;
    }

    /// <summary>
    /// Clears the pending reset of every main-model MoveModel cooldown, so the model is not moved
    /// back to a position captured before this move.
    /// </summary>
    public void CooldownRelevant_MainModelWasMoved()
    {
        // Can't logically reset model to moved position when it was already moved, reset disabled
        if (hotkeyCooldowns.Count > 0)
        {
            List<TwitchActivatableHotkey> hotkeys = hotkeyCooldowns.Where(hotkeyCooldown => hotkeyCooldown.IsMainModel && hotkeyCooldown.Hotkey.Hotkey.Action == HotkeyAction.MoveModel).ToList();
            hotkeys.ForEach(hotkeyCooldown => hotkeyCooldown.Reset.ResetThisActivationAfterCooldown = false);
        }
    }

    /// <summary>
    /// Clears the pending reset of main-model effect preset cooldowns, so the earlier preset is not
    /// reloaded over the new values.
    /// </summary>
    public void CooldownRelevant_VFXChanged()
    {
        // Can't logically reset VXF to an exact value when it was already changed, reset disabled
        if (hotkeyCooldowns.Count > 0)
        {
            List<TwitchActivatableHotkey> hotkeys = hotkeyCooldowns.Where(hotkeyCooldown => hotkeyCooldown.IsMainModel && hotkeyCooldown.Hotkey.Hotkey.Action == HotkeyAction.LoadEffectPreset).ToList();
            hotkeys.ForEach(hotkeyCooldown => hotkeyCooldown.Reset.ResetThisActivationAfterCooldown = false);
        }
    }

    /// <summary>
    /// Only cooldowns that toggled this same feature lose their pending reset; cooldowns for other
    /// features keep theirs.
    /// </summary>
    public void CooldownRelevant_TwitchFeatureToggled(TwitchFeatureToggleType toggledTwitchFeature)
    {
        // If a hotkey has been used to toggle Twitch features on, then those should stay on until the user changes it themselves, since the user may expect a feature to be available
        // The same behavior is for hotkeys that do the opposite.
        if (hotkeyCooldowns.Count > 0)
        {
            List<TwitchActivatableHotkey> hotkeys = hotkeyCooldowns.Where(hotkeyCooldown => hotkeyCooldown.IsMainModel
                && hotkeyCooldown.Hotkey.Hotkey.Action == HotkeyAction.ToggleTwitchFeature && hotkeyCooldown.Reset.TurnOff_TwitchFeature == toggledTwitchFeature).ToList();
            hotkeys.ForEach(hotkeyCooldown => hotkeyCooldown.Reset.ResetThisActivationAfterCooldown = false);
        }
    }

    /// <summary>
    /// Clears the pending reset of expression cooldowns whose stored expression name matches the
    /// toggled one. A main-model toggle only affects main-model entries. An item-model toggle
    /// affects item-model entries with that name, whichever item they belong to.
    /// </summary>
    public void CooldownRelevant_ExpressionWasToggled(VTubeStudioModel model, Live2DExpression expression)
    {
        // Can't logically reset an expression if an expression has been changed, reset disabled
        VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
        bool thisIsMainModel = model == mainModel;
        foreach (TwitchActivatableHotkey hotKeyCoolDown in hotkeyCooldowns)
        {
            // Only expression cooldowns that still have a pending reset are looked at.
            if (hotKeyCoolDown.Reset == null || !hotKeyCoolDown.Reset.ResetThisActivationAfterCooldown || hotKeyCoolDown.Hotkey.Hotkey.Action != HotkeyAction.ToggleExpression)
            {
                continue;
            }
            if (thisIsMainModel && hotKeyCoolDown.IsMainModel)
            {
                if (StringHelper.EQ(expression.name, hotKeyCoolDown.Reset.TurnOff_Expression))
                {
                    hotKeyCoolDown.Reset.ResetThisActivationAfterCooldown = false;
                }
                continue;
            }
            if (!thisIsMainModel && !hotKeyCoolDown.IsMainModel)
            {
                if (StringHelper.EQ(expression.name, hotKeyCoolDown.Reset.TurnOff_Expression))
                {
                    hotKeyCoolDown.Reset.ResetThisActivationAfterCooldown = false;
                }
            }
        }
    }

    /// <summary>
    /// Checks main-model item-scene cooldowns with a pending reset. When none of that scene's items
    /// are loaded any more, the reset is cleared, since there is nothing left to deactivate.
    /// </summary>
    private void cooldownRelevant_ItemWasAddedOrRemoved()
    {
        // Can't logically reset an item scene if the items have already been removed, reset disabled
        foreach (TwitchActivatableHotkey hotKeyCoolDown in hotkeyCooldowns)
        {
            if (hotKeyCoolDown.Reset == null || !hotKeyCoolDown.Reset.ResetThisActivationAfterCooldown || !hotKeyCoolDown.IsMainModel || hotKeyCoolDown.Hotkey.Hotkey.Action != HotkeyAction.ToggleItemScene)
            {
                continue;
            }

            int loadedItemsWithItemScene = ItemManager.GetNumberOfLoadedItemsWithTheGivenItemSceneName(hotKeyCoolDown.Reset.TurnOff_ItemScene);
            if (loadedItemsWithItemScene == 0)
            {
                hotKeyCoolDown.Reset.ResetThisActivationAfterCooldown = false;
            }
            break;
        }
    }

    /// <summary>
    /// Called when a hotkey is changed. It runs pending resets and then removes main-model
    /// cooldowns whose HotkeyID matches, and shows a pushdown when one was removed. Nothing happens
    /// while the trigger dialog or the restriction editor is open.
    /// </summary>
    public void HotkeyChanged_CancelCooldown(HotkeyEntry hotkeyEntry)
    {
        if (triggerConfigRequest != null || hotkeyThatTextTriggerUserConfigIsBeingShownFor != null)
        {
            return;
        }

        // The Where is lazy, so these resets run before RemoveAll empties the matching entries
        // below.
        var resetWithoutCooldown = hotkeyCooldowns.Where(x => x.Triggers.ResetActive && x.IsMainModel && StringHelper.EQ(hotkeyEntry.HotkeyID, x.Hotkey.HotkeyID));
        foreach (TwitchActivatableHotkey fixup in resetWithoutCooldown)
        {
            resetNow(fixup);
        }

        var removed = hotkeyCooldowns.RemoveAll(x => x.IsMainModel && StringHelper.EQ(hotkeyEntry.HotkeyID, x.Hotkey.HotkeyID)) > 0;
        if (removed)
        {
            SingletonMonoBehaviour<InfoPushdown>.Instance().Push(InfoPushdownType.CatWao, L.GetString("removed_cooldown_hotkey_mod"), 810);
        }
    }

    #endregion Trigger Handling

    //Model reset handling
    #region Model reset handling

    private void autoResetToModel(TwitchActivatableHotkey twitchTriggeredHotkey, VTubeStudioModel vtsModel)
    {
        // Only one switch-back can be pending; a new trigger replaces the old countdown and closes
        // its prompt.
        cancelOngoingModelResetCountdown();
        loadModelAfterCooldown = new OutstandingModelLoad();

        // The prompt is skipped when the hotkey hides it or when ImageYesNo is not ready; the
        // countdown then runs silently.
        bool needToShowPrompt = !twitchTriggeredHotkey.Triggers.HideModelResetDialog;
        var vtsModelData = (model: vtsModel, modelJson: vtsModel.ModelJSON);
        loadModelAfterCooldown.ModelToResetToModelID = vtsModelData.model.ModelJSON.ModelID;
        var modelName = vtsModelData.modelJson.Name == null || StringHelper.IsNullOrEmptyOrWhitespace(vtsModelData.modelJson.Name) ? null : vtsModelData.modelJson.Name.Trim();
        loadModelAfterCooldown.ModelToResetToName = modelName;
        // The load type is chosen from the hotkey's setting: either at the position of the model
        // being replaced, or at the position this model had before.
        loadModelAfterCooldown.ModelLoadType = twitchTriggeredHotkey.Hotkey.LoadModelSettings.LoadAtCurrentPosition ? ModelLoadPositionType.LoadAtPositionOfCurrentlyLoadedModel : ModelLoadPositionType.LoadAtPreviousPositionForThisModel;

        float totalSeconds = twitchTriggeredHotkey.Triggers.CooldownSeconds;
        loadModelAfterCooldown.ModelResetTimeElapsed = 0f;
        loadModelAfterCooldown.ModelResetTimeTotal = totalSeconds;
        loadModelAfterCooldown.ModelResetTimeRemaining = totalSeconds;
        String resetLog = $"Executing \"Load VTS Model\" hotkey. After the {totalSeconds} second cooldown, " +
                            "the previous model (" + (modelName == null ? "NO_NAME" : StringHelper.GetInQuotes(modelName)) + ") will be loaded.";
        if (needToShowPrompt && SingletonMonoBehaviour<ImageYesNo>.Instance().ReadyToAsk())
        {
            Texture2D iconTexture = null;
            // When the icon is reported as temporary, it is destroyed right after being handed to
            // the request.
            bool isTemporaryTexture = TextureHelper.GetModelIconTexture(vtsModelData.model, out iconTexture);
            var request = new YesNoImageRequest();
            request.CopyAndPrepareTextures(iconTexture);
            request.MainText = modelLoadString(modelName, (int)totalSeconds);
            request.ResultCallback = modelLoadPrompt_buttonClicked;
            request.SecondaryText = string.Empty;
            // The prompt's time limit equals the cooldown, and the user cannot cancel it by
            // letting it time out.
            request.TimeLimit = totalSeconds;
            request.HasFrame = true;
            request.TimeLimitVisible = true;
            request.AllowCancelTimeout = false;
            request.SetTextCallback = modelLoadPrompt_updateText;
            // The OK button is labelled Hide; see modelLoadPrompt_buttonClicked.
            request.ButtonTextOverride_OK = L.GetString("m_general_hide");
            loadModelAfterCooldown.ActiveRequest = request;
            if (isTemporaryTexture)
            {
                TextureHelper.DestroyIfNonNull(iconTexture);
                iconTexture = null;
            }
            SingletonMonoBehaviour<ImageYesNo>.Instance().Ask(request);
            Debug.Log(LOG_TAG + " " + resetLog + " Will show UI prompt to user to cancel the countdown at any time.");
        }
        else
        {
            loadModelAfterCooldown.ActiveRequest = null;
            Debug.Log(LOG_TAG + " " + resetLog + " Will not show UI prompt to user.");
        }
        // The switch is scheduled by Invoke for exactly the cooldown length and does not depend on
        // hotkeyCooldowns; cancelOngoingModelResetCountdown is what stops it.
        Invoke("resetModelCountdown", totalSeconds);
        int showLogSeconds = 3;
        // A progress log line first appears after 5 seconds and then every 180 seconds.
        InvokeRepeating("logModelResetRepeatedly", 5.0f, showLogSeconds * 60);
    }

    /// <summary>
    /// Builds the prompt text with the remaining time as mm:ss, for example 75 seconds as 01:15,
    /// and includes the model name when it is not blank. Negative times are clamped to 0.
    /// </summary>
    private String modelLoadString(String modelName, int timeToModelReset)
    {
        timeToModelReset = timeToModelReset.ClampBetween(0, int.MaxValue);
        TimeSpan time = TimeSpan.FromSeconds(timeToModelReset);
        String timeBold = StringHelper.Emphasis(time.ToString(TIME_FORMAT_MM_SS));
        String modelNiceName = modelName == null ? string.Empty : StringHelper.EmphasisNonBold(modelName);
        if (modelName == null || StringHelper.IsNullOrEmptyOrWhitespace(modelName))
        {
            return StringHelper.SizePercent(string.Format(L.GetString("model_switch_in_secs"), timeBold), 116);
        }
        else
        {
            return StringHelper.SizePercent(string.Format(L.GetString("model_switch_in_secs_with_model_name"), modelNiceName, timeBold), 116);
        }
    }

    /// <summary>
    /// Called with the prompt's remaining seconds, truncated to whole seconds for display. The
    /// null-conditional chain skips the update once the countdown or its prompt is gone.
    /// </summary>
    private void modelLoadPrompt_updateText(float remainingTimeSeconds)
    {
        int timeToModelReset = (int)remainingTimeSeconds;
        String modelName = loadModelAfterCooldown != null && loadModelAfterCooldown.ModelToResetToName != null ? loadModelAfterCooldown.ModelToResetToName : null;
        String countdownText = modelLoadString(modelName, timeToModelReset);
        loadModelAfterCooldown?.ActiveRequest?.UIEntry?.SetMainText(countdownText);
    }

    /// <summary>
    /// Hide (OK) only closes the prompt, and the countdown goes on. No cancels the countdown. A
    /// timeout changes nothing here, since resetModelCountdown performs the switch.
    /// </summary>
    private void modelLoadPrompt_buttonClicked(YesNoImageResult promptResult)
    {
        if (loadModelAfterCooldown != null)
        {
            loadModelAfterCooldown.ActiveRequest = null;
        }

        if (!promptResult.HadTimeout)
        {
            if (promptResult.Result == YesNoResult.No)
            {
                // Clicked on cancel. Should cancel the timer.
                cancelOngoingModelResetCountdown();
            }
        }
    }

    /// <summary>
    /// Stops both timers, loads the stored model by ID with the stored load type, and clears the
    /// pending state. Without a pending model ID it does nothing.
    /// </summary>
    private void resetModelCountdown()
    {
        if (loadModelAfterCooldown != null && loadModelAfterCooldown.ModelToResetToModelID != null)
        {
            CancelInvoke("resetModelCountdown");
            CancelInvoke("logModelResetRepeatedly");
            String resetTo = loadModelAfterCooldown.ModelToResetToName == null ? "NO_NAME" : loadModelAfterCooldown.ModelToResetToName;
            String idOfModel = loadModelAfterCooldown.ModelToResetToModelID;
            Debug.Log(LOG_TAG + " Switching back to model \"" + resetTo + "\" (ID=" + idOfModel + ") now.");
            VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(loadModelAfterCooldown.ModelToResetToModelID, loadModelAfterCooldown.ModelLoadType);
            loadModelAfterCooldown = null;
        }
    }

    /// <summary>
    /// Logs the remaining time from the value that Update maintains; anything at or below 1 second
    /// prints as "less than one second".
    /// </summary>
    private void logModelResetRepeatedly()
    {
        if (loadModelAfterCooldown == null || loadModelAfterCooldown.ModelToResetToModelID == null)
        {
            return;
        }
        String resetTo = loadModelAfterCooldown.ModelToResetToName == null ? "NO_NAME" : loadModelAfterCooldown.ModelToResetToName;
        String idOfModel = loadModelAfterCooldown.ModelToResetToModelID;
        String timeLeft = loadModelAfterCooldown.ModelResetTimeRemaining <= 1f ? "less than one second" : loadModelAfterCooldown.ModelResetTimeRemaining + " seconds";
        Debug.Log(LOG_TAG + " Will switch back to model \"" + resetTo + "\" (ID=" + idOfModel + ") in " + timeLeft + ".");
    }

    /// <summary>
    /// Cancels both timers, closes any open prompt without animation, and clears the pending state.
    /// It is safe to call when nothing is pending.
    /// </summary>
    private void cancelOngoingModelResetCountdown()
    {
        if (IsInvoking("resetModelCountdown"))
        {
            Debug.Log(LOG_TAG + " Cancelled model reset countdown.");
            CancelInvoke("resetModelCountdown");
        }
        if (IsInvoking("logModelResetRepeatedly"))
        {
            CancelInvoke("logModelResetRepeatedly");
        }
        if (loadModelAfterCooldown != null && loadModelAfterCooldown.ActiveRequest != null)
        {
            loadModelAfterCooldown.ActiveRequest?.UIEntry?.CancelImmediatelyNoAnimation();
        }
        loadModelAfterCooldown = null;
    }
    #endregion
}
