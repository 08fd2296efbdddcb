/*
 * Keeps each collab participant's per-ArtMesh screen and multiply colors in sync. On a timer,
 * distributeColorLoop sends the host the flattened color overrides of this client's main model, or
 * of one Live2D item it has not yet reported. The host validates the state in
 * ReceivedColorsFromClient, stores it in participantModelRecolors under a hashed player/type/model
 * key, and rebroadcasts it. Clients store the state in ReceivedColorsFromServer and schedule
 * applyColorData, which maps it back onto loaded models. The host also replays stored states to
 * newly joined participants, and LocalModelColorChanged unmarks a model so that it is resent.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Core;
using UnityEngine;

public class MessageHandler_Recolor : VNetSingletonMonoBehaviour<MessageHandler_Recolor>
{
    private bool hasColorUpdateAvailable;

    //States to send from the client
    private Dictionary<string, ModelArtMeshColorState> participantModelRecolors = new ();
    /// <summary>
    /// Lists the models this client has already reported. distributeColorLoop sends a model only
    /// while it is missing from this list, and LocalModelColorChanged removes it to trigger a
    /// resend. The list is static, so it is shared across instances and cleared only on
    /// YouLeftAsClient.
    /// </summary>
    static private List<VTubeStudioModel> modelsWeHaveSendUpdatesFor_CLIENT = new ();
    /// <summary>
    /// Holds the steam IDs of participants who joined and still need the full stored color state
    /// from this host. The loop handles them one per tick, from the front.
    /// </summary>
    static private List<ulong> newlyJoined_HOST = new ();

    /// <summary>
    /// Assigned in Start only on desktop platforms. While it is null, the host handler, the client
    /// handler and LocalModelColorChanged all return early.
    /// </summary>
    static CollabState collabState = null;

    /// <summary>
    /// How long clients should fade to the requested ArtMesh screen/multiply colors.
    /// </summary>
    private static float lastFadeTime = 0.5f;
    /// <summary>
    /// Set in Start and used to enumerate the Live2D items in the scene.
    /// </summary>
    private static ItemController itemManager = null;

    void Awake()
    {
        base.InitVNetSingleton(this);
    }

    void Start()
    {
        itemManager = ItemController.Instance();
        if (PlatformHelper.IsDesktop)
            collabState = SingletonMonoBehaviour<CollabState>.Instance();
    }
    /// <summary>
    /// Runs every 0.431 s after joining. It does nothing until this client is connected,
    /// authenticated and has been in the session for more than 5 seconds.
    /// </summary>
    private void distributeColorLoop()
    {
        if (!VNetHelper.IsThisClientConnectedAndAuthenticated()
            || collabState.GetSessionJoinedSeconds() <= 5)
            return;

        VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
        // The main model takes priority. Only when it has already been reported does the loop look
        // for the first unreported Live2D item, so at most one model is sent per tick and several
        // changed items go out on successive ticks.
        bool bMainModelChanged = mainModel != null && modelsWeHaveSendUpdatesFor_CLIENT.Contains(mainModel) == false;
        bool bFoundChangedLive2DModel = false;
        if (!bMainModelChanged)
        {
            //If the main model isn't changed, find a changed live2d model instead.
            foreach (var item in itemManager.GetAllLive2DItemsInScene())
            {
                var live2DModel = item.GetVTubeStudioModel();
                bFoundChangedLive2DModel = live2DModel != null && modelsWeHaveSendUpdatesFor_CLIENT.Contains(live2DModel) == false;
                if (bFoundChangedLive2DModel)
                {
                    mainModel = live2DModel;
                    break;
                }
            }
        }

        if (bMainModelChanged || bFoundChangedLive2DModel)
        {
            var colorState = new ModelArtMeshColorState();

            colorState.PlayerID = SteamID;
            // The type is part of the host's storage key, so a main model and an item with the
            // same ModelID are kept as separate entries.
            colorState.ModelType = bMainModelChanged
                ? RecolorType.Live2DModel
                : RecolorType.Live2DItem;

            colorState.ModelID = mainModel.ModelJSON.ModelID;

            // Clamped to 0.0001..2 s, which sits inside the host's and receivers' limit of more
            // than 0 and less than 3 s.
            colorState.FadeTime = lastFadeTime.ClampBetween(0.0001f, 2f);

            fillColorListFromModel(mainModel, colorState);

            var depositColorState = new Message_ClientToServer_ColorUpdate
            {
                PlayerID = SteamID,
                ColorStateUpdate = colorState
            };

            string changedUserModelType = string.Empty;
            switch (colorState.ModelType)
            {
                case RecolorType.Live2DModel:
                    changedUserModelType = "your currently loaded main model (\"" + mainModel.ModelJSON.Name + "\")";
                    break;
                case RecolorType.Live2DItem:
                    changedUserModelType = "one of your Live2D item models (\"" + mainModel.ModelJSON.Name + "\")";
                    break;
            }
            Debug.Log("[VNet] Syncing ArtMesh color screen/multiply state for " + changedUserModelType + " to host. "
                    + $"Recolored ArtMeshes: {colorState.ArtMeshIDs.Count}.");
            // Sent to the host only; other clients receive it through the host's rebroadcast.
            NetworkClient.Send(depositColorState);

            // Marked as sent right after Send, so the model is not sent again until
            // LocalModelColorChanged unmarks it.
            modelsWeHaveSendUpdatesFor_CLIENT.Add(mainModel);
        }

        // Host-only catch-up for late joiners, which handles only the first queued participant per
        // tick.
        if (NetworkServer.active && newlyJoined_HOST.Count > 0
                                 && collabState != null
                                 && collabState.ThisUserIsHost())
        {
            ulong newSteamID = newlyJoined_HOST[0];
            NetworkConnection newConnection = VTSNetworkManager.Instance().GetConnectionForSteamID(newSteamID);
            int modelCount = 0;
            int artMeshCount = 0;
            // This first pass only counts entries from other players for the log. For example, two
            // stored models with 3 and 5 recolored ArtMeshes give 2 models and 8 ArtMeshes.
            foreach (var recolorROInfo in participantModelRecolors.Values)
            {
                if (recolorROInfo != null && recolorROInfo.PlayerID != newSteamID)
                {
                    modelCount++;
                    artMeshCount += recolorROInfo.ArtMeshIDs.Count;
                }
            }
            Debug.Log($"[VNet] New participant ({newSteamID}) joined the collab. "
                + "As host, you will now sync the full ArtMesh screen/multiply state to this user. "
                + $"Total models: {modelCount}. Total recolored ArtMeshes: {artMeshCount}.");
            // If the connection is missing, unauthenticated or not ready, the ID stays queued and
            // the next tick retries, logging again.
            if (newConnection != null && newConnection.isAuthenticated && newConnection.isReady)
            {
                //Sync everything visible in the collab *to* this brand new collaborator.
                foreach (var recolorROInfo in participantModelRecolors.Values)
                {
                    // The joiner's own entries are skipped, and each other stored model goes out
                    // as its own message.
                    if (recolorROInfo != null && recolorROInfo.PlayerID != newSteamID)
                    {
                        var recolorRWComplete = new Message_ServerToClient_ColorUpdate
                        {
                            PlayerID = recolorROInfo.PlayerID,
                            ColorStateUpdate = recolorROInfo,
                        };

                        newConnection.Send(recolorRWComplete);
                    }
                }
                // The ID leaves the queue only after the send pass, which is what ends the
                // retries.
                newlyJoined_HOST.Remove(newSteamID);
                Debug.Log("[VNet] Done sending ArtMesh screen/multiply state to new user.");
            }
        }
    }

    #region Network messages

    //These are never persisted or serialized, only sent directly to networked clients.

    public enum RecolorType : int
    {
        Live2DModel,
        Live2DItem,
    }
    /// <summary>
    /// ArtMeshIDs, ScreenColors and MultiplyColors are parallel lists, so entry i gives one
    /// drawable index and its two colors. The IDs are indices into the model's drawables rather
    /// than names, and each receiver resolves them against its own copy of the model.
    /// </summary>
    public class ModelArtMeshColorState
    {
        public ulong PlayerID;
        public float FadeTime;
        /// <summary>Whether the recolored model is the user's main Live2D model or one of their Live2D items.</summary>
        public RecolorType ModelType;
        /// <summary>Currently only supports live2d models. Can support any visuals attached to dollies, but you'd have to write the code for it.</summary>
        public string ModelID;

        public List<int> ArtMeshIDs;
        public List<Color> ScreenColors;
        public List<Color> MultiplyColors;
    }

    /// <summary>
    /// The host drops the message unless PlayerID matches both the sender's connection and
    /// ColorStateUpdate.PlayerID.
    /// </summary>
    public struct Message_ClientToServer_ColorUpdate : NetworkMessage
    {
        /// <summary>Key-only - This is here to help server code avoid O(n) lookups in the ColorStateUpdate</summary>
        public ulong PlayerID;
        public ModelArtMeshColorState ColorStateUpdate;
    }

    public struct Message_ServerToClient_ColorUpdate : NetworkMessage
    {
        /// <summary>Key-only - This is here to help client code avoid O(n) lookups in the ColorStateUpdate</summary>
        public ulong PlayerID;
        public ModelArtMeshColorState ColorStateUpdate;
    }
    #endregion

    #region Message handling

    /// <summary>
    /// Registered on YouJoinedAsClient; the server handler only fires while this instance is
    /// hosting.
    /// </summary>
    public override void RegisterHandlers()
    {
        //Let server get Message_ClientToServer_ColorUpdate messages
        NetworkServer.RegisterHandler<Message_ClientToServer_ColorUpdate>(ReceivedColorsFromClient);

        //Let clients get Message_ServerToClient_ColorUpdate messages
        NetworkClient.RegisterHandler<Message_ServerToClient_ColorUpdate>(ReceivedColorsFromServer);
    }
    public override void UnregisterHandlers()
    {
        //Let server get Message_ClientToServer_ColorUpdate messages
        NetworkServer.UnregisterHandler<Message_ClientToServer_ColorUpdate>();

        //Let clients get Message_ServerToClient_ColorUpdate messages
        NetworkClient.UnregisterHandler<Message_ServerToClient_ColorUpdate>();
    }

    /// <summary>
    /// Host-side entry point. It rejects the message unless this user is host with an active
    /// server, the sender's steam ID is nonzero and equals both player IDs, the state yields a
    /// valid key, and FadeTime lies strictly between 0 and 3 s.
    /// </summary>
    void ReceivedColorsFromClient(
        NetworkConnection client,
        Message_ClientToServer_ColorUpdate colorUpdate)
    {
        if (collabState == null || collabState.ThisUserIsHost() == false || NetworkServer.active == false)
            return;

        ulong steamID = VNetHelper.GetSteamIDForConnectionOnServer(client);
        if (steamID <= 0
            || colorUpdate.PlayerID != steamID
            || colorUpdate.ColorStateUpdate == null
            || colorUpdate.PlayerID != colorUpdate.ColorStateUpdate.PlayerID)
        {
            return;
        }

        byte[] modelKey = GetUserModelRecolorKey(colorUpdate.ColorStateUpdate);
        if (modelKey == null
            || CheckKeyValid(modelKey) == false
            || colorUpdate.ColorStateUpdate.FadeTime <= 0
            || colorUpdate.ColorStateUpdate.FadeTime >= 3.0f)
        {
            return;
        }

        Debug.Log($"[VNet] Received ArtMesh screen/multiply state as host"
                 + $" from client ({steamID}). "
                 + $"Recolored ArtMeshes: {colorUpdate.ColorStateUpdate.ArtMeshIDs.Count}. "
                 + $"Will redistribute to connected clients.");

        //We record the colors even for participants marked "not yet connected", since a participant can disconnect and reconnect mid-event,
        //in which case, "new" colors are never resent, and the participant renders the wrong colors unless host sync update receiving participant
        //is similarly persisted.
        string modelKeyString = GetKeyFromByteArray(modelKey);
        // Keyed by player, type and model, so a newer state for the same model replaces the old
        // one instead of accumulating.
        participantModelRecolors[modelKeyString] = colorUpdate.ColorStateUpdate;

        // Broadcast to every connection, the sender included; applyColorData skips this user's own
        // entries.
        NetworkServer.SendToAll(new Message_ServerToClient_ColorUpdate
        {
            PlayerID = colorUpdate.PlayerID,
            ColorStateUpdate = colorUpdate.ColorStateUpdate,
        });

        Debug.Log("[VNet] Done distributing ArtMesh screen/multiply state to connected clients.");
    }

    /// <summary>
    /// Runs on every client, the host included, and repeats the host's player-ID and fade-time
    /// checks before storing.
    /// </summary>
    void ReceivedColorsFromServer(Message_ServerToClient_ColorUpdate colorUpdate)
    {
        if (NetworkClient.active == false
            || colorUpdate.ColorStateUpdate == null
            || collabState == null
            || colorUpdate.PlayerID <= 0
            || colorUpdate.PlayerID != colorUpdate.ColorStateUpdate.PlayerID
            || colorUpdate.ColorStateUpdate.FadeTime <= 0
            || colorUpdate.ColorStateUpdate.FadeTime >= 3.0f)
        {
            return;
        }

        byte[] modelKey = GetUserModelRecolorKey(colorUpdate.ColorStateUpdate);
        string modelKeyString = GetKeyFromByteArray(modelKey);

        if (modelKey == null
            || modelKeyString == null
            || CheckKeyValid(modelKey) == false)
        {
            return;
        }

        // The host already stored this state in ReceivedColorsFromClient, so only non-hosting
        // clients store it here.
        if (NetworkServer.active == false)
        {
            participantModelRecolors[modelKeyString] = colorUpdate.ColorStateUpdate;
        }

        if (collabState.IsMe(colorUpdate.PlayerID) == false)
        {
            Debug.Log($"[VNet] Received ArtMesh screen/multiply state"
                     + $" for collab participant {colorUpdate.PlayerID}. "
                     + $"Recolored ArtMeshes: {colorUpdate.ColorStateUpdate.ArtMeshIDs.Count}. "
                     + $"Will now apply with fade time: {colorUpdate.ColorStateUpdate.FadeTime} seconds.");
        }

        // After a 0.15 s delay this reapplies every stored state, not only the one just received.
        UpdateRecolors();
    }

    
	
	#endregion
    public override void NetworkEventCallback(
        NetworkEventType networkEvent,
        NetworkEventData networkEventData)
    {
        //This just handles services that only start while in a collab
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            RegisterHandlers();
            // The first tick comes at 1.23 s, then one every 0.431 s.
            InvokeRepeating(nameof(distributeColorLoop), 1.23f, 0.431f); //Out of phase with the ping message handler.
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            // Leaving clears all static and instance color state and restores the default fade, so
            // a later session starts empty. It then stops the loop and any pending applyColorData.
            participantModelRecolors.Clear();
            modelsWeHaveSendUpdatesFor_CLIENT.Clear();
            newlyJoined_HOST.Clear();
            lastFadeTime = 0.5f;

            UnregisterHandlers();
            CancelInvoke(nameof(distributeColorLoop));
            CancelInvoke(nameof(applyColorData));
        }
        else if (networkEvent == NetworkEventType.AClientLeft)
        {
            ulong steamIDOfPersonWhoLeft = ((NetworkEventData_ParticipantJoinedLeft)networkEventData).SteamID;
            newlyJoined_HOST.Remove(steamIDOfPersonWhoLeft);

            // Matching entries are copied to a list first, because removing from a dictionary
            // while enumerating it throws.
            foreach (var recolorKVP in participantModelRecolors
                                            .Where(kvp => kvp.Value.PlayerID == steamIDOfPersonWhoLeft).ToList())
            {
                participantModelRecolors.Remove(recolorKVP.Key);
            }
        }
        else if (networkEvent == NetworkEventType.AClientJoined)
        {
            ulong steamIDOfPersonWhoJoined = ((NetworkEventData_ParticipantJoinedLeft)networkEventData).SteamID;
            // Every other participant who joins is queued, but only the host branch of
            // distributeColorLoop ever consumes the queue.
            if (collabState != null && collabState.IsMe(steamIDOfPersonWhoJoined) == false)
            {
                newlyJoined_HOST.Add(steamIDOfPersonWhoJoined);
            }
        }
    }

    /// <summary>
    /// Returns null when a required field is missing or the three lists differ in length. Otherwise
    /// it MD5-hashes the text player_type_model, with the enum contributing its name; for example,
    /// player 42 recoloring item "abc" hashes "42_Live2DItem_abc".
    /// </summary>
    private static byte[] GetUserModelRecolorKey(ModelArtMeshColorState colorStateUpdate)
    {
        if (colorStateUpdate == null
            || colorStateUpdate.ModelID == null
            || colorStateUpdate.PlayerID <= 0
            || colorStateUpdate.ArtMeshIDs == null
            || colorStateUpdate.ScreenColors == null
            || colorStateUpdate.MultiplyColors == null)
        {
            return null;
        }

        int newCount =  colorStateUpdate.ArtMeshIDs.Count;
        if (newCount != colorStateUpdate.ArtMeshIDs.Count
            || newCount != colorStateUpdate.ScreenColors.Count
            || newCount != colorStateUpdate.MultiplyColors.Count)
        {
            return null;
        }

        return ByteHelper
            .ByteArrayFromHexString(
                HashHelper.ComputeMD5Hash(colorStateUpdate.PlayerID + "_"
                                         + colorStateUpdate.ModelType + "_"
                                         + colorStateUpdate.ModelID));
    }

    /// <summary>
    /// 16 bytes is the length of an MD5 digest, so a key of any other length is rejected.
    /// </summary>
    private static bool CheckKeyValid(byte[] key)
    {
        return key != null
               && key.Length == 16;
    }

    /// <summary>
    /// Returns the key as hex text for use as the dictionary key; a null key gives null.
    /// </summary>
    private static string GetKeyFromByteArray(byte[] key)
    {
        return key == null ? null : ByteHelper.HexStringFromByteArray(key);
    }


    /// <summary>
    /// Static entry point that schedules applyColorData on the singleton 0.15 s later. Several
    /// calls within that window each schedule their own run.
    /// </summary>
    public static void UpdateRecolors()
    {
        SingletonMonoBehaviour<MessageHandler_Recolor>.Instance().Invoke(nameof(applyColorData),0.15f);
    }

    /// <summary>
    /// Reapplies every stored state to models in the scene and skips entries whose PlayerID equals
    /// this user's SteamID. A main-model state needs that participant's model loaded for more than
    /// 0.6 s with a matching ModelID. An item state goes to every Live2D item in the scene whose
    /// ModelID matches, whoever owns it.
    /// </summary>
    private void applyColorData()
    {
        if (NetworkClient.active == false)
        {
            return;
        };
        var loadedModelsPerParticipant = VNetModelLoader
                                               .GetLoadedModelsForAllParticipants(false)
                                               .Where(m => m != null && m.IsLoaded && m.SecondsLoaded > 0.6f)
                                               .ToDictionary(m => m.SteamID, m => m.VTubeStudioModel);

        var sceneLive2DItems = itemManager.GetAllVNetItemsInScene(ItemAssetType.Live2D);
        Debug.Log("[VNet] Checking for any changes in ArtMesh screen/multiply state. "
                 + "Changes will be applied now.");

        foreach (var kvpRecolor in participantModelRecolors)
        {
            var modelTypeAndID = kvpRecolor.Key; 
            var recolorState = kvpRecolor.Value;

            var modelID = recolorState.ModelID;
            var steamID = recolorState.PlayerID;
            if (steamID == SteamID)
                continue;

            VTubeStudioModel model = null;
            if (recolorState.ModelType == RecolorType.Live2DModel)
            {
                if (loadedModelsPerParticipant.TryGetValue(steamID, out model)
                    && model != null
                    && model.ModelJSON.ModelID.Equals(modelID))
                {
                    model.ColorMultiplyScreenOverrides = fromColorState(model, recolorState);

                    // FadeTime is clamped again to 0.0001..2 s before the tint fade starts.
                    float fadeTimeSeconds = recolorState.FadeTime.ClampBetween(0.0001f, 2.0f);
                    ArtMeshColorTint.SetMultiplyAndScreenColors(model, fadeTimeSeconds);
                }
            }
            else
            {
                foreach (var sceneLiveItem in sceneLive2DItems)
                {
                    var live2DModel = sceneLiveItem.GetVTubeStudioModel();
                    if (live2DModel != null && live2DModel.ModelJSON.ModelID.Equals(modelID))
                    {
                        model = live2DModel;
                        model.ColorMultiplyScreenOverrides = fromColorState(model, recolorState);

                        float fadeTimeSeconds = recolorState.FadeTime.ClampBetween(0.0001f, 2.0f);
                        ArtMeshColorTint.SetMultiplyAndScreenColors(model, fadeTimeSeconds);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the name-keyed override map from the index lists. Each ArtMeshID is looked up in
    /// this model's Drawables, and the drawable's Id becomes the key, with multiply as Item1 and
    /// screen as Item2. Out-of-range indices are skipped, such as index 12 on a model with 10
    /// drawables, and a repeated index keeps its last colors.
    /// </summary>
    private Dictionary<string, System.Tuple<Color, Color>> fromColorState(VTubeStudioModel model,ModelArtMeshColorState recolor)
    {
        var queryOverrides = new Dictionary<string, System.Tuple<Color, Color>>();
        int recolorCount = recolor.ArtMeshIDs.Count;
        CubismDrawable[] drawables = model.Live2DModel.Drawables;
        int drawablesCount = drawables.Length;

        for (int iRecolor = 0; iRecolor < recolorCount; iRecolor++)
        {
            int artMeshID = recolor.ArtMeshIDs[iRecolor];
            Color artMeshScreenColor = recolor.ScreenColors[iRecolor];
            Color artMeshMultiplyColor = recolor.MultiplyColors[iRecolor];

            if (artMeshID < 0 || artMeshID >= drawablesCount)
            {
                //Ignore recolor for an ArtMesh that doesn't exist.
                continue;
            }

            CubismDrawable recolorArtMesh = drawables[artMeshID];
            queryOverrides[recolorArtMesh.Id] = new System.Tuple<Color,Color>(artMeshMultiplyColor, artMeshScreenColor);
        }

        return queryOverrides;
    }
    /// <summary>
    /// Reverses fromColorState: the model's name-keyed overrides become drawable indices through
    /// IndexedArtMeshes. Results are appended in one order to three fresh lists so that they stay
    /// parallel. A null model or a null override map yields empty lists.
    /// </summary>
    private void fillColorListFromModel(VTubeStudioModel model,ModelArtMeshColorState colorStateUpdate)
    {
        Dictionary<string, System.Tuple<Color, Color>> overrides = model == null || model.ColorMultiplyScreenOverrides == null ? new Dictionary<string, System.Tuple<Color, Color>>() : model.ColorMultiplyScreenOverrides;

        colorStateUpdate.ArtMeshIDs = new List<int>();
        colorStateUpdate.MultiplyColors = new List<Color>();
        colorStateUpdate.ScreenColors = new List<Color>();

        foreach (var kvpArtMesh in overrides)
        {
            int artMeshIndex = model.IndexedArtMeshes[kvpArtMesh.Key];
            Color multiply = kvpArtMesh.Value.Item1;
            Color screen = kvpArtMesh.Value.Item2;

            colorStateUpdate.ArtMeshIDs.Add(artMeshIndex);
            colorStateUpdate.MultiplyColors.Add(multiply);
            colorStateUpdate.ScreenColors.Add(screen);
        }
    }

    /// <summary>
    /// A newly loaded model is marked for resend with the default 0.5 s fade.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        if (PlatformHelper.SupportsSteam)
            LocalModelColorChanged(loadedModel, 0.5f);
    }

    public void Live2DItemLoaded(VTubeStudioModel loadedModel)
    {
        if (PlatformHelper.SupportsSteam)
            LocalModelColorChanged(loadedModel, 0.5f);
    }

    /// <summary>
    /// Records the fade for the next send and unmarks the model so that distributeColorLoop resends
    /// it. The call is ignored off desktop, without Steam, outside an active collab, or for a null
    /// model. The fade value is shared, so the last call before a send sets it.
    /// </summary>
    public static void LocalModelColorChanged(VTubeStudioModel vtsModel, float fadeTime)
    {
        if (PlatformHelper.SupportsSteam == false
            || PlatformHelper.IsDesktop == false
            || collabState == null
            || collabState.IsActive() == false
            || vtsModel == null)
        {
            return;
        }

        lastFadeTime = fadeTime;
        modelsWeHaveSendUpdatesFor_CLIENT.RemoveAll(model => model == vtsModel);
    }
}
