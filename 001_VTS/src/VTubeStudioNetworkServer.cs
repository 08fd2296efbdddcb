/*
 * Runs on the desktop, accepts tracking connections from phones through a Telepathy Server, and
 * removes itself on smartphones. The toggle calls NetworkSwitchToggled, which starts or stops the
 * server. checkServerStatus polls every 0.16 seconds, refreshes the UI, picks the active client,
 * and retries on the next port when the requested one was taken. Each frame, Update drains server
 * events and flushes commands queued by SendCommandToClient. Only the client with the highest
 * connection ID is listened to and sent commands. Its updates become the FaceParameters returned
 * by GetFaceParameters, fire hotkeys, feed a lag display, and are passed to the iPhone relay.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using TelepathyVTS;
using Lean.Gui;
using System.Linq;
using System.Text;

/// <summary>
///  Handles network communication on the PC.
///  Use this class to start and stop the VTS network server and to send and receive commands to/from the Android-smartphone.
/// </summary>
public class VTubeStudioNetworkServer : MonoBehaviour
{
    private const string LOG_TAG = "[TrackingServer-PC]";

    public RawImage StatusImage;
    public TextMeshProUGUI LagText;
    public TextMeshProUGUI StatusText;
    public TMP_InputField PortInputField;
    public TextMeshProUGUI actualPortText;
    public GameObject portStrikeThrough;
    public ConfigTab_Hotkeys HotkeyTab;

    public InfoWindowNamespace.InfoWindow Info;
    public LeanToggle StartServerToggle;
    public LeanToggle USBToggle;

    // Network communication with the Smartphone
    private Server server;
    private FaceParameters faceParams;
    private bool faceFound;

    // Server settings. Will be stored to file, when edited.
    public const string DEFAULT_PORT = "25565";
    private bool serverActivated;
    private int port;
    /// <summary>
    /// Port currently being tried. It starts equal to port and grows by one for each start that
    /// failed because the port was taken.
    /// </summary>
    private int actualPort;
    /// <summary>
    /// Set only when Server.Start succeeds. StopServer leaves it unchanged, so GetActualPort
    /// returns the last successful port, or -1 before the first success.
    /// </summary>
    private int activePort = -1; // -1 means its not running
    private bool portValid;
    /// <summary>
    /// Maps connection ID to client address. It is filled and emptied by connect and disconnect
    /// events, and cleared whenever the server is found offline.
    /// </summary>
    private Dictionary<int, String> connectedClients;
    /// <summary>
    /// Commands wait here until the next frame's sendCommandToClient, which runs only while the
    /// server is active.
    /// </summary>
    private Queue<VTubeStudioNetworkMessage> commandsForClient;

    // Lag-Measurement
    private int updatesPerSecond = -1; private string updatesPerSecondString = "0";
    private bool showClientIP;
    /// <summary>
    /// Key of the client whose data and commands are handled. It is recomputed by checkServerStatus
    /// as the largest connected ID and stays -1 until one has been seen.
    /// </summary>
    private int activeClientID = -1;
    private long totalPacketCounter; 
    private long lastTimestampFromDevice; // Last Unix-Timestamp that was received from client with packet
    private long lastTimestampWhenPacketReceived; // Last local timestamp on the PC when the last packet was received
    private long highestLag;

    /// <summary>
    /// True once a retry moved the server off the requested port. It controls the struck-through
    /// port and the actual-port label.
    /// </summary>
    private bool notOriginalPort;
    private bool currentlyOnline;

    private NetworkDiscoveryScanner networkDiscovery;

    public IPhoneNetworkRelay iPhoneNetworkRelay;


    void Start()
    {
        if (PlatformHelper.IsSmartphone)
        {
            Destroy(this);
            return;
        }

        networkDiscovery = FindFirstObjectByType<NetworkDiscoveryScanner>();

        StatusText.text = L.GetString("server_offline");   
        commandsForClient = new Queue<VTubeStudioNetworkMessage>();
        connectedClients = new Dictionary<int, string>();

        InvokeRepeating("checkServerStatus", 1.0f, 0.16f);
        InvokeRepeating("countUpdatesPerSecond", 1.0f, 1.0f);

        string prevPort = ConfigManager.GetString(ConfigManager.C_PREVIOUS_SERVER_PORT_PC, DEFAULT_PORT);
        // VerifyPort turns the saved value into a usable port number, with DEFAULT_PORT as the
        // fallback, before it is shown.
        prevPort = StringHelper.VerifyPort(prevPort, DEFAULT_PORT).ToString();
        PortInputField.text = prevPort;
        PortInputField.GetComponent<TextMeshProUGUI>().text = prevPort;

        actualPortText.gameObject.SetActive(false);
        portStrikeThrough.SetActive(false);

        Invoke("AutoStartServerOnAppStart", 4.63f);
    }

    void Update()
    {
        if (server != null && server.Active)
        {
            checkForMessage();
            sendCommandToClient();
        }
    }

    private void AutoStartServerOnAppStart()
    {
        if (ConfigManager.GetBool(ConfigManager.C_START_SERVER, false))
        {
            Debug.Log(LOG_TAG + " Auto-starting server because it was left on last time.");
            StartServerToggle.TurnOn();
        }
    }

    public void ShowIPDialog()
    {
        string ips = IPManager.GetFormattedIPListString();

        if (ips != null)
        {
            Info.ShowInfo(ips, null, false, false, -1, "m_inf_b_1");
        }
    }


    private void checkServerStatus()
    {
        // currentlyOnline is also read by IsRunningAndConnected, so that result can be up to one
        // polling interval old.
        currentlyOnline = server != null && server.Active;

        if (!currentlyOnline)
        {
            connectedClients.Clear();
            if (serverActivated)
            {
                if (portValid)
                {
                    // A failed start leaves an inactive Server whose PortWasTaken flag tells
                    // whether the port was in use. This relies on StartServer having created that
                    // server before serverActivated and portValid can both be true.
                    bool portWasTaken = server.PortWasTaken;

                    bool numMismatch = Math.Abs(port - actualPort) > 32; // if the difference is larger than this, the user has likely changed the port while it was trying again.

                    // Example: 25565 is taken, so 25566 is tried, then 25567, and so on. Retries
                    // continue while actualPort is at most 32 above port, so 25565 through 25598
                    // are tried before the failure message shows.
                    if (portWasTaken && !numMismatch)
                    {
                        notOriginalPort = true;
                        Debug.Log(String.Format("{0} Failed to start server on requested port {1}. Will try on {2}.", LOG_TAG, actualPort, actualPort + 1));
                        actualPort += 1;
                        startServerOnPort(actualPort);
                    }
                    else
                    {
                        StatusText.text = L.GetString("failed_to_start_server");
                        StatusImage.color = Colors.Color.ConnectionFailed;
                    }
                }
                else
                {
                    StatusText.text = L.GetString("invalid_port_number");
                    StatusImage.color = Colors.Color.ConnectionFailed;
                }
            }
            else
            {
                LagText.text = "Lag: -";
                StatusText.text = L.GetString("server_offline");             
                StatusImage.color = Colors.Color.ConnectionOff;
            }
            return;
        }

        StatusImage.color = Colors.Color.ConnectionSuccess;
        if (notOriginalPort)
        {
            portStrikeThrough.SetActive(true);
            actualPortText.text = string.Format("({0})", actualPort);
            actualPortText.gameObject.SetActive(true);
        }
        else
        {
            portStrikeThrough.SetActive(false);
            actualPortText.gameObject.SetActive(false);
        }

        int count = connectedClients.Count;
        if (count == 0)
        {
            StatusText.text = L.GetString("server_online_waiting_for_connection") + (notOriginalPort ? string.Format("\n[{0}]", actualPort) : "");
        }
        else if (count >= 1)
        {
            // With clients 3 and 5 connected, 5 becomes active and the status adds one more
            // client. IDs here are the Telepathy connection IDs from ClientConnected.
            activeClientID = connectedClients.Keys.Max();
            // The address is masked unless ToggleShowClientIP has enabled it.
            String activeId = showClientIP ? connectedClients[activeClientID] : "XXX.XXX.XXX.XXX";
            StatusText.text = string.Format(L.GetString("server_online_and_clients_connected"), activeId, updatesPerSecondString);

            int more = count - 1;
            if (more >= 1)
            {
                StatusText.text += string.Format(L.GetString("more_clients_conected"), more);
            }
        }
    }

    private void countUpdatesPerSecond()
    {
        updatesPerSecondString = updatesPerSecond.ToString();
        updatesPerSecond = 0;
    }

    #region ########  Functions to control server  ########

    private void StartServer()
    {
        portStrikeThrough.SetActive(false);
        actualPortText.gameObject.SetActive(false);
        // The USB toggle is switched off before the server starts.
        USBToggle.TurnOff();
        connectedClients.Clear();
        updatesPerSecond = 0;

        string portFromInput = PortInputField.text;
        // verifyPort:
        portValid = portFromInput != null && int.TryParse(portFromInput, out port);
        // Only 1 to 65535 is accepted. An invalid entry leaves the server unstarted, and
        // checkServerStatus keeps showing the invalid-port status.
        if (portValid)
        {
            portValid = port > 0 && port <= 65535;
        }

        notOriginalPort = false;
        // Every start resets the retry state, so a new start always tries the entered port first.
        actualPort = port;
        if (portValid)
        {
            startServerOnPort(port);

            StatusText.text = L.GetString("server_starting");
            StatusImage.color = Colors.Color.ConnectionInProgress;
            ConfigManager.SetString(ConfigManager.C_PREVIOUS_SERVER_PORT_PC, port.ToString());
        }
        else
        {
            StatusText.text = L.GetString("invalid_port_number");
            StatusImage.color = Colors.Color.ConnectionFailed;
        }
    }

    private bool startServerOnPort(int startOnPort)
    {
        bool success = false;
        try
        {
            server = new Server();
            // A false result or an exception only logs here. The next checkServerStatus tick
            // decides whether to retry on another port or show the failure.
            success = server.Start(startOnPort);
            if (!success)
            {
                // port was already in use
                Debug.Log(LOG_TAG + " Failed to start VTS network server. This could be because it was already running.");
            } 
            else
            {
                activePort = startOnPort;
            }
        }
        catch
        {
            Debug.Log(String.Format("{0} Exception while starting VTS network server on port {1}.", LOG_TAG, startOnPort));
        }
        return success;
    }

    private void StopServer()
    {
        currentlyOnline = false;
        portStrikeThrough.SetActive(false);
        actualPortText.gameObject.SetActive(false);
        if (server != null && server.Active)
        {
            server.Stop();
        }
        LagText.text = "Lag: -";
        StatusText.text = L.GetString("server_offline");
        StatusImage.color = Colors.Color.ConnectionOff;
        connectedClients.Clear();
        updatesPerSecond = 0;
    }

    #endregion ########  Functions to control server  ########


    #region ########  Send/Receive data over network  ########

    void checkForMessage()
    {
        Message msg;
        while (server.GetNextMessage(out msg))
        {
            switch (msg.eventType)
            {
                case EventType.Connected:
                    ClientConnected(msg);
                    break;
                case EventType.Data:
                    ReceivedMessage(msg);
                    break;
                case EventType.Disconnected:
                    ClientDisconnected(msg);
                    // Losing any client marks the face as not found until the next update from the
                    // active client.
                    faceFound = false;
                    break;
            }
        }
    }

    private void sendCommandToClient()
    {
        while (commandsForClient.Count > 0)
        {
            VTubeStudioNetworkMessage clientCommand = commandsForClient.Dequeue();
            // Commands dequeued while no client is connected are dropped, not kept for later.
            if (connectedClients.Count > 0)
            {
                string clientCommandJSON = VTubeStudioNetworkMessage.JSONSerialize(clientCommand);
                // Commands go only to the active client, even when several phones are connected.
                server.Send(activeClientID, Encoding.UTF8.GetBytes(clientCommandJSON));
            }
        }
    }

    private void ClientConnected(Message msg)
    {
        String address = server.GetClientAddress(msg.connectionId);
        // The lag window restarts for each new connection. The saved timestamps are not reset, so
        // the first deltas compare against the previous session.
        totalPacketCounter = 0;
        Debug.Log(String.Format("{0} Client conected [ID={1}]: {2}", LOG_TAG, msg.connectionId, address));
        connectedClients.Add(msg.connectionId, address);
    }

    private void ClientDisconnected(Message msg)
    {
        LagText.text = "Lag: -";
        // The indexer requires the disconnecting ID to still be in connectedClients.
        Debug.Log(String.Format("{0} Client disconected [ID={1}]: {2}", LOG_TAG, msg.connectionId, connectedClients[msg.connectionId]));
        connectedClients.Remove(msg.connectionId);
    }

    private void ReceivedMessage(Message msg)
    {
        // Packets from other phones are dropped before parsing, so they change neither the face
        // data nor the lag or rate counters.
        if (msg.connectionId != activeClientID)
        {
            // Control is handled by the client with the highest ID. (The last one connected)
            return;
        }

        string smartphoneJson = Encoding.UTF8.GetString(msg.data);
        VTubeStudioNetworkMessage smartphoneUpdate = VTubeStudioNetworkMessage.JSONDeserialize(smartphoneJson);
        if (smartphoneUpdate == null)
        {
            return;
        }
        if (smartphoneUpdate.Data == null)
        {
            smartphoneUpdate.Data = new List<NetworkFaceTrackingParamDTO>();
        }

        faceFound = smartphoneUpdate.found;

        int hotkeyTrigger = smartphoneUpdate.Hotkey;
        if (hotkeyTrigger != -1)
        {
            Debug.Log(LOG_TAG + " Received hotkey from smartphone: " + hotkeyTrigger.ToString());
            HotkeyTab.OnScreenButtonWithIdClicked(hotkeyTrigger);
        }

        // A new FaceParameters object is built for each packet from the received parameter IDs,
        // then filled in the same order. Callers of GetFaceParameters get the object from the
        // latest packet.
        List<FaceTrackingParamInfo.FaceTrackingParam> theParams = new List<FaceTrackingParamInfo.FaceTrackingParam>();
        foreach (NetworkFaceTrackingParamDTO next in smartphoneUpdate.Data)
        {
            theParams.Add(next.p);
        }

        faceParams = new FaceParameters(theParams);
        faceParams.timestamp = smartphoneUpdate.Time;

        foreach (NetworkFaceTrackingParamDTO next in smartphoneUpdate.Data)
        {
            faceParams.TryAddValue(next.p, next.v);
        }

        updatesPerSecond++; // just so that we can display updates per second in the UI

        totalPacketCounter++;
        // Calculate Lag
        long localTimestamp = TimeHelper.UnixTimestampMilliseconds();
        long androidDeltaSinceLast = smartphoneUpdate.Time - lastTimestampFromDevice;
        long localDeltaSinceLast = localTimestamp - lastTimestampWhenPacketReceived;
        // Lag is how much the phone's send interval differs from the PC's receive interval. For
        // example, phone timestamps 1000 then 1050 give 50, and local receipt 70 ms apart gives a
        // lag of 20 ms.
        long lag = (long)Mathf.Abs(androidDeltaSinceLast - localDeltaSinceLast);

        lastTimestampFromDevice = smartphoneUpdate.Time;
        lastTimestampWhenPacketReceived = localTimestamp;

        // Every 10th packet closes a window: packet 20 shows the largest lag of packets 11 to 19,
        // and the packet that closes a window is not measured itself. The window ending at packet
        // 10 is reset without being shown, so the deltas measured against old timestamps never
        // reach the display.
        if (totalPacketCounter % 10 == 0)
        {
            // Reset max after n times
            if (totalPacketCounter > 15)
            {
                LagText.SetText(String.Format("Lag: {0} ms", highestLag));
            }
            highestLag = 0;
        }
        else
        {
            if (lag > highestLag)
            {
                highestLag = lag;
            }
        }

        if (iPhoneNetworkRelay != null)
        {
            // USB is cleared to 0 before the update is passed to the relay.
            smartphoneUpdate.USB = 0;
            iPhoneNetworkRelay.queueTrySendToOtherInstances(smartphoneUpdate);
        }
    }

    #endregion ########  Send/Receive data over network  ########


    public FaceParameters GetFaceParameters()
    {
        return faceParams;
    }

    public bool GetFaceFound()
    {
        return faceFound;
    }

    public int GetActualPort()
    {
        return activePort;
    }

    public int GetRequestedPort()
    {
        return port;
    }

    public void NetworkSwitchToggled(bool active)
    {
        // serverActivated tells checkServerStatus whether an offline server counts as a failure to
        // report or retry, or as simply switched off.
        serverActivated = active;
        if (active)
        {
            StartServer();
        }
        else
        {
            StopServer();
        }
        ConfigManager.SetBool(ConfigManager.C_START_SERVER, active);
    }

    public bool SendCommandToClient(VTubeStudioNetworkMessage clientCommand)
    {
        // Commands are refused and false is returned when no client is connected, so nothing
        // builds up in the queue while the server is idle.
        if (connectedClients.Count > 0 && clientCommand != null)
        {
            commandsForClient.Enqueue(clientCommand);
            return true;
        }
        return false;
    }

    public void ToggleShowClientIP()
    {
        showClientIP = !showClientIP;
        Debug.Log(LOG_TAG + (showClientIP ? " Showing client IP." : " Hiding client IP"));
        // Refreshes the status at once instead of waiting for the next 0.16-second poll.
        checkServerStatus();
    }

    public void UserChangedPort(String newPort)
    {
        Debug.Log(LOG_TAG + " Requested VTube Studio server port change: " + newPort);

        // This only stores and saves the port. A running server keeps its port until StartServer
        // runs again and reads the input field. A change made during port retries can push the gap
        // past 32 and end them.
        port = StringHelper.VerifyPort(newPort, DEFAULT_PORT);
        Debug.Log(LOG_TAG + " Saving server port: " + port.ToString());
        PortInputField.text = port.ToString();
        ConfigManager.SetString(ConfigManager.C_PREVIOUS_SERVER_PORT_PC, port.ToString());
    }

    public bool IsRunningAndConnected()
    {
        // True only while the server was active at the last poll and at least one client is
        // registered.
        return currentlyOnline && connectedClients.Count > 0;
    }

    public void OnApplicationQuit()
    {
        StopServer();
    }

}
