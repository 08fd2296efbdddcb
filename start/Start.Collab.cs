// The collab part of the start: Steam and the Workshop, the store, the update check, the phone tracking server,
// and the collab session (network manager with its authenticator and player object, session state, windows,
// message handlers, asset sharing).
#if COLLAB_READY // until the collab part compiles in the build
using Lean.Gui;
using Mirror;
using Mirror.Authenticators;
using Mirror.FizzySteam;
using TMPro;
#endif
using UnityEngine;

public static partial class Program
{
    static partial void StartCollab()
    {
#if COLLAB_READY // until the collab part compiles in the build
        Create<UpdateChecker>().checkForUpdate = true;
        SteamManager steam = Create<SteamManager>();
        Create<WorkshopAccessManager>();
        WorkshopUploadDownloadSelection workshopSelection = Create<WorkshopUploadDownloadSelection>();
        workshopSelection.Texture_downloadModel = workshopSelection.Texture_downloadItem = workshopSelection.Texture_shareModel =
            workshopSelection.Texture_shareItem = workshopSelection.Texture_updateModel = workshopSelection.Texture_updateItem =
            workshopSelection.Texture_deleteModel = workshopSelection.Texture_deleteItem = new Texture2D(8, 8);
        Create<WorkshopSearchCat>();
        // In the scene each of the search window's five dropdowns is its own button.
        WorkshopSearchWindow search = CreateWindow<WorkshopSearchWindow>();
        search.Selection_Uploader = Create<PlatformTests.DropdownButton>();
        search.Selection_Filter = Create<PlatformTests.DropdownButton>();
        search.Selection_Crediting = Create<PlatformTests.DropdownButton>();
        search.Selection_SortMode = Create<PlatformTests.DropdownButton>();
        search.Selection_ItemType = Create<PlatformTests.DropdownButton>();
        CreateWindow<ImagePreviewReuse>();
        Create<WorkshopPreviewWindow>();
        CreateWindow<WorkshopUploadDoneWindow>();
        // The workshop upload window's description text lies in its field's text area, beside the caret the field makes
        // (the window puts both back to the area's start when it opens).
        NewWorkshopItemWindow workshopWindow = CreateWindow<NewWorkshopItemWindow>();
        RectTransform descriptionArea = new GameObject("Text Area").AddComponent<RectTransform>();
        descriptionArea.SetParent(workshopWindow.InputField_Description.transform);
        workshopWindow.InputField_Description_Text.transform.SetParent(descriptionArea);
        new GameObject("Caret").AddComponent<RectTransform>().SetParent(descriptionArea);
        Create<WorkshopCreditingManager>();
        Create<WorkshopRandomItemLoader>();
        Create<VerifiedCreators>();
        Create<AchievementManager>();
        Create<IAPManager>();
        Create<ManualPurchaseController>();

        VTubeStudioNetworkServer trackingServer = Create<VTubeStudioNetworkServer>();
        // In the scene the port field's object also carries the text it shows.
        trackingServer.PortInputField.gameObject.AddComponent<TextMeshProUGUI>();
        JoinToggle(trackingServer.StartServerToggle, trackingServer.NetworkSwitchToggled);

        // Sending the loaded model to the phone over this server: the sender's send button, the one window that its
        // progress window shows and its send loop reads, and the answers of the selection window that the sender and
        // the receiver ask.
        ModelSender sender = Object.FindFirstObjectByType<ModelSender>();
        sender.sendButton.AddComponent<LeanButton>().OnClick.AddListener(sender.RequestSendCurrentlyLoadedModel);
        sender.ModelSendLeanWindow = sender.progressWindow.ModelSendLeanWindow;
        sender.selectionWindow.itemSelected.AddListener(sender.OnItemSelectionEventOver);
        ModelReceiver receiver = Object.FindFirstObjectByType<ModelReceiver>();
        receiver.SelectionWindow.itemSelected.AddListener(receiver.OnItemSelectionEventOver);

        Create<NetworkDiscoveryScanner>();

        CollabNotification notification = Create<CollabNotification>();
        NicknameInput nickname = Create<NicknameInput>();
        MultiplayerPasswordInput password = Create<MultiplayerPasswordInput>();
        // The setup window's data rate slider: a range of 1000, which its saved-rate position (+10, half a rate step) implies.
        MultiplayerSetupWindow setupWindow = CreateWithSlider<MultiplayerSetupWindow>(1000, (window, slider) =>
        {
            window.MultiplayerFPSSlider = slider;
            slider.SliderValueChangedEvent.AddListener(window.DataFPSSliderValueChanged);
        });
        nickname.NicknameChangedEvent.AddListener(setupWindow.NicknameUpdated);
        password.PasswordChangedEvent.AddListener(setupWindow.PasswordUpdated);
        // The main menu's collab button, which opens the setup window (its first opening looks up the saved users).
        new GameObject("Collab Button").AddComponent<LeanButton>().OnClick.AddListener(setupWindow.ClickedShowWindowButton);
        Create<MultiplayerGeneralConfigWindow>();
        Create<MultiplayerJoinInfo>();

        // The participant slots: the template is the host's entry, the other five are cloned onto spawn spots.
        GameObject stateObject = CollabInactive(nameof(CollabState));
        CollabState state = stateObject.AddComponent<CollabState>();
        state.MultiplayerWindow = setupWindow;
        state.SteamController = steam;
        state.UIEntryTemplate = new GameObject("User_Template").AddComponent<CollabParticipantUIEntry>();
        for (int i = 0; i < 6; i++)
        {
            state.EntrySpawnSpots.Add(new GameObject("UserSpot_" + i));
        }
        stateObject.SetActive(true);
        Log("started CollabState");

        // The participant row template, made now that the session state exists: its Awake takes the state it holds and
        // its buffer slider (under it, so each row copy has its own).
        CreateWithSlider<CollabControlClient>(100, (row, slider) => row.BufferSlider = slider);
        CollabControlWindow controlWindow = CreateWindow<CollabControlWindow>();
        // In the scene the row's "this is you" block carries the text it shows.
        controlWindow.ClientTemplate.YouBlockArea.AddComponent<TextMeshProUGUI>();
        Create<CollabControlClientArea>();
        Create<R2Regions>();
        // In the scene the send button carries its Button and the CanvasGroup that greys it out.
        VNetChatWindow chatWindow = Create<VNetChatWindow>();
        chatWindow.SendButton.AddComponent<UnityEngine.UI.Button>();
        chatWindow.SendButton.AddComponent<CanvasGroup>();
        Create<VNetChatCommands>();
        Create<VNetOrderController>();
        Create<VNetAssetDatabase>();
        Object.FindFirstObjectByType<VTubeStudioModelLoader>().modelLoadStarted.AddListener(Create<VNetModelLoader>().ModelLoadStarted);
        Create<VNetItemLoader>();
        Create<VNetLocalItemState>();
        Create<QuickSelection>();
        Create<VNetItemCrossPinningController>();
        Create<UploadDownloadByteCounter>();
        Create<VNetModelUploadDownload>();
        // The join dialog's OK button, which allows asset sharing for the session.
        LeanButton sharingOK = new GameObject("OK").AddComponent<LeanButton>();
        sharingOK.transform.SetParent(MultiplayerJoinInfo.Instance().transform);
        sharingOK.OnClick.AddListener(MultiplayerJoinInfo.Instance().Clicked_OK);
        Create<VNetStatusChecker>();
        Create<SteamStatusChecker>();
        // The Steam user lookup registers each user's picture in the image database (a scene object no other part makes).
        if (Object.FindFirstObjectByType<SelfDownloadingImagePreloadDatabase>() == null)
        {
            Create<SelfDownloadingImagePreloadDatabase>();
        }
        Create<SteamFriendSelector>().SteamAvatarFallback = new Texture2D(8, 8); // the picture of a user without an avatar

        Create<MessageHandler_Chat>();
        Create<MessageHandler_CollabParticipantUpdate>();
        Create<MessageHandler_CrossPin>();
        Create<MessageHandler_FPS>().MultiplayerFPSSlider = setupWindow.MultiplayerFPSSlider;
        Create<MessageHandler_ItemLoaded>();
        Create<MessageHandler_ItemPosition>();
        Create<MessageHandler_ItemUpdate>();
        Create<MessageHandler_ModelChanged>();
        Create<MessageHandler_ModelData>();
        Create<MessageHandler_ModelSharing>();
        Create<MessageHandler_Order>();
        Create<MessageHandler_Ping>();
        Create<MessageHandler_Recolor>();
        Create<MessageHandler_SoundEffects>();
        Create<MessageHandler_UserKicked>().MultiplayerWindow = setupWindow;

        // The network manager with its Steam transport, its authenticator and the player object it spawns per
        // participant (a prefab in the scene: kept inactive, so only its copies run).
        GameObject managerObject = CollabInactive(nameof(VTSNetworkManager));
        VTSNetworkManager manager = managerObject.AddComponent<VTSNetworkManager>();
        VTSNetAuthenticator authenticator = managerObject.AddComponent<VTSNetAuthenticator>();
        authenticator.CollabNotif = notification;
        manager.Authentication = authenticator;
        manager.authenticator = authenticator;
        manager.FacepunchSteamTransport = managerObject.AddComponent<FizzyFacepunch>();
        manager.CollabState = state;
        manager.CollabNotif = notification;
        manager.MultiplayerWindow = setupWindow;
        GameObject playerPrefab = CollabInactive("CollabPlayer");
        playerPrefab.AddComponent<NetworkIdentity>();
        playerPrefab.AddComponent<CollabPlayerObject>();
        manager.playerPrefab = playerPrefab;
        managerObject.SetActive(true);
        Log("started VTSNetworkManager");
#endif
    }

    static GameObject CollabInactive(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    // A UI part whose Awake reads its GenericSlider is made asleep and woken once the slider is under it. The fill gives
    // the slider its handle, bar and texts; its range counts from zero, and it raises its value event when set as well
    // as when dragged (the handlers that read it are joined in link).
    static T CreateWithSlider<T>(int range, System.Action<T, GenericSlider> link) where T : Component
    {
        GameObject holder = CollabInactive(typeof(T).Name);
        holder.AddComponent<RectTransform>();
        holder.AddComponent<CanvasGroup>();
        T part = holder.AddComponent<T>();
        GenericSlider slider = HotkeysUiSlider(holder.transform, range);
        slider.UseSliderDraggingEvent = true;
        link(part, slider);
        holder.SetActive(true);
        Log("started " + typeof(T).Name);
        return part;
    }
}
