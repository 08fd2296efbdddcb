/*
 * Holds the state of one collab session: six participant slots (slot 0 is the host) with their
 * Steam IDs, the session and folder keys, session timers and the free-tier time limit. Start
 * builds one UI entry and participant per slot. UserChanged then keeps the slot array, the Steam
 * ID lookup, the saved config and the user count in step whenever a slot is filled or cleared.
 * SetActive opens or closes a session and starts or stops a once-per-second loop. That loop counts
 * connected seconds and ends the collab for users without the DLC once their time runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class CollabState : SingletonMonoBehaviour<CollabState>
{
    public const string DebugLogPrefix = VNet.DEBUG_PREFIX;

    // IDs are 0-indexed: 0 is the host
    private ulong[] steamIDs = new ulong[6];
    /// <summary>
    /// Lookup behind GetParticipantBySteamID; UserChanged removes the previous ID and adds the new
    /// one so it always mirrors steamIDs.
    /// </summary>
    private Dictionary<ulong, CollabParticipant> participantBySteamID = new Dictionary<ulong, CollabParticipant>();
    private List<CollabParticipant> collabParticipants = new List<CollabParticipant>();
    private R2Region uploadR2BucketRegion = R2Region.Eastern_North_America;

    public bool SimulateConnectionFailure; // For debugging purposes.
    public MultiplayerSetupWindow MultiplayerWindow;
    public CollabParticipantUIEntry UIEntryTemplate;
    public List<GameObject> EntrySpawnSpots;
    public List<CollabParticipantUIEntry> CollabParticipantUIEntries;
    public GameObject CollabContainer; // Contains all collab UI.
    public SteamManager SteamController;

    private bool hasShownUserLimitWarningThisSession;

    /// <summary>
    /// Static fields are shared by every instance; ownSteamID stays 0 until GetOwnSteamID first
    /// reads it from Steam.
    /// </summary>
    private static int sessionStartTime = 0;
    private static int sessionJoinTime = 0;
    private static ulong ownSteamID = 0;
    private bool wasFullyInASessionBefore;

    /// <summary>
    /// Never reset in this class, so it adds up seconds across every session in this run and is
    /// what the free-tier check compares against.
    /// </summary>
    private int totalSecondsConnectedToAnySession = 0;
    private int numberOfChatMessages = 0;
    private int participantCount = 0;
    private bool collabActive = false; // Do not update variable directly.
    private bool allowedToJoin = false;
    private bool hasJoinedSession;
    private VTubeStudioSteamUser localUser;
    private CollabParticipantType localUserType;
    /// <summary>
    /// 32-byte session ID and 16-byte folder ID; resetSessionKey zeroes both and
    /// GenerateNewSessionID or SetSessionID replace them.
    /// </summary>
    private byte[] sessionKey = new byte[32]; // Do not update this variable directly.
    private byte[] folderKey = new byte[16];
    private static readonly byte[] ZERO_BYTE_ARRAY_32 = new byte[32]; // Do not update this. Used for comparison.
    private bool isHost = false;

    private HashedPassword hashedPassword;
    private HashedPassword hashedPasswordForFileEncryption;

    private void Awake()
    {
        if (PlatformHelper.SupportsSteam)
        {
            Debug.Log($"[VNet] Initializing VNet session state. VTube Studio version: {Application.version}. VNet netcode version: 1.7. Steam branch: \"{SteamController.GetSteamBranchSanitized()}\". Upload mode: CF_R2.");
        }
        SimulateConnectionFailure = false;

        // Starts with zeroed keys, which IsCurrentSession never accepts as a live session.
        resetSessionKey();

        InitializeSingleton(this);
    }

    private void Start()
    {
        // On non-desktop platforms no entries are built, so collabParticipants and
        // CollabParticipantUIEntries stay empty.
        if (!PlatformHelper.IsDesktop)
            return;
        setupParticipantUIEntries();
    }

    /// <summary>
    /// Builds at most six slots, one per spawn spot; the entry ID is the spot's position. Slot 0
    /// reuses the template object itself as the host entry, and later slots clone it under their
    /// spot. With eight spots, slots 0 to 5 are created and the last two spots are ignored.
    /// </summary>
    private void setupParticipantUIEntries()
    {
        int i = 0;
        foreach (GameObject spawnSpot in EntrySpawnSpots)
        {
            if (i < 6) // We only support max 6 users (including host).
            {
                CollabParticipantUIEntry newUIEntry;
                CollabParticipant newCollabParticipant;

                if (i == 0) // Host
                {
                    newUIEntry = UIEntryTemplate;
                    newCollabParticipant = newUIEntry.Initialize(i, CollabParticipantType.Host);
                }
                else // Client
                {
                    newUIEntry = Instantiate(UIEntryTemplate, spawnSpot.transform);
                    newCollabParticipant = newUIEntry.Initialize(i, CollabParticipantType.Client);
                }
                CollabParticipantUIEntries.Add(newUIEntry);
                collabParticipants.Add(newCollabParticipant);
                i++;
            }
        }
    }

    /// <summary>
    /// Called when a slot's user changes; a null user clears the slot. The method updates the UI,
    /// the config key for the slot, the ID array, the lookup map and the count, then refreshes the
    /// setup window. Example: replacing ID A with B in slot 2 writes B to USER_3, sets steamIDs[2]
    /// to B, swaps A for B in the map and leaves the count unchanged.
    /// </summary>
    public void UserChanged(int entryID, VTubeStudioSteamUser user, ulong previousSteamID)
    {
        bool userDeleted = user == null;

        // Update UI element.
        collabParticipants[entryID].SetFromSteamUser(user);

        // Update config.
        if (!(entryID >= 0 && entryID < 6)) // Entry ID out of bounds.
        {
            // Out-of-range IDs are redirected to the last slot so the config switch and array
            // write below stay in range.
            int replacementEntryID = 5;
            Debug.LogError($"[VNet] Invalid UI user entry ID: {entryID}. Will use {replacementEntryID} instead.");
            entryID = 5;
        }

        ulong actualSteamID = userDeleted ? 0 : user.SteamID;

        switch (entryID)
        {
            // Config keys are 1-based while entry IDs are 0-based: slot 0 saves to USER_1.
            case 0: ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_USER_1, actualSteamID.ToString()); break;
            case 1: ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_USER_2, actualSteamID.ToString()); break;
            case 2: ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_USER_3, actualSteamID.ToString()); break;
            case 3: ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_USER_4, actualSteamID.ToString()); break;
            case 4: ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_USER_5, actualSteamID.ToString()); break;
            case 5: ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_USER_6, actualSteamID.ToString()); break;
        }

        // Update our internal list.
        steamIDs[entryID] = actualSteamID;
        // A previous ID of 0 means the slot was empty, so there is nothing to remove.
        if (previousSteamID != 0)
            participantBySteamID.Remove(previousSteamID);
        if (actualSteamID != 0)
            participantBySteamID.Add(actualSteamID, collabParticipants[entryID]);
        // Recounted from the array rather than adjusted, so clearing an already empty slot cannot
        // drift the count.
        participantCount = steamIDs.Count(d => d != 0);

        MultiplayerWindow.UsersUpdated();

        // Server instructs client where needed to properly kick person if they are connected.
        if (collabActive && userDeleted)
        {
            // Kicking happens only for removals during an active collab; removals while inactive
            // just update local state.
            Debug.Log($"[VNet] Kicking user with Steam ID \"{previousSteamID}\" from the collab.");
            VTSNetworkManager.Instance().UserRemoved(previousSteamID);
        }
    }

    private void resetSessionKey()
    {
        sessionKey = new byte[32];
        folderKey = new byte[16];
    }

    public void WarnTooManyUsers()
    {
        // Shown only once per run, only while no collab is active, and only with more than four
        // configured users (five or six).
        if (GetUserCount() > 4 && !collabActive && !hasShownUserLimitWarningThisSession)
        {
            hasShownUserLimitWarningThisSession = true;
            // The first message line is rendered at 152% size with non-bold emphasis, followed by
            // two plain paragraphs.
            string lightPortion = StringHelper.EmphasisNonBold(StringHelper.SizePercent(L.GetString("warn_collab_user_count_1"), 152));
            string extendedMsg = lightPortion + "\n\n" + L.GetString("warn_collab_user_count_2") + "\n\n" + L.GetString("warn_collab_user_count_3") + "\n";

            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(extendedMsg, null, buttonID: "m_inf_b_1", closeButtonID: "ok_b_1");
        }
    }

    public List<CollabParticipantUIEntry> GetParticipantUIEntries()
    {
        return CollabParticipantUIEntries;
    }

    public void SetPing(ulong steamID, int ping)
    {
        CollabParticipant p = GetParticipantBySteamID(steamID);
        // Unknown Steam IDs are ignored because the lookup returns null.
        p?.SetPing(ping);
    }

    public int GetFPS()
    {
        return MessageHandler_FPS.GetFPS();
    }

    public List<ulong> AddedSteamIDs()
    {
        return steamIDs.Where(user => user != 0).ToList();
    }

    public CollabParticipant GetHost()
    {
        return collabParticipants[0];
    }

    public int GetUserCount()
    {
        return participantCount;
    }

    public int GetJoinedUserCount()
    {
        // Counts connected participants, unlike GetUserCount, which counts configured slots
        // whether or not they joined.
        return collabParticipants.Count(participant => participant.IsConnected());
    }

    public void UserConnectionStateChanged(ulong steamID, bool connected)
    {
        CollabParticipant p = GetParticipantBySteamID(steamID);
        p?.SetConnected(connected);
    }

    public void SetOwnUser(VTubeStudioSteamUser localUser)
    {
        this.localUser = localUser;
    }

    public VTubeStudioSteamUser GetOwnUser()
    {
        return localUser;
    }

    public void SetOwnUserType(CollabParticipantType localUserType)
    {
        // isHost is derived here and is what SetSessionSecondsActive checks.
        isHost = localUserType == CollabParticipantType.Host;
        this.localUserType = localUserType;
    }

    public CollabParticipantType GetOwnUserType()
    {
        return localUserType;
    }

    public void SetUsersAllowedToJoin(bool newAllowedToJoin)
    {
        allowedToJoin = newAllowedToJoin;
    }

    public bool UsersAllowedToJoin()
    {
        return allowedToJoin;
    }

    /// <summary>
    /// Opening or closing resets both start and join times to now and closes joining. Closing also
    /// zeroes the keys. The per-second loop is restarted only when the new state is active.
    /// </summary>
    public void SetActive(bool newCollabActiveState)
    {
        if (!newCollabActiveState) // Session closed. Reset key.
            resetSessionKey();
        sessionStartTime = (int)Time.time;
        sessionJoinTime = (int)Time.time;
        allowedToJoin = false;
        collabActive = newCollabActiveState;

        // Cancelling first keeps repeated SetActive(true) calls from stacking several loops.
        if (IsInvoking(nameof(collabSecondLoop)))
            CancelInvoke(nameof(collabSecondLoop));
        if (collabActive)
            InvokeRepeating(nameof(collabSecondLoop), 1.0f, 1.0f);
    }

    private void collabSecondLoop()
    {
        // Guards ticks that arrive after the collab was deactivated.
        if (!collabActive)
            return;

        totalSecondsConnectedToAnySession++;

        // If the user is in the "free" tier, make sure that they stop using collab after 10 minutes (600 seconds).
        if (IsFreeUserWithExpiredCollabTime())
        {
            MultiplayerWindow.WarnFreeCollabTimeOver();
            MultiplayerWindow.StopCollabNowAndExit();
        }
    }

    /// <summary>
    /// DLC owners never expire. The threshold moves the limit earlier: with threshold 60 this
    /// returns true from 540 seconds, letting callers check whether under a minute remains.
    /// </summary>
    public bool IsFreeUserWithExpiredCollabTime(int threshold = 0)
    {
        if (SteamController.GotVNetMultiplayerDLC())
            return false;

        float maxSecondsAvailableForFreeUsers = 600 - threshold;

        return totalSecondsConnectedToAnySession >= maxSecondsAvailableForFreeUsers;
    }

    public bool IsActive()
    {
        return collabActive;
    }

    public void SetPassword(HashedPassword newHashedPassword)
    {
        hashedPassword = newHashedPassword;
    }

    public void SetPasswordForFileEncryption(HashedPassword hashedPassword)
    {
        hashedPasswordForFileEncryption = hashedPassword;
    }

    public HashedPassword GetPassword()
    {
        return hashedPassword;
    }

    public HashedPassword GetPasswordForFileEncryption()
    {
        return hashedPasswordForFileEncryption;
    }

    public void GenerateNewSessionID()
    {
        // Both IDs come from CryptoHelper's crypto random source; folderKey only affects upload
        // file naming.
        sessionKey = CryptoHelper.GetRandomBytesLength32Crypto();
        folderKey = CryptoHelper.GetRandomBytesLength16Crypto(); // Only used for upload file naming.
    }

    public void SetSessionID(byte[] sessionID, byte[] folderID)
    {
        // Null or wrong-length input is ignored and the current keys stay; valid arrays are stored
        // as given, not copied.
        if (sessionID != null && sessionID.Length == 32 && folderID != null && folderID.Length == 16)
        {
            sessionKey = sessionID;
            folderKey = folderID;
        }
    }

    public byte[] GetSessionID()
    {
        return sessionKey;
    }

    public byte[] GetFolderID()
    {
        return folderKey;
    }

    public bool IsCurrentSession(byte[] otherSessionID)
    {
        if (!collabActive || otherSessionID == null || sessionKey == null)
            return false;

        // An all-zero ID, the value after resetSessionKey, never matches; otherwise the bytes must
        // equal the current session key.
        return !ByteHelper.CompareByteArrays(otherSessionID, ZERO_BYTE_ARRAY_32) && ByteHelper.CompareByteArrays(otherSessionID, sessionKey);
    }

    public void SetJoinedSession(bool joined)
    {
        hasJoinedSession = joined;
    }

    public bool GetJoinedSession()
    {
        return hasJoinedSession;
    }

    public ulong GetOwnSteamID()
    {
        if (ownSteamID == 0) // Cache it; will not change throughout the session.
        {
            ownSteamID = (ulong)SteamManager.GetSteamUserID();
        }
        return ownSteamID;
    }

    public bool IsMe(ulong steamID)
    {
        // Reads the cached field directly, so it returns false until GetOwnSteamID has been called
        // at least once.
        return ownSteamID != 0 && steamID != 0 && ownSteamID == steamID;
    }

    public bool IsHost(ulong steamID)
    {
        CollabParticipant p = GetHost();
        // Host status comes from slot 0's Steam ID, not from the local isHost flag.
        return p != null && steamID != 0 && p.GetSteamID() == steamID;
    }

    public bool ThisUserIsHost()
    {
        return IsHost(GetOwnSteamID());
    }

    public CollabParticipant GetOwnParticipant()
    {
        return GetParticipantBySteamID(GetOwnSteamID());
    }

    public CollabParticipant GetParticipantBySteamID(ulong steamID)
    {
        participantBySteamID.TryGetValue(steamID, out CollabParticipant value);
        return value;
    }

    public int GetSessionOpenSeconds()
    {
        if (!collabActive)
            return 0;

        // Time.time is truncated to whole seconds; the clamp keeps the result from going negative.
        return Mathf.Clamp((int)Time.time - sessionStartTime, 0, int.MaxValue);
    }

    public int GetSessionJoinedSeconds()
    {
        if (!collabActive)
            return 0;

        return Mathf.Clamp((int)Time.time - sessionJoinTime, 0, int.MaxValue);
    }

    public string GetSessionOpenSecondsStringFormatted()
    {
        return StringHelper.FormatSecondsToHourMinuteSecond(GetSessionOpenSeconds());
    }

    /// <summary>
    /// Clients back-date the start time so their session clock matches the host's. Example: host
    /// sends 120 at local time 500, so the start becomes 380 and GetSessionOpenSeconds reads 120.
    /// SetActive overwrites sessionStartTime, so this must run after SetActive(true).
    /// </summary>
    public void SetSessionSecondsActive(int initialSessionTime)
    {
        if (!isHost)
            sessionStartTime = (int)Time.time - initialSessionTime;
    }

    public ulong GetHostSteamID()
    {
        CollabParticipant host = GetHost();
        return host != null ? host.GetSteamID() : 0;
    }

    public List<CollabParticipant> GetParticipants()
    {
        return collabParticipants;
    }

    public void SetNumberOfChatMessages(int chatMessageCount)
    {
        numberOfChatMessages = chatMessageCount;
    }

    public int GetNumberOfChatMessages()
    {
        return numberOfChatMessages;
    }

    public void SetUploadingDownloading(ulong steamID, bool isUploading, bool isDownloading)
    {
        CollabParticipant p = GetParticipantBySteamID(steamID);
        p?.SetUploadingDownloading(isUploading, isDownloading);
    }

    public bool UserJoined(ulong steamID)
    {
        CollabParticipant p = GetParticipantBySteamID(steamID);
        return p != null && p.IsConnected();
    }

    public bool ThisUserHasDLC()
    {
        return SteamController.GotVNetMultiplayerDLC();
    }

    public bool GetUserFullyJoinedASessionBefore()
    {
        return wasFullyInASessionBefore;
    }

    public void SetUserFullyJoinedASessionBefore(bool wasInSession)
    {
        wasFullyInASessionBefore = wasInSession;
    }

    public void SetLocalUserRegion(R2Region currentRegion)
    {
        uploadR2BucketRegion = currentRegion;
    }

    public int GetLocalUserRegionID()
    {
        // Converts the stored region to its numeric ID through R2Regions.
        return R2Regions.GetRegionIDForRegion(uploadR2BucketRegion);
    }
}
