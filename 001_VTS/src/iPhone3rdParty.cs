/*
 * Runs a UDP server on smartphones that streams face tracking data as JSON to local network
 * clients that subscribe with a request datagram. A listener thread reads requests from IPv4 and
 * IPv6 sockets and keeps a table of receiver endpoints, each with a lifetime that counts down to
 * expiry. A sender thread drains a queue of JSON strings that UpdateFaceTrackingData fills, and
 * sends each string to every receiver. Both threads read the volatile active and shutdownThread
 * flags. initialize builds the sockets and threads, and EndSenderAndReceiver tears them down on
 * destroy, quit or loss of focus. On desktop the component removes itself and its config card.
 */
using System.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Lean.Gui;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using InfoWindowNamespace;
using System;

public class BlendshapeUDPServer : MonoBehaviour
{
    private const string DEBUG_TAG = "[3rd Party UDP Clients]";

    const string explanationURL = "https://wiki.example/Sending-data-to-VSeeFace";
    /// <summary>
    /// Both listening sockets bind here; data goes out to the ports each client names in its
    /// request, not to this one.
    /// </summary>
    const int UDPServerPort = 21412;

    private Thread udpSender;
    private Thread udpListener;
    private byte[] listenBufferV6;
    private byte[] listenBufferV4;
    private Socket listenSocketV6;
    private Socket listenSocketV4;
    private UdpClient udpSenderClientV4;
    private UdpClient udpSenderClientV6;
    /// <summary>
    /// JSON strings queued by UpdateFaceTrackingData and consumed by the sender thread.
    /// </summary>
    private ConcurrentQueue<string> senderQueue = new ConcurrentQueue<string>();
    /// <summary>
    /// Keyed by "address:port". The listener thread writes it while the sender thread and main
    /// thread read it, which is why it is a concurrent dictionary.
    /// </summary>
    private ConcurrentDictionary<string, UDPDataReceiverEndpoint> udpReceivers
        = new ConcurrentDictionary<string, UDPDataReceiverEndpoint>();

    /// <summary>
    /// Set by EndSenderAndReceiver so both thread loops exit; cleared in initialize before the
    /// threads start.
    /// </summary>
    private volatile bool shutdownThread = false;
    /// <summary>
    /// Set at the end of initialize even when the server failed to start.
    /// </summary>
    private bool initialized = false;
    private long lastTimestamp = 0;

    private int eyeLeftClosedFrames = -1;
    private int eyeRightClosedFrames = -1;
    private const int eyeForcedClosedFrames = 2;

    /// <summary>
    /// Switched by ToggleActivateServer; gates sending and status without stopping the threads.
    /// </summary>
    private volatile bool active = false;
    private bool hasBeenStartedBefore = false;
    /// <summary>
    /// -1 means no hotkey is pending; otherwise the value is consumed once by the next
    /// UpdateFaceTrackingData call.
    /// </summary>
    private volatile int lastHotkey = -1;

    public BrightnessController brightnessController;
    public GameObject VSeeFaceConfigCard;
    public TextMeshProUGUI VSeeFaceStatusText;
    public InfoWindow Info;
    public StatusIndicator BlendshapeUDPServerStatusIndicator;
    public LeanToggle BlendshapeUDPServerToggle;
    public VTubeStudioNetworkAccessTrigger NetworkAccessTrigger;


    /// <summary>
    /// Rebuilt by updateStatus and shown by ShowIPButtonClicked.
    /// </summary>
    private string connectedClientsString = string.Empty;

    void Update()
    {

    }

    void Start()
    {
        if (PlatformHelper.IsSmartphone)
        {
            BlendshapeUDPServerStatusIndicator.SetStatus(UIStatus.Off);
            // Status refreshes every 1.2 s from 2.4 s; the saved toggle setting is applied after
            // 6.65 s.
            InvokeRepeating("updateStatus", 2.4f, 1.2f);
            Invoke(nameof(autostartServerIfRequested), 6.65f);
        }
        else
        {
            Destroy(VSeeFaceConfigCard);
            Destroy(this);
        }
    }

    void autostartServerIfRequested()
    {
        ConfigManager.SetToggle(BlendshapeUDPServerToggle, ConfigManager.C_START_IPHONE_UDP_BLENDSHAPE_SERVER);
    }

    private void StartForFirstTime()
    {
        if (PlatformHelper.IsSmartphone)
        {
            // Network permission is requested before any socket is created.
            NetworkAccessTrigger.TriggerNetworkPermissionRequest();
            initialize();
        }
    }

    void initialize()
    {
        active = true;
        shutdownThread = false;

        // Each creation failure is swallowed and leaves the field null; sendUDP then skips
        // receivers of that family.
        try
        {
            udpSenderClientV4 = new UdpClient(AddressFamily.InterNetwork);
        }
        catch { }

        try
        {
            udpSenderClientV6 = new UdpClient(AddressFamily.InterNetworkV6);
        }
        catch { }


        try
        {
            listenSocketV4 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            listenSocketV4.Bind(new IPEndPoint(IPAddress.Any, UDPServerPort));
            // The 16 ms timeout bounds how long ReceiveFrom blocks. The listener therefore
            // rechecks shutdownThread often and can fall through to the IPv6 socket.
            listenSocketV4.ReceiveTimeout = 16;

            // 65535 bytes holds any UDP datagram.
            listenBufferV4 = new byte[ushort.MaxValue];

        }
        catch { }

        try
        {
            listenSocketV6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
            listenSocketV6.Bind(new IPEndPoint(IPAddress.IPv6Any, UDPServerPort));
            listenSocketV6.ReceiveTimeout = 16;

            listenBufferV6 = new byte[ushort.MaxValue];
        }
        catch { }

        // Threads start only when the IPv4 listener is bound and the IPv4 sender exists; IPv6
        // support is optional.
        if (listenSocketV4.IsBound && udpSenderClientV4 != null)
        {
            var ip = listenSocketV4.LocalEndPoint as IPEndPoint;
            Debug.Log(string.Format("{0} Config updated to {1}:{2}", DEBUG_TAG, ip.Address, ip.Port));
            Debug.Log(string.Format("{0} Starting UDP blendshape server for 3rd party clients on port {1}.", DEBUG_TAG, UDPServerPort));

            udpSender = new Thread(new ThreadStart(() => {
                sendUDPThread();
            }));

            udpSender.Start();

            udpListener = new Thread(new ThreadStart(() => {
                listenUDPThread();
            }));

            udpListener.Start();

        }
        else {
            Debug.LogError(string.Format("{0} Failed to start server on port {1}.", DEBUG_TAG, UDPServerPort));
        }

        initialized = true;
    }

    public void updateStatus()
    {
        // Counts as connected only when running, switched on and holding at least one receiver;
        // the same value drives the brightness controller.
        var clientsConnected = initialized && active && udpReceivers.Count > 0;
        brightnessController.SetStreamerModeUDPBlendshapes(clientsConnected);

        connectedClientsString = "<b>Connected VSF Clients:</b>\n";

        // Four cases: never initialized, switched off, waiting for clients, or serving clients,
        // which also lists each receiver endpoint.
        if (!initialized)
        {
            VSeeFaceStatusText.text = L.GetString("m_status_off");
            BlendshapeUDPServerStatusIndicator.SetStatus(UIStatus.Off);
        }
        else if (!active)
        {
            VSeeFaceStatusText.text = L.GetString("m_status_off");
            BlendshapeUDPServerStatusIndicator.SetStatus(UIStatus.Off);
        }
        else if (!clientsConnected)
        {
            VSeeFaceStatusText.text = L.GetString("m_status_on") + $" ({UDPServerPort})\n" + L.GetString("m_waiting_conn");
            BlendshapeUDPServerStatusIndicator.SetStatus(UIStatus.Pending);
        }
        else
        {
            var connectedClientsCount = udpReceivers.Count;
            VSeeFaceStatusText.text = L.GetString("m_status_on") + $" ({UDPServerPort})\n" + string.Format(L.GetString("m_connected_clients"), connectedClientsCount);
            BlendshapeUDPServerStatusIndicator.SetStatus(UIStatus.Success);

            foreach (KeyValuePair<string, UDPDataReceiverEndpoint> entry in udpReceivers)
            {
                var endpoint = entry.Value.endPoint;
                connectedClientsString += $"{(entry.Value.isIPv4 ? "IPv4: " : "IPv6: ")}: {endpoint.Address} ({endpoint.Port})\n";
            }
        }
    }

    public void ShowIPButtonClicked()
    {
        // Combines the server port, the device IP list and the client list last built by
        // updateStatus.
        var infoString = L.GetString("port_num") + $"\n{UDPServerPort}\n\n" + IPManager.GetFormattedIPListString() + "\n" + connectedClientsString;
        if (infoString != null)
        {
            Info.ShowInfo(infoString, null, false, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
        }
    }

    public void ShowHelpButtonClicked()
    {
        Info.ShowInfo(L.GetString("blendshape_udp_explanation"), explanationURL, false, false, -1, "m_inf_b_1", null, false, false, false, null, null, null, null, false, "ok_b_1");
    }

    /// <summary>
    /// UDP data receiving thread
    /// </summary>
    private void listenUDPThread()
    {
        // An exception in one pass is swallowed and followed by a 20 ms pause, so only
        // shutdownThread ends the loop.
        while (!shutdownThread)
        {
            try
            {
                listenUDP();
                Thread.Sleep(16);
            }
            catch { Thread.Sleep(20); }
        }
    }

    /// <summary>
    /// UDP data sending thread
    /// </summary>
    private void sendUDPThread()
    {
        // Same loop shape as the listener: about 16 ms between passes and 20 ms after an
        // exception.
        while (!shutdownThread)
        {
            try
            {
                sendUDP();
                Thread.Sleep(16);
            }
            catch { Thread.Sleep(20); }
        }
    }

    void OnApplicationQuit()
    {
        EndSenderAndReceiver();
    }

    void OnDestroy()
    {
        EndSenderAndReceiver();
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (!PlatformHelper.IsSmartphone) return;

        Debug.Log($"{DEBUG_TAG} App focus status change: {focusStatus}");

        if (focusStatus)
        {
            AppResumed();
        }
        else
        {
            // Losing focus stops the threads and closes the sockets; regaining focus rebuilds them
            // only if the server was running.
            EndSenderAndReceiver();
        }


    }

    void AppResumed()
    {
        if (active && initialized)
        {
            Debug.Log($"{DEBUG_TAG} Re-initializing 3rd party client UDP blendshape sever.");
            StartForFirstTime();
        }
    }

    void EndSenderAndReceiver()
    {
        // The flag is set before Join so both loops leave after their current pass; the 16 ms
        // receive timeout keeps the listener's pass short.
        shutdownThread = true;

        if (udpSender != null)
        {
            udpSender.Join();
        }

        if (udpListener != null)
        {
            udpListener.Join();
        }

        if (listenSocketV4 != null)
        {

            listenSocketV4?.Close();
        }

        if (listenSocketV6 != null)
        {

            listenSocketV6?.Close();
        }

        if (udpSenderClientV4 != null)
        {
            udpSenderClientV4.Close();
            udpSenderClientV4.Dispose();
        }

        if (udpSenderClientV6 != null)
        {
            udpSenderClientV6.Close();
            udpSenderClientV6.Dispose();
        }

        // A null udpSender lets ToggleActivateServer rebuild everything on the next switch-on.
        udpSender = null;
        udpListener = null;

        udpSenderClientV4 = null;
        udpSenderClientV6 = null;
    }

    /// <summary>
    /// Listens for UDP data and parses it once for every senders
    /// </summary>
    private void listenUDP()
    {
        // Each receiver's lifetime is reduced by the time since the previous pass. A 3000 ms
        // lifetime expires about 3 s after the last request unless the client sends it again.
        long now = TimeHelper.UnixTimestampMilliseconds();
        long delta = now - lastTimestamp;
        lastTimestamp = now;

        // Keys are collected first and removed afterwards, so the dictionary is not changed during
        // the scan.
        List<string> receiversToRemove = new List<string>();

        // Remove old receivers
        foreach (KeyValuePair<string, UDPDataReceiverEndpoint> entry in udpReceivers)
        {
            UDPDataReceiverEndpoint rcv = entry.Value;

            rcv.remainingTimeMillis -= delta;

            if (rcv.remainingTimeMillis <= 0)
            {
                Debug.Log($"{DEBUG_TAG} Active {(rcv.isIPv4 ? "IPv4" : "IPv6")} blendshape client disconnected: {rcv.endPoint.Address} ({rcv.endPoint.Port}).");
                receiversToRemove.Add(entry.Key);
            }
        }

        foreach (string key in receiversToRemove)
        {
            UDPDataReceiverEndpoint rcv;
            udpReceivers.TryRemove(key, out rcv);
        }

        // Try to receive data
        bool receivedData = false;
        UDPDataRequest payload = null;
        EndPoint receiveFrom = null;
        EndPoint receiveFrom6 = null;
        bool receivedOnV4 = false;
        int maxMessageSize = 32768;

        // IPv4 is read first; IPv6 is read only when the IPv4 receive throws, as on a 16 ms
        // timeout with nothing received. An idle pass can therefore wait up to 16 ms on each
        // socket.
        try
        {
            receiveFrom = new IPEndPoint(IPAddress.Any, 0);
            int bytesReceived = listenSocketV4.ReceiveFrom(listenBufferV4, ref receiveFrom);

            // Datagrams over 32768 bytes are not parsed.
            if (bytesReceived <= maxMessageSize && listenBufferV4 != null && listenBufferV4.Length > 4)
            {
                payload = JsonUtility.FromJson<UDPDataRequest>(Encoding.ASCII.GetString(listenBufferV4, 0, bytesReceived));
                receivedData = true;
                receivedOnV4 = true;
            }
            else
            {
                Thread.Sleep(4);
                receivedData = false;
                payload = null;
            }

        }
        catch (Exception) {

            try
            {
                receiveFrom6 = new IPEndPoint(IPAddress.IPv6Any, 0);
                int bytesReceived = listenSocketV6.ReceiveFrom(listenBufferV6, ref receiveFrom6);

                if (bytesReceived <= maxMessageSize && listenBufferV6 != null && listenBufferV6.Length > 4)
                {
                    payload = JsonUtility.FromJson<UDPDataRequest>(Encoding.ASCII.GetString(listenBufferV6, 0, bytesReceived));
                    receivedData = true;
                    receivedOnV4 = false;
                }
                else
                {
                    Thread.Sleep(4);
                    receivedData = false;
                    payload = null;
                }

            }
            catch (Exception) {
                // Both sockets failed, so the listener backs off 36 ms before the next pass.
                Thread.Sleep(36);
                receivedData = false;
                payload = null;
            }
        }


        // These local functions read the captured payload and are only evaluated after the null
        // check below.
        bool validateMessageType()
        {
            return payload.messageType != null
                && !StringHelper.IsNullOrEmptyOrWhitespace(payload.messageType)
                && payload.messageType.Length <= 64
                && payload.messageType.Equals(UDPDataRequest.NAME, StringComparison.InvariantCultureIgnoreCase);
        }

        bool validateSentBy()
        {
            return payload.sentBy != null && !StringHelper.IsNullOrEmptyOrWhitespace(payload.sentBy) && payload.sentBy.Length <= 64;
        }

        bool validatePorts()
        {
            return payload.ports != null && payload.ports.Length != 0 && payload.ports.Length <= 32;
        }

        if (receivedData
            && payload != null
            && validateMessageType()
            && validateSentBy()
            && !(payload.time < -10000000f) && !(payload.time > 10000000f)
            && validatePorts()
        )
        {
            // A time below 0.001 s, including zero or a negative value, unsubscribes the listed
            // ports: the lifetime becomes -1000 ms and the next pass removes them. Other values
            // are bounded by ClampBetween at 0.03 and 10 s, then converted to ms; time 3 gives
            // 3000 ms.
            var stopReceiverUpdates = payload.time < 0.001f;
            payload.time = stopReceiverUpdates ? -1 : payload.time.ClampBetween(30f / 1000f, 10f);

            IPEndPoint receiveFromEndpoint = (IPEndPoint) (receivedOnV4 ? receiveFrom : receiveFrom6);
            var ipString = receiveFromEndpoint.Address.ToString();

            foreach (var port in payload.ports)
            {
                // Ports outside 1 to 65535 are ignored one by one; the rest of the list still
                // applies.
                if (port >= 1 && port <= 65535)
                {
                    // One entry per address and port, so a repeated request refreshes an entry
                    // instead of adding a second one.
                    string cleanPortString = $"{ipString}:{port}";
                    UDPDataReceiverEndpoint receiverEndpoint = new UDPDataReceiverEndpoint(new IPEndPoint(receiveFromEndpoint.Address, port), receivedOnV4, payload.time * 1000f);
                    var isNewReceiver = !udpReceivers.ContainsKey(cleanPortString);

                    // New receivers are refused once 1024 exist, but existing ones can still be
                    // refreshed.
                    if (!isNewReceiver || (isNewReceiver && udpReceivers.Count < 1024))
                    {
                        if (isNewReceiver) // New client
                        {
                            Debug.Log($"{DEBUG_TAG} New {(receivedOnV4 ? "IPv4" : "IPv6")} client requested blendshape data: {receiveFromEndpoint.Address} ({port}).");
                        }

                        // The whole entry is replaced, which resets its lifetime.
                        udpReceivers.AddOrUpdate(cleanPortString, receiverEndpoint, (string k, UDPDataReceiverEndpoint v) => receiverEndpoint);
                    }
                }
            }
        }
    }



    /// <summary>
    /// Sends UDP data to all parsers
    /// </summary>
    private void sendUDP()
    {
        while (!senderQueue.IsEmpty)
        {
            string vtsDataJSON;
            if (senderQueue.TryDequeue(out vtsDataJSON))
            {
                byte[] data = Encoding.ASCII.GetBytes(vtsDataJSON);
                foreach (KeyValuePair<string, UDPDataReceiverEndpoint> entry in udpReceivers)
                {
                    // active is checked per receiver, so switching off stops a batch midway. The
                    // address family picks the client, and a null client skips that receiver.
                    if (active && entry.Value.isIPv4 && udpSenderClientV4 != null)
                    {
                        udpSenderClientV4.Send(data, data.Length, entry.Value.endPoint);
                    }
                    else if (active && !entry.Value.isIPv4 && udpSenderClientV6 != null)
                    {
                        udpSenderClientV6.Send(data, data.Length, entry.Value.endPoint);
                    }

                }
            }
        }
    }

    public void UpdateFaceTrackingData(bool faceFound, FaceTrackingData newFace, FaceParameters newFaceParameters)
    {
        // The pending hotkey is consumed before the early return, so a hotkey pressed while nobody
        // listens is discarded.
        int hotkey = -1;

        if (lastHotkey != -1)
        {
            hotkey = lastHotkey;
            lastHotkey = -1;
        }

        if (!initialized || !active || !PlatformHelper.IsSmartphone || udpReceivers.Count <= 0)
        {
            return;
        }

        // When no face is found, only the timestamp, FaceFound and Hotkey are filled.
        var payload = new UDPBlendshapePayload(faceFound);

        if (faceFound)
        {
            if (newFace != null)
            {
                var arKitFaceTrackingData = (ARKitFaceTrackingData) newFace;
                if (PlatformHelper.IsAndroid)
                {
                    // On Android, eye openness is turned into a blink value: openness 0.8 gives
                    // blink 1 - 0.8 = 0.2.
                    newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenLeft, out float eyeLeft);
                    newFaceParameters.TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.EyeOpenRight, out float eyeRight);
                    arKitFaceTrackingData.BlendShapes["EyeBlinkLeft"] = 1f - Mathf.Clamp01(eyeLeft.Clamp01());
                    arKitFaceTrackingData.BlendShapes["EyeBlinkRight"] = 1f - Mathf.Clamp01(eyeRight.Clamp01());
                }

                payload.SetTrackingData(arKitFaceTrackingData);
            }
        }

        payload.Hotkey = hotkey;
        // The sender thread encodes this string as ASCII before sending.
        senderQueue.Enqueue(JsonUtility.ToJson(payload));
    }

    public void ToggleActivateServer(bool activate)
    {
        // Sockets and threads are created when the server is switched on and none are running.
        // Other toggles change only active, which gates status and sending.
        if (activate && (!hasBeenStartedBefore || udpSender == null))
        {
            // Sockets and threads are built only when switching on and none are running; other
            // toggles only change active.
            StartForFirstTime();
            hasBeenStartedBefore = true;
        }

        active = activate;
        // The choice is saved so the autostart timer restores it.
        ConfigManager.SetBool(ConfigManager.C_START_IPHONE_UDP_BLENDSHAPE_SERVER, activate);
    }

    public void WriteLastOnScreenHotkey(int buttonId)
    {
        // Stored for the next UpdateFaceTrackingData call.
        lastHotkey = buttonId;
    }
}

/// <summary>
/// Serialized with JsonUtility, so the public field names become the JSON keys.
/// </summary>
[Serializable]
public class UDPBlendshapePayload
{
    [SerializeField]
    public long Timestamp;
    [SerializeField]
    public bool FaceFound;
    [SerializeField]
    public Vector3 Rotation;
    [SerializeField]
    public Vector3 Position;
    [SerializeField]
    public Vector3 EyeLeft;
    [SerializeField]
    public Vector3 EyeRight;
    [SerializeField]
    public int Hotkey = -1;
    [SerializeField]
    public List<VTSTrackingDataEntry> BlendShapes = new List<VTSTrackingDataEntry>();

    public UDPBlendshapePayload(bool faceFound)
    {
        Timestamp = TimeHelper.UnixTimestampMilliseconds();
        FaceFound = faceFound;
    }

    public void SetTrackingData(ARKitFaceTrackingData arKitFaceTrackingData)
    {
        bool isOrientationLandscape = false;
        // Only LandscapeLeft and LandscapeRight count as landscape; every other orientation uses
        // the portrait mapping.
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            isOrientationLandscape = true;
        }

        // In landscape, position x and y are swapped; in portrait, x is negated. With a source of
        // (0.1, 0.2), portrait gives (-0.1, 0.2) and landscape gives (0.2, 0.1); z is kept.
        Position.x = isOrientationLandscape ? arKitFaceTrackingData.position.y : -arKitFaceTrackingData.position.x;
        Position.y = isOrientationLandscape ? arKitFaceTrackingData.position.x : arKitFaceTrackingData.position.y;
        Position.z = arKitFaceTrackingData.position.z;

        // Rotation swaps the x and y angles and negates both; z is kept.
        Rotation.x = -arKitFaceTrackingData.headAngles.y;
        Rotation.y = -arKitFaceTrackingData.headAngles.x;
        Rotation.z = arKitFaceTrackingData.headAngles.z;

        // For both eyes only the y component is negated.
        EyeLeft.x = arKitFaceTrackingData.EyeLeft.x;
        EyeLeft.y = -arKitFaceTrackingData.EyeLeft.y;
        EyeLeft.z = arKitFaceTrackingData.EyeLeft.z;

        EyeRight.x = arKitFaceTrackingData.EyeRight.x;
        EyeRight.y = -arKitFaceTrackingData.EyeRight.y;
        EyeRight.z = arKitFaceTrackingData.EyeRight.z;

        foreach (var blendshape in arKitFaceTrackingData.BlendShapes)
        {
            // On Android these keys are skipped so only blendshape values are sent.
            if (PlatformHelper.IsAndroid && (blendshape.Key.Equals("confidence") || blendshape.Key.Equals("posX") || blendshape.Key.Equals("posY") || blendshape.Key.Equals("size") || blendshape.Key.Equals("timestamp")))
            {
                continue;
            }

            BlendShapes.Add(new VTSTrackingDataEntry(blendshape.Key, blendshape.Value));
        }
    }

    /// <summary>
    /// The one-letter field names keep each blendshape entry short in the JSON.
    /// </summary>
    [Serializable]
    public class VTSTrackingDataEntry
    {
        public string k;
        public float v;

        public VTSTrackingDataEntry(string key, float value)
        {
            k = key;
            v = value;
        }
    }
}

/// <summary>
/// One subscribed endpoint; its fields are volatile because the listener thread updates them while
/// other threads read them.
/// </summary>
[Serializable]
public class UDPDataReceiverEndpoint
{
    public volatile IPEndPoint endPoint;
    /// <summary>
    /// Counted down by listenUDP; the entry is removed once it reaches 0 or below.
    /// </summary>
    public volatile float remainingTimeMillis;
    public volatile bool isIPv4 = true;

    public UDPDataReceiverEndpoint(IPEndPoint iPEndPoint, bool isV4, float time)
    {
        isIPv4 = isV4;
        endPoint = iPEndPoint;
        remainingTimeMillis = time;
    }
}

/// <summary>
/// Parsed from each incoming datagram; messageType must equal NAME, ignoring case, or the request
/// is dropped.
/// </summary>
[Serializable]
public class UDPDataRequest : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "iOSTrackingDataRequest";
    public string messageType;

    public string sentBy;
    /// <summary>
    /// 1 to 32 entries are accepted; each names a port on the sender's address to receive data.
    /// </summary>
    public int[] ports;
    /// <summary>
    /// Lifetime requested in seconds; below 0.001 it unsubscribes.
    /// </summary>
    public float time = 3f;
}
