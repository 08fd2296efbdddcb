/*
 * Runs the settings card for a mocopi motion-data receiver. It restores the saved on/off,
 * parameter-visibility and port settings, starts or stops the receiver, and reports the receiver's
 * state. Saved values load a few seconds after start-up, and invalid ports fall back to the
 * default before they reach the receiver. While the receiver is on, a repeating timer refreshes
 * the status, which shows a listen error, a connected frame rate, a pending state or off. Each
 * refresh also tells the parameter controller whether frames are arriving, and incoming bone data
 * is passed straight to that controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Lean.Gui;
using Live2D.Cubism.Core;
using InfoWindowNamespace;

public class VTSMocopiController : SingletonMonoBehaviour<VTSMocopiController>
{
    public const string LOG_TAG = "[Mocopi]";

    public const int DEFAULT_MOCOPI_PORT = 12351;
    private const string MOCOPI_HELP_URL = "https://help.example/wiki/Mocopi";

    public TextMeshProUGUI StatusText;
    public TMP_InputField PortInputField;
    public TextMeshProUGUI PortTextPlaceholder;
    public GameObject PortFieldClickBlocker;
    public LeanToggle OnOffToggle;
    public LeanToggle UseParamsToggle;

    public VTSMocopiReceiver VTSMocopiDataReceiver;
    public VTSMocopiParamController ParamController;
    public StatusIndicator MocopiStatusIndicator;
    public GameObject MocopiConfigCard;

    private int currentMocopiPort = DEFAULT_MOCOPI_PORT;
    private bool autoConnect = false;
    /// <summary>
    /// Static, so the static accessor at the end of the class can read it without an instance.
    /// </summary>
    private static bool showParams = false;

    /// <summary>
    /// Set only when starting the receiver throws, and cleared at the start of each setConnect
    /// call. It takes priority over every other status.
    /// </summary>
    private bool hadListenError = false;

    void Awake()
    {
        SingletonMonoBehaviour<VTSMocopiController>.InitializeSingleton(this);

        if (!PlatformHelper.SupportsMocopi)
        {
            MocopiConfigCard.SetActive(false);
        }
    }

    void Start()
    {
        // Invoke finds the method by its name, so this string must match loadInitialValues
        // exactly.
        Invoke("loadInitialValues", 4.81f);
    }

    void OnApplicationQuit()
    {
        // The receiver is only stopped when it is switched on, and any failure during shutdown is
        // ignored.
        if (autoConnect)
        {
            try
            {
                VTSMocopiDataReceiver.StopReceiving();
            }
            catch { }
        }
    }

    private void loadInitialValues()
    {
        PortTextPlaceholder.text = L.GetString("port_num_ms");

        autoConnect = ConfigManager.GetBool(ConfigManager.C_MOCOPI_CONNECT, false);
        showParams = ConfigManager.GetBool(ConfigManager.C_MOCOPI_SHOW_PARAMS, false);
        currentMocopiPort = ConfigManager.GetInt(ConfigManager.C_MOCOPI_PORT, DEFAULT_MOCOPI_PORT);

        // Settings are still read, but on unsupported platforms the receiver stays off and the
        // controls are left untouched.
        if (!PlatformHelper.SupportsMocopi)
        {
            autoConnect = false;
            return;
        }

        // Passes the stored port through the same validation as typed input. A bad stored value is
        // replaced and re-saved, and the receiver gets its port before it may be started below.
        PortChanged(currentMocopiPort.ToString());

        // SetWithoutNotify restores the toggles without firing Toggled_OnOff or
        // Toggled_ShowParams, which would rewrite the config.
        OnOffToggle.SetWithoutNotify(autoConnect);
        UseParamsToggle.SetWithoutNotify(showParams);

        StatusText.text = "...";
        PortFieldClickBlocker.SetActive(false);

        if (autoConnect)
        {
            Debug.Log($"{LOG_TAG} Mocopi receiver was left on last time VTube Studio was shut down. Will autostart...");
            setConnect(true);
        }
        else
        {
            Debug.Log($"{LOG_TAG} Mocopi receiver is off.");
        }

        updateUI();
    }

    public void Toggled_OnOff(bool isOn)
    {
        autoConnect = isOn;
        ConfigManager.SetBool(ConfigManager.C_MOCOPI_CONNECT, autoConnect);

        setConnect(isOn);

        updateUI();
    }

    public void Toggled_ShowParams(bool showTrackingParameters)
    {
        showParams = showTrackingParameters;
        ConfigManager.SetBool(ConfigManager.C_MOCOPI_SHOW_PARAMS, showParams);

        updateUI();
    }

    private void updateUI()
    {
        int receiverFPS = VTSMocopiDataReceiver.GetReceiverFPS();

        // Needs both the switch on and frames arriving. For example, switched on at 0 FPS shows
        // the connecting state.
        bool isConnected = autoConnect && receiverFPS > 0;
        
        // Text and indicator change only while the config window is visible, and
        // ConfigOpenedClosed refreshes them on open or close. The parameter controller is updated
        // regardless.
        if (ConfigWindowController.IsConfigWindowVisible())
        {
            if (hadListenError)
            {
                StatusText.text = L.GetString("failed_listen_start_error_port") + StringHelper.GetWithAlphaModified($" ({currentMocopiPort})", 0.51f);
                MocopiStatusIndicator.SetStatus(UIStatus.Failed);
            }
            else if (isConnected)
            {
                StatusText.text = L.GetString("client_connected_initial") + "\n" + L.GetString("mocopi_connected_motion_frame_rate") + " " + receiverFPS + " FPS";

                MocopiStatusIndicator.SetStatus(UIStatus.Success);
            }
            else if (autoConnect)
            {
                StatusText.text = L.GetString("now_connecting");

                MocopiStatusIndicator.SetStatus(UIStatus.Pending);
            }
            else
            {
                StatusText.text = L.GetString("client_disconnected");

                MocopiStatusIndicator.SetStatus(UIStatus.Off);
            }
        }

        setSpecialParamMocopiConnected(isConnected);
    }

    public void ConfigOpenedClosed()
    {
        updateUI();
    }

    private void setConnect(bool receiverOn)
    {
        Debug.Log($"{LOG_TAG} Turning {StringHelper.OnOff(receiverOn)} mocopi receiver.");

        hadListenError = false;

        // Clears earlier one-shot and repeating refreshes so that repeated toggling does not stack
        // several timers.
        if (IsInvoking("updateUI"))
        {
            CancelInvoke("updateUI");
        }

        if (receiverOn)
        {
            try
            {
                VTSMocopiDataReceiver.StartReceiving();
            }
            catch (Exception e)
            {
                string errorMessage = e == null || e.Message == null ? string.Empty : e.Message;
                string errorStackTrace = e == null || e.StackTrace == null ? string.Empty : e.StackTrace;
                Debug.LogError($"{LOG_TAG} Failed to start listening for mocopi data on port {currentMocopiPort}. Reason: {errorMessage}");
                Debug.LogError($"{LOG_TAG} Mocopi listener start error stacktrace: Exception {errorStackTrace}");

                // The error is recorded, but the repeating refresh below still starts so that the
                // failure stays on screen.
                hadListenError = true;
            }

            InvokeRepeating("updateUI", 0.25f, 0.9f);
            // Locks the port field while the receiver is on.
            PortFieldClickBlocker.SetActive(true);
        }
        else
        {
            try
            {
                VTSMocopiDataReceiver.StopReceiving();
            }
            catch { }

            PortFieldClickBlocker.SetActive(false);
        }

        updateUI();
        // Refreshes now and again shortly after, so the status catches up once the receiver has
        // started or stopped.
        Invoke("updateUI", 0.1433f);
    }

    public void PortChanged(string newPortString)
    {
        int portBefore = currentMocopiPort;
        if (newPortString == null)
        {
            newPortString = string.Empty;
        }

        int newPort;
        bool isValid = int.TryParse(newPortString, out newPort);
        // Accepts 11 to 65534. "8000" is kept, while "10", "65535", "abc" or an empty string
        // become 12351.
        isValid = isValid && newPort > 10 && newPort < 65535;

        if (!isValid)
        {
            newPort = DEFAULT_MOCOPI_PORT;
        }

        currentMocopiPort = newPort;
        // Saves when the port changed, or when the input was invalid, so a bad stored value is
        // overwritten.
        if (currentMocopiPort != portBefore || !isValid)
        {
            ConfigManager.SetInt(ConfigManager.C_MOCOPI_PORT, currentMocopiPort);
        }

        // Writes back the normalized number without firing the field's change event.
        PortInputField.SetTextWithoutNotify(currentMocopiPort.ToString().Trim());

        // The receiver is told on every call, even when the port is unchanged.
        VTSMocopiDataReceiver.ChangePort(currentMocopiPort);
    }

    public void clicked_helpConnect()
    {
        InfoWindow.Instance().ShowInfo(L.GetString("mocopi_help_connect"), MOCOPI_HELP_URL);
    }

    public void clicked_helpParams()
    {
        InfoWindow.Instance().ShowInfo(L.GetString("mocopi_help_show_params"), MOCOPI_HELP_URL);
    }

    public static bool ShowMocopiParameters()
    {
        return showParams;
    }

    public void NewDataArrivedFromMocopi(Dictionary<MocopiBoneID, MocopiBoneData> bones)
    {
        ParamController.NewDataArrivedFromMocopi(bones);
    }

    private void setSpecialParamMocopiConnected(bool isConnected)
    {
        ParamController.MocopiConnected(isConnected);
    }
}
