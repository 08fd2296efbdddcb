/*
 * Builds and shows a settings window that edits a TwitchTriggerRestriction in place, with five
 * on/off toggles for user types and two on/off text fields holding space-separated user names and
 * user IDs. ConfigureFilter checks its arguments and refuses to start while state from an earlier
 * request is still set. It then stores the restriction, done action, log ID and save flag in
 * static fields, hides the config window and shows the request. Every toggle or text change writes
 * straight into the stored restriction and calls save, which notifies the hotkey tab only when the
 * caller asked for saving and a main model is loaded. When the window closes,
 * logAndThenInvokeDoneAction saves once more, clears all request state, logs the final values and
 * then invokes the done action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// This class allows porting the configuration UI from anything that uses it.
public class TwitchUserTypeFilterConfig : SingletonMonoBehaviour<TwitchUserTypeFilterConfig>
{
    private const string LOG_TAG = "[TwitchUserFilter]";
    /// <summary>
    /// Cap of one million characters, applied to joined lists and to text typed into the name and
    /// ID fields.
    /// </summary>
    private const int STR_MAX_LEN = 1000_000;

    /// <summary>
    /// Notified through ModelConfigChanged by save; if it is unassigned, saving does nothing.
    /// </summary>
    public ConfigTab_Hotkeys HotkeyTab;

    /// <summary>
    /// Instance field, unlike the static state below. ConfigureFilter treats a non-null value in
    /// this field, logID, currentDoneAction or currentTwitchRestriction as an active request.
    /// </summary>
    private MultiSelectionWindowRequest triggerConfigRequest;

    // this security is necessary because users can accidentally
    // open multiple configure windows for the options at once,
    // and multiple callback handlers will be set for these.
    // each handler will only accept changes if its event ID is the currently active one.
    private static Action<MultiSelectionWindowCloseType> currentDoneAction = null;
    private static TwitchTriggerRestriction currentTwitchRestriction = null;
    /// <summary>
    /// Bracketed caller log ID such as "[abc]"; it is non-null while a request is active.
    /// </summary>
    private static string logID;
    /// <summary>
    /// Copied from the caller's saveMainModelAfterModification and read by save.
    /// </summary>
    private static bool saveMainModel;

    #region Singleton
    void Awake() => SingletonMonoBehaviour<TwitchUserTypeFilterConfig>.InitializeSingleton(this);
    #endregion Singleton

    private void Start()
    {

    }

    /// <summary>
    /// Creates a space-separated string out of a user name or ID list, but shortens
    /// it to a length that allows storing it and doesn't leave leading or trailing whitespace left.
    /// </summary>
    public static string GetSpaceSeparatedStringFromRestrictionList(List<string> nameOrIDList)
    {
        // Joins the entries with single spaces, then caps the result at STR_MAX_LEN and trims it
        // so the cut never leaves whitespace at either end.
        return StringHelper.ShortenIfLongerThan(
            StringHelper.CombineStringList(nameOrIDList, "", "", " "), STR_MAX_LEN).Trim();
    }


    /// <summary>
    /// Logging, then setting security flags and invoking done action,
    /// which restores previous UI state (toggling UI visibility off) in most circumstances.
    /// </summary>
    private void logAndThenInvokeDoneAction(MultiSelectionWindowCloseType closeType)
    {
        // Copied because logID is cleared before the done action runs but is still needed for the
        // logging below.
        string _logID = logID;
        Debug.Log($"{LOG_TAG} {_logID} Closing Twitch user filter config.");
        // Must run before saveMainModel is reset on the next line, otherwise the final save would
        // be skipped.
        save();

        saveMainModel = false;
        triggerConfigRequest = null;
        // The done action and restriction are copied to locals and the static fields nulled before
        // invoking. By the time the done action runs, every active-request check in
        // ConfigureFilter passes, so it can open a new filter window.
        Action<MultiSelectionWindowCloseType> _doneAction = currentDoneAction;
        TwitchTriggerRestriction _twitchRestriction = currentTwitchRestriction;
        currentDoneAction = null;
        currentTwitchRestriction = null;

        string userNameList = GetSpaceSeparatedStringFromRestrictionList(_twitchRestriction.UserNames);
        string userIDList = GetSpaceSeparatedStringFromRestrictionList(_twitchRestriction.UserIDs);

        int lenUserNames = _twitchRestriction.UserNames.Count;
        int lenUserIDs = _twitchRestriction.UserIDs.Count;
        // Singular only for exactly one entry: 0 gives "0 entries", 1 gives "1 entry" and 3 gives
        // "3 entries".
        string lenUserNamesStr = lenUserNames == 1 ? "1 entry" : lenUserNames.ToString() + " entries";
        string lenUserIDsStr = lenUserIDs == 1 ? "1 entry" : lenUserIDs.ToString() + " entries";

        UnityEngine.Debug.Log($"{String.Empty}" +
            $"{LOG_TAG} {_logID} Twitch user filter configuration done. Logging current values. " +
            $"You: {_twitchRestriction.Allowed_You.OnOff()}, " +
            $"Mod: {_twitchRestriction.Allowed_Mods.OnOff()}, " +
            $"Sub: {_twitchRestriction.Allowed_Subs.OnOff()}, " +
            $"VIP: {_twitchRestriction.Allowed_VIPs.OnOff()}, " +
            $"Artist: {_twitchRestriction.Allowed_Artists.OnOff()}, " +
            $"User names: {_twitchRestriction.Allowed_UserNames.OnOff()} (list: \"{userNameList}\", {lenUserNamesStr}), " +
            $"User IDs: {_twitchRestriction.Allowed_UserIDs.OnOff()} (list: \"{userIDList}\" {lenUserIDsStr}). ");

        // Cleared last among the request state, just before the done action runs.
        logID = null;
        _doneAction?.Invoke(closeType);
    }

    private void save()
    {
        // Saving is skipped when the caller disabled it or no main model is loaded.
        if (saveMainModel && VTubeStudioModelLoader.GetMainModel() != null)
            HotkeyTab?.ModelConfigChanged();
    }


    /// <summary>
    /// Shows the Twitch filter configuration window, with the trigger discribed by the given arguments.
    /// Only starts a new operation if no old one was still underway. If this method returns false,
    /// the doneAction is not invoked. If it returns true, doneAction is invoked with the execution success type
    /// once the config dialog is completed.
    /// </summary>
    public bool ConfigureFilter(string eventLogID, TwitchTriggerRestriction twitchRestriction,
        string textToShow, Action<MultiSelectionWindowCloseType> doneAction, bool saveMainModelAfterModification)
    {
        // Invalid arguments are logged with a bracketed ID and return false without touching state
        // or invoking doneAction. A null ID is logged as "[[NULL]]" because "[NULL]" is wrapped
        // again.
        if (eventLogID == null || textToShow == null || twitchRestriction == null)
        {
            if (eventLogID == null)
                eventLogID = "[NULL]";
            eventLogID = "[" + eventLogID.Trim() + "]";
            Debug.LogError($"{LOG_TAG} {eventLogID} Cannot show Twitch user filter config. Invalid values provided.");
            return false;
        }
        // Trims and wraps the ID, so "  abc " becomes "[abc]".
        eventLogID = "[" + eventLogID.Trim() + "]";

        // Only one filter window can be active at a time; a second request is rejected and its
        // doneAction never runs.
        if (logID != null || currentDoneAction != null || currentTwitchRestriction != null || triggerConfigRequest != null)
        {
            Debug.LogError($"{LOG_TAG} {eventLogID} Cannot show Twitch user filter config. " +
                $"Previous request still active: {logID ?? "[NULL]"}");
            return false;
        }

        // State must be stored before the items are built, because their callbacks read
        // currentTwitchRestriction rather than the twitchRestriction parameter. doneAction itself
        // may be null, since it is later invoked with a null-conditional call.
        currentDoneAction = doneAction;
        currentTwitchRestriction = twitchRestriction;
        logID = eventLogID;
        saveMainModel = saveMainModelAfterModification;
        Debug.Log($"{LOG_TAG} {logID} Showing Twitch user filter config.");

        ConfigWindowController.Instance().Hide();
        triggerConfigRequest = new MultiSelectionWindowRequest();
        // Closing the window calls logAndThenInvokeDoneAction, which is what releases the
        // active-request state.
        triggerConfigRequest.WindowClosedCallback = logAndThenInvokeDoneAction;
        triggerConfigRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
        triggerConfigRequest.AllowedItems = -1;
        // With no cancel button, there is no path that discards edits; each callback has already
        // written its change into the restriction.
        triggerConfigRequest.HideCancelButton = true;
        triggerConfigRequest.ShowHelp = false;
        triggerConfigRequest.ExplanationString = textToShow;
        triggerConfigRequest.DeactivateSecondaryBackground = true;
        triggerConfigRequest.HideFilterField = true;

        // Each toggle starts with its current and initial state equal to the stored flag, and its
        // callback writes the new value into the restriction and saves right away.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("user_type_m_you_long")) // Trigger only works for redeems from you
            .SetCurrentlyOn(currentTwitchRestriction.Allowed_You).SetInitiallyOn(currentTwitchRestriction.Allowed_You)
            .SetOnOffCallback((_, isOn) => { currentTwitchRestriction.Allowed_You = isOn; save(); });

        triggerConfigRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("user_type_m_moderators_long")) // Trigger only works for moderators
            .SetCurrentlyOn(currentTwitchRestriction.Allowed_Mods).SetInitiallyOn(currentTwitchRestriction.Allowed_Mods)
            .SetOnOffCallback((_, isOn) => { currentTwitchRestriction.Allowed_Mods = isOn; save(); });

        triggerConfigRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("user_type_m_subscribers_long")) // Trigger only works for subscribers
            .SetCurrentlyOn(currentTwitchRestriction.Allowed_Subs).SetInitiallyOn(currentTwitchRestriction.Allowed_Subs)
            .SetOnOffCallback((_, isOn) => { currentTwitchRestriction.Allowed_Subs = isOn; save(); });

        triggerConfigRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("user_type_m_vips")) // Trigger only works for VIP
            .SetCurrentlyOn(currentTwitchRestriction.Allowed_VIPs).SetInitiallyOn(currentTwitchRestriction.Allowed_VIPs)
            .SetOnOffCallback((_, isOn) => { currentTwitchRestriction.Allowed_VIPs = isOn; save(); });

        triggerConfigRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
            .SetInfoType(MultiSelectionRequestUIInfoType.None)
            .SetFirstLine(L.GetString("user_type_m_artists"))
            .SetCurrentlyOn(currentTwitchRestriction.Allowed_Artists).SetInitiallyOn(currentTwitchRestriction.Allowed_Artists)
            .SetOnOffCallback((_, isOn) => { currentTwitchRestriction.Allowed_Artists = isOn; save(); });

        // User-name field: the text box is prefilled with the list joined by spaces, and the
        // toggle controls Allowed_UserNames independently of the text.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffText)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetFirstLine(L.GetString("user_type_m_user_names"))
            .SetHelpLine(StringHelper.SizePercent(L.GetString("user_type_m_user_names"), 114) + "\n\n" +
                L.GetString("space_sep_g") + " " + L.GetString("string_m_case_insensitive"))
            .SetInitialText(GetSpaceSeparatedStringFromRestrictionList(twitchRestriction.UserNames))
            .SetCurrentText(GetSpaceSeparatedStringFromRestrictionList(twitchRestriction.UserNames))
            .SetCurrentlyOn(currentTwitchRestriction.Allowed_UserNames).SetInitiallyOn(currentTwitchRestriction.Allowed_UserNames)
            .SetTextChangedCallback((_, newText) =>
            {
                // Typed text is capped and trimmed, then split on spaces into a new list that
                // replaces the old one; for example, "alice bob" becomes ["alice", "bob"].
                newText = StringHelper.ShortenIfLongerThan(newText, STR_MAX_LEN).Trim();
                // this already removes extra spaces and similar
                currentTwitchRestriction.UserNames = StringHelper.SplitIntoStringList(newText, ' ', true);
                save();
            })
            .SetOnOffCallback((_, isOn) => { currentTwitchRestriction.Allowed_UserNames = isOn; save(); });

        // Works like the name field but for user IDs, with input limited to letters, digits and
        // spaces by the validation type.
        triggerConfigRequest.AddNewItemWithIDFromBuilder()
            .SetRequestType(MultiSelectionRequestUIEntryType.OnOffText)
            .SetInfoType(MultiSelectionRequestUIInfoType.Questionmark)
            .SetItemTextValidationType(MultiSelectionRequestUIEntryTextValidationType.AlphanumericAndSpace)
            .SetFirstLine(L.GetString("user_type_m_user_ids"))
            .SetHelpLine(StringHelper.SizePercent(L.GetString("user_type_m_user_ids"), 114) + "\n\n" +
                L.GetString("space_sep_g") + " " + L.GetString("string_m_case_insensitive"))
            .SetInitialText(GetSpaceSeparatedStringFromRestrictionList(twitchRestriction.UserIDs))
            .SetCurrentText(GetSpaceSeparatedStringFromRestrictionList(twitchRestriction.UserIDs))
            .SetCurrentlyOn(currentTwitchRestriction.Allowed_UserIDs).SetInitiallyOn(currentTwitchRestriction.Allowed_UserIDs)
            .SetTextChangedCallback((_, newText) =>
            {
                // Replaces UserIDs wholesale with the split text, exactly as the name field does
                // for UserNames.
                newText = StringHelper.ShortenIfLongerThan(newText, STR_MAX_LEN).Trim();
                // this already removes extra spaces and similar
                currentTwitchRestriction.UserIDs = StringHelper.SplitIntoStringList(newText, ' ', true);
                save();
            })
            .SetOnOffCallback((_, isOn) => { currentTwitchRestriction.Allowed_UserIDs = isOn; save(); });

        // True tells the caller that doneAction will be invoked through WindowClosedCallback once
        // the window closes.
        MultiSelectionWindow.GetInstance().ShowForResult(triggerConfigRequest);
        return true;
    }
}

/// <summary>
/// Serializable per-trigger filter data edited by TwitchUserTypeFilterConfig: the Allowed_* flags
/// are toggles, and the two lists hold the entries for the name and ID filters.
/// </summary>
[Serializable]
public class TwitchTriggerRestriction
{
    /// <summary>
    /// Lists start empty rather than null; the close log in TwitchUserTypeFilterConfig reads them
    /// without null checks.
    /// </summary>
    [SerializeField] public List<string> UserNames = new List<string>();
    [SerializeField] public List<string> UserIDs = new List<string>();
    [SerializeField] public bool Allowed_Subs;
    [SerializeField] public bool Allowed_Mods;
    [SerializeField] public bool Allowed_VIPs;
    [SerializeField] public bool Allowed_Artists;
    [SerializeField] public bool Allowed_You = true; // ensure user can use own redeems
    [SerializeField] public bool Allowed_UserNames;
    [SerializeField] public bool Allowed_UserIDs;
}
