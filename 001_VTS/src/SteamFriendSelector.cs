/*
 * Loads Steam users through Steamworks and lets the local user pick exactly one friend from a
 * multi-selection window. QueryLastSessionUserInfo loads the local user plus a list of previous
 * IDs and reports each one by index. SelectSteamFriend loads friends into the cached users
 * dictionary, builds a list with online friends first, and shows it; the pick comes back through
 * MultiSelectWindowEvent, which calls the stored callback. Both paths run as async void methods
 * behind a progress window with fixed delays, and both use downloadFriendAndFillUserObject to
 * fetch a user's info and avatar. requestActive blocks a second selection until the window
 * finishes or the list turns out empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Steamworks;

public class SteamFriendSelector : SingletonMonoBehaviour<SteamFriendSelector>, IMultiSelectionWindowResultReceiver
{
    /// <summary>
    /// Set in SelectSteamFriend and cleared only on a done or cancel event, or when the list is
    /// empty.
    /// </summary>
    bool requestActive = false;
    /// <summary>
    /// The first-run flags make the first call of each path wait longer than later calls.
    /// </summary>
    bool requestedLastSessionInfoAtLeastOnce = false;
    bool requestedAllFriendsListAtLeastOnce = false;
    MultiSelectionWindowRequest selectSteamFriendRequest = null;

    //This is kept up to date at all times with the friend currently selected
    //from the Steam selection list.
    VTubeStudioSteamUser selectedUser = null;
    /// <summary>
    /// Stored so that MultiSelectWindowEvent, which runs later from the window, can report the
    /// result.
    /// </summary>
    Action<bool, VTubeStudioSteamUser> currentDoneCallback = null;

    public Texture2D SteamAvatarFallback;

    /// <summary>
    /// Keyed by the Steam ID as a string. Entries are only ever added, so later selections reuse
    /// the first loaded data and skip friends that are already cached.
    /// </summary>
    Dictionary<string, VTubeStudioSteamUser> users = new Dictionary<string, VTubeStudioSteamUser>();

    void Awake()
    {
        InitializeSingleton(this);
    }


    //Try to find out the user details of all past users
    public bool QueryLastSessionUserInfo(Action<bool> doneCallback, List<ulong> previousUsers, bool onlyLoadPreviousUsersIfFriend,
        Action<bool, int, VTubeStudioSteamUser> userLoadedCallback)
    {
        // Returns false without calling any callback when Steam is unavailable; true only means
        // the async load has started and doneCallback will run later.
        if (!SteamManager.SteamAvailable(true))
        {
            Debug.LogError($"[VNet] Cannot get active user info: Steam is unavailable or offline.");
            return false;
        }

        SteamId steamID = SteamManager.GetSteamUserID();
        // The local user is wrapped as a Friend so it goes through the same loader as everyone
        // else.
        Friend thisUser = new Friend(steamID);

        asyncBlockAndGetLastSessionUserInfo(doneCallback, thisUser, previousUsers, onlyLoadPreviousUsersIfFriend, userLoadedCallback);
        return true;
    }

    async void asyncBlockAndGetLastSessionUserInfo(Action<bool> doneCallback, Friend thisUser, List<ulong> previousUsers, bool onlyLoadPreviousUsersIfFriend,
        Action<bool, int, VTubeStudioSteamUser> userLoadedCallback)
    {
        // Receives the local user's data, which is handed to SteamManager only if it loaded
        // validly.
        VTubeStudioSteamUser newUser = new VTubeStudioSteamUser();

        //Show progress window to indicate the user something is happening
        string msg = StringHelper.SizePercent(L.GetString("internet_conn"), 120);
        ProgressWindow.Instance().StartProgressWindow(msg, ProgressWindow.ProgressWindowType.Special_1, null);
        await Task.Delay(70);
        ProgressWindow.Instance().SetProgress(0f);
        await Task.Delay(70);
        ProgressWindow.Instance().SetProgress(0.5f);
        await Task.Delay(120);

        // The first call waits 1200 ms here; later calls wait 200 ms.
        if (requestedLastSessionInfoAtLeastOnce)
        {
            await Task.Delay(200);
        }
        else
        {
            requestedLastSessionInfoAtLeastOnce = true;
            await Task.Delay(1200);
        }

        await downloadFriendAndFillUserObject(thisUser, newUser);

        await Task.Delay(50);
        // Progress starts at 0.5 and grows by 0.1 per nonzero ID, so three IDs give 0.6, 0.7 and
        // 0.8 before it is set to 1 at the end.
        float progress = 0.5f;

        // userLoadedCallback runs exactly once per index: with true and the user, or with false
        // and null for zero IDs, invalid IDs, failed loads, or non-friends when
        // onlyLoadPreviousUsersIfFriend is set.
        for (int i = 0; i < previousUsers.Count; i++)
        {
            ulong friendS = previousUsers[i];
            bool loadSuccess = false;

            if (friendS != 0)
            {
                SteamId friendSteamId = friendS;

                if (friendSteamId.IsValid)
                {
                    Friend friend = new Friend(friendSteamId);
                    VTubeStudioSteamUser user = new VTubeStudioSteamUser();

                    await downloadFriendAndFillUserObject(friend, user);

                    if (user.ValidAndLoaded)
                    {
                        // Amounts to: accept if the friend-only filter is off, or if this user is
                        // a friend.
                        if (!onlyLoadPreviousUsersIfFriend || (onlyLoadPreviousUsersIfFriend && user.SteamUser.IsFriend))
                        {
                            userLoadedCallback(true, i, user);
                            loadSuccess = true;
                        }
                    }
                }

                // The delay and progress step apply to every nonzero ID, including ones that
                // turned out invalid.
                await Task.Delay(70);
                progress += 0.1f;
                ProgressWindow.Instance().SetProgress(progress);
            }

            if (!loadSuccess)
            {
                userLoadedCallback(false, i, null);
            }
        }

        await Task.Delay(140);
        ProgressWindow.Instance().SetProgress(1f);
        await Task.Delay(40);
        ProgressWindow.Instance().QuitProgressWindow();

        // The result reflects only whether the local user loaded, whatever happened to the
        // previous users.
        if (newUser.ValidAndLoaded)
        {
            SteamManager.UserDetailsLoaded(newUser);
            doneCallback(true);
        }
        else
        {
            doneCallback(false);
        }
    }

    //Have the user select a steam friend from a selection list
    public bool SelectSteamFriend(Action<bool, VTubeStudioSteamUser> doneCallback, List<ulong> removeTheseSteamIDs, bool host)
    {
        // Each early return gives false without calling doneCallback, so the caller must handle
        // that case itself.
        if (doneCallback == null)
        {
            Debug.LogError("[VNet] Tried to invoke Steam friend selector with invalid callback.");
            return false;
        }

        if (requestActive)
        {
            Debug.LogError($"[VNet] Cannot currently open Steam friend selector: already active.");
            return false;
        }

        if (!SteamManager.SteamAvailable(true))
        {
            Debug.LogError($"[VNet] Cannot currently open Steam friend selector: Steam is unavailable or offline.");
            return false;
        }

        // Set before the async work starts, so a second call made while loading is already
        // rejected.
        requestActive = true;
        selectedUser = null;
        asyncBlockAndUpdateSteamFriends(doneCallback, removeTheseSteamIDs, host);

        return true;
    }

    async void asyncBlockAndUpdateSteamFriends(Action<bool, VTubeStudioSteamUser> doneCallback, List<ulong> removeTheseSteamIDs, bool host)
    {
        currentDoneCallback = doneCallback;
        // The delays scale with this factor: on the first call they are 450, 450, 450 and 270 ms,
        // and 200, 200, 200 and 120 ms afterwards.
        int loadingTimeMultiplier = requestedAllFriendsListAtLeastOnce ? 4 : 9;
        requestedAllFriendsListAtLeastOnce = true;

        string msg = StringHelper.SizePercent(L.GetString("internet_conn"), 120);
        ProgressWindow.Instance().StartProgressWindow(msg, ProgressWindow.ProgressWindowType.Special_1, null);
        await Task.Delay(50 * loadingTimeMultiplier);
        ProgressWindow.Instance().SetProgress(0f);
        await Task.Delay(50 * loadingTimeMultiplier);
        ProgressWindow.Instance().SetProgress(0.1f);

        // If Steam dropped out meanwhile, loading is skipped, but the list is still built from the
        // existing cache.
        if (SteamManager.SteamAvailable(true))
        {
            IEnumerable<Friend> myFriendsList = SteamFriends.GetFriends();

            if (myFriendsList != null)
            {
                Debug.Log($"{VNet.LOG_TAG} Steam friend list: {myFriendsList.Count()} friends to load.");

                int loadedCount = 0;
                int failedCount = 0;

                // Friends are loaded one at a time, each awaited in turn, so a large list takes
                // proportionally longer.
                foreach (Friend friend in myFriendsList)
                {
                    bool broken = false;

                    // Only real friends who are neither you nor blocked and are not cached yet get
                    // loaded. Failed loads are not cached, so they are retried on the next
                    // selection.
                    if (friend.IsFriend && !friend.IsMe && !friend.IsBlocked)
                    {
                        if (!users.ContainsKey(friend.Id.ToString()))
                        {
                            VTubeStudioSteamUser user = new VTubeStudioSteamUser();
                            await downloadFriendAndFillUserObject(friend, user);

                            if (user.ValidAndLoaded)
                            {
                                users.Add(friend.Id.ToString(), user);
                                loadedCount++;
                            }
                            else
                            {
                                failedCount++;
                            }
                        }
                        else
                        {
                            broken = true;
                        }
                    }
                    else
                    {
                        broken = true;
                    }

                    if (broken)
                    {
                        if (VNet.DETAILED_LOG)
                        {
                            // The reasons are checked in the same order as the conditions above; a
                            // friend reaching the last branch was skipped because it was already
                            // cached.
                            string breakReason = !friend.IsFriend ? "this user is not a friend"
                                : friend.IsMe ? "this is you"
                                : friend.IsBlocked ? "this user is blocked" : "this user is already cached";

                            Debug.Log($"{VNet.LOG_TAG} Skipped loading Steam user \"{friend.Name}\" ({friend.Id}): {breakReason}.");
                        }
                    }
                }

                Debug.Log($"{VNet.LOG_TAG} Steam friend loading done: {loadedCount} loaded, {failedCount} failed. Total cached: {users.Count}.");
            }
        }

        ProgressWindow.Instance().SetProgress(1f);
        await Task.Delay(50 * loadingTimeMultiplier);

        // The list opens before the progress window closes, so there is no gap in which neither is
        // visible.
        showSteamFriendSelectionList(removeTheseSteamIDs, host);
        await Task.Delay(30 * loadingTimeMultiplier);
        ProgressWindow.Instance().QuitProgressWindow();
    }

    void showSteamFriendSelectionList(List<ulong> removeTheseSteamIDs, bool host)
    {
        // A null exclusion list is treated as empty.
        if (removeTheseSteamIDs == null)
        {
            removeTheseSteamIDs = new List<ulong>();
        }
        if (VNet.DETAILED_LOG && removeTheseSteamIDs.Count > 0)
        {
            Debug.Log($"{VNet.LOG_TAG} Steam friend list IDs to remove: {string.Join<ulong>(", ", removeTheseSteamIDs)}. Already selected these friends.");
        }

        selectSteamFriendRequest = new MultiSelectionWindowRequest();
        selectSteamFriendRequest.AllowedItems = -1; // Unlimited
        selectSteamFriendRequest.ShowHelp = true;
        selectSteamFriendRequest.DoubleClickTriggersSubmit = true;
        selectSteamFriendRequest.ShowFreezeModelButton = false;
        selectSteamFriendRequest.ExplanationString = L.GetString(host ? "coll_steam_sel_info_h" : "coll_steam_sel_info_c", null);
        selectSteamFriendRequest.HelpString = L.GetString(host ? "coll_steam_sel_help_h" : "coll_steam_sel_help_c", null);
        selectSteamFriendRequest.ShowAreYouSureOnSubmit = false;
        // AllowedItems is unlimited, so this check is what enforces a single selection: OK needs
        // exactly one entry switched on.
        selectSteamFriendRequest.OkCheckFunction = MakeSureExactlyOneIsOn;
        selectSteamFriendRequest.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort; //We sort by status below

        // Online here includes snoozing, busy and away friends. Each group is sorted by name, and
        // online friends come first; DoNotReSort keeps that order in the window.
        var onlineFriends = users.Values.ToList()
            .Where(x => SteamHelper.UserOnline(x, true))
            .OrderBy(x => x.CurrentName)
            .ToList();

        var offlinePeople = users.Values.ToList()
            .Where(x => !SteamHelper.UserOnline(x, true))
            .OrderBy(x => x.CurrentName)
            .ToList();

        var sortedFriendList = onlineFriends.Concat(offlinePeople).ToList();

        int realFriendCount = 0;
        foreach (VTubeStudioSteamUser user in sortedFriendList)
        {
            // Skip removed IDs
            if (removeTheseSteamIDs.Contains(user.SteamID)) continue;

            // The generic data carries the user object, which MultiSelectWindowEvent reads back on
            // a click. The icon key matches the one registered in downloadFriendAndFillUserObject,
            // so the avatar is already in the preload database.
            selectSteamFriendRequest.AddNewItemWithIDFromBuilder().SetGenericData(user)
                .SetRequestType(MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
                .SetInfoType(MultiSelectionRequestUIInfoType.ColorDot)
                .SetColorDotColor(SteamHelper.GetSteamUserStatusColor(user))
                .SetFirstLine(user.CurrentName)
                .SetSecondLine("")
                .SetHelpLine("Generic Help Text - Not shown.")
                .SetThirdLine("<b>Steam ID:</b> " + SteamHelper.CensoredSteamID(user.SteamID))
                .SetSelfDownloadingIconURL("steam_uid_" + user.SteamID.ToString())
                .SetInitiallyOn(false);

            ++realFriendCount;
        }

        if (realFriendCount == 0)
        {
            // The info window is shown after the busy flag is cleared, the request is disposed,
            // and the callback receives false with selectedUser, which SelectSteamFriend reset to
            // null.
            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("steam_no_user_for_list"), null, false, true,
            InfoWindowNamespace.InfoWindow.InfoWindowArgs.ButtonPosition._1_button_middle, "m_inf_b_1", null, false, false, false, null,
            null, null, null, false, "ok_b_1");

            requestActive = false;
            selectSteamFriendRequest.Dispose();
            Debug.Log($"[VNet] Steam friend selection list is empty. No selectable friends available.");
            currentDoneCallback(false, selectedUser);
            return;
        }

        MultiSelectionWindow.GetInstance().ShowForResult(selectSteamFriendRequest);
    }

    /// <summary>
    /// Ignores the text field and the total count and only checks how many entries are on.
    /// </summary>
    bool MakeSureExactlyOneIsOn(string textFieldText, int allItemCount, int onItemCount)
    {
        return (onItemCount == 1);
    }

    /// <summary>
    /// Records which avatar source ended up being used, for the detailed log only.
    /// </summary>
    enum AvatarDownloadResult
    {
        Medium,
        MediumRetry,
        Small,
        Fallback,
        Failed
    }

    /// <summary>
    /// Fills newUser in place. ValidAndLoaded ends true only when a texture (real or fallback)
    /// exists and the friend has a non-empty name. Exceptions are caught here so the async void
    /// callers keep going with the next user.
    /// </summary>
    async Task downloadFriendAndFillUserObject(Friend friend, VTubeStudioSteamUser newUser)
    {
        //A task can throw exceptions, so we try/catch here
        try
        {
            await friend.RequestInfoAsync();

            Texture2D resultTexture = null;
            AvatarDownloadResult avatarResult = AvatarDownloadResult.Medium;

            // Tries the medium avatar, retries it once after 4 ms, then falls back to the small
            // avatar; the result label follows the last attempt made.
            Steamworks.Data.Image? steamProfilePic = await friend.GetMediumAvatarAsync();
            if (steamProfilePic == null)
            {
                await Task.Delay(4);
                steamProfilePic = await friend.GetMediumAvatarAsync();
                avatarResult = AvatarDownloadResult.MediumRetry;
            }
            if (steamProfilePic == null)
            {
                await Task.Delay(4);
                steamProfilePic = await friend.GetSmallAvatarAsync();
                avatarResult = AvatarDownloadResult.Small;
            }
            if (steamProfilePic != null)
            {
                // Uses the slower per-pixel conversion path in SteamHelper.
                resultTexture = SteamHelper.ConvertSteamImageToTexture2D(steamProfilePic.Value, false);

                if (resultTexture == null)
                {
                    if (VNet.DETAILED_LOG)
                    {
                        Debug.LogError($"{VNet.LOG_TAG} Failed to convert Steam avatar to Texture2D for \"{friend.Name}\" ({friend.Id}).");
                    }

                    // Cleared so that ProfilePicLoaded ends false when the fallback texture is
                    // used instead.
                    steamProfilePic = null;
                }
            }
            if (resultTexture == null)
            {
                resultTexture = SteamAvatarFallback;
                // If no fallback texture is assigned either, the result is Failed and none of the
                // user fields below are filled.
                avatarResult = (resultTexture != null) ? AvatarDownloadResult.Fallback : AvatarDownloadResult.Failed;
            }

            if (VNet.DETAILED_LOG)
            {
                Debug.Log($"{VNet.LOG_TAG} Steam friend avatar load result for \"{friend.Name}\" ({friend.Id}): {avatarResult}");
            }

            if (resultTexture != null)
            {
                newUser.CurrentName = friend.Name;
                newUser.SteamID = friend.Id;
                newUser.ProfilePic = resultTexture;
                newUser.ProfilePicLoaded = steamProfilePic != null;
                newUser.SteamUser = friend;

                // Registered under the same "steam_uid_" key that the selection list uses for its
                // icons.
                SelfDownloadingImagePreloadDatabase.GetInstance().RegisterDynamic("steam_uid_" + friend.Id.ToString(), resultTexture);

                SteamNameDatabase.RegisterKnownSteamName(newUser.SteamID, newUser.CurrentName);
            }

            bool success = resultTexture != null && friend.Name != null && !StringHelper.IsNullOrEmpty(friend.Name);
            newUser.ValidAndLoaded = success;
        }
        catch (Exception e)
        {
            newUser.ValidAndLoaded = false;
            Debug.LogError($"{VNet.LOG_TAG} Exception while loading Steam friend with Steam ID {friend.Id}: {e}");
        }
    }

    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        // Events that arrive when no request exists, or whose ID is unknown to the request, are
        // ignored.
        if (selectSteamFriendRequest == null)
        {
            return;
        }

        if (selectSteamFriendRequest.TryGetData(id, out MultiSelectionItemData data))
        {
            switch (interaction.InteractionType)
            {
                case MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked:
                    // Tracks the most recently clicked entry; this is what gets reported on
                    // success.
                    selectedUser = (VTubeStudioSteamUser)data.GenericData;
                    break;

                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                    Debug.Log($"[VNet] Steam friend selected: \"{selectedUser?.CurrentName}\"");
                    // The callback runs before the request is disposed and the busy flag is
                    // cleared, so a new selection started from inside the callback is rejected.
                    currentDoneCallback(true, selectedUser);
                    selectSteamFriendRequest.Dispose();
                    requestActive = false;
                    break;

                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                    Debug.Log($"[VNet] Steam friend selection canceled.");
                    currentDoneCallback(false, selectedUser);
                    selectSteamFriendRequest.Dispose();
                    requestActive = false;
                    break;
            }
        }
    }

    public bool RequestActive()
    {
        return requestActive;
    }
}
