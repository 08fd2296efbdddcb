using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// States and binds "which model is currently loaded by which client". Informs other clients of model change, if it has occurred.
public class MessageHandler_ModelChanged : VNetSingletonMonoBehaviour<MessageHandler_ModelChanged>
{
    // How often are model changes checked for?
    public const float MODEL_CHANGE_CHECK_TIME_SECONDS = 0.891f;

    // Connection states:
    // Client->model ID connection made via the "Message_ServerToClient_ModelChanged" message.
    Dictionary<ulong, Message_ServerToClient_ModelChanged> lastModelChangeMessageForEachClient = new Dictionary<ulong, Message_ServerToClient_ModelChanged>();

    // Client states:
    // ID of the model currently active by this client. Null if no model is active. Local to client.
    private string activeModelID;

    // Message 1 - Client send to server
    public struct Message_ClientToServer_ModelChanged : NetworkMessage
    {
        // True if the client has any model loaded, false if the client has no model loaded.
        public bool Loaded;

        // The model loaded.
        public VNetAssetShareResult Model;
    }

    // Message 2 - Server sends to all clients
    public struct Message_ServerToClient_ModelChanged : NetworkMessage
    {
        // True if the client has any model loaded.
        public bool Loaded;

        // The Steam ID of the client with this model.
        public ulong SteamID;

        // The model loaded.
        public VNetAssetShareResult Model;
    }

    // Other states
    private CollabState collabState;

    // Models currently active by other clients. Messages about the own model are not stored here.

    // CLIENT STEAM ID -> SHARE RESULT
    private SerializableDictionary<ulong, VNetAssetShareResult> modelActiveByOtherClients = new SerializableDictionary<ulong, VNetAssetShareResult>();

    // Returns a list of models currently active by other clients, excluding the main model.
    public List<VNetAssetShareResult> GetAllModelsCurrentlyActiveByOtherClients()
    {
        // Null values mark clients that unloaded their model or left, so they are filtered out
        // here.
        return modelActiveByOtherClients.Values.Where((model) => model != null).ToList();
    }

    // Message receipt from any client:
    void ReceivedModelUpdateFromClient(NetworkConnection client, Message_ClientToServer_ModelChanged modelUpdate)
    {
        if (NetworkServer.active)
        {
            ulong steamIDForClient = VNetHelper.GetSteamIDForConnectionOnServer(client);
            // Invalid value received. Do not send messages to other clients.
            if (steamIDForClient <= 0)
            {
                return;
            }

            if (modelUpdate.Loaded)
            {
                // When Loaded is true the Model is read. ModelUploadDone sets Loaded exactly when
                // a non-null result is sent, which keeps this pairing.
                Debug.Log(VNetID.LOG_ID + " Client " + steamIDForClient + " changed model to \"" + modelUpdate.Model.AssetID + "\". " +
                    "Notifying all connected clients.");
            }
            else
            {
                Debug.Log(VNetID.LOG_ID + " Client " + steamIDForClient + " has unloaded model. " +
                    "Notifying all connected clients.");
            }

            Message_ServerToClient_ModelChanged serverMessage = new Message_ServerToClient_ModelChanged()
            {
                SteamID = steamIDForClient,
                Loaded = modelUpdate.Loaded,
                Model = modelUpdate.Model
            };
            // SendToAll includes the sender. ReceivedModelUpdateFromServer recognises its own
            // Steam ID and handles that echo separately.
            NetworkServer.SendToAll(serverMessage);

            // Only the latest message per client is kept, including unload messages, so that
            // SendInitialStateTo can replay the current state to late joiners.
            lastModelChangeMessageForEachClient[steamIDForClient] = serverMessage;
        }
    }

    // Message receipt from server (guaranteed):
    void ReceivedModelUpdateFromServer(Message_ServerToClient_ModelChanged modelUpdate)
    {
        if (NetworkClient.active && modelUpdate.SteamID > 0)
        {
            VNetAssetDeleter.RegisterForDeletionAfterSession(modelUpdate.Model);
            // A message with Loaded set but no Model is treated as an unload.
            bool modelIsLoaded = modelUpdate.Loaded && modelUpdate.Model != null;
            // This is my own model.
            if (modelUpdate.SteamID.Equals(SteamID))
            {
                Debug.Log(VNetID.LOG_ID + " Received model change message for own Steam ID. Ignoring.");
                // The echo of this client's own change is never stored in
                // modelActiveByOtherClients. It only goes to SetOwnModel.
                VNetModelLoader.Instance().SetOwnModel(modelIsLoaded, modelUpdate.Model);
                return;
            }
            // This is another client's model.
            modelActiveByOtherClients[modelUpdate.SteamID] = modelIsLoaded ? modelUpdate.Model : null;

            // Update database with new information
            if (modelIsLoaded)
            {
                // The check loop loads a model only once its database entry reports Downloaded.
                VNetAssetDatabase.Instance().PutInDatabase(modelUpdate.Model, VNetAssetDatabaseEntryType.Model, false);
            }
        }
    }

    // Loads the specified model without further validation
    void loadModelNow(ulong owner, VNetAssetShareResult downloadResult)
    {
        Debug.Log(VNetID.LOG_ID + " Received model update from server for client with Steam ID " + owner + ". " +
            "New model:  " + (downloadResult == null ? "UNLOADED" : downloadResult.AssetID));

        // Tell the user about controls.
        if (!hasShownControls && downloadResult != null && collabState.IsActive())
        {
            // The flag is static and set before the delayed call, so further loads within the 7.35
            // s delay schedule nothing more.
            hasShownControls = true;
            Invoke(nameof(showControls), 7.35f);
        }

        VNetModelLoader.Instance().LoadModel(owner, downloadResult);
    }

    static bool hasShownControls = false;

    void showControls()
    {
        if (collabState.IsActive())
        {
            InfoWindowNamespace.InfoWindow.Instance().ShowInfo(L.GetString("coll_help_mm_drag"), "https://docs.example/wiki/Multiplayer");
        }
        else
        {
            // Clearing the flag when the session has ended lets the hint appear in a later
            // session.
            hasShownControls = false;
        }
    }

    /// <summary>
    /// Sends the last known model state of every client to the specified user, if this function is executed on the host.
    /// Nothing is sent if the target user is the host itself.
    /// </summary>
    /// <param name="connectedSteamID">Steam ID of the newly connected user.</param>
    public void SendInitialStateTo(ulong connectedSteamID)
    {
        // The host never sends to itself. Messages from every other client are replayed, unload
        // messages included.
        if (NetworkServer.active && !connectedSteamID.Equals(SteamID))
        {
            Debug.Log($"{VNetID.LOG_ID} Sending initial model states to new connected user {connectedSteamID}.");
            // Connection
            NetworkConnection conn = VTSNetworkManager.Instance().GetConnectionForSteamID(connectedSteamID);
            if (conn != null)
            {
                foreach (Message_ServerToClient_ModelChanged msg in lastModelChangeMessageForEachClient.Values)
                {
                    conn.Send(msg);
                }
            }
        }
    }

    #region Callbacks and non-messaging handlers

    // Called when a model upload has finished, or with null when no model is loaded any more.
    // Sends a Message_ClientToServer_ModelChanged message if the result still matches the active model.
    // A failed upload of the active model resets the active model ID, so the upload is attempted again.
    public void ModelUploadDone(VNetAssetShareResult shareResult)
    {
        // Invalid model - empty object.
        bool isInvalid = shareResult == null;

        // Upload failed, with a set model.
        if (!isInvalid && !shareResult.Success && activeModelID != null && shareResult.AssetID.Equals(activeModelID))
        {
            // Clearing activeModelID makes the next check loop see a changed model and upload
            // again. While the upload keeps failing, it retries about every 0.891 s.
            Debug.LogError(VNetID.LOG_ID + " Model upload failed for model \"" + shareResult.AssetName + "\". Will retry.");
            // Allow new attempt.
            activeModelID = null;
            return;
        }

        // Upload failed, with no model to retry.
        if (!isInvalid && !shareResult.Success)
        {
            Debug.LogError(VNetID.LOG_ID + " Model upload failed for model \"" + shareResult.AssetName + "\". This model is no longer is no longer loaded, " +
                "so no retry will be attempted until the model is loaded again.");
            // The failed model is no longer the active one, so nothing is sent and no retry
            // happens.
            return;
        }

        // Upload succeeded, but the model is no longer loaded or changed.
        if (!isInvalid && shareResult.Success)
        {
            if (activeModelID == null || !shareResult.AssetID.Equals(activeModelID))
            {
                Debug.LogError(VNetID.LOG_ID + " Model upload done for model \"" + shareResult.AssetName + "\" but " +
                    "this model is no longer loaded. Will not send update message to other clients.");
                return;
            }
        }

        // Send a message about an updated model.
        Message_ClientToServer_ModelChanged msg = new Message_ClientToServer_ModelChanged()
        {
            Loaded = !isInvalid,
            Model = shareResult
        };
        // A null result sends Loaded = false with a null Model, which tells others that no model
        // is loaded.
        NetworkClient.Send(msg);
    }

    /// <summary>
    /// Runs every MODEL_CHANGE_CHECK_TIME_SECONDS. Loading other clients' models happens even for a
    /// host alone, but the own model is only reported when someone else has joined.
    /// </summary>
    void modelChangeCheckLoop()
    {
        if (!MessageHandler_ModelSharing.IsSharingAllowed)
        {
            return;
        }
        // Load the models of other clients if needed, then check whether the own main model has changed.
        checkIfOtherModelsShouldAndCanBeLoaded();
        // A host alone in the session does not need to share its model.
        if (!NetworkServer.active || collabState.GetJoinedUserCount() > 1)
        {
            // Get the active VTS model.
            bool canLoadMainModel = !VTubeStudioModelLoader.IsCurrentlyLoadingMainModel() &&
                VTubeStudioModelLoader.GetMainModel() != null;
            // While the main model is still loading, modelID is null. Switching models therefore
            // reports an unload first and the new model on a later tick.
            VTubeStudioModel currentModel = canLoadMainModel ? VTubeStudioModelLoader.GetMainModel() : null;
            string modelID = canLoadMainModel ? currentModel.ModelJSON.ModelID : null;

            // Check if this model is different to the one previously existing. VTS can only hold one model at a time, but it can be loaded and unloaded.
            bool sendMessage = false;
            // If both IDs are null, nothing is sent.
            if (modelID == null && activeModelID != null)
            {
                // Empty model.
                activeModelID = modelID;
                sendMessage = true;
            }
            else if (modelID != null)
            {
                if (!(modelID.Equals(activeModelID)))
                {
                    activeModelID = modelID;
                    sendMessage = true;
                }
            }
            // Send message to the server if the model has changed.
            if (sendMessage)
            {
                // For a changed model the server is told only after the upload finishes, through
                // ModelUploadDone.
                if (currentModel != null)
                {
                    // Ensure the loaded model is not already being uploaded for any reason.
                    if (!VNetShare.HasActiveUploadOrDownloadInCurrentSessionFor(activeModelID, VNetAssetType.VTubeStudioModel, true))
                    {
                        // Upload the model; the change message is sent once the upload is done.
                        VNetModelUploadDownload.Instance().UploadModel(currentModel);
                    }
                    else
                    {
                        Debug.Log(VNetID.LOG_ID + " Requested upload for model with ID \"" + activeModelID + "\" but this model already has an ongoing upload in the current session. Ignoring.");
                    }
                }
                else
                {
                    // No model is loaded any more.
                    ModelUploadDone(null);
                }
            }
        }
    }

    #endregion Callbacks and non-messaging handlers

    // Checks whether the known models can be and should be loaded.
    void checkIfOtherModelsShouldAndCanBeLoaded()
    {
        foreach (KeyValuePair<ulong, VNetAssetShareResult> kvp in modelActiveByOtherClients)
        {
            ulong steamIDForClient = kvp.Key;
            VNetAssetShareResult modelShareResult = kvp.Value;
            bool shouldWantToLoad = modelShareResult != null;
            if (!VNetModelLoader.IsThisModelLoadedForParticipant(steamIDForClient, modelShareResult))
            {
                if (shouldWantToLoad)
                {
                    // Check if the model has been downloaded already.
                    if (collabState.UserJoined(steamIDForClient))
                    {
                        VNetAssetDatabaseEntry dbEntry = VNetAssetDatabase.Instance().GetFromDatabase(modelShareResult);
                        if (dbEntry != null && dbEntry.Data != null && dbEntry.Data.DownloadState.Equals(VNetAssetDownloadState.Downloaded))
                        {
                            // The model is downloaded, so it can now be loaded.
                            loadModelNow(steamIDForClient, dbEntry.Data);
                        }
                    }
                }
                else
                {
                    // Nothing to load.
                    loadModelNow(steamIDForClient, null);
                }
            }
        }
    }

    public override void RegisterHandlers()
    {
        NetworkServer.RegisterHandler<Message_ClientToServer_ModelChanged>(ReceivedModelUpdateFromClient);
        NetworkClient.RegisterHandler<Message_ServerToClient_ModelChanged>(ReceivedModelUpdateFromServer);
    }

    public override void UnregisterHandlers()
    {
        NetworkServer.UnregisterHandler<Message_ClientToServer_ModelChanged>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_ModelChanged>();
    }

    void Awake()
    {
        InitVNetSingleton(this);
    }

    void Start()
    {
        collabState = CollabState.Instance();
    }

    // This callback happens when any important big networking state changes, including singleton loads.
    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            activeModelID = null;
            // First check after 0.891 s, then every 0.891 s. State from an earlier session is
            // cleared before handlers are registered.
            InvokeRepeating(nameof(modelChangeCheckLoop), MODEL_CHANGE_CHECK_TIME_SECONDS, MODEL_CHANGE_CHECK_TIME_SECONDS);
            lastModelChangeMessageForEachClient.Clear();
            modelActiveByOtherClients.Clear();

            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            CancelInvoke(nameof(modelChangeCheckLoop));
            activeModelID = null;
            lastModelChangeMessageForEachClient.Clear();
            modelActiveByOtherClients.Clear();

            UnregisterHandlers();
        }
        else if (networkEvent == NetworkEventType.AClientLeft)
        {
            ulong leftSteamID = ((NetworkEventData_ParticipantJoinedLeft)networkEventData).SteamID;

            if (modelActiveByOtherClients.ContainsKey(leftSteamID))
            {
                // Setting the entry to null instead of removing it lets
                // checkIfOtherModelsShouldAndCanBeLoaded unload the departed user's model.
                modelActiveByOtherClients[leftSteamID] = null;
            }
            if (NetworkServer.active)
            {
                // Forget the last model message of the client that left.
                lastModelChangeMessageForEachClient.Remove(leftSteamID);
            }
        }
    }
}
