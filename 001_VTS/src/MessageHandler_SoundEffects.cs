using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends VNET sound commands, receives them on the server, and sends it to the clients.
/// </summary>
public class MessageHandler_SoundEffects : VNetSingletonMonoBehaviour<MessageHandler_SoundEffects>
{
    private CollabState collabState;
    private SoundPlaybackManager soundPlaybackManager;
    private VNetItemLoader vNetItemLoader;
    private bool logSoundMessagesInEditor = false;

    public enum SoundMessageType : byte
    {
        Started,
        Stopped
    }

    /// <summary>
    /// Carries no sender identity; the server stamps the sender's SteamID when relaying, so clients
    /// never choose whose playback they refer to.
    /// </summary>
    public struct Message_ClientToServer_Sound : NetworkMessage
    {
        public SoundMessageType MessageType;
        public int PlaybackID;
        public byte[] SoundID;
        public SoundPlaybackStarter StartedBy;
        public int VNetItemID;
        public float Volume;
        public float Pitch;
        public float Pan;
        public float FadeOutSeconds;
    }

    /// <summary>
    /// SteamID is always set by the server from the sending connection. Clients use it together
    /// with PlaybackID to key their tracked playbacks.
    /// </summary>
    public struct Message_ServerToClient_Sound : NetworkMessage
    {
        public SoundMessageType MessageType;

        public int PlaybackID;

        public byte[] SoundID;

        public SoundPlaybackStarter StartedBy;

        public int VNetItemID;

        public float Volume;

        public float Pitch;

        public float Pan;

        public float FadeOutSeconds;

        public ulong SteamID;
    }

    #region Sound Burst Detection

    /// <summary>
    /// Time window in seconds for burst detection.
    /// </summary>
    private const float BURST_WINDOW_SECONDS = 0.1f;

    /// <summary>
    /// Maximum number of sounds allowed within the burst window.
    /// If more than this number of sounds are received within BURST_WINDOW_SECONDS,
    /// the incoming sound is ignored.
    /// </summary>
    private const int BURST_MAX_SOUNDS = 9;

    /// <summary>
    /// Timestamps (Unity time) of recently received sounds, used for burst detection.
    /// </summary>
    private readonly Queue<float> recentSoundTimestamps = new Queue<float>();

    #endregion


    #region Sound Playback Tracking

    /// <summary>
    /// Maps (Steam ID, VNet playback ID) to the local SoundPlaybackManager source GUID,
    /// for sounds triggered remotely .
    /// </summary>
    private readonly Dictionary<(ulong, int), Guid> vNetPlaybackToLocalSource
        = new Dictionary<(ulong, int), Guid>();

    #endregion


    #region General

    public override void RegisterHandlers()
    {
        // The second argument is Mirror's requireAuthentication flag, so messages from
        // unauthenticated connections are not handled.
        NetworkServer.RegisterHandler<Message_ClientToServer_Sound>(ReceivedSoundFromClient, true);
        NetworkClient.RegisterHandler<Message_ServerToClient_Sound>(ReceivedSoundFromServer, true);
    }

    public override void UnregisterHandlers()
    {
        NetworkServer.UnregisterHandler<Message_ClientToServer_Sound>();
        NetworkClient.UnregisterHandler<Message_ServerToClient_Sound>();
    }
    
    private void Awake()
    {
        InitVNetSingleton(this);
    }

    private void Start()
    {
        // On other platforms these references stay null. SoundPlaybackStarted then returns at the
        // collabState null check.
        if (PlatformHelper.IsDesktop)
        {
            collabState = SingletonMonoBehaviour<CollabState>.Instance();
            vNetItemLoader = SingletonMonoBehaviour<VNetItemLoader>.Instance();
            soundPlaybackManager = SingletonMonoBehaviour<SoundPlaybackManager>.Instance();
        }
    }

    #endregion


    #region Sending

    /// <summary>
    /// Sends a vNet message informing the collab server (if active) that a sound has started playing now.
    /// 
    /// This method is only supposed to be called when a brand new sound starts playing, and not when a sound is restarted on the same source.
    /// 
    /// This method may return without any action if:
    /// - VNet sounds are off (locally or globally)
    /// - Collab isn't active
    /// - This client is disconnected from the collab server
    /// - This client isn't authenticated with the collab server
    /// </summary>
    /// <param name="playbackID">The ID of the sound playback. Must be an ID that's unique for a shorter period of time than Int32's size.</param>
    /// <param name="soundID">The sound ID in bytes</param>
    /// <param name="starter">The entity that started this sound</param>
    /// <param name="vNetItemID">The vNet item ID of the item that started the sound (-1 if not applicable)</param>
    /// <param name="volume">Sound volume</param>
    /// <param name="pitch">Sound pitch value</param>
    /// <param name="pan">Sound pan</param>
    public void SoundPlaybackStarted(int playbackID, byte[] soundID, SoundPlaybackStarter starter, int vNetItemID, float volume, float pitch, float pan)
    {
        if (collabState == null || !collabState.IsActive()) { return; }

        if (!VNetHelper.IsThisClientConnectedAndAuthenticated()) { return; }

        if (!SoundGeneralSettings.GetVNetSoundOn_Send()) { return; }

        if (!CollabControlClient.SendAudio()) { return; }

        // A negative playbackID is reserved as "no playback", and receivers reject it too. An
        // empty sound ID cannot be relayed.
        if (soundID == null || soundID.Length == 0 || playbackID < 0) { return; }

        // The send volume setting is a percentage. For example, volume 0.8 with the setting at 50
        // goes out as 0.4.
        volume *= SoundGeneralSettings.GetVNetSoundVolume_Send() / 100.0f;
        
        NetworkClient.Send(new Message_ClientToServer_Sound()
        {
            MessageType = SoundMessageType.Started,
            VNetItemID = vNetItemID,
            PlaybackID = playbackID,
            SoundID = soundID,
            StartedBy = starter,
            Volume = volume,
            Pitch = pitch,
            Pan = pan,
        });

        if (Application.isEditor && logSoundMessagesInEditor) { Debug.Log($"{LOG_TAG} [EditorOnly] Sending VNet sound start command: " +
            $"PlaybackID={playbackID} " +
            $"SoundID={ByteHelper.HexStringFromByteArray(soundID)} " +
            $"Volume={volume} " +
            $"Pitch={pitch} " +
            $"Pan={pan} " +
            $"Starter={starter} " +
            $"VNetItemID={vNetItemID} "
           ); }
    }


    /// <summary>
    /// Sends a vNet message informing the collab server that a sound has stopped playing.
    /// 
    /// This method returns without any action if the playback ID is negative.
    /// </summary>
    /// <param name="playbackID">ID of the playback. Must be an ID that's unique for a shorter period of time than Int32's size.</param>
    /// <param name="fadeOutSeconds">Fade-out duration in seconds (-1 for none).</param>
    public void SoundPlaybackCanceled(int playbackID, float fadeOutSeconds = -1.0f)
    {
        // Stops skip the collab and settings gates. Receivers ignore a stop for a playback they
        // are not tracking, so an extra stop does nothing.
        if (playbackID < 0) { return; }

        // Send stop command
        NetworkClient.Send(new Message_ClientToServer_Sound()
        {
            MessageType = SoundMessageType.Stopped,
            PlaybackID = playbackID,
            SoundID = SoundConstants.NO_VNET_SOUND_ID,
            FadeOutSeconds = fadeOutSeconds,
        });

        if (Application.isEditor && logSoundMessagesInEditor)
        {
            Debug.Log($"{LOG_TAG} [EditorOnly] Sending VNet sound stop command: " +
            $"PlaybackID={playbackID} " +
            $"FadeOut={fadeOutSeconds}s");
        }
    }

    #endregion


    #region Receiving

    /// <summary>
    /// Server Side.
    /// 
    /// Receives VNet sound messages from clients if this is the server.
    /// 
    /// Only the sound ID's length is checked; the other contents of the message are not validated.
    /// </summary>
    private void ReceivedSoundFromClient(NetworkConnection client, Message_ClientToServer_Sound soundPlaybackMessage)
    {
        //Server side
        if (NetworkServer.active)
        {
            // The same 8-byte length rule is applied on clients. Apart from this check, fields are
            // relayed unchanged.
            if (soundPlaybackMessage.SoundID == null || soundPlaybackMessage.SoundID.Length != 8)
            {
                //Prevent sending malformed messages to clients
                return;
            }

            // The identity comes from the connection, not the message, so a client cannot stop or
            // overwrite another participant's playbacks.
            ulong sendingSteamID = VNetHelper.GetSteamIDForConnectionOnServer(client);

            // SendToAll includes the sender as well. Clients drop their own sounds through the
            // IsMe check.
            NetworkServer.SendToAll(new Message_ServerToClient_Sound()
            {
                MessageType = soundPlaybackMessage.MessageType,
                PlaybackID = soundPlaybackMessage.PlaybackID,
                SoundID = soundPlaybackMessage.SoundID,
                StartedBy = soundPlaybackMessage.StartedBy,
                VNetItemID = soundPlaybackMessage.VNetItemID,
                Volume = soundPlaybackMessage.Volume,
                Pitch = soundPlaybackMessage.Pitch,
                Pan = soundPlaybackMessage.Pan,
                FadeOutSeconds = soundPlaybackMessage.FadeOutSeconds,
                SteamID = sendingSteamID,
            });
        }
    }

    /// <summary>
    /// Client Side.
    /// 
    /// Receives VNet sound messages from the server if this is a client.
    /// 
    /// The sound is validated before playing it.
    /// </summary>
    private void ReceivedSoundFromServer(Message_ServerToClient_Sound soundPlaybackMessage)
    {
        //Client side
        if (!NetworkClient.active || !collabState.IsActive() ||
            soundPlaybackMessage.SteamID == 0 || collabState.IsMe(soundPlaybackMessage.SteamID) ||
            soundPlaybackMessage.PlaybackID < 0 ||
            soundPlaybackMessage.SoundID == null || soundPlaybackMessage.SoundID.Length != 8)
        {
            // Stop messages must also pass the 8-byte check. Stops carry
            // SoundConstants.NO_VNET_SOUND_ID, so they are only acted on if that constant is 8
            // bytes long.
            return;
        }

        switch (soundPlaybackMessage.MessageType)
        {
            case SoundMessageType.Started:
                {
                    if (soundPlaybackMessage.StartedBy == SoundPlaybackStarter.None)
                    {
                        return;
                    }

                    if (!SoundGeneralSettings.GetVNetSoundOn_Receive())
                    {
                        return;
                    }

                    if (!CollabControlClient.ReceiveAudioFrom(soundPlaybackMessage.SteamID))
                    {
                        return;
                    }

                    if (soundPlaybackMessage.StartedBy == SoundPlaybackStarter.Model)
                    {
                        if (!VNetModelLoader.IsShown(soundPlaybackMessage.SteamID) ||
                        VNetModelLoader.GetLoadedModelFor(soundPlaybackMessage.SteamID) == null)
                        {
                            return;
                        }
                    }

                    if (soundPlaybackMessage.StartedBy == SoundPlaybackStarter.Item)
                    {
                        if (!VNetItemLoader.HasItemsVisible(soundPlaybackMessage.SteamID) ||
                        !vNetItemLoader.IsItemLoadedForUser(soundPlaybackMessage.SteamID, soundPlaybackMessage.VNetItemID))
                        {
                            return;
                        }
                    }

                    // Remote volume is scaled by the local receive percentage. For example, 0.4
                    // with the setting at 50 becomes 0.2.
                    soundPlaybackMessage.Volume *= SoundGeneralSettings.GetVNetSoundVolume_Receive() / 100.0f;

                    // NaN, infinite and near-silent volumes are dropped before the burst check, so
                    // they never use up a burst slot.
                    if (!MathExtensions.IsValidNumber(soundPlaybackMessage.Volume) || soundPlaybackMessage.Volume <= 0.00001f)
                    {
                        return;
                    }
                    else if (soundPlaybackMessage.Volume >= 1.0f)
                    {
                        //Accomodate minimum distance attenuation for the distance of 1 m, which never actually reaches the volume set
                        soundPlaybackMessage.Volume = 0.999f;
                    }

                    // This check comes after every other rejection, so only sounds that would
                    // actually play count toward the burst limit.
                    if (isSoundBurst())
                    {
                        //Ignore this sound and do not play it
                        return;
                    }

                    //Play the sound
                    startSound(soundPlaybackMessage);

                    break;
                }
            case SoundMessageType.Stopped:
                {
                    // The fade is kept within -1 to 3 seconds, where -1 means no fade. For
                    // example, 10 becomes 3.
                    soundPlaybackMessage.FadeOutSeconds = MathExtensions.ClampBetween(soundPlaybackMessage.FadeOutSeconds, -1.0f, 3.0f);

                    stopSound(soundPlaybackMessage);

                    break;
                }
        }
    }

    /// <summary>
    /// Handles vNet network events: YouJoinedAsClient, YouLeftAsClient, and AClientLeft.
    /// </summary>
    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            //Register handlers that only apply to the client
            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            //Unregister handlers that only apply to the client
            UnregisterHandlers();

            //Clear tracking data
            recentSoundTimestamps.Clear();
            // Mappings are dropped here without stopping the sounds they point to.
            vNetPlaybackToLocalSource.Clear();
        }
        else if (networkEvent == NetworkEventType.AClientLeft)
        {
            //If a participant left, stop tracking any sounds from that client
            NetworkEventData_ParticipantJoinedLeft eventData = (NetworkEventData_ParticipantJoinedLeft)networkEventData;
            removeTrackedSoundsForClient(eventData.SteamID);
        }
    }

    #endregion


    #region Burst detection

    /// <summary>
    /// Checks whether the incoming sound should be ignored due to being part of a burst.
    /// A burst is defined as more than <see cref="BURST_MAX_SOUNDS"/> sounds being received
    /// within a <see cref="BURST_WINDOW_SECONDS"/> second window.
    /// 
    /// If the sound is not part of a burst, its timestamp is recorded for burst tracking.
    /// </summary>
    /// <returns>True if this sound is part of a burst and should be ignored, false otherwise.</returns>
    private bool isSoundBurst()
    {
        // Unscaled time keeps the window at real seconds even when Time.timeScale changes.
        float currentTime = UnityEngine.Time.unscaledTime;

        // Remove timestamps older than the burst window
        int queueSize = recentSoundTimestamps.Count;
        float burstWindowSeconds = BURST_WINDOW_SECONDS;
        // Timestamps are enqueued in time order, so pruning stops at the first one still inside
        // the window.
        for (int i = 0; i < queueSize; i++)
        {
            if (currentTime - recentSoundTimestamps.Peek() > burstWindowSeconds)
            {
                recentSoundTimestamps.Dequeue();
            }
            else
            {
                break;
            }
        }

        // Check if the number of recent sounds exceeds the burst threshold
        if (recentSoundTimestamps.Count >= BURST_MAX_SOUNDS)
        {
            if (VNet.DETAILED_LOG)
            {
                Debug.LogWarning($"{LOG_TAG} VNet sound burst detected ({recentSoundTimestamps.Count} sounds in {BURST_WINDOW_SECONDS} second window). " +
                    $"Dropping sound to prevent audio flooding.");
            }
            // Dropped sounds are not enqueued. With a limit of 9, the 10th sound within 0.1 s is
            // dropped, and playback resumes once the oldest accepted timestamp ages out.
            return true;
        }

        recentSoundTimestamps.Enqueue(currentTime);
        return false;
    }

    #endregion


    #region Sound Playback

    /// <summary>
    /// Plays a sound received from VNet based on the info provided.
    /// Handles the receiver's conditions to allow for playback and failure conditions.
    /// </summary>
    private void startSound(Message_ServerToClient_Sound sound)
    {
        bool isItemsVisibleForUser = VNetItemLoader.HasItemsVisible(sound.SteamID);
        bool isModelVisibleForUser = VNetModelLoader.IsShown(sound.SteamID);
        bool isSystemSoundPlaybackForAllowed = true;

        bool isSourceEntityVisible =
            (sound.StartedBy == SoundPlaybackStarter.System && isSystemSoundPlaybackForAllowed) ||
            (sound.StartedBy == SoundPlaybackStarter.Item && isItemsVisibleForUser) ||
            (sound.StartedBy == SoundPlaybackStarter.Model && isModelVisibleForUser);

        if (!isSourceEntityVisible) { return; }

        //Play the sound. (If this sound was being played already, it will be restarted on this source.)
        string soundIDHexString = ByteHelper.HexStringFromByteArray(sound.SoundID);

        // Clamping keeps minDistance between 0.008 and 1.008. For example, a buffer distance of
        // 0.25 gives 0.258.
        float targetBufferDistance = VNetDynamicTimeBuffer.GetTargetBufferDistance(sound.SteamID);
        targetBufferDistance = MathExtensions.Clamp01(targetBufferDistance);
        float minDistance = targetBufferDistance + 0.008f;


        // Each start gets a fresh local source. A repeated (SteamID, PlaybackID) key overwrites
        // the earlier mapping, after which the older source can no longer be stopped through this
        // map.
        Guid localSourceID = Guid.NewGuid();
        vNetPlaybackToLocalSource[(sound.SteamID, sound.PlaybackID)] = localSourceID;

        soundPlaybackManager.PlaySoundOnce(localSourceID, soundIDHexString, minDistance, sound.Volume, sound.Pitch, sound.Pan,
            SoundPlaybackType.FromVNet, sound.StartedBy, -1);
    }

    /// <summary>
    /// Stops a sound playback received from VNet. 
    /// (-If the playback no longer exists on this client, no sound is stopped.) 
    /// </summary>
    private void stopSound(Message_ServerToClient_Sound sound)
    {
        var playbackKey = (sound.SteamID, sound.PlaybackID);
        if (vNetPlaybackToLocalSource.TryGetValue(playbackKey, out Guid localSourceID))
        {
            soundPlaybackManager.StopSoundsFromSource(localSourceID, sound.FadeOutSeconds);

            vNetPlaybackToLocalSource.Remove(playbackKey);
        }
    }

    /// <summary>
    /// Removes all of the currently transferred VNet sound playbacks that reside in a previously connected client's context.
    /// 
    /// This is necessary because playback IDs are unique based on remote context (a client that is connected).
    /// Therefore, when a remote participant disconnects, we must remove all of their tracked active sounds so that new
    /// clients with the same playback IDs (but from a client context) do not assume to be the previously connected client.
    /// </summary>
    /// <param name="steamID">SteamID of the disconnected client.</param>
    private void removeTrackedSoundsForClient(ulong steamID)
    {
        var keysToRemove = new List<(ulong, int)>();
        // Keys are collected first because removing entries from a Dictionary while enumerating it
        // throws.
        foreach (var key in vNetPlaybackToLocalSource.Keys)
        {
            if (key.Item1 == steamID)
            {
                keysToRemove.Add(key);
            }
        }

        foreach (var key in keysToRemove)
        {
            //Instantly remove effect of the sound
            soundPlaybackManager.StopSoundsFromSource(vNetPlaybackToLocalSource[key], -1.0f);

            vNetPlaybackToLocalSource.Remove(key);
        }
    }

    #endregion
}
