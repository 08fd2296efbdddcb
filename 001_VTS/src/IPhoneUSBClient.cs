/*
 * Connects the desktop app to an iOS device over USB through the libimobiledevice bindings,
 * receives face-tracking JSON packets on a background task, and turns them into face parameters
 * and hotkey presses on the main thread. Turning the USB switch on schedules StartUSBClient, which
 * loads the native libraries once and then either silently reconnects to the device saved in
 * config or shows a device selection dialog; ConnectDevice then runs on a repeating timer until a
 * connection is open. The receiver task stores each packet in a shared static buffer under
 * bufferLock and raises faceUpdateReady, which Update consumes once per packet. Outgoing commands
 * wait in a queue and are written by the receiver task after each packet, each prefixed with a
 * 4-byte big-endian length. A once-per-second timer updates the status UI and resets the packet
 * counter.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Colors;

using InfoWindowNamespace;
using iMobileDevice;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;
using iMobileDevice.Plist;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Most connection state is static because the static receiver task reads and writes it alongside
/// the instance methods on the main thread.
/// </summary>
public class IPhoneUSBClient : MonoBehaviour
{
    [HideInInspector] public HotkeyManager HKManager;

    [SerializeField] public InfoWindow InformationWindow;

    [SerializeField] public LeanToggle USBToggle, NetworkToggle;

    [SerializeField] public RawImage StatusImage;
    [SerializeField] public TextMeshProUGUI StatusText;
    [SerializeField] public ItemSelectionWindow SelectionWindow;
    [SerializeField] public ConfigTab_Hotkeys HotkeyTab;
    [SerializeField] public Animator USBCatConnectAnimator;
    [SerializeField] public GameObject USBConnectionConfigCard, USBSwitchClickBlocker;

    [SerializeField] public IPhoneNetworkRelay iPhoneNetworkRelay;

    /// <summary>
    /// Passed to the selection window and compared in OnItemSelectionEventOver to recognise the
    /// device-choice result.
    /// </summary>
    private string USBClientSelectedEventID =
        ItemSelectionWindow.EventID("USBClientSelectedEventID");

    /// <summary>
    /// Replaced as a whole by each packet that parses; keeps the previous value between packets and
    /// is null before the first.
    /// </summary>
    private FaceParameters faceParams;
    private bool faceFound;
    private const string APP_LABEL = "VTubeStudio";

    /// <summary>
    /// Seconds between ConnectDevice retries, and also how long the switch click blocker stays up
    /// after a toggle.
    /// </summary>
    private const float USB_RETRY_EVERY_SECONDS = 0.85f;

    /// <summary>
    /// Set on the first StartUSBClient call and kept in statics so the receiver task can reach
    /// them.
    /// </summary>
    private static IiDeviceApi deviceApi;
    private static ILockdownApi lockdownApi;
    /// <summary>
    /// Incremented once per receiver loop pass and read-and-reset each second by
    /// updateUSBClientStatusOnUI, so the UI shows roughly passes per second.
    /// </summary>
    private volatile static int receivedDataPackets = 0;
    /// <summary>
    /// Latest packet including its 4-byte header; the receiver swaps in a new array under
    /// bufferLock rather than writing into this one.
    /// </summary>
    private static byte[] buffer = new byte[10240];
    private static volatile object bufferLock = new object();

    /// <summary>
    /// Count of valid bytes in buffer; 0 before any packet arrives.
    /// </summary>
    private static uint receivedDataSize = 0;
    /// <summary>
    /// Mirrors the USB switch; the receiver loop exits at its next pass once this is false.
    /// </summary>
    private static volatile bool clientOn = false;
    /// <summary>
    /// Recomputed each second by the UI timer; gates both accepting and sending commands.
    /// </summary>
    private static bool isRunningAndConnected = false;

    private bool printedDeserializationFailedMessage = false;

    private bool isInitialized = false, loadedLibraries = false;

    private string currentDeviceID = null, currentDeviceName = null;
    private static iDeviceHandle currentDeviceHandle = null;
    private LockdownClientHandle currentLockdownHandle = null;

    /// <summary>
    /// Non-null only while a connection is open; ConnectDevice skips while it is set, and the
    /// receiver nulls it on failure, so the same repeating ConnectDevice opens a new connection.
    /// </summary>
    private static volatile iDeviceConnectionHandle currentConnectionHandle = null;

    /// <summary>
    /// A new source is created for each connection; the receiver loop itself stops on clientOn, not
    /// on this token.
    /// </summary>
    private static CancellationTokenSource receiverCancelTokenSrc = null;
    /// <summary>
    /// faceUpdateReady is set per packet and cleared by receivedMessage so each packet is parsed at
    /// most once. While initialConnection is true, connect failures are shown to the user and turn
    /// the switch off; after the first packet or during silent auto-reconnect they just retry.
    /// </summary>
    private static volatile bool faceUpdateReady = false, initialConnection = false;

    void Start()
    {
        // Only desktop builds use USB; on other platforms the connect animation and this component
        // are destroyed.
        if (PlatformHelper.IsDesktop)
        {
            commandsForSmartphone = new ConcurrentQueue<VTubeStudioNetworkMessage>();

            USBConnectionConfigCard.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1125);

            AutoStartClientOnAppStart();

            // First status refresh after 6.65 seconds, then every second.
            InvokeRepeating(nameof(updateUSBClientStatusOnUI), 6.65f, 1f);
            return;
        }

        UnityEngine.Object.Destroy(USBCatConnectAnimator.gameObject);
        UnityEngine.Object.Destroy(this);
    }

    private int secondsConnecting = 0;
    private int jsonReceiveErrorCount = 0;

    private bool hasShownITunesWarning = false;

    private bool requestedUSBAutostart;

    /// <summary>
    /// If the switch was left on last time, restores the previous device ID and name so
    /// StartUSBClient can reconnect without the dialog; the value returned by SetToggle then
    /// overwrites requestedUSBAutostart.
    /// </summary>
    private void AutoStartClientOnAppStart()
    {
        requestedUSBAutostart = ConfigManager.GetBool(ConfigManager.C_USB_CONNECTION_ON_PC, false);

        if (requestedUSBAutostart)
        {
            Debug.Log("Trying to auto-connect via USB because it was left on last time.");

            currentDeviceID = ConfigManager.GetString(ConfigManager.C_USB_PREVIOUS_DEVICE_ID, "");
            currentDeviceName = ConfigManager.GetString(ConfigManager.C_USB_PREVIOUS_DEVICE_NAME, "");
        }

        requestedUSBAutostart = ConfigManager.SetToggle(USBToggle, ConfigManager.C_USB_CONNECTION_ON_PC);
    }

    /// <summary>
    /// Picks one of three states: on and connected, on and still connecting, or off.
    /// </summary>
    private void updateUSBClientStatusOnUI()
    {
        string dataPacketsStr = receivedDataPackets.ToString();
        // Reset so the next tick counts only the following second.
        receivedDataPackets = 0;
        isRunningAndConnected = false;
        if (clientOn && currentConnectionHandle != null)
        {
            secondsConnecting = 0;
            StatusImage.color = Colors.Color.ConnectionSuccess;
            StatusText.text = string.Format(L.GetString("usb_connected_got_data"), dataPacketsStr);
            USBCatConnectAnimator.SetBool("connected", true);
            isRunningAndConnected = true;
        }

        else if (clientOn && currentConnectionHandle == null)
        {
            // Counts ticks spent waiting for a connection; reset to 0 in the other two states.
            secondsConnecting++;

            StatusImage.color = Colors.Color.ConnectionInProgress;
            StatusText.text = L.GetString("usb_currently_connecting");

            USBCatConnectAnimator.SetBool("connected", false);

            // Queued commands are dropped while no connection is open, so none are left waiting
            // when a connection later opens.
            while (!commandsForSmartphone.IsEmpty)
            {
                commandsForSmartphone.TryDequeue(out var _);
            }

            if (secondsConnecting == 10 && !hasShownITunesWarning)
            {
                hasShownITunesWarning = true;
            }

            faceFound = false;
        }
        else
        {
            secondsConnecting = 0;

            StatusImage.color = Colors.Color.ConnectionOff;
            StatusText.text = L.GetString("usb_disconnected");

            USBCatConnectAnimator.SetBool("connected", false);
            faceFound = false;

            while (!commandsForSmartphone.IsEmpty)
            {
                commandsForSmartphone.TryDequeue(out VTubeStudioNetworkMessage _);
            }
        }
    }

    /// <summary>
    /// Created in Start on desktop; filled by SendCommandToClient on the main thread and drained by
    /// the receiver task.
    /// </summary>
    private static ConcurrentQueue<VTubeStudioNetworkMessage> commandsForSmartphone;

    public bool USBActivated()
    {
        return USBToggle.On;
    }

    void Update()
    {
        // The lock keeps the receiver from swapping buffer or receivedDataSize mid-decode. This
        // runs every frame, but receivedMessage returns at once unless a new packet arrived; a
        // 104-byte packet gives a 100-byte JSON string.
        lock (bufferLock)
        {
            // The first 4 bytes of the received packet are a header and are skipped; the text
            // after them is the JSON payload (none before the first packet).
            string faceMsg = Encoding.UTF8.GetString(buffer, 4, Math.Max((int)receivedDataSize - 4, 0));
            receivedMessage(faceMsg);
        }
    }

    /// <summary>
    /// Parses one payload, triggers any hotkey it carries, rebuilds faceParams from its parameter
    /// list and relays the message onward.
    /// </summary>
    void receivedMessage(string faceMsg)
    {
        if (!faceUpdateReady)
        {
            return;
        }

        // Cleared before parsing, so a payload that fails to parse is dropped instead of retried
        // every frame.
        faceUpdateReady = false;

        VTubeStudioNetworkMessage NetMessage;
        try
        {
            NetMessage =
                JSONSerializable<VTubeStudioNetworkMessage>.JSONDeserialize(faceMsg);
        }
        catch
        {
            // Logs the full payload for the first two failures, only the failure number for
            // failures 2 to 9, and nothing afterward; the counter is not reset in this method.
            if (jsonReceiveErrorCount == 0 || jsonReceiveErrorCount == 1)
            {
                Debug.Log("[USB] Error while deserializing USB payload: " + faceMsg);
            }
            else if (jsonReceiveErrorCount < 10)
            {
                Debug.Log("[USB] Error while deserializing USB payload #" + jsonReceiveErrorCount);
            }

            jsonReceiveErrorCount++;

            return;
        }

        int hkID = NetMessage.Hotkey;
        // A Hotkey of -1 means the message carries no hotkey.
        if (hkID != -1)
        {
            Debug.Log("Received hotkey from smartphone: " + hkID);
            HotkeyTab.OnScreenButtonWithIdClicked(hkID);
        }

        faceFound = NetMessage.found;

        // The parameter list is collected first so FaceParameters is built for exactly this
        // message's parameters; values are added in a second pass.
        List<FaceTrackingParamInfo.FaceTrackingParam> validFaceParams =
            new List<FaceTrackingParamInfo.FaceTrackingParam>();
        foreach (var param in NetMessage.Data)
        {
            validFaceParams.Add(param.p);
        }

        faceParams = new FaceParameters(validFaceParams);

        faceParams.timestamp = NetMessage.Time;

        foreach (var param in NetMessage.Data)
        {
            faceParams.TryAddValue(param.p, param.v);
        }

        if (iPhoneNetworkRelay != null)
        {
            // Marks the message as coming from USB before it is relayed to other instances.
            NetMessage.USB = 1;
            iPhoneNetworkRelay.queueTrySendToOtherInstances(NetMessage);
        }
    }

    public FaceParameters GetFaceParameters()
    {
        return faceParams;
    }

    public bool GetFaceFound()
    {
        return faceFound;
    }

    /// <summary>
    /// Cancels pending connect retries, blocks the switch for USB_RETRY_EVERY_SECONDS, saves the
    /// new state, then starts or stops the client after 0.4 seconds.
    /// </summary>
    public void USBSwitchToggled(bool on)
    {
        CancelInvoke(nameof(ConnectDevice));

        USBSwitchClickBlocker.SetActive(true);
        Invoke(nameof(allowTogglingSwitch), USB_RETRY_EVERY_SECONDS);

        clientOn = on;
        // Makes the next connect failures visible to the user.
        initialConnection = true;
        isRunningAndConnected = false;

        ConfigManager.SetBool(ConfigManager.C_USB_CONNECTION_ON_PC, on);

        if (clientOn)
        {
            InformationWindow.ShowInfo(L.GetString("ios_usb_hotspot_off"),
                string.Empty,
                true,
                false);
            Invoke(nameof(StartUSBClient), 0.4f);
        }
        else
        {
            // Cleared so that turning the switch on again shows the dialog instead of a silent
            // reconnect.
            requestedUSBAutostart = false;
            Invoke(nameof(StopUSBClient), 0.4f);
        }
    }

    void allowTogglingSwitch()
    {
        USBSwitchClickBlocker.SetActive(false);
    }

    /// <summary>
    /// The first call loads the native libraries and lists devices once, turning the switch off if
    /// either step fails. Every call then turns off the network toggle and either starts silent
    /// reconnect attempts or shows the device dialog.
    /// </summary>
    void StartUSBClient()
    {
        if (!isInitialized)
        {
            if (!loadedLibraries)
            {
                Debug.Log("[USB] Initializing USB...");
                if (NativeLibraries.LibraryFound)
                {
                    Debug.LogError("[USB] Native libraries for USB connection not found.");
                    InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: Native libraries for USB connection not found.");
                    USBToggle.TurnOff();
                    return;
                }

                NativeLibraries.Load();

                deviceApi = LibiMobileDevice.Instance.iDevice;
                deviceApi.idevice_set_debug_callback(OnDeviceDebug);

                lockdownApi = LibiMobileDevice.Instance.Lockdown;

                loadedLibraries = true;
            }

            int deviceCount = 0;
            // The list is fetched only to check that the call succeeds and to log the device IDs.
            iDeviceError ret = deviceApi.idevice_get_device_list(out var deviceList, ref deviceCount);
            if (ret.IsError())
            {
                String url = "https://support.apple.com/HT203188";

                Debug.LogError(
                    "[USB] Error while trying to query USB devices: " + ret + ". This most likely means AppleMobileDeviceService isn't running." +
                    "\nThis should get started automatically with Windows/macOS, so check Google for a solution if it doesn't. Starting iTunes should fix this temporarily.");
                InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: " + ret + " - AppleMobileDeviceService may not be running.\n" + url, url);
                USBToggle.TurnOff();
                return;
            }

            foreach (string deviceID in deviceList)
            {
                Debug.Log("[USB] Found iOS USB device: " + deviceID);
            }

            Debug.Log("[USB] Initialization done.");
            isInitialized = true;
        }

        if (NetworkToggle.On)
        {
            Debug.Log("[USB] Stopping normal network connection before starting USB connection.");
            NetworkToggle.TurnOff();
        }

        if (requestedUSBAutostart)
        {
            requestedUSBAutostart = false;
            // With initialConnection false, failed silent attempts keep retrying instead of
            // turning the switch off.
            initialConnection = false;

            Debug.Log($"[USB] Trying to silently auto-connect to USB device \"{currentDeviceName}\" with ID {currentDeviceID}");
            // First attempt after 1.1 seconds, then every 0.85 seconds; each attempt returns early
            // once a connection is open.
            InvokeRepeating(nameof(ConnectDevice), 1.1f, USB_RETRY_EVERY_SECONDS);
        }
        else
        {
            ShowDeviceSelctionDialog();
        }
    }

    /// <summary>
    /// Registered with the native library in StartUSBClient; messages are discarded. OnDestroy
    /// unregisters it.
    /// </summary>
    private static void OnDeviceDebug(IntPtr message)
    {
    }

    /// <summary>
    /// Parallel lists: dialog entry i belongs to iOSDeviceIDs[i], and OnItemSelectionEventOver
    /// looks up the ID by the selected index.
    /// </summary>
    List<ItemSelectionWindowEntry> iOSDeviceSelectionItems = new List<ItemSelectionWindowEntry>();
    List<string> iOSDeviceIDs = new List<string>();

    /// <summary>
    /// For each listed device, opens a device handle and a lockdown session with a handshake to
    /// read its name. Only devices whose name was read are added, to both lists together, which
    /// keeps their indices aligned. When the list call returns NoDevice, the dialog is still shown
    /// with whatever entries there are.
    /// </summary>
    void ShowDeviceSelctionDialog()
    {
        Debug.Log("[USB] Querying list of iOS USB devices.");

        int deviceCount = 0;
        iDeviceError ret = deviceApi.idevice_get_device_list(out var deviceList, ref deviceCount);

        if (ret == iDeviceError.NoDevice)
        {
            Debug.Log("[USB] No connected iOS device has been found.");
        }
        else if (ret.IsError())
        {
            Debug.LogError("[USB] Error reading iOS devices: Error code " + (int)ret);
            USBToggle.TurnOff();
            InformationWindow.ShowInfo(L.GetString("usb_error_listing_devices"));
            ret.ThrowOnError();
            return;
        }
        else
        {
            Debug.Log($"[USB] Found {deviceCount} connected iOS devices.");
        }

        iOSDeviceSelectionItems.Clear();
        iOSDeviceIDs.Clear();

        int valid_devices_count = 0;
        foreach (string deviceID in deviceList)
        {
            Debug.Log("[USB] Querying USB device with ID " + deviceID);

            iDeviceHandle deviceHandle = null;
            LockdownClientHandle lockdownHandle = null;
            iDeviceError newDeviceRet = deviceApi.idevice_new(out deviceHandle, deviceID);
            if (!newDeviceRet.IsError())
            {
                LockdownError retrieveRes = lockdownApi.lockdownd_client_new_with_handshake(deviceHandle, out lockdownHandle, APP_LABEL);
                if (!retrieveRes.IsError())
                {
                    retrieveRes = lockdownApi.lockdownd_get_device_name(lockdownHandle, out var deviceName);
                    if (!retrieveRes.IsError())
                    {
                        Debug.Log($"[USB] Found iOS device ({valid_devices_count + 1}): {deviceName} (ID={deviceID})");
                        float censorProbability = 0.9f; // 90% of characters will be censored.
                        // Only the censored form goes into the dialog entry; the raw name appears
                        // only in the log line above.
                        deviceName = StringHelper.Censor(deviceName, "*", 4, censorProbability);

                        iOSDeviceIDs.Add(deviceID);
                        iOSDeviceSelectionItems.Add(new ItemSelectionWindowEntry() { title = deviceName, selectable = true, preSelected = false });
                        valid_devices_count++;
                    }
                    else
                    {
                        Debug.Log($"[USB] Failed to get name from device. Error type: \"{retrieveRes}\" " +
                                  $"Is it paired with this PC/Mac and unlocked? (ID={deviceID}, PairingError={retrieveRes.IsPairingError()})");
                        if (retrieveRes.IsPairingError())
                        {
                            InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: " + retrieveRes);
                        }
                        else
                        {
                            InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: " + retrieveRes);
                        }
                    }
                }
                else
                {
                    Debug.Log($"[USB] Failed to get name from device. Error type: \"{retrieveRes}\" " +
                              $"Is it paired with this PC/Mac and unlocked? (ID={deviceID}, PairingError={retrieveRes.IsPairingError()})");
                    if (retrieveRes.IsPairingError())
                    {
                        InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: " + retrieveRes);
                    }
                    else
                    {
                        InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: " + retrieveRes);
                    }
                }
            }
            else
            {
                Debug.Log("[USB] Error creating iOS device object.");
                InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: " + newDeviceRet);
            }

            // Both handles are disposed whether or not the name query succeeded.
            if (deviceHandle != null)
            {
                deviceHandle.Dispose();
            }

            if (lockdownHandle != null)
            {
                lockdownHandle.Dispose();
            }
        }

        string choose_a_device_message = L.GetString("ios_device_list_select");
        SelectionWindow.ShowForResult(USBClientSelectedEventID, choose_a_device_message, iOSDeviceSelectionItems);
    }

    /// <summary>
    /// selectedID indexes iOSDeviceIDs. A confirmed choice starts repeating ConnectDevice after 0.1
    /// seconds; cancelling turns the switch off.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (eventID.Equals(USBClientSelectedEventID))
        {
            if (success)
            {
                currentDeviceID = iOSDeviceIDs[selectedID];
                currentDeviceName = selectedString;
                Debug.Log("[USB] Selected device \"" + currentDeviceName + "\" with ID " + currentDeviceID);
                InvokeRepeating(nameof(ConnectDevice), 0.1f, USB_RETRY_EVERY_SECONDS);
            }
            else
            {
                Debug.Log("[USB] No iOS device selected. Aborting USB connection.");
                USBToggle.TurnOff();
            }
        }
    }

    /// <summary>
    /// Runs on a repeating timer. It does nothing while a connection is open or the switch is off,
    /// so the same timer also reconnects after the receiver drops the connection.
    /// </summary>
    private void ConnectDevice()
    {
        if (currentConnectionHandle != null || !clientOn)
        {
            return;
        }

        if (initialConnection)
        {
            Debug.Log("[USB] Attempting to initiate connection to device with ID " + currentDeviceID);
        }

        // Saved before every attempt so the next app start can reconnect to this device.
        ConfigManager.SetString(ConfigManager.C_USB_PREVIOUS_DEVICE_ID, currentDeviceID);
        ConfigManager.SetString(ConfigManager.C_USB_PREVIOUS_DEVICE_NAME, currentDeviceName);

        currentDeviceHandle = null;
        // This handle stays open for the whole connection; abortConnection disposes it.
        iDeviceError ret = deviceApi.idevice_new(out currentDeviceHandle, currentDeviceID);
        if (currentDeviceHandle == null || currentDeviceHandle.IsInvalid || ret.IsError())
        {
            if (initialConnection)
            {
                Debug.LogError("[USB] Error connecting to iOS device: Error code " + (int)ret);
            }

            if (initialConnection)
            {
                USBToggle.TurnOff();
                InformationWindow.ShowInfo(L.GetString("usb_error_listing_devices"));
                ret.ThrowOnError();
            }

            return;
        }


        // Opens a connection to port 25561 on the device; the handle goes into the static field
        // the receiver task reads.
        iDeviceError connectRet = deviceApi.idevice_connect(currentDeviceHandle, (ushort)25561, out currentConnectionHandle);

        if (connectRet != iDeviceError.Success ||
            currentDeviceHandle == null ||
            currentConnectionHandle.IsClosed ||
            currentConnectionHandle.IsInvalid)
        {
            if (initialConnection) Debug.LogError($"[USB] Error connecting USB device \"{currentDeviceName}\".");
            if (currentConnectionHandle != null) currentConnectionHandle.Dispose();
            if (currentDeviceHandle != null) currentDeviceHandle.Dispose();
            currentConnectionHandle = null;
            currentDeviceHandle = null;

            // On the first attempt a failure clears the chosen device and turns the switch off; on
            // later attempts the handles are released and the next timer tick tries again.
            if (initialConnection)
            {
                currentDeviceID = string.Empty;
                currentDeviceName = string.Empty;
                InformationWindow.ShowInfo(L.GetString("usb_connect_failed") + "\n\nError: " + connectRet);
                USBToggle.TurnOff();
            }
            return;
        }

        Debug.Log($"[USB] Connected USB device \"{currentDeviceName}\".");
        // Cancels any previous token source before the new receiver is started.
        receiverCancelTokenSrc?.Cancel();
        receiverCancelTokenSrc = new CancellationTokenSource();

        clientOn = true;
        asyncDebug("[USB] Starting asynchronous USB receiver thread.");

        Task.Run(() => ReceiveUSBDataAsync(receiverCancelTokenSrc.Token));
    }

    /// <summary>
    /// Each pass blocks in idevice_connection_receive, publishes the bytes to the shared buffer,
    /// sends them back, then flushes queued commands. It exits when clientOn is false or a receive
    /// fails, disposing and nulling the connection handle in both cases; the UI then shows
    /// connecting and ConnectDevice can open a new connection.
    /// </summary>
    private static async void ReceiveUSBDataAsync(CancellationToken cancelToken)
    {
        asyncDebug("[USB] Asynchronous USB receiver thread started.");
        while (true)
        {
            if (!clientOn)
            {
                if (currentConnectionHandle != null) currentConnectionHandle.Dispose();
                currentConnectionHandle = null;
                asyncDebug("[USB] USB turned off. Disconnecting.");
                break;
            }

            receivedDataPackets++;
            uint recv_bytes = 0;
            // A fresh array on each pass, so the copy handed to buffer cannot change afterwards.
            byte[] recvBuffer = new byte[10240]; // Needs to be at least 5 bytes (4-byte header + 1 byte payload).
            iDeviceError retReceiveUSB = deviceApi.idevice_connection_receive(
                                                        currentConnectionHandle,
                                                        recvBuffer,
                                                        (uint)recvBuffer.Length,
                                                        ref recv_bytes);
            if (retReceiveUSB != iDeviceError.Success)
            {
                if (currentConnectionHandle != null) currentConnectionHandle.Dispose();
                currentConnectionHandle = null;
                asyncDebug("[USB] Failed to receive data from device: " + retReceiveUSB);
                break;
            }

            lock (bufferLock)
            {
                // Size, array and ready flag are set together under the lock, so Update always
                // sees a matching size and buffer.
                receivedDataSize = recv_bytes;
                buffer = recvBuffer.ToArray();
                faceUpdateReady = true;
                // The first packet ends the initial phase, so later connection drops are retried
                // silently.
                initialConnection = false;
            }

            // This is done because the USB connection sometimes keeps sending the same data.
            uint sent_bytes = 0;
            // The reply is the received bytes unchanged, the same length as received.
            deviceApi.idevice_connection_send(currentConnectionHandle,
                recvBuffer,
                    recv_bytes,
                ref sent_bytes);

            sendCommandToClient();
        }
    }

    /// <summary>
    /// Called 0.4 seconds after the switch is turned off.
    /// </summary>
    private void StopUSBClient()
    {
        abortConnection();
    }

    /// <summary>
    /// Drains the queue on the receiver task. Each command becomes UTF-8 JSON prefixed by its
    /// length; a 37-byte payload is sent as 00 00 00 25 followed by the payload, 41 bytes in all.
    /// Commands dequeued while not connected are discarded.
    /// </summary>
    private static void sendCommandToClient()
    {
        while (!commandsForSmartphone.IsEmpty)
        {
            if (commandsForSmartphone.TryDequeue(out VTubeStudioNetworkMessage commandForSmartphone) &&
                isRunningAndConnected && clientOn && currentConnectionHandle != null && commandForSmartphone != null)
            {
                byte[] payload = Encoding.UTF8.GetBytes(JSONSerializable<VTubeStudioNetworkMessage>.JSONSerialize(commandForSmartphone, false));

                int msgLength = payload.Length;

                byte[] msgLengthBytes = BitConverter.GetBytes(msgLength);

                // BitConverter uses host byte order; reversing on little-endian hosts puts the
                // length in big-endian order.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(msgLengthBytes);
                }

                uint sent_bytes = 0;

                byte[] packet = msgLengthBytes.Concat(payload).ToArray();

                deviceApi.idevice_connection_send(currentConnectionHandle,
                    packet, (uint)msgLength + 4,
                    ref sent_bytes);
            }
        }
    }

    /// <summary>
    /// Queues a command only while connected and returns whether it was queued. The actual send
    /// happens on the receiver task after the device's next packet.
    /// </summary>
    public bool SendCommandToClient(VTubeStudioNetworkMessage clientCommand)
    {
        if (isRunningAndConnected && clientOn && currentConnectionHandle != null && clientCommand != null)
        {
            commandsForSmartphone.Enqueue(clientCommand);
            return true;
        }

        return false;
    }

    /// <summary>
    /// One-step coroutine so that Debug.Log runs on the main thread.
    /// </summary>
    private static IEnumerator debugOnMainThread(string debug)
    {
        Debug.Log(debug);
        yield return null;
    }

    /// <summary>
    /// Lets the receiver task log by handing the message to the main-thread dispatcher.
    /// </summary>
    private static void asyncDebug(string debug)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(debugOnMainThread(debug));
    }

    /// <summary>
    /// Setting clientOn false first makes the receiver loop exit at its next pass. Handles are
    /// disposed only while still open and valid, and the token source is cancelled and released.
    /// Called by StopUSBClient and OnDestroy.
    /// </summary>
    private static void abortConnection()
    {
        Debug.Log("[USB] Aborting USB connection.");
        clientOn = false;
        if (currentConnectionHandle != null && !currentConnectionHandle.IsClosed && !currentConnectionHandle.IsInvalid)
        {
            currentConnectionHandle.Dispose();
            currentConnectionHandle = null;
        }

        if (currentDeviceHandle != null && !currentDeviceHandle.IsClosed && !currentDeviceHandle.IsInvalid)
        {
            currentDeviceHandle.Dispose();
            currentDeviceHandle = null;
        }

        if (receiverCancelTokenSrc != null)
        {
            receiverCancelTokenSrc.Cancel();
            receiverCancelTokenSrc.Dispose();
            receiverCancelTokenSrc = null;
        }
    }

    public bool IsRunningAndConnected()
    {
        return isRunningAndConnected;
    }

    /// <summary>
    /// Runs only if the libraries were loaded; clearing the debug callback stops the native side
    /// from calling OnDeviceDebug.
    /// </summary>
    private void OnDestroy()
    {
        if (loadedLibraries)
        {
            abortConnection();
            if (deviceApi != null)
            {
                deviceApi.idevice_set_debug_callback(null);
            }
        }
    }
}
