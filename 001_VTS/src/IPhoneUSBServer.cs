using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using UnityEngine;
using TMPro;
using TelepathyVTS;
using Random = UnityEngine.Random;
using Newtonsoft.Json;


#if UNITY_IOS || UNITY_IPHONE || UNITY_TVOS
using iMobileDevice;
using iMobileDevice.Lockdown;
using iMobileDevice.UsbmuxdProxy;
using iMobileDevice.iDevice;
#endif

public class IPhoneUSBServer : MonoBehaviour
{
    public HotkeyManager HKManager;
    public ARKitCalibration CalibARKit;
    public GameObject USBConfigCard;
    public IAPManager InAppPurchaseManager;
    public InfoWindowNamespace.InfoWindow InformationWindow;
    public Lean.Gui.LeanToggle USBToggle;
    public Lean.Gui.LeanToggle NetworkToggle;
    public UnityEngine.UI.RawImage StatusImage;
    public TextMeshProUGUI StatusText;
    public BrightnessController StreamerMode;
    public GameObject USBSwitchClickBlocker;
    public ModelReceiver VTSModelReceiver;


    private Server server;

    private bool faceUpdateAvailable = false;

    private bool printedDeserializationFailedMessage = false;

    private FaceParameters faceParameters;
    private FaceTrackingData face;

    private bool serverOn = false;
    private bool faceFound = false;

    private int connectedClient = -1024;

    private float lastReceivedMessageTimestamp = 0f;

    private float FIVE_MINUTES = 315;


    private void Start()
    {
        if (PlatformHelper.IsIphone)
        {
            InvokeRepeating("updateUSBServerStatusOnUI", 6.65f, 1f);
            InvokeRepeating("checkIfConnectionIsStale", 7f, 2.24f);
            Invoke("AutoStartServerOnAppStart", 5.13f);
        }
        else if (PlatformHelper.IsAndroid)
        {
            Debug.Log("USB connection not supported on Android. Quitting USB server.");
            Destroy(USBConfigCard);
            Destroy(this);
        }
        else
        {
            Destroy(this);
        }
    }

    private void AutoStartServerOnAppStart()
    {
        ConfigManager.SetToggle(USBToggle, ConfigManager.C_USB_CONNECTION_ON_SMARTPHONE);
    }


    private void checkIfConnectionIsStale()
    {
        // It can happen that the PC app closes unexpectedly (= without sending disconnect) and because of this the last connection stays alive
        // Since the last connection is always allowed, this means other connection attempts will not be accepted
        // In order to make sure a stale connection does not produce a "deadlock" situation, we clear the connection if no message was received for a while
        if (USBClientConnected() && (Time.time - lastReceivedMessageTimestamp > 3f))
        {
            Debug.Log($"USB client [{connectedClient}] disconnected due to timeout (stale connection).");
            server.Disconnect(connectedClient);
            connectedClient = -1024;
        }
    }


    private void updateUSBServerStatusOnUI()
    {
        if (!serverOn || server == null)
        {
            // Not running
            StatusImage.color = Colors.Color.ConnectionOff;
            StatusText.text = L.GetString("usb_connection_off");
            StreamerMode.SetStreamerModeUSB(false);
            return;
        }

        if (serverOn && !server.Active)
        {
            // Running but fatally failed
            StatusImage.color = Colors.Color.ConnectionFailed;
            StatusText.text = L.GetString("usb_connection_failed");
            StreamerMode.SetStreamerModeUSB(false);
            return;
        }

        if (serverOn && connectedClient == -1024)
        {
            // Running, but no clients
            StatusImage.color = Colors.Color.ConnectionInProgress;
            StatusText.text = L.GetString("usb_connection_ready");
            StreamerMode.SetStreamerModeUSB(false);
            return;
        }

        if (serverOn && (connectedClient != -1024))
        {
            // Running and has client
            StatusImage.color = Colors.Color.ConnectionSuccess;
            StatusText.text = L.GetString("usb_connection_connected");
            StreamerMode.SetStreamerModeUSB(true);
            return;
        }
    }


    public void USBSwitchToggled(bool on)
    {
        serverOn = on;

        // Debounce distorted button presses
        USBSwitchClickBlocker.SetActive(true);
        Invoke("allowTogglingSwitch", 0.86f);

        ConfigManager.SetBool(ConfigManager.C_USB_CONNECTION_ON_SMARTPHONE, on);

        if (serverOn)
        {
            InformationWindow.ShowInfo(L.GetString("ios_usb_hotspot_off"), string.Empty, true);

            Invoke("StartUSBServer", 0.38f);
        }
        else
        {
            Invoke("StopUSBServer", 0.38f);
        }
    }

    private void allowTogglingSwitch()
    {
        USBSwitchClickBlocker.SetActive(false);
    }


    private void StartUSBServer()
    {
        Debug.Log("Starting USB Server.");

        // Turn off WiFi server
        NetworkToggle.TurnOff();

        if (server == null)
        {
            Debug.Log("Initializing iOS USB server.");
            server = new Server();
        }

        server.Start(25561);

        Debug.Log($"USB Server startup done.");

        CancelInvoke("TerminateConnectionNow");

        if (!InAppPurchaseManager.IsSubscribed())
        {
            InformationWindow.ShowInfo(L.GetString("vts_pro_connect_one_minute"));
            Invoke("TerminateConnectionNow", FIVE_MINUTES);
        }
    }

    private void TerminateConnectionNow()
    {
        USBToggle.On = false;
    }

    private void StopUSBServer()
    {
        Debug.Log("Stopping USB Server.");
        server.Stop();
        Debug.Log("USB Server stopped.");

        CancelInvoke("TerminateConnectionNow");
    }

    private void OnDestroy()
    {
        if (server != null && server.Active)
        {
            StopUSBServer();
        }
    }

    private void Update()
    {
        if (!serverOn)
        {
            return;
        }

        checkForMessages();
    }

    private void checkForMessages()
    {
        if (server == null || !server.Active)
        {
            return;
        }

        // Check for telepathy messages
        while (server.GetNextMessage(out Message msg))
        {
            // Since the connected client is kept (and messages from $noConnection accepted),
            // all messages are from the active connectedClient (if existing)
            if (msg.connectionId == connectedClient)
            {
                lastReceivedMessageTimestamp = Time.time;
            }
            switch (msg.eventType)
            {
                case TelepathyVTS.EventType.Connected:
                    ClientConnected(msg);
                    break;
                case TelepathyVTS.EventType.Data:
                    ReceivedMessage(msg);
                    break;
                case TelepathyVTS.EventType.Disconnected:
                    ClientDisconnected(msg);
                    break;
            }
        }
        SendMessageOverUSB();
    }


    private void ClientConnected(Message msg)
    {
        Debug.Log($"USB client [{msg.connectionId}] connected.");
        lastReceivedMessageTimestamp = Time.time;
        if (connectedClient == -1024)
        {
            connectedClient = msg.connectionId;
        }
        else
        {
            Debug.Log($"USB client [{connectedClient}] disconnected because of new client [{msg.connectionId}].");
            server.Disconnect(connectedClient);
            connectedClient = msg.connectionId;
        }
    }

    private void ClientDisconnected(Message msg)
    {
        Debug.Log($"USB client [{msg.connectionId}] disconnected.");
        if (msg.connectionId == connectedClient)
        {
            connectedClient = -1024;
        }
    }


    private void ReceivedMessage(Message msg)
    {
        VTubeStudioNetworkMessage messageReceived = null;
        try
        {
            messageReceived = VTubeStudioNetworkMessage.JSONDeserialize(Encoding.UTF8.GetString(msg.data));
        }
        catch
        {
            messageReceived = null;
        }

        if (messageReceived == null)
        {
            if (!printedDeserializationFailedMessage)
            {
                Debug.LogError("Failed to deserialize data received via USB. Make sure the iPhone/iPad app and PC/Mac app are both updated to the newest version.");
                printedDeserializationFailedMessage = true;
            }

            return;
        }

        if (messageReceived.Command == VTubeStudioNetworkMessage.VTSNetworkCommand.CalibrateCamera)
        {
            if (PlatformHelper.IsIphone)
            {
                Debug.Log("VTube Studio server requested camera calibration.");
                CalibARKit.StartQuickCalibration();
            }
        }

        if (messageReceived.Command == VTubeStudioNetworkMessage.VTSNetworkCommand.ModelData)
        {
            if (PlatformHelper.IsIphone)
            {
                VTSModelReceiver.ReceivedModelMessage(messageReceived);
            }
        }
    }


    public bool USBClientConnected()
    {
        return serverOn && server != null && server.Active && connectedClient != -1024;
    }


    public void UpdateFaceTrackingData(bool faceFound, FaceTrackingData newFace, FaceParameters newFaceParameters)
    {
        if(!USBClientConnected())
        {
            // No client connected
            return;
        }
        this.faceFound = faceFound;

        if (newFace != null)
        {
            face = newFace;
        }

        if (newFaceParameters != null)
        {
            faceParameters = newFaceParameters;
        }

        faceUpdateAvailable = true;
    }


    private void SendMessageOverUSB()
    {
        if(!server.Active || !USBClientConnected())
        {
            return;
        }

        faceUpdateAvailable = false;

        VTubeStudioNetworkMessage sendMessageObject = new VTubeStudioNetworkMessage();
        sendMessageObject.Ver = 0;
        sendMessageObject.Type = VTubeStudioNetworkMessage.MessageType.FaceTrackingUpdate;
        sendMessageObject.Command = VTubeStudioNetworkMessage.VTSNetworkCommand.None;

        sendMessageObject.found = faceFound;

        sendMessageObject.Time = TimeHelper.UnixTimestampMilliseconds();

        if (faceFound && face != null && faceParameters != null)
        {
            sendMessageObject.Data = faceParameters
                .GetAll()
                .Select(x => new NetworkFaceTrackingParamDTO(x.Key, x.Value))
                .ToList();
        }
        else
        {
            sendMessageObject.Data = new List<NetworkFaceTrackingParamDTO>();
        }

        sendMessageObject.Hotkey = HKManager.ReadLastOnScreenHotkey();

        string JSONtext = JSONSerializable<VTubeStudioNetworkMessage>.JSONSerialize(sendMessageObject, false);
        byte[] data = Encoding.UTF8.GetBytes(JSONtext);
        server.Send(connectedClient, data);
    }
}
