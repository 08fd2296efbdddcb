/*
 * Runs on the phone and streams face-tracking values to the desktop server over a Telepathy
 * Client, and it removes itself on desktop platforms. The connection toggle calls
 * NetworkSwitchToggled, which validates the stored IP and port in updateConnection and opens a new
 * Client in Connect. Each frame, Update drains queued network events and then sends at most one
 * JSON FaceTrackingUpdate if UpdateFaceTrackingData has flagged fresh data since the last send. A
 * dropped or failed connection is retried every two seconds while the connect flag stays set.
 * Incoming Data messages can trigger a camera calibration or hand model data to the ModelReceiver.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System;
using TelepathyVTS;
using Lean.Gui;
using System.Runtime.CompilerServices;

/// <summary>
///  Handles network communication on the Android-smartphone.
///  Receives commands from the desktop PC and transmits tracking-data as Json-Data.
/// </summary>
public class VTubeStudioNetworkClient : MonoBehaviour
{
    private const string LOG_TAG = "[TrackingClient-Phone]";

    public RawImage StatusImage;
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI MyIPText;
    public TMP_InputField IPInputField;
    public TMP_InputField PortInputField;

    public IAPManager InAppPurchaseManager;
    public InfoWindowNamespace.InfoWindow InformationWindow;
    public LeanToggle StartClientToggle;
    public LeanToggle USBToggle;
    public HotkeyManager HKManager;
    public BrightnessController StreamerMode;
    public Mocap4FaceCalibration CalibMocap4Face;
    public ARKitCalibration CalibARKit;
    public ModelReceiver NetworkModelReceiver;

    // Network communication with desktop
    private Client client;
    private IPAddress address;
    /// <summary>
    /// Latest tracking data handed in by UpdateFaceTrackingData. A null argument there keeps the
    /// previous object, so these hold the last non-null values.
    /// </summary>
    private FaceTrackingData face;
    private FaceParameters faceParameters;

    // Client settings. Will be stored to file, when edited.
    public const string DEFAULT_PORT = "25565";
    public const string DEFAULT_IP = "";
    private string addressString;
    private string portString;
    /// <summary>
    /// Address of the current session, set in Connected and emptied in Disconnected. WasConnected
    /// uses it to tell a dropped session from a failed attempt.
    /// </summary>
    private string currentlyConnectedIP;
    private int port;
    /// <summary>
    /// Number of updates sent since the last one-second tick of resetUpdateCounter, shown as a send
    /// rate in the status text.
    /// </summary>
    private int updateCounter;
    /// <summary>
    /// Used as a delay in seconds for Invoke, so the timed disconnect fires 315 seconds after the
    /// toggle is turned on.
    /// </summary>
    private float FIVE_MINUTES = 315; // 5 minutes + 15 seconds
    /// <summary>
    /// Set by UpdateFaceTrackingData and cleared by sendMessageToServer, so several tracking
    /// updates between two frames still produce one send carrying the latest values.
    /// </summary>
    private bool faceUpdateAvailable;
    /// <summary>
    /// Desired state from the toggle. Disconnect clears it, which also stops the event draining in
    /// sendMessageToServer and the retry in Disconnected.
    /// </summary>
    private bool connect;
    private bool faceFound;


    void Start()
    {
        if (PlatformHelper.IsDesktop)
        {
            Destroy(this);
        }

        addressString = ConfigManager.GetString(ConfigManager.C_PREVIOUS_SERVER_IP, DEFAULT_IP);
        IPInputField.text = addressString;
        // Both the input field and its TextMeshPro text are set so the stored value shows at once.
        IPInputField.GetComponent<TextMeshProUGUI>().text = addressString;

        portString = ConfigManager.GetString(ConfigManager.C_PREVIOUS_SERVER_PORT, DEFAULT_PORT);
        PortInputField.text = portString;
        PortInputField.GetComponent<TextMeshProUGUI>().text = portString;

        StatusText.text = L.GetString("-");

        InvokeRepeating("updateShownIP", 1.0f, 5.0f);
        InvokeRepeating("resetUpdateCounter", 1.0f, 1.0f);
        // The delayed start reopens the connection only if the toggle was left on when the app
        // last ran, as saved by NetworkSwitchToggled.
        Invoke("AutoStartClientOnAppStart", 4.73f);
    }

    private void AutoStartClientOnAppStart()
    {
        if (ConfigManager.GetBool(ConfigManager.C_CONNECT_TO_SERVER, false))
        {
            Debug.Log(LOG_TAG + " Auto-connecting to PC server because connection toggle was left on last time.");
            StartClientToggle.TurnOn();
        }
    }


    void Update()
    {
        sendMessageToServer();
    }

    private void sendMessageToServer()
    {
        // Nothing is drained or sent unless a connection is wanted and a Client exists.
        if (!connect || client == null) return;

        // Flush network messages
        Message msg;
        // Handles every queued event before sending, so Connected and Disconnected update the
        // status in the same frame they arrive.
        while (client.GetNextMessage(out msg))
        {
            switch (msg.eventType)
            {
                case EventType.Connected:
                    Connected();
                    break;
                case EventType.Data:
                    ReceivedMessage(msg);
                    break;

                case EventType.Disconnected:
                    Disconnected();
                    break;
            }
        }

        if (!client.Connected || !faceUpdateAvailable)
        {
            return;
        }
        faceUpdateAvailable = false;

        VTubeStudioNetworkMessage faceTrackingUpdateCommand = new VTubeStudioNetworkMessage();
        faceTrackingUpdateCommand.Ver = 0;
        faceTrackingUpdateCommand.Type = VTubeStudioNetworkMessage.MessageType.FaceTrackingUpdate;
        faceTrackingUpdateCommand.Command = VTubeStudioNetworkMessage.VTSNetworkCommand.None;
        faceTrackingUpdateCommand.found = faceFound;
        faceTrackingUpdateCommand.Time = TimeHelper.UnixTimestampMilliseconds();
        // With no face, the message still goes out with found set to false and an empty Data list,
        // so the server sees the face-lost state.
        if (faceFound && face != null && faceParameters != null)
        {
            faceTrackingUpdateCommand.Data = faceParameters.GetAll().Select(x => new NetworkFaceTrackingParamDTO(x.Key, x.Value)).ToList();
        }
        else
        {
            faceTrackingUpdateCommand.Data = new List<NetworkFaceTrackingParamDTO>();
        }

        // The server treats a Hotkey value of -1 as no hotkey pressed.
        faceTrackingUpdateCommand.Hotkey = HKManager.ReadLastOnScreenHotkey();

        string serverAnswerJSON = VTubeStudioNetworkMessage.JSONSerialize(faceTrackingUpdateCommand);
        client.Send(Encoding.UTF8.GetBytes(serverAnswerJSON));
        updateCounter++;
    }

    public void TargetAddressChanged(String newAddress)
    {
        addressString = newAddress;
        ConfigManager.SetString(ConfigManager.C_PREVIOUS_SERVER_IP, newAddress);
    }

    public void TargetPortChanged(String newPort)
    {
        portString = newPort;
        ConfigManager.SetString(ConfigManager.C_PREVIOUS_SERVER_PORT, newPort);
    }

    public void NetworkSwitchToggled(bool active)
    {
        // Cancels any reconnect that Disconnected has scheduled, so a pending retry cannot reopen
        // a connection the user has just switched off.
        CancelInvoke("Connect");
        connect = active;
        updateConnection();

        if (active && PlatformHelper.IsIphone)
        {
            USBToggle.TurnOff(); // That doesn't work with iPhone
        }

        // Clears any running time limit first, so switching the toggle off and on again starts a
        // fresh 315-second period instead of stacking timers.
        CancelInvoke("TerminateConnectionNow");

        if (active && !InAppPurchaseManager.IsSubscribed())
        {
            InformationWindow.ShowInfo(L.GetString("vts_pro_connect_one_minute"), string.Empty, false, false, -1, "m_inf_b_1");
            Invoke("TerminateConnectionNow", FIVE_MINUTES);
        }

        ConfigManager.SetBool(ConfigManager.C_CONNECT_TO_SERVER, active);
    }

    private void TerminateConnectionNow()
    {
        StartClientToggle.On = false;
    }

    private void updateConnection()
    {
        updateShownIP();

        if (connect)
        {
            // TryParse fills the address and port fields that Connect and Connected read later. An
            // invalid value calls Disconnect, which clears the connect flag, so no automatic retry
            // follows.
            bool validIP = addressString != null && IPAddress.TryParse(addressString, out address);
            bool validPort = portString != null && int.TryParse(portString, out port);
            if (validPort)
            {
                validPort = port > 0 && port <= 65535;
            }

            if (!validIP)
            {
                Disconnect();
                StreamerMode.SetStreamerMode(false);
                StatusImage.color = Colors.Color.ConnectionFailed;
                StatusText.text = L.GetString("invalid_ip");
                return;
            }

            if (!validPort)
            {
                Disconnect();
                StreamerMode.SetStreamerMode(false);
                StatusImage.color = Colors.Color.ConnectionFailed;
                StatusText.text = L.GetString("invalid_port_number");
                return;
            }

            Connect();
        }
        else
        {
            Disconnect();
        }
    }

    /// <summary>
    /// Is called, after the client has successfully connected to the VTS-PC-Server
    /// </summary>
    public void Connected()
    {
        updateCounter = 0;
        // The address comes from the last successful validation in updateConnection. A non-empty
        // value here is what marks a real session for WasConnected.
        currentlyConnectedIP = address.ToString();
        Debug.Log(LOG_TAG + " Connected to PC server: " + currentlyConnectedIP);
        StreamerMode.SetStreamerMode(true);
        StatusImage.color = Colors.Color.ConnectionSuccess;
        StatusText.text = L.GetString("client_connected_initial");
    }

    /// <summary>
    /// Is called, after the client is disconnected from the VTS-PC-Server
    /// </summary>
    public void Disconnected()
    {
        updateCounter = 0;
        if (WasConnected())
        {
            Debug.Log(LOG_TAG + " Disconnected from PC server: " + currentlyConnectedIP);
            StreamerMode.SetStreamerMode(false);
            StatusImage.color = Colors.Color.ConnectionFailed;
            StatusText.text = L.GetString("client_disconnected");
        }
        else
        {
            Debug.Log(LOG_TAG + " Could not connect to PC server: " + address.ToString());
            StreamerMode.SetStreamerMode(false);
            StatusImage.color = Colors.Color.ConnectionFailed;
            StatusText.text = L.GetString("could_not_connect_to_pc");
        }
        // Resetting this means that if the next retry fails, it is reported as could not connect
        // rather than as a disconnect.
        currentlyConnectedIP = string.Empty;

        // try again after some time
        if (connect) 
            Invoke("Connect", 2f); 
    }

    private void Connect()
    {
        StreamerMode.SetStreamerMode(false);
        StatusText.text = L.GetString("now_connecting");
        StatusImage.color = Colors.Color.ConnectionInProgress;

        // A new Client is created on every attempt, including retries, and replaces the previous
        // reference.
        client = new Client();
        client.Connect(address.ToString(), port);
    }

    public void Disconnect()
    {
        StreamerMode.SetStreamerMode(false);
        connect = false;
        // Only a client that is connected or still connecting gets the off status and an explicit
        // Disconnect call. Otherwise only the flag and streamer mode are reset.
        if (client != null && (client.Connected || client.Connecting))
        {
            StatusImage.color = Colors.Color.ConnectionOff;
            StatusText.text = L.GetString("client_disconnected");
            Debug.Log(LOG_TAG + " Disconnected from PC server.");
            client.Disconnect();
        }
    }


    private void updateShownIP()
    {
    }

    private bool WasConnected()
    {
        return currentlyConnectedIP != null && currentlyConnectedIP.IsNotNullOrEmpty();
    }

    public void UpdateFaceTrackingData(bool faceFound, FaceTrackingData newFace, FaceParameters newFaceParameters)
    {
        // When no connection is wanted, the pending flag is dropped so that stale data is not sent
        // right after a later connect.
        if (!connect)
        {
            faceUpdateAvailable = false;
            return;
        }

        this.faceFound = faceFound;
        if(newFace != null)
        {
            this.face = newFace;
        }
        if(newFaceParameters != null)
        {
            faceParameters = newFaceParameters;
        }
        faceUpdateAvailable = true;
    }


    private void ReceivedMessage(Message msg)
    {
        string serverJson = Encoding.UTF8.GetString(msg.data);
        VTubeStudioNetworkMessage serverCommand = VTubeStudioNetworkMessage.JSONDeserialize(serverJson);
        // Messages that do not deserialize are ignored without any status change.
        if (serverCommand == null)
        {
            return;
        }

        if (serverCommand.Command == VTubeStudioNetworkMessage.VTSNetworkCommand.CalibrateCamera)
        {
            Debug.Log(LOG_TAG + " VTube Studio PC server requested camera calibration.");

            // Calibration uses the tracker of the current platform. On any other platform the
            // request is only logged.
            if (PlatformHelper.IsAndroid)
            {
                CalibMocap4Face.StartQuickCalibration();
            }
            else if (PlatformHelper.IsIphone)
            {
                CalibARKit.StartQuickCalibration();
            }
        }
        else if (serverCommand.Command == VTubeStudioNetworkMessage.VTSNetworkCommand.ModelData)
        {
            NetworkModelReceiver.ReceivedModelMessage(serverCommand);
        }
    }


    private void resetUpdateCounter()
    {
        // Runs once per second. For example, 60 sends in the last second show 60 in the status
        // text, and the counter then restarts from zero.
        if (connect && client != null && client.Connected)
        {
            StatusText.text = string.Format(L.GetString("client_connected_updates"), updateCounter);
            updateCounter = 0;
        }
    }


    public void OnApplicationQuit()
    {
        Disconnect();
    }

}
