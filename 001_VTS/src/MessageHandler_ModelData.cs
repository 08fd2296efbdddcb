/*
 * Synchronizes the animation state of this user's main model and Live2D item models across a VNet
 * session using Mirror messages. When this user joins as a client, a coroutine starts and makes
 * one pass at a time. Each pass sends the local model's compressed parameter and opacity bytes,
 * its position and per-item data to the server. On the server, the same loop forwards the newest
 * stored state of every sender to the connected clients. The server keeps only the latest state
 * per Steam ID. Clients decompress each received state and feed it into one
 * ModelDataTimeInterpolate per participant, which LateUpdate steps every frame. Item expression
 * and drag-physics state travels sparsely in OtherState and is stored under a "steamID_itemID" key
 * that GetOtherStateFor reads.
 */
using InfoWindowNamespace;
using Mirror;
using Mirror.FizzySteam;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MessageHandler_ModelData : VNetSingletonMonoBehaviour<MessageHandler_ModelData>
{
    /// <summary>
    /// One participant's snapshot. The compressed byte arrays travel over the network, and the
    /// float arrays are filled only after arrival by decompression. The server replaces SteamID
    /// with the ID bound to the sender's connection.
    /// </summary>
    [System.Serializable]
    public class VNetModelStateData : BufferableTimestampedData
    {
        /// <summary>
        /// Null when the sender has no main model.
        /// </summary>
        public string ModelID;
        /// <summary>
        /// Compressed parameter values; empty, not null, when the sender has no model or the
        /// compressor returns no data.
        /// </summary>
        public byte[] ParamData;
        public byte[] OpacityData;
        public float[] Parameters;
        public float[] Opacities;
        /// <summary>
        /// The sender's own Live2D items, admitted only while their combined parameter count stays
        /// within 120.
        /// </summary>
        public List<VNetModelStateData_Live2DItem> Live2DItems;
        /// <summary>
        /// Global model position; Rotation holds the w component of the same Vector4.
        /// </summary>
        public Vector3 Position;
        public float Rotation;
        [System.NonSerialized]
        public ModelDataTimeInterpolate DataInterpolator;
    }

    /// <summary>
    /// Per-item state, matched on the receiving side by the item's VNet ID.
    /// </summary>
    [System.Serializable]
    public class VNetModelStateData_Live2DItem
    {
        public int ItemID;
        public byte[] ParamData;
        public byte[] OpacityData;
        public float[] Parameters;
        public float[] Opacities;
        /// <summary>
        /// Null on most sends. It is filled at most once per 50 passes, and only when the drag
        /// strength changed or a sync was requested.
        /// </summary>
        public VNetModelStateData_Live2DOtherModelState OtherState;
    }

    [System.Serializable]
    public class VNetModelStateData_Live2DOtherModelState
    {
        /// <summary>
        /// Names of every expression active on the item at the time it was sent.
        /// </summary>
        public string[] ActiveExpressions;
        public int DraggingPhysics;
    }

    public struct Message_ClientToServer_ModelStateData : NetworkMessage
    {
        public VNetModelStateData ModelData;
    }
    /// <summary>
    /// Stored states of participants; with SplitData on, the list excludes the receiver's own
    /// state.
    /// </summary>
    public struct Message_ServerToClient_ModelStateData : NetworkMessage
    {
        public List<VNetModelStateData> ModelData;
    }

    /// <summary>
    /// Number of send-loop passes between checks for item expression or drag-physics changes.
    /// </summary>
    private const int SEND_OTHER_DATA_EVERY_X_DATA_FRAMES = 50;

    /// <summary>
    /// Server side: the latest state received from each sender, keyed by Steam ID and forwarded by
    /// sendDataLoop.
    /// </summary>
    private Dictionary<ulong, MessageHandler_ModelData.VNetModelStateData> participantModelDataToSendToClients = new Dictionary<ulong, MessageHandler_ModelData.VNetModelStateData>();
    /// <summary>
    /// Client side: one interpolator per remote participant, created when their first data arrives
    /// and stepped in LateUpdate.
    /// </summary>
    private Dictionary<ulong, ModelDataTimeInterpolate> participantModelDataFromClients = new Dictionary<ulong, ModelDataTimeInterpolate>();
    /// <summary>
    /// Client side: the last other-state received for each remote item, keyed "steamID_itemID";
    /// cleared when this user leaves.
    /// </summary>
    private Dictionary<string, VNetModelStateData_Live2DOtherModelState> participantModelStates = new Dictionary<string, VNetModelStateData_Live2DOtherModelState>();

    /// <summary>
    /// Set on joining as a client and cleared on leaving or destroy; it gates both the send loop
    /// and LateUpdate.
    /// </summary>
    private bool running = false;

    private CollabState collabState;
    private MessageHandler_ItemPosition itemPositionHandler;
    /// <summary>
    /// Initialised true and never changed in this class, so the on-screen window is shown whenever
    /// a limit warning fires.
    /// </summary>
    private bool showErrorMessageWhenLive2DItemParamLimitExceeded = true;

    /// <summary>
    /// Editor-only count of extra duplicate sends per client; Awake resets it to 0.
    /// </summary>
    [Range(0, 50)]
    public int ExtraSendTest;
    /// <summary>
    /// True sends each client its own message without its own state; false sends one shared
    /// broadcast. Awake sets it true.
    /// </summary>
    public bool SplitData;
    public TransformController ModelTransformController;
    public ItemController ItemManager;

    /// <summary>
    /// The true argument makes Mirror require an authenticated connection before either handler
    /// runs.
    /// </summary>
    public override void RegisterHandlers()
    {
        NetworkServer.RegisterHandler<Message_ClientToServer_ModelStateData>(ReceivedModelStateDataFromClient, true);
        NetworkClient.RegisterHandler<Message_ServerToClient_ModelStateData>(ReceivedModelStateDataFromServer, true);
    }
    public override void UnregisterHandlers()
    {
        NetworkServer.UnregisterHandler<Message_ClientToServer_ModelStateData>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_ModelStateData>();
    }

    /// <summary>
    /// Overrides whatever the inspector holds, so at start the editor duplicate sending is off and
    /// split sending is on.
    /// </summary>
    private void Awake()
    {
        this.ExtraSendTest = 0;
        this.SplitData = true;
        this.InitVNetSingleton(this);
    }

    private void Start()
    {
        this.collabState = CollabState.Instance();
        this.itemPositionHandler = MessageHandler_ItemPosition.Instance();
    }

    private void OnDestroy()
    {
        running = false;
    }

    /// <summary>
    /// One pass per wait interval while running. The client half runs when this instance is a
    /// connected, authenticated client. The server half runs when the server is active, so a host
    /// does both in the same pass.
    /// </summary>
    private IEnumerator sendDataLoop()
    {
        while (this.running)
        {
            sendCount++;
            // Wraps before the int can overflow. The wrapped value 0 also counts as a multiple of
            // 50 for the other-state check.
            if (sendCount > 214748364) sendCount = 0;//which is 214,748,364

            float secondsToWaitForNextSend;
            float sendsPerSec;

            //Send data FROM here:
            if (VNetHelper.IsThisClientConnectedAndAuthenticated())
            {
                // Client half: builds one snapshot of the main model and this user's own Live2D
                // items and sends it to the server.
                VTubeStudioModel thisClientsModel = VTubeStudioModelLoader.GetMainModel();

                bool hasModel = thisClientsModel != null;
                // Nullable: null when there is no main model or the compressor returns no data;
                // both cases send empty byte arrays.
                ModelParameterDataCompressor.CompressedModelAnimationData? thisClientsModelAnimationData = hasModel ? thisClientsModel.ParameterDataCompressor.GetCurrentData() : null;
                byte[] modelParamBytes = thisClientsModelAnimationData == null ? new byte[0] : thisClientsModelAnimationData.Value.paramBytes;
                byte[] modelOpacityBytes = thisClientsModelAnimationData == null ? new byte[0] : thisClientsModelAnimationData.Value.opacityBytes;

                MessageHandler_ModelData.VNetModelStateData dataToSend = new MessageHandler_ModelData.VNetModelStateData();
                dataToSend.Timestamp = Time.time;
                dataToSend.SteamID = SteamID;

                dataToSend.ModelID = hasModel ? thisClientsModel.ModelJSON.ModelID : null;
                dataToSend.ParamData = modelParamBytes;
                dataToSend.OpacityData = modelOpacityBytes;
                dataToSend.Live2DItems = new List<VNetModelStateData_Live2DItem>();

                // Walks every scene item on each pass; the 120-parameter limit counts only the
                // items this user contributes.
                List<SceneItem> allItems = this.ItemManager.GetAllItemsInScene();
                int totalParamCountForAllThisClientsItems = 0;
                int modelParamLimit = 120;
                bool exceededModelParamLimit = false;

                foreach (SceneItem itemInfo in allItems)
                {
                    // Only model items that are not VNet items are considered. Once the limit is
                    // exceeded, every later item this pass is skipped without a warning of its
                    // own.
                    if (exceededModelParamLimit == false && itemInfo.ItemInfo != null && itemInfo.ItemInfo.IsModel == true && itemInfo.IsAnyVNet() == false)
                    {
                        VTubeStudioModel itemModel = itemInfo.GetVTubeStudioModel();
                        if (itemModel != null && itemModel.Live2DModel != null && itemModel.ParameterDataCompressor != null)
                        {
                            int itemNetID = itemInfo.ItemInfo.VNetItemID;
                            int paramCountForItem = itemModel.ParameterDataCompressor.GetNumParams();

                            // A negative count leaves the item out without adding to the total.
                            if (paramCountForItem >= 0)
                            {
                                totalParamCountForAllThisClientsItems += paramCountForItem;
                                // Example: items of 50, 40 and 40 parameters give running totals
                                // of 50, 90 and 130. The third item crosses 120, is warned about
                                // and left out, and nothing after it is added this pass.
                                exceededModelParamLimit = totalParamCountForAllThisClientsItems > modelParamLimit;

                                if (exceededModelParamLimit == true)
                                {
                                    string itemName = itemInfo.ItemInfo.ItemName;
                                    // The name plus VNet ID key goes into a static list that this
                                    // class never clears. Each item is therefore reported once for
                                    // the life of the process, not once per pass.
                                    if (warnedItems.Contains(itemName + itemNetID.ToString()) == false)
                                    {
                                        warnedItems.Add(itemName + itemNetID.ToString());
                                        Debug.LogError($"Parameters for Live2D item \"{itemName}\" will not be synced via VNet because that would bring your total parameter count " +
                                            $"for VNet items to {totalParamCountForAllThisClientsItems}. The limit is {modelParamLimit} parameters. You could unload some other Live2D items.");

                                        string errorMessage = string.Format(L.GetString("coll_live2d_item_param_ex"), itemName, totalParamCountForAllThisClientsItems, modelParamLimit);
                                        // The log error is written regardless; only the on-screen
                                        // window depends on this flag.
                                        if (this.showErrorMessageWhenLive2DItemParamLimitExceeded)
                                        {
                                            InfoWindow.Instance().ShowInfo(errorMessage, null, false, true);
                                        }
                                    }
                                }
                                else
                                {
                                    ModelParameterDataCompressor.CompressedModelAnimationData? itemModelAnimationData = itemModel.ParameterDataCompressor.GetCurrentData();
                                    byte[] itemModelParamBytes = itemModelAnimationData == null ? new byte[0] : itemModelAnimationData.Value.paramBytes;
                                    byte[] itemModelOpacityBytes = itemModelAnimationData == null ? new byte[0] : itemModelAnimationData.Value.opacityBytes;

                                    MessageHandler_ModelData.VNetModelStateData_Live2DItem live2DItemData = new VNetModelStateData_Live2DItem()
                                    {
                                        ItemID = itemNetID,
                                        ParamData = itemModelParamBytes,
                                        OpacityData = itemModelOpacityBytes,
                                        OtherState = null
                                    };

                                    // sendCount rises once per pass, so this check runs on every
                                    // 50th pass. After a join resets sendCount to 0, the first
                                    // check falls on pass 50.
                                    if (sendCount % SEND_OTHER_DATA_EVERY_X_DATA_FRAMES == 0)
                                    {
                                        // A drag change is found by comparing the current strength
                                        // with the value last sent. Expression and new-join syncs
                                        // are requested through flags, the new-join one by
                                        // setModelAllDataSyncFlags.
                                        bool draggingPhysicsSync = (itemModel.DraggingPhysicsStrength != itemModel.VNetSyncFlags.Last_DraggingPhysics);
                                        bool expressionSync = itemModel.VNetSyncFlags.Required_ExpressionSync == true;
                                        bool newJoinSync = itemModel.VNetSyncFlags.Required_NewJoinSync == true;

                                        if (draggingPhysicsSync || expressionSync || newJoinSync)
                                        {
                                            MessageHandler_ModelData.VNetModelStateData_Live2DOtherModelState otherModelState = new VNetModelStateData_Live2DOtherModelState()
                                            {
                                                ActiveExpressions = itemModel.ExpressionMixer.GetActiveExpressionNames().ToArray(),
                                                DraggingPhysics = itemModel.DraggingPhysicsStrength
                                            };

                                            // When any trigger holds, the full set of active
                                            // expressions and the drag strength go out. The flags
                                            // below are then cleared and the drag baseline
                                            // updated, so the same state is not resent on the next
                                            // check.
                                            live2DItemData.OtherState = otherModelState;

                                            //Fire back for flag reset:
                                            itemModel.VNetSyncFlags.Last_DraggingPhysics = itemModel.DraggingPhysicsStrength;
                                            itemModel.VNetSyncFlags.Required_DraggingPhysicsSync = false;
                                            itemModel.VNetSyncFlags.Required_ExpressionSync = false;
                                            itemModel.VNetSyncFlags.Required_NewJoinSync = false;
                                        }
                                    }

                                    dataToSend.Live2DItems.Add(live2DItemData);
                                }
                            }
                        }
                    }
                }

                // Without a main model, Position and Rotation keep their defaults of a zero vector
                // and 0.
                if (hasModel == true)
                {
                    Vector4 globalModelPosition = ModelTransformController.GetGlobalModelPositionForVNet();
                    // Assigning the Vector4 to the Vector3 field keeps x, y and z; w carries the
                    // rotation and is copied separately.
                    dataToSend.Position = globalModelPosition;
                    dataToSend.Rotation = globalModelPosition.w;
                }

                Message_ClientToServer_ModelStateData messageToSend = new Message_ClientToServer_ModelStateData()
                {
                    ModelData = dataToSend,
                };

                NetworkClient.Send(messageToSend, channelId: 0);

                // Item positions go to the server only after the end of the frame, following the
                // model state message.
                yield return new WaitForEndOfFrame();
                this.itemPositionHandler.SendItemUpdateToServer();
            }

            //Send data TO here:
            if (NetworkServer.active)
            {
                // Server half: with SplitData off, one message carrying every stored state,
                // including each receiver's own, goes to all clients. Receivers drop their own
                // entry by Steam ID.
                if (this.SplitData == false)
                {
                    Message_ServerToClient_ModelStateData messageToSend = new Message_ServerToClient_ModelStateData()
                    {
                        ModelData = new List<VNetModelStateData>()
                    };

                    foreach (var data in this.participantModelDataToSendToClients)
                    {
                        messageToSend.ModelData.Add(data.Value);
                    }
                    
                    NetworkServer.SendToAll(messageToSend, 0, true);
                }
                else foreach (var keyValuePair in VTSNetworkManager.Instance().GetConnectedUsers())
                {
                        ulong steamID = keyValuePair.Key;
                        NetworkConnection client = keyValuePair.Value;
                        // A client is served only when it has a non-zero Steam ID and a connection
                        // that is both ready and authenticated. Each gets a fresh list without its
                        // own entry: with senders A, B and C, B receives only A's and C's states.
                        if (steamID > 0 && client != null ? client.isReady && client.isAuthenticated : false)
                        {
                            Message_ServerToClient_ModelStateData messageToSend = new Message_ServerToClient_ModelStateData()
                            {
                                ModelData = new List<VNetModelStateData>()
                            };

                            foreach (var data in this.participantModelDataToSendToClients)
                            {
                                if (data.Key != steamID)
                                {
                                    messageToSend.ModelData.Add(data.Value);
                                }
                            }

                            client.Send(messageToSend, channelId: 0);

                            // ExtraSendTest repeats the identical message that many more times,
                            // and only inside the Unity editor.
                            if (Application.isEditor)
                            {
                                for (int i = 0; i < this.ExtraSendTest; ++i)
                                {
                                    client.Send(messageToSend, channelId: 0);
                                }
                            }
                        }
                    }
                this.itemPositionHandler.SendItemUpdatesToClients();
            }

            // The wait comes from MessageHandler_FPS's send sleep time: it is turned into a rate,
            // remapped, and turned back into seconds. For example, a remapped rate of 25 gives a
            // wait of 0.04 s.
            secondsToWaitForNextSend = MessageHandler_FPS.GetSendSleepTimeSeconds();
            sendsPerSec = 1f / secondsToWaitForNextSend;
            sendsPerSec = MathExtensions.MapAndClamp(sendsPerSec, 10f, 60f, 15f, 42f); //map the send rate also to be based on the frame rate, as we don't really need to send it more than about 25 times a second
            secondsToWaitForNextSend = (1f / sendsPerSec);
            yield return new WaitForSeconds(secondsToWaitForNextSend);
        }
    }

    /// <summary>
    /// Item keys already warned about for exceeding the parameter limit; static, so shared by all
    /// instances and kept across sessions.
    /// </summary>
    private static List<string> warnedItems = new List<string>();
    /// <summary>
    /// Counts loop passes; static, reset to 0 on each join, and drives the every-50th-pass
    /// other-state check.
    /// </summary>
    private static int sendCount = 0;
    /// <summary>
    /// Server side: the Steam ID comes from the connection and overwrites the one in the message,
    /// so each stored state is attributed to its real sender. A lookup result of 0 discards the
    /// message, and each new state replaces the sender's previous one.
    /// </summary>
    private void ReceivedModelStateDataFromClient(NetworkConnection client, Message_ClientToServer_ModelStateData modelStateData)
    {
        ulong steamID = VNetHelper.GetSteamIDForConnectionOnServer(client);

        if (steamID > 0)
        {
            if (modelStateData.ModelData != null) modelStateData.ModelData.SteamID = steamID;
            this.participantModelDataToSendToClients[steamID] = modelStateData.ModelData;
        }
    }
    /// <summary>
    /// Client side: decompresses the bytes into float arrays for the main model and every item.
    /// Each state then goes to its participant's interpolator, unless it is this user's own or
    /// CollabState reports the sender as not joined.
    /// </summary>
    private void ReceivedModelStateDataFromServer(Message_ServerToClient_ModelStateData allModelStateData)
    {
        if (allModelStateData.ModelData != null)
        {
            for (int i = 0; i < allModelStateData.ModelData.Count; ++i)
            {
                VNetModelStateData modelData = allModelStateData.ModelData[i];

                modelData.Parameters = ModelParameterDataCompressor.DecompressToFloats(modelData.ParamData);
                modelData.Opacities = ModelParameterDataCompressor.DecompressToFloats(modelData.OpacityData);

                if (modelData.Live2DItems != null)
                for(int j = 0; j < modelData.Live2DItems.Count; ++j)
                {
                    VNetModelStateData_Live2DItem live2DItemData = modelData.Live2DItems[j];
                    live2DItemData.Parameters = ModelParameterDataCompressor.DecompressToFloats(live2DItemData.ParamData);
                    live2DItemData.Opacities = ModelParameterDataCompressor.DecompressToFloats(live2DItemData.OpacityData);
                }

                ulong steamIDForModel = modelData.SteamID;

                if (steamIDForModel.Equals(VNetSingletonMonoBehaviour<MessageHandler_ModelData>.SteamID) == false)
                {//if is not our SteamID
                    if (this.collabState.UserJoined(steamIDForModel))
                    {
                        gotDataForParticipant(modelData, steamIDForModel);
                    }
                }
            }
        }
    }
    /// <summary>
    /// An interpolator is created when a participant's first data arrives, so GetDataForSteamID
    /// returns null until then. Other-state is stored only when ActiveExpressions is non-null, so
    /// the last received value persists between the sparse sends.
    /// </summary>
    private void gotDataForParticipant(VNetModelStateData thisModelData, ulong modelDataSteamID)
    {
        ModelDataTimeInterpolate interpolatorForModel;
        if(participantModelDataFromClients.TryGetValue(modelDataSteamID, out interpolatorForModel) == false)
        {
            interpolatorForModel = new ModelDataTimeInterpolate();
            participantModelDataFromClients[modelDataSteamID] = interpolatorForModel;
        }

        if (thisModelData != null && thisModelData.Live2DItems != null && thisModelData.Live2DItems.Count > 0)
        {
            foreach (VNetModelStateData_Live2DItem live2DItemData in thisModelData.Live2DItems)
            {
                if (live2DItemData != null && live2DItemData.OtherState != null && live2DItemData.OtherState.ActiveExpressions != null)
                {
                    // Example: owner 5 and item 12 are stored under "5_12", the same format
                    // GetOtherStateFor builds.
                    string compositeKey = $"{modelDataSteamID}_{live2DItemData.ItemID}";
                    if(VNet.DETAILED_LOG) Debug.Log($"Received other model state update for Live2D item with key \"{compositeKey}\".");
                    this.participantModelStates[compositeKey] = live2DItemData.OtherState;
                }
            }
        }

        // Every state is handed to the interpolator, with or without other-state data.
        interpolatorForModel.ReceivedData(thisModelData);
    }
    /// <summary>
    /// Returns null for a participant from whom no state has arrived, or whose entry AClientLeft
    /// removed.
    /// </summary>
    public ModelDataTimeInterpolate GetDataForSteamID(ulong steamIDForModel)
    {
        ModelDataTimeInterpolate interpolator;
        if (participantModelDataFromClients.TryGetValue(steamIDForModel, out interpolator))
        {
            return interpolator;
        }
        return null;
    }

    /// <summary>
    /// Runs only while connected and steps every participant's interpolator each frame. The latest
    /// stored state is read before stepping. When its timestamp is newer than the last one handled,
    /// the timestamp is recorded and that state goes to UpdateTime, so each state reaches
    /// UpdateTime once.
    /// </summary>
    private void LateUpdate()
    {
        if (running == true)
        {
            foreach (var interpolator in participantModelDataFromClients.Values)
            {
                VNetModelStateData modelData = interpolator.GetLastData();

                interpolator.Interpolate();

                if (modelData != null && modelData.Timestamp > interpolator.LastReceivedTimestamp)
                {
                    interpolator.LastReceivedTimestamp = modelData.Timestamp;
                    interpolator.UpdateTime(modelData);
                }
            }
        }
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        switch (networkEvent)
        {
            case NetworkEventType.YouJoinedAsClient:
                this.RegisterHandlers();
                // running must be set before the coroutine starts, because the loop exits as soon
                // as its while check finds it false.
                this.running = true;
                this.StartCoroutine(this.sendDataLoop());
                // Runs the send-buffer check once a second, starting after one second.
                this.InvokeRepeating("limitExceededCheck", 1f, 1f);

                // Flags every local Live2D item, so its expressions and drag strength go out at
                // the first other-state check of this session.
                this.setModelAllDataSyncFlags();

                sendCount = 0;
                break;
            
            case NetworkEventType.YouLeftAsClient:
                this.UnregisterHandlers();
                // Clearing running ends sendDataLoop at its next while check and stops LateUpdate
                // from stepping interpolators.
                this.running = false;
                this.StopCoroutine(this.sendDataLoop());
                this.CancelInvoke("limitExceededCheck");
                // One last check reports a full send buffer detected since the previous scheduled
                // check.
                this.limitExceededCheck();

                this.participantModelStates.Clear();
                break;

            case NetworkEventType.AClientLeft:
                // Drops the departed participant's stored state and interpolator, so it is neither
                // forwarded nor interpolated any further.
                ulong steamID = ((NetworkEventData_ParticipantJoinedLeft)networkEventData).SteamID;
                if (this.participantModelDataToSendToClients.ContainsKey(steamID))
                {
                    this.participantModelDataToSendToClients.Remove(steamID);
                }
                if (this.participantModelDataFromClients.ContainsKey(steamID))
                {
                    this.participantModelDataFromClients.Remove(steamID);
                }
                break;

            // A newcomer has none of the item other-state yet, so every local item is flagged to
            // resend it at the next check.
            case NetworkEventType.AClientJoined:
                setModelAllDataSyncFlags();
                break;
        }
    }

    /// <summary>
    /// Only sets flags; sendDataLoop gathers and sends the data. Items without a model or sync
    /// flags are skipped.
    /// </summary>
    private void setModelAllDataSyncFlags()
    {
        List<SceneItem> live2Ditems = ItemController.Instance().GetAllLive2DItemsInScene();

        foreach (SceneItem info in live2Ditems)
        {
            VTubeStudioModel model = info.GetVTubeStudioModel();
            if (model != null && model.VNetSyncFlags != null)
            {
                model.VNetSyncFlags.Required_NewJoinSync = true;
            }
        }
    }


    /// <summary>
    /// When NextCommon.ResetLimitExceeded returns true, an error is logged with the Steam
    /// networking send-buffer size.
    /// </summary>
    private void limitExceededCheck()
    {
        if (NextCommon.ResetLimitExceeded() == true)
        {
            Debug.LogError($"{VNetSingletonMonoBehaviour<MessageHandler_ModelData>.VNET_LOG_HEADER} Detected full send-buffer. Buffer size is {SteamNetworkingUtils.SendBufferSize} bytes.");
        }
    }

    /// <summary>
    /// Returns the last expression and drag state received for one participant's item, or null when
    /// none has arrived.
    /// </summary>
    public VNetModelStateData_Live2DOtherModelState GetOtherStateFor(ulong owner, int vNetItemID)
    {
        string compositeKey = $"{owner}_{vNetItemID}";
        VNetModelStateData_Live2DOtherModelState otherModelState;
        if (participantModelStates.TryGetValue(compositeKey, out otherModelState))
        {
            return otherModelState;
        }
        return null;
    }
}
