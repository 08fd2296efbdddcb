/*
 * Manages one participant row in the collab window. Initialize binds the row to a Steam ID and
 * restores that user's earlier toggle and buffer choices from static dictionaries keyed by the ID.
 * The row stays hidden until SetPing reports a non-negative ping. Each toggle handler locks the
 * controls area, applies the change to the model or item loaders (some after a short debounced
 * delay), records the new state in the static dictionaries, and schedules an unlock after a fixed
 * time. The static SendAudio and ReceiveAudioFrom read the audio dictionary through the static
 * collabState, which is only set once an instance has run Awake.
 */
using VTS;
using System;
using System.Collections;
using System.Collections.Generic;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollabControlClient : MonoBehaviour
{
    /// <summary>
    /// Seconds the controls stay locked after a model-control toggle (1.6) and after show-model,
    /// show-items or a remote model change (2.3).
    /// </summary>
    private const float COLLAB_CONTROL_AREA_BLOCK_TIME_SECONDS_MODEL_CONTROL = 1.6f;
    private const float COLLAB_CONTROL_AREA_BLOCK_TIME_SECONDS = 2.3f;

    public GameObject YouBlockArea;
    public GameObject HostIcon;

    public CollabState CurrentCollabState;
    public TextMeshProUGUI UserName;
    public RawImage PingImage;
    public RawImage UserImage;
    public TextMeshProUGUI PingMillisecondsText;

    public GameObject ControlsArea;
    public GameObject ControlsAreaClickBlocker;

    public LeanToggle ItemOnOffToggle;
    public LeanToggle ModelOnOffToggle;
    public LeanToggle ControlPositionToggle;

    public GenericSlider BufferSlider;
    public TextMeshProUGUI BufferSliderText;

    public CollabControlClientBar UploadBar;
    public CollabControlClientBar DownloadBar;

    public SimpleTooltip PingTooltip;
    public SimpleTooltip UploadDownloadTooltip;

    public GameObject AudioToggle_DoPlay;
    public GameObject AudioToggle_DoNotPlay;


    /// <summary>
    /// Static copy of the inspector reference, assigned in Awake so the static audio queries can
    /// reach it; the instance that awakes last sets it.
    /// </summary>
    private static CollabState collabState;

    private string userNickname = string.Empty;

    /// <summary>
    /// These per-Steam-ID choices are static, so they outlive the row objects that SetUsers
    /// destroys and rebuilds, and a returning user gets the same settings; this class never removes
    /// entries.
    /// </summary>
    private static Dictionary<ulong, bool> youControlPositionToggleStates = new Dictionary<ulong, bool>();
    private static Dictionary<ulong, bool> showModelToggleStates = new Dictionary<ulong, bool>();
    private static Dictionary<ulong, bool> showItemToggleStates = new Dictionary<ulong, bool>();
    private static Dictionary<ulong, bool> playAudioItemToggleStates = new Dictionary<ulong, bool>();

    private static Dictionary<ulong, float> bufferLengths = new Dictionary<ulong, float>();

    /// <summary>
    /// A value of 0 means the row is not bound yet; setBufferValue ignores calls while it is 0.
    /// </summary>
    private ulong steamID = 0u;
    private CollabParticipant participant;

    /// <summary>
    /// Makes the initial slider placement run only once, on the first time the row is shown.
    /// </summary>
    private bool hasSetInitialBufferLength = false;

    private bool lastKnownJoinState;
    /// <summary>
    /// A ping of -1 means not joined; SetPing keeps lastKnownJoinState equal to ping &gt;= 0.
    /// </summary>
    private int lastKnownPing = -1;

    /// <summary>
    /// True only while Initialize replays stored toggles, so blockControlsAreaClicks lets any
    /// handler called during that replay through without arming the blocker.
    /// </summary>
    private bool currentlySettingInitialValuesAfterJoin = false;

    private VNetAssetUploadDownloadProgress lastKnownUploadProgress;
    private VNetAssetUploadDownloadProgress lastKnownDownloadProgress;


    private void Awake()
    {
        collabState = CurrentCollabState;
        
        BufferSlider.Initialize("CollabControl-Buffer-Name", "CollabControl-Buffer-ID", false, false);

        // The buffer is restored here only if the ID is already set; otherwise Initialize does it
        // with the real ID.
        if(steamID != 0u && bufferLengths.TryGetValue(steamID, out float bufferLength))
        {
            setBufferValue(bufferLength);
        }
    }

    public void Initialize(ulong userSteamID)
    {
        steamID = userSteamID;

        bool isMe = collabState.IsMe(steamID);
        // The user's own row shows the "you" block and hides the controls, because the controls
        // only act on other participants.
        YouBlockArea.SetActive(isMe);

        if (isMe)
        {
            YouBlockArea.GetComponentInChildren<TextMeshProUGUI>().text = L.GetString("coll_this_is_you_x");
            ControlsArea.SetActive(false);
        }

        bool isHost = collabState.IsHost(steamID);
        HostIcon.SetActive(isHost);

        participant = collabState.GetParticipantBySteamID(steamID);

        // Resets the row to a not-joined state; setShown(false) deactivates the whole row until a
        // ping >= 0 arrives.
        SetUploadingDownloading(false, false, null, null);
        SetPing(-1);
        SetName(L.GetString("coll_c_not_joined_yet"));
        setShown(false);

        PingTooltip.SetTooltipDataSource(pingTooltipDataSource);
        UploadDownloadTooltip.SetTooltipDataSource(uploadDownloadTooltipDataSource);

        // A new ID gets audio on by default, so the check below only has to change the visuals
        // when a stored value is off.
        if (!playAudioItemToggleStates.ContainsKey(userSteamID))
        {
            playAudioItemToggleStates[userSteamID] = true; // We want this to be on by default
        }

        if (playAudioItemToggleStates.TryGetValue(userSteamID, out bool playAudio))
        {
            if (!playAudio)
            {
                AudioToggle_DoPlay.SetActive(false);
                AudioToggle_DoNotPlay.SetActive(true);
            }
        }

        if(!isMe)
        {
            currentlySettingInitialValuesAfterJoin = true;

            // Only non-default values are pushed to the toggles: position control is only turned
            // on, and model and items are only turned off.
            if (youControlPositionToggleStates.TryGetValue(userSteamID, out bool youControl))
            {
                if(youControl)
                {
                    ControlPositionToggle.TurnOn();
                }
            }

            if (showModelToggleStates.TryGetValue(userSteamID, out bool showModel))
            {
                if(!showModel)
                {
                    ModelOnOffToggle.TurnOff();
                }
            }

            if (showItemToggleStates.TryGetValue(userSteamID, out bool showItem))
            {
                if(!showItem)
                {
                    ItemOnOffToggle.TurnOff();
                }
            }

            // Falls back to 0.05 seconds when no buffer length has been stored for this user.
            if (bufferLengths.TryGetValue(userSteamID, out float bufferSeconds))
            {
                setBufferValue(bufferSeconds);
            }
            else
            {
                setBufferValue(0.05f);
            }

            currentlySettingInitialValuesAfterJoin = false;
        }
    }


    /// <summary>
    /// Builds the tooltip text on demand. Not joined gives the not-joined text; joined with no
    /// valid transfer gives the no-transfer text; otherwise it gives the upload and/or download
    /// lines, joined by a newline when both exist.
    /// </summary>
    private string uploadDownloadTooltipDataSource()
    {
        if (lastKnownJoinState)
        {
            bool uploading = lastKnownUploadProgress != null && lastKnownUploadProgress.IsValid;
            bool downloading = lastKnownDownloadProgress != null && lastKnownDownloadProgress.IsValid;

            if (!uploading && !downloading)
            {
                return L.GetString("coll_general_no_up_down");
            }
            else
            {
                string uploadString = uploading ? L.GetString("coll_general_uploading") + " " + getPercentageString(lastKnownUploadProgress) : "";
                string downloadString = downloading ? L.GetString("coll_general_downloading") + " " + getPercentageString(lastKnownDownloadProgress) : "";

                if (uploading && downloading)
                {
                    return uploadString + "\n" + downloadString;
                }
                else if (uploading)
                {
                    return uploadString;
                }
                else if (downloading)
                {
                    return downloadString;
                }
                else
                {
                    return StringHelper.EmphasisNonBold("???");
                }
            }
        }
        else
        {
            return L.GetString("coll_general_not_joined_1");
        }
    }

    /// <summary>
    /// Treats ProgressPercent as a 0..1 fraction: 0.426 becomes 42.6, which rounds to 43, giving an
    /// emphasised "43%" followed by "(done/total MB)" at 70% alpha, with each size shown to one
    /// decimal.
    /// </summary>
    private string getPercentageString(VNetAssetUploadDownloadProgress progressTracker)
    {
        if (progressTracker == null || !progressTracker.IsValid)
        {
            return StringHelper.EmphasisNonBold("???");
        }

        float doneMB = ByteHelper.KilobytesToMegabytes(progressTracker.DoneKilobytes).ClampBetween(0f, float.MaxValue);
        float totalMB = ByteHelper.KilobytesToMegabytes(progressTracker.TotalKilobytes).ClampBetween(0f, float.MaxValue);
        int percent = Mathf.RoundToInt(progressTracker.ProgressPercent.Clamp01() * 100f).ClampBetween(0, 100);

        string sizeString = "(" + doneMB.ToString("F1") + "/" + totalMB.ToString("F1") + " MB)";

        return StringHelper.EmphasisNonBold(percent.ToString() + "%") + " " + StringHelper.GetWithAlphaModified(sizeString, 0.7f);
    }


    private string pingTooltipDataSource()
    {
        if (lastKnownJoinState)
        {
            return L.GetString("coll_general_ping_info") + " " + StringHelper.EmphasisNonBold(lastKnownPing + " ms");
        }
        else
        {
            return L.GetString("coll_general_not_joined_1");
        }
    }

    /// <summary>
    /// Showing the row for the first time also starts the coroutine that places the slider once. It
    /// runs after SetActive(true), so the coroutine starts on an active object.
    /// </summary>
    private void setShown(bool shown)
    {
        gameObject.SetActive(shown);

        if (!hasSetInitialBufferLength)
        {
            if (shown)
            {
                hasSetInitialBufferLength = true;

                StartCoroutine(setSliderValueInitial());
            }
        }
    }

    public void SetName(string nickName)
    {
        userNickname = nickName;
        UserName.text = nickName;
    }

    /// <summary>
    /// A negative ping marks the user as not joined. A ping &gt;= 0 shows the row, but a negative
    /// ping does not hide it again; the row is only greyed out and its transfer bars are cleared.
    /// </summary>
    public void SetPing(int ping)
    {
        lastKnownPing = ping;

        bool joined = ping >= 0;
        lastKnownJoinState = joined;

        PingMillisecondsText.text = lastKnownJoinState ? ping + " ms" : string.Empty;

        if (joined)
        {
            setShown(true);
            PingImage.gameObject.SetActive(true);
            UserName.color = Colors.Color.CollabControlVNetUserOnline;
            UserImage.color = Colors.Color.CollabControlVNetUserOnline;
        }
        else
        {
            PingImage.gameObject.SetActive(false);
            UserName.color = Colors.Color.CollabControlVNetUserOffline;
            UserImage.color = Colors.Color.CollabControlVNetUserOffline;

            SetUploadingDownloading(false, false, null, null);
        }
    }

    /// <summary>
    /// Progress objects are kept for the tooltip only while the user is joined (lastKnownPing &gt;=
    /// 0). SetPing updates lastKnownPing before calling this, so a disconnect clears both of them.
    /// </summary>
    public void SetUploadingDownloading(bool isUploading, bool isDownloading, VNetAssetUploadDownloadProgress uploadProgress, VNetAssetUploadDownloadProgress downloadProgress)
    {
        UploadBar.SetOn(isUploading);

        if (uploadProgress != null && uploadProgress.IsValid && isUploading)
        {
            UploadBar.SetProgress(uploadProgress.ProgressPercent);
            lastKnownUploadProgress = lastKnownPing >= 0 ? uploadProgress : null;
        }
        else
        {
            UploadBar.SetProgress(0f);
            lastKnownUploadProgress = null;
        }

        DownloadBar.SetOn(isDownloading);

        if (downloadProgress != null && downloadProgress.IsValid && isDownloading)
        {
            DownloadBar.SetProgress(downloadProgress.ProgressPercent);
            lastKnownDownloadProgress = lastKnownPing >= 0 ? downloadProgress : null;
        }
        else
        {
            DownloadBar.SetProgress(0f);
            lastKnownDownloadProgress = null;
        }
    }

    /// <summary>
    /// Only a disconnect has an effect; a reconnect shows up through the next SetPing with a ping
    /// &gt;= 0.
    /// </summary>
    public void SetConnected(bool isConnected)
    {
        if (!isConnected)
        {
            SetPing(-1);
        }
    }


    /// <summary>
    /// Ignored while the controls are locked. The loader is only asked to change when the requested
    /// type differs from its current type, but the toggle state is recorded either way, and the
    /// unlock is scheduled 1.6 s later.
    /// </summary>
    public void Toggle_ModelControl(bool toggleState)
    {
        if (!blockControlsAreaClicks()) return;

        VNetModelPositionControlType newType = toggleState ? VNetModelPositionControlType.YouControlPosition : VNetModelPositionControlType.OwnerControlsPosition;

        VNetModelPositionControlType currentControlTypeFromLoaderForUser = VNetModelLoader.GetModelPositionControlTypeForUser(steamID);

        VNetLog.I($"Set \"model control type\" to \"{newType}\" for user \"{userNickname}\".");

        if (newType != currentControlTypeFromLoaderForUser)
        {
            VNetModelLoader.SetModelMovementTypeForParticipant(steamID, newType);
        }

        youControlPositionToggleStates[steamID] = toggleState;

        Invoke(nameof(allowControlsAreaClicks), COLLAB_CONTROL_AREA_BLOCK_TIME_SECONDS_MODEL_CONTROL);

        MessageHandler_Recolor.UpdateRecolors();
    }

    public void Toggle_ShowModel(bool toggleState)
    {
        if (!blockControlsAreaClicks()) return;

        VNetLog.I($"Set \"show model\" to \"{(toggleState ? "on" : "off")}\" for user \"{userNickname}\".");

        // Cancelling before invoking debounces quick toggles, so only the last one runs after 0.14
        // s. The delayed method reads ModelOnOffToggle.On at that moment, not toggleState.
        CancelInvoke(nameof(showHideModelDelayed));
        Invoke(nameof(showHideModelDelayed), 0.14f);

        showModelToggleStates[steamID] = toggleState;

        Invoke(nameof(allowControlsAreaClicks), COLLAB_CONTROL_AREA_BLOCK_TIME_SECONDS);

        MessageHandler_Recolor.UpdateRecolors();
    }

    public void Toggle_ShowItems(bool toggleState)
    {
        if (!blockControlsAreaClicks()) return;

        VNetLog.I($"Set \"show items\" to \"{(toggleState ? "on" : "off")}\" for user \"{userNickname}\".");

        CancelInvoke(nameof(showHideItemsDelayed));
        // Same debounce as the model toggle, with a 0.19 s delay.
        Invoke(nameof(showHideItemsDelayed), 0.19f);

        showItemToggleStates[steamID] = toggleState;

        Invoke(nameof(allowControlsAreaClicks), COLLAB_CONTROL_AREA_BLOCK_TIME_SECONDS);
    }

    public void Toggle_PlayAudio(bool toggleState)
    {
        // Audio toggling is not gated by the click blocker and only changes the icons and the
        // stored flag that SendAudio and ReceiveAudioFrom read.
        AudioToggle_DoPlay.SetActive(toggleState);
        AudioToggle_DoNotPlay.SetActive(!toggleState);

        VNetLog.I($"Set \"play audio\" to \"{(toggleState ? "on" : "off")}\" for user \"{userNickname}\".");

        playAudioItemToggleStates[steamID] = toggleState;
    }

    /// <summary>
    /// Runs after the debounce delay and applies the current item toggle state for this user before
    /// unloading that user's items.
    /// </summary>
    private void showHideItemsDelayed()
    {
        SingletonMonoBehaviour<VNetItemLoader>.Instance().ActivateOrDeactivateItemsForUser(steamID, ItemOnOffToggle.On);
        SingletonMonoBehaviour<VNetItemLoader>.Instance().UnloadAllItemsForUser(false, steamID);
    }

    private void showHideModelDelayed()
    {
        // When the model is being turned on, the user's items are unloaded before the model is
        // activated.
        if (ModelOnOffToggle.On)
        {
            SingletonMonoBehaviour<VNetItemLoader>.Instance().UnloadAllItemsForUser(false, steamID);
        }

        SingletonMonoBehaviour<VNetModelLoader>.Instance().ActivateOrDeactivateModelForUser(steamID, ModelOnOffToggle.On);
    }

    /// <summary>
    /// For other users' rows this restarts the lock: the pending unlock is cancelled first, so the
    /// full 2.3 s always counts from the latest model change.
    /// </summary>
    public void ModelChangedForUser()
    {
        if (!collabState.IsMe(steamID))
        {
            CancelInvoke(nameof(allowControlsAreaClicks));
            blockClicksNow();
            Invoke(nameof(allowControlsAreaClicks), COLLAB_CONTROL_AREA_BLOCK_TIME_SECONDS);
        }
    }


    /// <summary>
    /// Reads the toggle's live state; the window answers with OwnerControlsPosition for IDs that
    /// have no row.
    /// </summary>
    public VNetModelPositionControlType GetRequestedControlType()
    {
        return ControlPositionToggle.On ? VNetModelPositionControlType.YouControlPosition : VNetModelPositionControlType.OwnerControlsPosition;
    }



    /// <summary>
    /// Returns whether the caller may go ahead. During the initial replay it returns true without
    /// locking; if the blocker is already up it returns false; otherwise it locks the controls and
    /// returns true. The caller must schedule allowControlsAreaClicks itself.
    /// </summary>
    private bool blockControlsAreaClicks()
    {
        if (currentlySettingInitialValuesAfterJoin)
        {
            return true;
        }

        if (ControlsAreaClickBlocker.activeSelf)
        {
            return false;
        }

        blockClicksNow();

        return true;
    }

    /// <summary>
    /// Disables every LeanButton under ControlsArea and shows the overlay; allowControlsAreaClicks
    /// undoes both steps in the same way.
    /// </summary>
    private void blockClicksNow()
    {
        var lbuttons = ControlsArea.GetComponentsInChildren<LeanButton>();

        for (int i = 0; i < lbuttons.Length; i++)
        {
            lbuttons[i].interactable = false;
        }

        ControlsAreaClickBlocker.SetActive(true);
    }

    private void allowControlsAreaClicks()
    {
        var lbuttons = ControlsArea.GetComponentsInChildren<LeanButton>();

        for (int i = 0; i < lbuttons.Length; i++)
        {
            lbuttons[i].interactable = true;
        }

        ControlsAreaClickBlocker.SetActive(false);
    }


    /// <summary>
    /// Waits until the end of the frame, then sets the slider's raw value to SliderRange times the
    /// clamped seconds. With a range of 100, 0.05 gives 5 and 0.057 also gives 5, because the int
    /// cast truncates.
    /// </summary>
    private IEnumerator setSliderValueInitial()
    {
        yield return new WaitForEndOfFrame();

        float bufferSeconds = bufferLengths.TryGetValue(steamID, out float actualBufferSeconds) ? actualBufferSeconds : 0.05f;

        BufferSlider.SetValueManual((int)(BufferSlider.SliderRange * bufferSeconds.Clamp01()));
    }

    /// <summary>
    /// The slider's 0..1 fraction is used directly as buffer seconds, so the buffer range is 0 to 1
    /// second.
    /// </summary>
    public void SliderDragStartedEnded(string sliderName, bool started, int rawValue, float percentValue)
    {
        setBufferValue(percentValue);
    }

    public void SliderDragged(string sliderName, int rawValue, float percentValue)
    {
        setBufferValue(percentValue);
    }

    /// <summary>
    /// Does nothing for an unbound row or the user's own row. The unmapped value is stored and
    /// shown with two decimals (0.05 → "0.05"). It is then remapped from 0..1 into 0.01..0.99
    /// before being passed to the time buffer, so 0 becomes 0.01 and 1 becomes 0.99.
    /// </summary>
    private void setBufferValue(float bufferSeconds)
    {
        if (steamID == 0u || collabState.IsMe(steamID))
        {
            return;
        }

        bufferLengths[steamID] = bufferSeconds;

        string bufferSecondsText = bufferSeconds.ToString("N2");
        BufferSliderText.text = bufferSecondsText; 

        bufferSeconds = bufferSeconds.MapAndClamp(0f, 1f, 0.01f, 0.99f);

        VNetDynamicTimeBuffer.SetTargetBufferDistance(steamID, bufferSeconds);
    }


    /// <summary>
    /// Looks up the user's own ID and returns false when it has no entry. Initialize adds a default
    /// of true for every row, including the user's own row.
    /// </summary>
    public static bool SendAudio()
    {
        if (!playAudioItemToggleStates.TryGetValue(collabState.GetOwnSteamID(), out bool playAudio))
        {
            return false;
        }

        return playAudio;
    }

    /// <summary>
    /// Returns false for ID 0, for the user's own ID, and for any ID that never had a row
    /// initialized; otherwise it returns the stored audio toggle.
    /// </summary>
    public static bool ReceiveAudioFrom(ulong audioReceivedFromSteamID)
    {
        if (audioReceivedFromSteamID == 0u || collabState.IsMe(audioReceivedFromSteamID))
        {
            return false;
        }

        if (!playAudioItemToggleStates.TryGetValue(audioReceivedFromSteamID, out bool playAudio))
        {
            return false;
        }

        return playAudio;
    }
}
