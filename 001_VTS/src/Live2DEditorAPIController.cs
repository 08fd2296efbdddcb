/*
 * Connects to the Live2D Cubism Editor's websocket API, authenticates with a stored or newly
 * granted token, and then sends the main model's parameter values to the editor each frame while
 * the editor shows a suitable view. Start defers loadLastAPIState, which restores saved settings
 * and the on-toggle; LateUpdate then retries the connection on a timer, ticks the socket, sends
 * values and polls the editor's model UID and view. Socket callbacks (onConnect, authDone,
 * onDisconnect and the error handlers) move ConnectionState and the authenticated flag, and nearly
 * every path ends in updateAPIStatusOnUI, which rebuilds the status text from that shared state.
 * Export notifications for physics and moc3 files fill the shared copyRequest, ask the user, copy
 * the files over the loaded model and reload it.
 */
using Live2D.Cubism.Core;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using VTS.Core;
using VTS.Unity;

/// <summary>
/// A MonoBehaviour whose public Toggled_*, Target*Changed and ShowAPIHelp_* methods serve the
/// settings UI, while the APIEvents_* methods let other code query the connection and sync state.
/// </summary>
public class Live2DEditorAPIController : MonoBehaviour
{


    // =================================================================================

    // The Live2D Cubism Editor is configured to send EditMode changes automatically with the API (asynchronous callback)
    // We also check every x seconds to make sure the EditMode is consistent (in case we got no async callback)

    // =================================================================================



    private const string EDITOR_API_HELP_URL = "https://help.example/wiki/Live2D-Cubism-Editor-Communication";
    /// <summary>
    /// Seconds Start waits, through Invoke, before loadLastAPIState reads config; until then
    /// doConnect stays false, so LateUpdate makes no connection attempt.
    /// </summary>
    private const float LIVE2D_EDITOR_API_START_DELAY = 4.758f;

    // when we can't connect to the editor for this many times, we stop printing messages each time we keep on not being able to connect.
    // instead we tell the user that we'll stop printing messages.
    public static int MAX_LOG_CONNECTION_ATTEMPTS = 6; 
    /// <summary>
    /// Static, so it is shared by every instance. It is set to zero on an initial connect, a
    /// successful connect or a successful authentication, and raised by one on each timed retry;
    /// connection logs print only while it is below MAX_LOG_CONNECTION_ATTEMPTS.
    /// </summary>
    public static int ConnectionAttempt = 0;

    private const float UPDATE_FPS_INTERVAL_SECONDS = 2.0F;

    // connection state and current edit mode
    [SerializeField]
    private Live2DEditorAPIConnectionState ConnectionState;
    /// <summary>
    /// Last view reported by polling or by the view-change event; it is set to Unknown on
    /// disconnect or when a reply cannot be parsed, and Unknown stops parameter sending in
    /// LateUpdate.
    /// </summary>
    [SerializeField]
    private Live2DEditorAPIViewType CurrentView;
    private VTubeStudioModelLoader modelLoader;
    /// <summary>
    /// True only when the editor's last model UID reply carried a UID of at least eight characters;
    /// the status text reads it.
    /// </summary>
    private bool modelLoadedInEditor;

    // we must authenticate first before we send parameters
    [SerializeField]
    private bool authenticated;
    /// <summary>
    /// Recomputed at the start of every LateUpdate from CurrentView and
    /// onlySendWhenPhysicsWindowIsActive; it gates sendValues and resetValues_Request.
    /// </summary>
    private bool shouldSendDataNow;

    // if the last request failed with PluginNotRegistered, we display an error in the UI even if we are actually authenticated
    // (we are authenticated but we don't have the permission to use the API!)
    private bool lastRequestHadAuthError;

    /// <summary>
    /// Lets the permission warning window appear once per connection; setConnect clears it.
    /// </summary>
    private bool hasShownWarningForPermissionCheckBox;

    // port/IP         
    private int Live2DEditorPort = 22033;
    /// <summary>
    /// Used only when useRemoteIP is on; otherwise setConnect targets loopback. TargetIPChanged
    /// keeps it a parsable address.
    /// </summary>
    private string Live2DEditorIP = "127.0.0.1";

    // model we are currently using (needed for `VTS.Core.CubismEditorInjectParamDataRequest`)
    private string modelUID;

    // websocket
    private Live2DEditorWebSocket websocket;
    /// <summary>
    /// Transport handed to Live2DEditorWebSocket.Initialize; it is recreated together with the
    /// socket on every setConnect.
    /// </summary>
    private WebSocketSharpImpl websocketImpl;
    /// <summary>
    /// Whether the user wants a connection. LateUpdate retries while it is true and the state is
    /// Disconnected, and the status shows a connection error instead of Off.
    /// </summary>
    private bool doConnect;
    /// <summary>
    /// Seconds since the last model UID and view poll; while connected, a poll happens once it
    /// reaches 1.13.
    /// </summary>
    private float timeCounter_ModelUUIDRequest;
    /// <summary>
    /// Seconds since the last retry check; LateUpdate resets it to zero at 6.87 whether or not a
    /// retry is made.
    /// </summary>
    private float timeCounter_Reconnect;

    // Newtonsoft JSON Utility
    private NewtonsoftJsonUtilityImpl jsonImpl = new NewtonsoftJsonUtilityImpl();

    // config options
    private bool sendParams;
    [SerializeField]
    private Live2DFileCopyRequest copyRequest = new Live2DFileCopyRequest(logger);
    private bool onlySendWhenPhysicsWindowIsActive;
    /// <summary>
    /// Read by setConnect, so a change takes effect on the next connection only.
    /// </summary>
    private bool useRemoteIP;
    private bool sendPhysics;
    /// <summary>
    /// When false, export notifications are logged and discarded.
    /// </summary>
    private bool useNotifications;

    // token
    private string apiToken;
    /// <summary>
    /// Base64 PNG of the small logo texture, encoded on the first authenticate and reused on every
    /// later one because the field is static.
    /// </summary>
    private static string logoBase64 = null;
    /// <summary>
    /// Must be static because the copyRequest field initializer passes it in, and a field
    /// initializer cannot read instance fields.
    /// </summary>
    private static UnityLive2EditorAPILoggerImpl logger = new UnityLive2EditorAPILoggerImpl();

    // register for new export event after every connect. so make a note whenever we successfuly registred.
    private bool registerNotificationsDone = false;

    //FPS count
    private int sendCounter_packets;
    /// <summary>
    /// Seconds and sendValues calls counted since the last rate update; after two seconds their
    /// ratio becomes currentFPS.
    /// </summary>
    private float sendCounter_time;
    private int currentFPS;

    //UI
    public Texture2D SmallVTubeStudioLogo;
    /// <summary>
    /// Destroyed in Awake on platforms without editor API support.
    /// </summary>
    public GameObject EditorAPIMainUICard;
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI IPText;
    public TMP_InputField PortInput;
    public TMP_InputField IPInput;
    public GameObject ClickBlocker;
    public StatusIndicator Live2DEditorAPIStatusIndicator;
    public Lean.Gui.LeanToggle Live2DCubismEditorAPIOnToggle;
    public Lean.Gui.LeanToggle SendParamToggle;
    public Lean.Gui.LeanToggle OnlySendWhenPhysicsWindowIsActiveToggle;
    public Lean.Gui.LeanToggle IncludePhysicsToggle;
    public Lean.Gui.LeanToggle RemoteIPToggle;
    public Lean.Gui.LeanToggle UseExportNotificationsToggle;

    // =================================================================================

    void Awake()
    {
        // remove editor API UI on platforms that don't support it
        if (!PlatformHelper.SupportsLive2DEditorAPI) { Destroy(EditorAPIMainUICard); }
    }

    /// <summary>
    /// The model loader is fetched before the platform check, so it is set on every platform; the
    /// rest resets state to disconnected, loopback and port 22033, then defers loading saved
    /// settings.
    /// </summary>
    void Start()
    {
        modelLoader = VTubeStudioModelLoader.Instance();
        if (!PlatformHelper.SupportsLive2DEditorAPI) { return; }

        ConnectionState = Live2DEditorAPIConnectionState.Disconnected;
        CurrentView = Live2DEditorAPIViewType.Unknown;
        ClickBlocker.SetActive(false);
        Live2DEditorPort = 22033;
        Live2DEditorIP = "127.0.0.1";
        // Only updates the IP field and label; the useRemoteIP field itself is set later by
        // loadLastAPIState.
        setUseRemoteIP(false);
        updateAPIStatusOnUI();
        // Invoke looks the method up by its name string, so renaming loadLastAPIState would stop
        // saved settings from loading without a compile error.
        Invoke("loadLastAPIState", LIVE2D_EDITOR_API_START_DELAY);

    }

    /// <summary>
    /// Drops any existing socket and starts a new connection. isInitialConnection is true from the
    /// on-toggle and false for timed retries from LateUpdate, and it decides whether
    /// ConnectionAttempt restarts at zero or counts up.
    /// </summary>
    private void setConnect(bool isInitialConnection)
    {
        if (!PlatformHelper.SupportsLive2DEditorAPI) { return; }

        // reset all states
        sendCounter_packets = 0;
        sendCounter_time = 0;
        currentFPS = 0;

        hasShownWarningForPermissionCheckBox = false;
        // Cleared so that LateUpdate re-registers for export and view events on this connection
        // until a physics registration reply arrives.
        registerNotificationsDone = false;
        doConnect = true;

        if (websocket != null)
        {
            websocket.Dispose();
        }

        websocket = new Live2DEditorWebSocket();
        websocketImpl = new WebSocketSharpImpl(logger);

        authenticated = false;
        shouldSendDataNow = false;
        // The state passes through Disconnected before Connecting; onConnect ignores calls that
        // arrive while the state is Disconnected.
        ConnectionState = Live2DEditorAPIConnectionState.Disconnected;

        // init
        websocket.Initialize(websocketImpl, jsonImpl, logger);

        ConnectionState = Live2DEditorAPIConnectionState.Connecting;
        CurrentView = Live2DEditorAPIViewType.Unknown;

        // The port is taken from the input field, not from config; parsePort falls back to 22033
        // on invalid text, and the field is rewritten with the port actually used.
        string portText = PortInput.text;
        Live2DEditorPort = parsePort(portText);

        PortInput.SetTextWithoutNotify(Live2DEditorPort.ToString());
        websocket.SetIPAddress(useRemoteIP ? Live2DEditorIP : "127.0.0.1");

        websocket.SetPort(Live2DEditorPort);

        // Trace with the default limit of 6: the toggle connects as attempt 0, each timed retry
        // makes it 1, 2 and so on, and the start message stops being logged once it reaches 6.
        if (isInitialConnection)
        {
            ConnectionAttempt = 0;
        }
        else
        {
            ConnectionAttempt++;
        }

        if (ConnectionAttempt < MAX_LOG_CONNECTION_ATTEMPTS)
        {
            logger.Log(string.Format("Starting connection attempt {0}.", ConnectionAttempt));
        }

        // onConnect starts authentication; onDisconnect and onConnectionError both clear the
        // per-connection state.
        websocket.Connect(onConnect, onDisconnect, onConnectionError);
        updateAPIStatusOnUI();
    }

    /// <summary>
    /// User-requested disconnect: clearing doConnect first stops LateUpdate from retrying, then the
    /// shared cleanup runs through onDisconnect.
    /// </summary>
    private void setDisconnect()
    {
        if (!PlatformHelper.SupportsLive2DEditorAPI) { return; }

        doConnect = false;
        if (websocket != null)
        {
            websocket.Dispose();
            websocket = null;
        }
        onDisconnect();
    }

    /// <summary>
    /// Shared cleanup for user disconnects, dropped sockets, connection errors and auth errors; it
    /// resets every per-connection field so the next setConnect starts from nothing. With websocket
    /// null, LateUpdate skips ticking and sending until the retry timer calls setConnect.
    /// </summary>
    private void onDisconnect()
    {
        // log only if we will print further connection logs
        if (ConnectionAttempt < MAX_LOG_CONNECTION_ATTEMPTS)
        {
            logger.Log("Disconnected from to API.");
        }

        ConnectionState = Live2DEditorAPIConnectionState.Disconnected;
        CurrentView = Live2DEditorAPIViewType.Unknown;
        shouldSendDataNow = false;
        modelLoadedInEditor = false;
        modelUID = string.Empty;
        // The socket is disposed and dropped here. setConnect disposes any socket it still
        // holds before making a new one, and setDisconnect disposes and drops it before calling this.
        if (websocket != null)
        {
            websocket.Dispose();
        }
        websocket = null;
        authenticated = false;

        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Cleans up first, then logs; the exception argument is not read.
    /// </summary>
    private void onConnectionError(Exception obj)
    {
        onDisconnect();

        // log only if we will print further connection logs
        if (ConnectionAttempt < MAX_LOG_CONNECTION_ATTEMPTS)
        {
            logger.LogError("Connection error. Make sure the API is activated in the Cubism Editor.");
        }

        updateAPIStatusOnUI();
    }

    private void onConnect()
    {
        // A connect callback that arrives after onDisconnect has already run finds the state
        // Disconnected and is ignored, so a dropped connection does not start authentication.
        if (ConnectionState == Live2DEditorAPIConnectionState.Disconnected) { return; }

        // A successful connect resets the counter so that later failures are logged again.
        ConnectionAttempt = 0;
        ConnectionState = Live2DEditorAPIConnectionState.Connected;

        logger.Log("Connected to to API. Authenticating...");
        authenticate();
    }

    /// <summary>
    /// Sends the auth request with the stored token, or with a null token so that the user must
    /// permit access in the editor; authDone or authError continues the flow.
    /// </summary>
    private void authenticate()
    {
        bool mustLog = ConnectionAttempt < MAX_LOG_CONNECTION_ATTEMPTS;

        authenticated = false;


        string loadedToken = ConfigManager.GetString(ConfigManager.C_LIVE2D_API_TOKEN, String.Empty);

        // Tokens shorter than eight characters count as absent and lead to a new token request.
        if (loadedToken != null && loadedToken.Length >= 8)
        {
            if (mustLog)
            {
                logger.Log("Attempting to use stored token to connect to API: " +
                    StringHelper.CensorAfterXChars(loadedToken, "*", 8, 128, "..."));
            }

            apiToken = loadedToken;
        }
        else
        {
            if (mustLog)
            {
                logger.Log("No token stored. Will request new token, user has to permit access in Live2D Editor.");
            }
            apiToken = null;
        }

        // Encoded once per run; the static field keeps it across reconnects.
        if (logoBase64 == null)
        {
            logoBase64 = Convert.ToBase64String(ImageConversion.EncodeToPNG(SmallVTubeStudioLogo));
        }

        const string path = "";

        long timestamp = TimeHelper.UnixTimestamp();

        CubismEditorAuthDataRequest requestData = new CubismEditorAuthDataRequest();
        requestData.Timestamp = timestamp;
        requestData.Data.Name = "VTube Studio";
        requestData.Data.Icon = logoBase64;
        requestData.Data.Path = path;
        requestData.Data.Token = apiToken;

        // The third type argument is the event type; plain requests pass their request type there,
        // while the register methods below pass an event type and a notification callback.
        websocket.Send<CubismEditorAuthDataRequest, CubismEditorAuthDataResponse, CubismEditorAuthDataRequest>(requestData, authDone, authError);

        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Disconnects after a failed auth, but doConnect stays set, so LateUpdate retries on its 6.87
    /// second timer and ConnectionAttempt counts those retries.
    /// </summary>
    private void authError(Live2DEditorErrorData authError)
    {
        if (ConnectionAttempt < MAX_LOG_CONNECTION_ATTEMPTS)
        {
            logger.LogError("Authentication error.");
        }

        // disconnect so that we don't get endless ping pong on error
        onDisconnect();
        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Stores the returned token, marks the session authenticated and subscribes to the physics and
    /// moc3 export events.
    /// </summary>
    private void authDone(CubismEditorAuthDataResponse authResponse)
    {
        logger.Log("Authentication done. Token: " + StringHelper.CensorAfterXChars(authResponse.Data.Token, "*", 8, 128, "..."));

        apiToken = authResponse.Data.Token;
        // Saved so the next authenticate sends it and the user is not asked again.
        ConfigManager.SetString(ConfigManager.C_LIVE2D_API_TOKEN, authResponse.Data.Token);
        authenticated = true;

        // we presume that we have a new token now, which means we can access all API events. reset the counter
        // so that we can still see logs telling us if the connection is successful.
        ConnectionAttempt = 0;

        // register for file export events
        registerForEvents_Physics();
        registerForEvents_Moc3();

        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Polled from LateUpdate every 1.13 seconds while connected; the reply decides whether
    /// parameters are sent and to which editor model.
    /// </summary>
    private void getCurrentModelUID()
    {
        CubismGetCurrentModelUIDRequest request = new CubismGetCurrentModelUIDRequest();

        websocket.Send<CubismGetCurrentModelUIDRequest, CubismGetCurrentModelUIDResponse, CubismGetCurrentModelUIDRequest>(request, modelUIDResponse, modelUIDError);
    }

    private void modelUIDResponse(CubismGetCurrentModelUIDResponse modelUIDResponse)
    {
        // A successful reply means the API permission is granted, so the permission error flag is
        // cleared.
        lastRequestHadAuthError = false;
        // A UID shorter than eight characters counts as no model; LateUpdate applies the same
        // length check before sending.
        modelLoadedInEditor = modelUIDResponse.Data != null && modelUIDResponse.Data.ModelUID != null && modelUIDResponse.Data.ModelUID.Length >= 8;
        modelUID = modelUIDResponse.Data.ModelUID;

        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Any error drops the model UID, which stops sending until a later poll succeeds.
    /// </summary>
    private void modelUIDError(Live2DEditorErrorData obj)
    {
        modelLoadedInEditor = false;
        modelUID = string.Empty;

        // we have a special case for a permission error because it's possible to get a successful authentication,
        // but not have the required permissons set to connect to the editor's API. 
        if (obj.Data.ErrorType.Equals(Live2DAPIErrorID.PluginNotRegistered.ToString()))
        {
            // With this set, the status text and APIEvents_IsConnected report not connected even
            // though authenticated is true.
            lastRequestHadAuthError = true;

            // Shown once per connection, because polling repeats this error every 1.13 seconds.
            if (!hasShownWarningForPermissionCheckBox)
            {
                logger.LogError("Plugin registration error during model UID request. Make sure the plugin has the permission toggle set in the Live2D Cubism Editor.");

                hasShownWarningForPermissionCheckBox = true;

                InfoWindowNamespace.InfoWindow.Instance().ShowInfo(
                   L.GetString("cubism_editor_auth_error_a") + "\n\n" + L.GetString("cubism_editor_auth_error_b"),
                   null, true, false, -1, "m_inf_b_1", null, true, false, false, null, null, null, null, showBean(), "ok_b_1");
            }
        }
        else
        {
            lastRequestHadAuthError = false;
        }

        updateAPIStatusOnUI();
    }
    /// <summary>
    /// Polled together with the model UID, so CurrentView is refreshed even when no view-change
    /// event arrives.
    /// </summary>
    private void getCurrentViewMode()
    {
        CubismGetCurrentViewTypeRequest request = new CubismGetCurrentViewTypeRequest();
        websocket.Send<CubismGetCurrentViewTypeRequest, CubismGetCurrentViewTypeResponse, CubismGetCurrentViewTypeRequest>(request, modeResponse, modeRequestError);
    }

    private void modeResponse(CubismGetCurrentViewTypeResponse editorModeResponse)
    {
        Live2DEditorAPIViewType editMode = Live2DEditorAPIViewType.Unknown;
        // Parsing ignores case, so a reply of "physics" maps to Physics; a null reply or an
        // unknown string gives Unknown, which stops sending.
        bool hasProperEditMode = editorModeResponse != null && editorModeResponse.Data != null && editorModeResponse.Data.EditMode != null &&
            Enum.TryParse(editorModeResponse.Data.EditMode, true, out editMode);

        CurrentView = hasProperEditMode ? editMode : Live2DEditorAPIViewType.Unknown;
        updateAPIStatusOnUI();
    }

    private void modeRequestError(Live2DEditorErrorData obj)
    {
        CurrentView = Live2DEditorAPIViewType.Unknown;
        updateAPIStatusOnUI();
    }

    private void checkStatus()
    {
        CubismEditorStateCheckRequest request = new CubismEditorStateCheckRequest();
        websocket.Send<CubismEditorStateCheckRequest, CubismEditorStateCheckResponse, CubismEditorStateCheckRequest>(request, checkRespone, checkError);
    }

    private void checkRespone(CubismEditorStateCheckResponse checkResponse)
    {
    }

    private void checkError(Live2DEditorErrorData obj)
    {
    }
    /// <summary>
    /// Subscribes to view changes. Each event updates CurrentView through
    /// eventNotification_EditorViewChanged, which, unlike modeResponse, does not rebuild the status
    /// text.
    /// </summary>
    public void registerForEvents_EditorViewChanged()
    {
        CubismEditorEvent_EditorViewUpdate_Request request = new CubismEditorEvent_EditorViewUpdate_Request();
        request.Data.Enabled = true;
        websocket.Send<CubismEditorEvent_EditorViewUpdate_Request, CubismEditorEvent_EditorViewUpdate_Response, CubismEditorEvent_EditorViewUpdate_Event>(request, eventRegisterSuccess_EditorViewChanged, eventRegisterError_EditorViewChanged, eventNotification_EditorViewChanged);
    }

    private void eventRegisterError_EditorViewChanged(Live2DEditorErrorData obj)
    {
        updateAPIStatusOnUI();
    }

    private void eventRegisterSuccess_EditorViewChanged(CubismEditorEvent_EditorViewUpdate_Response obj)
    {
        // A reply with Accepted false still reaches this method; only the log shows the outcome.
        logger.Log("Registered Live2D editor event notifications for active view changes. Result: " + (obj.Data.Accepted ? "Success" : "Failed"));
        updateAPIStatusOnUI();
    }

    private void eventNotification_EditorViewChanged(CubismEditorEvent_EditorViewUpdate_Event editorModeResponse)
    {
        Live2DEditorAPIViewType editMode = Live2DEditorAPIViewType.Unknown;
        bool hasProperEditMode = editorModeResponse != null && editorModeResponse.Data != null && editorModeResponse.Data.EditMode != null &&
            Enum.TryParse(editorModeResponse.Data.EditMode, true, out editMode);
        CurrentView = hasProperEditMode ? editMode : Live2DEditorAPIViewType.Unknown;
    }

    /// <summary>
    /// Enabled set to true subscribes; exported moc3 paths then arrive at eventNotification_Moc3.
    /// </summary>
    public void registerForEvents_Moc3()
    {
        CubismEditorEvent_Moc3File_Request request = new CubismEditorEvent_Moc3File_Request();
        request.Data.Enabled = true;
        websocket.Send<CubismEditorEvent_Moc3File_Request, CubismEditorEvent_Moc3File_Response, CubismEditorEvent_Moc3File_Event>(request, eventRegisterSuccess_Moc3, eventRegisterError_Moc3, eventNotification_Moc3);
    }

    public void registerForEvents_Physics()
    {
        CubismEditorEvent_PhysicsFile_Request request = new CubismEditorEvent_PhysicsFile_Request();
        request.Data.Enabled = true;
        websocket.Send<CubismEditorEvent_PhysicsFile_Request, CubismEditorEvent_PhysicsFile_Response, CubismEditorEvent_PhysicsFile_Event>(request, eventRegisterSuccess_Physics, eventRegisterError_Physics, eventNotification_Physics);
    }

    private void eventRegisterError_Physics(Live2DEditorErrorData obj)
    {
        updateAPIStatusOnUI();
    }

    private void eventRegisterError_Moc3(Live2DEditorErrorData obj)
    {
        updateAPIStatusOnUI();
    }

    private void eventRegisterSuccess_Physics(CubismEditorEvent_PhysicsFile_Response obj)
    {
        // Set on any reply, accepted or not, and only here; the moc3 and view registrations do not
        // affect it.
        registerNotificationsDone = true;
        logger.Log("Registered Live2D editor event notifications for physics file export. Result: " + (obj.Data.Accepted ? "Success" : "Failed"));
        updateAPIStatusOnUI();
    }

    private void eventRegisterSuccess_Moc3(CubismEditorEvent_Moc3File_Response obj)
    {
        logger.Log("Registered Live2D editor event notifications for moc3 file export. Result: " + (obj.Data.Accepted ? "Success" : "Failed"));
        updateAPIStatusOnUI();
    }
    /// <summary>
    /// Offers to copy an exported physics file over the main model's physics file when their base
    /// names match. The checks run in order: a pending question wins, notifications must be on, a
    /// main model with a usable ID must exist, and it must have a physics file with a matching
    /// name. Only then does copyRequest become active and a yes/no question appear.
    /// </summary>
    private void eventNotification_Physics(CubismEditorEvent_PhysicsFile_Event exportNotif)
    {
        logger.Log("Physics file exported from Live2D Cubism Editor to path: " + exportNotif.Data.Path);

        // user already has a request that triggered it, so we must ignore this one and not overwrite the current request
        if (copyRequest.IsActive)
        {
            logger.Log("Pending copy request exists. Ignoring exported physics file.");
            return;
        }
        // Clears any inactive leftover before deciding; each early return below leaves the request
        // empty.
        copyRequest.Reset();

        // export notifications have been disabled by the user
        if (!useNotifications)
        {
            logger.Log("File export notifications have been disabled by the user. Ignore.");
            return;
        }


        // check if we have a main model.
        // if we don't we can't replace the current model's physics file. since there is no current model :P
        VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
        if (mainModel == null || mainModel.ModelJSON == null || mainModel.ModelJSON.ModelID == null
            || mainModel.ModelJSON.ModelID.Length <= 1 || StringHelper.IsNullOrEmptyOrWhitespace(mainModel.ModelJSON.ModelID))
        {
            logger.Log("No model loaded or loaded model has invalid model ID. Ignoring exported physics file.");
            return;
        }

        // check if loaded model has a physics file. if it doesn't, we definitely don't want to replace anything :D
        bool hasPhysics = mainModel.ValidPhysicsFile;
        // Empty when the model has no valid physics file, which makes the destination path below
        // the model's folder itself.
        string currentlyLoadedModelsPhysicsFileNameWithExtension = hasPhysics && mainModel.Live2DModelJson.FileReferences.Physics != null ?
            mainModel.Live2DModelJson.FileReferences.Physics : "";
        // Extensions are stripped twice, so a name such as a.physics3.json becomes a and is
        // compared with the exported file name stripped the same way.
        string currentlyLoadedModelsPhysicsFileNameWithoutExtension =
            hasPhysics ? Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(mainModel.Live2DModelJson.FileReferences.Physics)) : "";
        // Holds the full destination file path, not a folder: with model file
        // models/a/a.model3.json and physics reference a.physics3.json it is
        // models/a/a.physics3.json.
        string mainModelDir = Path.Combine(Path.GetDirectoryName(mainModel.ModelJSON.FilePath), currentlyLoadedModelsPhysicsFileNameWithExtension);
        string newPhysicsFileFullPath = exportNotif.Data.Path;
        string newPhysicsFileName_OnNotifOnly = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(Path.GetFileName(newPhysicsFileFullPath)));

        // if the physics filename is the same as the loaded model's, we can ask the user if they want us to copy the physics file.
        if (hasPhysics && currentlyLoadedModelsPhysicsFileNameWithoutExtension.Equals(newPhysicsFileName_OnNotifOnly))
        {
            // From here the request blocks further export notifications until askDone_CopyPhysics
            // resets it; a name mismatch above only logs and leaves the request reset.
            copyRequest.IsActive = true;
            copyRequest.ModelID = mainModel.ModelJSON.ModelID;
            copyRequest.AddFilePair(newPhysicsFileFullPath, mainModelDir);

            // When validation fails the request is reset at once, so no question is left pending.
            if (copyRequest.IsValid(true))
            {
                string warningText = StringHelper.GetInColor(StringHelper.SizePercent(L.GetString("warning_overwrite_physics"), 127), Colors.Color.BlueButtonRed, false);
                YesNo.Instance().Ask(askDone_CopyPhysics,
                    L.GetString("updated_physics_loaded_live2d_ask") + "\n\n\n\n" + warningText);
            }
            else
            {
                logger.LogError("Source physics file doesn't exist or invalid model ID. Ignoring.");
                copyRequest.Reset();
            }
        }
        else
        {
            logger.Log("Physics filename of loaded model (" + currentlyLoadedModelsPhysicsFileNameWithoutExtension +
                ") does not match new physics file name (" + newPhysicsFileName_OnNotifOnly + "). Ignoring.");
        }
    }

    /// <summary>
    /// The main model may have changed while the question was open, so the request is checked again
    /// against the current main model's ID before copying; after a successful copy the model
    /// reloads at the position of the one currently loaded.
    /// </summary>
    private void askDone_CopyPhysics(YesNoResult obj)
    {
        // copy
        if (obj == YesNoResult.Yes)
        {
            logger.Log("User selected to copy over new physics file for model with ID " + copyRequest.ModelID + ".");

            // must rebuild the request, might no longer be valid if model was deleted.
            VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
            string mainModelID = mainModel != null && mainModel.ModelJSON != null && mainModel.ModelJSON.ModelID != null ? mainModel.ModelJSON.ModelID : string.Empty;

            // An empty ID is used when there is no main model, which the IsForModel check is then
            // given instead of a model ID.
            if (copyRequest.IsValid(true) && copyRequest.IsForModel(mainModelID))
            {
                if (copyRequest.RunCopy())
                {
                    // reload the model in place.
                    modelLoader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(mainModelID, ModelLoadPositionType.LoadAtPositionOfCurrentlyLoadedModel);
                }
                else
                {
                    logger.LogError("Failed to copy physics file. Please check the logs.");
                }
            }
            else
            {
                logger.LogError("Tried to copy physics file for a model that is no longer active or physics file was deleted before it could be copied.");
            }
        }
        // ignore
        else
        {
            logger.Log("User selected to not copy over new physics file.");
        }


        // important to do so the next file is read. 
        copyRequest.Reset();
    }

    /// <summary>
    /// Matches an exported moc3 file to the main model by file name only, because the notification
    /// carries no model ID. On a match, copyRequest gathers related files from the export folder
    /// for the main model's folder, and the user is asked.
    /// </summary>
    private void eventNotification_Moc3(CubismEditorEvent_Moc3File_Event exportNotif)
    {
        logger.Log("Full Live2D model has been exported from Live2D Cubism Editor. Model was exported to path: " + exportNotif.Data.Path);

        // user already has a request that triggered it, so we must ignore this one and not overwrite the current request
        if (copyRequest.IsActive)
        {
            logger.Log("Pending copy request exists. Ignoring exported Live2D model files.");
            return;
        }
        copyRequest.Reset();

        // export notifications have been disabled by the user
        if (!useNotifications)
        {
            logger.Log("File export notifications have been disabled by the user. Ignore.");
            return;
        }


        // check if we have a main model.
        // if we don't we can't replace the current model's files. since there is no current model :P
        VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
        // Also requires a model file path longer than three characters, because the destination
        // folder is taken from it below.
        if (mainModel == null || mainModel.ModelJSON == null || mainModel.ModelJSON.ModelID == null
            || mainModel.ModelJSON.ModelID.Length <= 1 || StringHelper.IsNullOrEmptyOrWhitespace(mainModel.ModelJSON.ModelID)
            || mainModel.ModelJSON.FilePath == null || StringHelper.IsNullOrEmptyOrWhitespace(mainModel.ModelJSON.FilePath) || mainModel.ModelJSON.FilePath.Length <= 3)
        {
            logger.Log("No model loaded or loaded model has invalid model ID. Ignoring exported model files.");
            return;
        }

        // check if the export didn't happen for the model that's loaded in VTS. we can't determine the model ID from the exported
        // notification. only compare the filenames.
        string mainModelID = mainModel.ModelJSON.ModelID;
        string currentModelMoc3FileName = mainModel.Live2DModelJson.FileReferences.Moc;
        // The comparison is exact and case-sensitive: the loaded model's moc reference, for
        // example a.moc3, must equal the file name part of the exported path.
        if (currentModelMoc3FileName == null || StringHelper.IsNullOrEmptyOrWhitespace(currentModelMoc3FileName)
            || exportNotif.Data.Path == null || StringHelper.IsNullOrEmptyOrWhitespace(exportNotif.Data.Path) ||
            !currentModelMoc3FileName.Equals(Path.GetFileName(exportNotif.Data.Path), StringComparison.InvariantCulture))
        {
            string exportMc3FileName = exportNotif.Data.Path == null ? "NULL" : Path.GetFileName(exportNotif.Data.Path);
            string mainMc3FileName = currentModelMoc3FileName == null ? "NULL" : currentModelMoc3FileName;
            logger.Log("Exported model moc3 file name \"" + exportMc3FileName +
                "\" does not match currently loaded model file name \"" + mainMc3FileName + "\". Ignoring model export notification.");
            return;
        }

        // model file name matches, go over all files in the folder and select everything that has the same name so we can ask the user to copy them over
        logger.Log("Exported model moc3 file name \"" + currentModelMoc3FileName + "\" matches currently loaded model. Collecting related files.");

        // Copies go from the folder the editor exported into, to the folder holding the loaded
        // model's file.
        string mainModelDir = Path.GetDirectoryName(mainModel.ModelJSON.FilePath);
        string exportedModelDir = Path.GetDirectoryName(exportNotif.Data.Path);

        copyRequest.IsActive = true;
        // The exported file name and the same name without extension are passed so the request can
        // gather the files that share that name.
        copyRequest.GetFilesForModel(exportedModelDir, mainModelDir, Path.GetFileName(exportNotif.Data.Path), Path.GetFileNameWithoutExtension(exportNotif.Data.Path));
        copyRequest.ModelID = mainModelID;

        // The question is asked only when validation passes, at least one file was gathered and a
        // moc3 file is among them; otherwise the request is reset.
        if (!copyRequest.IsValid(false) || copyRequest.RelativeFileNames.Count <= 0 || !copyRequest.HasMoc3)
        {
            logger.Log("Model source files contain invalid files. Ignoring.");
            copyRequest.Reset();
            return;
        }

        // build the question message
        string formattedFileList = StringHelper.SizePercent(copyRequest.GetFormattedFileList(12), 109);
        // The file list and this warning are shown together, so the user sees which files will be
        // overwritten before answering.
        string warningText = StringHelper.GetInColor(StringHelper.SizePercent(L.GetString("warning_overwrite_model_files"), 126), Colors.Color.BlueButtonRed, false);

        YesNo.Instance().Ask(askDone_CopyMoc3,
                    L.GetString("updated_moc3_loaded_live2d_ask") + "\n\n" + formattedFileList + "\n\n" + warningText);
    }

    /// <summary>
    /// Same flow as askDone_CopyPhysics, with validation called with false as for the gathered
    /// model files.
    /// </summary>
    private void askDone_CopyMoc3(YesNoResult obj)
    {
        // copy
        if (obj == YesNoResult.Yes)
        {
            logger.Log("User selected to copy over new model files for model with ID " + copyRequest.ModelID + ".");

            // must rebuild the request, might no longer be valid if model was deleted.
            VTubeStudioModel mainModel = VTubeStudioModelLoader.GetMainModel();
            string mainModelID = mainModel != null && mainModel.ModelJSON != null && mainModel.ModelJSON.ModelID != null ? mainModel.ModelJSON.ModelID : string.Empty;

            // A model switched or unloaded while the question was open makes IsForModel fail, so
            // nothing is copied.
            if (copyRequest.IsValid(false) && copyRequest.IsForModel(mainModelID))
            {
                if (copyRequest.RunCopy())
                {
                    // reload the model in place.
                    modelLoader.LoadModelByFileNameOrModelIDIfPossibleAtThisMoment(mainModelID, ModelLoadPositionType.LoadAtPositionOfCurrentlyLoadedModel);
                }
                else
                {
                    logger.LogError("Failed to copy model files. Please check the logs.");
                }
            }
            else
            {
                logger.LogError("Tried to copy model files for a model that is no longer active or some files were deleted they could be copied.");
            }
        }
        // ignore
        else
        {
            logger.Log("User selected to not copy over new model files.");
        }


        // important to do so the next file is read. 
        copyRequest.Reset();
    }

    /// <summary>
    /// Builds one parameter injection request per call from the main model's current parameter
    /// values, addressed to the editor's modelUID.
    /// </summary>
    private void sendValues()
    {
        CubismEditorInjectParamDataRequest request = new CubismEditorInjectParamDataRequest();
        request.Data.ModelUID = modelUID;

        VTubeStudioModel model = VTubeStudioModelLoader.GetMainModel();
        // No main model or no parameters means nothing is sent this frame.
        if (model == null)
        {
            return;
        }
        Dictionary<string, CubismParameter> parameters = model.NamedParams;
        List<CubismParameter> parametersUsedForPhysicsSimResult = model.PhysicsOutputParameters;
        if (parameters == null || parameters.Count == 0)
        {
            return;
        }


        if (sendParams)
        {
            foreach (KeyValuePair<string, CubismParameter> iteratedParameter in parameters)
            {
                CubismParameter param = iteratedParameter.Value;

                // use the actual parameter value which is modified by tracking, expressions, etc.

                // if the user wants the physics included, then we include all parameters (even physics-synced ones). otherwise we only
                // add parameters that are NOT used as output for a physics simulation.

                if (sendPhysics || !parametersUsedForPhysicsSimResult.Contains(param))
                {
                    // With sendPhysics off, physics output parameters are left out: with
                    // parameters A, B and physics output C, only A and B are sent; with it on, all
                    // three are.
                    CubismEditorInjectParamDataRequest.ParamData data = new CubismEditorInjectParamDataRequest.ParamData();
                    data.Id = param.Id;
                    data.Value = param.Value;
                    request.Data.Parameters.Add(data);
                }
            }
        }

        // The request goes out only with sendParams on; its reply and error callbacks do nothing.
        if (sendParams)
        {
            websocket.Send<CubismEditorInjectParamDataRequest, CubismEditorInjectParamDataResponse, CubismEditorInjectParamDataRequest>(request, injectResponse, injectError);
        }
    }

    private void injectError(Live2DEditorErrorData obj)
    {
    }


    private void injectResponse(CubismEditorInjectParamDataResponse obj)
    {
    }

    // we must be authenticated already and have been sending values to the editor before in order to
    // reset values in the editor.
    private void resetValues_Request()
    {
        // shouldSendDataNow still holds the value from the last LateUpdate, so the clear request
        // goes out only if values were being sent under the previous settings.
        if (!authenticated || !shouldSendDataNow) { return; }
        if (modelUID == null || StringHelper.IsNullOrEmptyOrWhitespace(modelUID)) { return; }

        logger.Log("Resetting parameter values for model currently loaded in Live2D Cubism Editor.");

        CubismEditorClearParameterDataRequest request = new CubismEditorClearParameterDataRequest();
        request.Data.ModelUID = modelUID;

        websocket.Send<CubismEditorClearParameterDataRequest, CubismEditorClearParameterDataResponse, CubismEditorClearParameterDataRequest>(request, resetValues_Response, resetValues_Error);
    }

    private void resetValues_Response(CubismEditorClearParameterDataResponse checkResponse)
    {
    }

    private void resetValues_Error(Live2DEditorErrorData obj)
    {
    }

    /// <summary>
    /// Each frame: recompute whether sending is allowed, run the retry timer, tick the socket, send
    /// values and measure the send rate, then poll the model UID and view. Running in LateUpdate
    /// means parameter values are read after this frame's Update calls.
    /// </summary>
    void LateUpdate()
    {
        if (!PlatformHelper.SupportsLive2DEditorAPI) { return; }

        // we want to send data differently. based on view
        if (onlySendWhenPhysicsWindowIsActive)
        {
            // only physics view
            shouldSendDataNow = CurrentView == Live2DEditorAPIViewType.Physics;
        }
        else
        {
            // include physics, modeling and animation views
            shouldSendDataNow = CurrentView == Live2DEditorAPIViewType.Physics || CurrentView == Live2DEditorAPIViewType.Modeling || CurrentView == Live2DEditorAPIViewType.Animation;
        }

        // Both timers advance every frame, whatever the connection state.
        timeCounter_Reconnect += Time.deltaTime;
        timeCounter_ModelUUIDRequest += Time.deltaTime;

        // Every 6.87 seconds a wanted but disconnected connection is retried with
        // isInitialConnection false.
        if (timeCounter_Reconnect >= 6.87f)
        {
            timeCounter_Reconnect = 0f;

            if (doConnect && ConnectionState == Live2DEditorAPIConnectionState.Disconnected)
            {
                setConnect(false);

                // notify the user that we will stop printing connection messages
                if (ConnectionAttempt == MAX_LOG_CONNECTION_ATTEMPTS)
                {
                    // Trace with the default limit of 6: the toggle logs attempt 0, retries log 1
                    // to 5, and the sixth retry brings the count to 6 and prints this message once
                    // with 5; later retries stay silent.
                    logger.Log("Connection to API failed " + (ConnectionAttempt - 1) + " times. Subsequent attempts will not be logged.");
                }
            }
        }

        // return if we didn't initialize the websocket
        if (websocket != null)
        {
            // After onDisconnect has nulled the socket, the rest of the frame is skipped.
            websocket.Tick(Time.deltaTime);
        }
        else { return; }

        if (ConnectionState == Live2DEditorAPIConnectionState.Connected)
        {
            // Sending needs a UID of at least eight characters, authentication and an allowed
            // editor view; otherwise the rate counters and currentFPS are zeroed.
            if (modelUID != null && modelUID.Length >= 8)
            {
                if (authenticated && shouldSendDataNow)
                {
                    sendValues();
                    sendCounter_time += Time.deltaTime;
                    // Counts calls to sendValues, including calls that return early or send
                    // nothing because sendParams is off.
                    sendCounter_packets++;

                    if (sendCounter_time >= 2.0f)
                    {
                        // Trace: 121 calls over 2.01 seconds gives 60.19, truncated to 60; 119
                        // calls over 2.0 seconds gives 59, which the next check shows as 60.
                        int newFPS = (int)(sendCounter_packets / sendCounter_time);

                        if (newFPS == 59 || newFPS == 60 || newFPS == 61)
                        {
                            newFPS = 60;
                        }
                        currentFPS = newFPS;
                        updateAPIStatusOnUI();
                        sendCounter_time = 0;
                        sendCounter_packets = 0;
                    }
                }
                else
                {
                    sendCounter_time = 0;
                    sendCounter_packets = 0;
                    currentFPS = 0;
                }
            }
            else
            {
                sendCounter_time = 0;
                sendCounter_packets = 0;
                currentFPS = 0;
            }

            // Model UID and view are polled about every 1.13 seconds while connected; event
            // registration is retried on the same timer.
            if (timeCounter_ModelUUIDRequest >= 1.13f)
            {
                timeCounter_ModelUUIDRequest = 0f;
                getCurrentModelUID();
                getCurrentViewMode();

                // register for event notifications if this hasn't succeeded yet for the current connection.
                if (!registerNotificationsDone)
                {
                    registerForEvents_Moc3();
                    registerForEvents_Physics();
                    registerForEvents_EditorViewChanged();
                }
            }
        }
    }

    /// <summary>
    /// Only changes the IP field's visibility and the prefix label; callers set the useRemoteIP
    /// field themselves, and the address applies on the next setConnect.
    /// </summary>
    private void setUseRemoteIP(bool useRemoteIP)
    {
        IPInput.gameObject.SetActive(useRemoteIP);
        IPText.text = useRemoteIP ? ":" : "127.0.0.1  :";
        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Restores saved settings after Start's delay and sets the UI toggles to match; doConnect is
    /// read from config before the on-toggle is set.
    /// </summary>
    private void loadLastAPIState()
    {
        if (!PlatformHelper.SupportsLive2DEditorAPI) { return; }

        logger.Log("Initializing Live2D Editor API.");


        // Stored as an int, then turned back into text so parsePort applies the same range check
        // as typed input.
        string portText = ConfigManager.GetInt(ConfigManager.C_LIVE2D_API_PORT, 22033).ToString();
        Live2DEditorPort = parsePort(portText);
        PortInput.SetTextWithoutNotify(Live2DEditorPort.ToString());


        sendParams = ConfigManager.GetBool(ConfigManager.C_LIVE2D_API_SEND_PARAMS, false);
        sendPhysics = ConfigManager.GetBool(ConfigManager.C_LIVE2D_API_SEND_INCLUDE_PHYSICS, false);
        useRemoteIP = ConfigManager.GetBool(ConfigManager.C_LIVE2D_API_USE_REMOTE_IP, false);
        useNotifications = ConfigManager.GetBool(ConfigManager.C_LIVE2D_API_USE_EXPORT_NOTIFICATIONS, false);
        onlySendWhenPhysicsWindowIsActive = ConfigManager.GetBool(ConfigManager.C_LIVE2D_API_ONLY_SEND_TO_PHYSICS_WINDOW, false);
        setUseRemoteIP(useRemoteIP);

        // Empty by default; TargetIPChanged turns empty or invalid text into 127.0.0.1.
        Live2DEditorIP = ConfigManager.GetString(ConfigManager.C_LIVE2D_API_REMOTE_IP, "");

        // this ensures it's valid
        TargetIPChanged(Live2DEditorIP);

        OnlySendWhenPhysicsWindowIsActiveToggle.Set(onlySendWhenPhysicsWindowIsActive);
        SendParamToggle.Set(sendParams);
        IncludePhysicsToggle.Set(sendPhysics);
        RemoteIPToggle.Set(useRemoteIP);
        UseExportNotificationsToggle.Set(useNotifications);

        doConnect = ConfigManager.GetBool(ConfigManager.C_LIVE2D_API_ON, false);
        Live2DCubismEditorAPIOnToggle.Set(doConnect);
        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Invalid input is replaced with 22033 in both the field and config, so "abc" or "70000" saves
    /// 22033. The new port is used only on the next setConnect.
    /// </summary>
    public void TargetPortChanged(string newPort)
    {
        Live2DEditorPort = parsePort(newPort);
        PortInput.SetTextWithoutNotify(Live2DEditorPort.ToString());
        ConfigManager.SetInt(ConfigManager.C_LIVE2D_API_PORT, Live2DEditorPort);
        updateAPIStatusOnUI();
    }

    public void TargetIPChanged(string newIP)
    {

        string originalIP = newIP;

        if (newIP == null)
        {
            newIP = "127.0.0.1";
        }

        if (newIP.Length <= 5)
        {
            newIP = "127.0.0.1";
        }

        // only check the dotted IPv4 format here
        if (newIP.Contains("."))
        {
            // Dotted text must have exactly four non-empty parts, because IPAddress.TryParse also
            // accepts shorter forms such as 10.1.
            string[] split = newIP.Split('.');

            if (split == null || split.Length != 4 || split[0].Length <= 0 || split[1].Length <= 0 || split[2].Length <= 0 || split[3].Length <= 0)
            {
                newIP = "127.0.0.1";
            }
        }

        // Text without dots, such as an IPv6 address, goes straight to TryParse, and ToString
        // gives the parsed address's text form.
        bool valid = System.Net.IPAddress.TryParse(newIP, out System.Net.IPAddress ip);
        Live2DEditorIP = valid ? ip.ToString() : "127.0.0.1";
        IPInput.SetTextWithoutNotify(Live2DEditorIP);

        if (originalIP == null || !newIP.Equals(Live2DEditorIP, StringComparison.InvariantCulture))
        {
            ConfigManager.SetString(ConfigManager.C_LIVE2D_API_REMOTE_IP, Live2DEditorIP);
        }

        updateAPIStatusOnUI();
    }

    /// <summary>
    /// TargetIPChanged first rewrites IPInput with the resulting address, so the text saved next is
    /// that address, not the raw typing.
    /// </summary>
    public void SaveCurrentIP()
    {
        TargetIPChanged(IPInput.text);
        ConfigManager.SetString(ConfigManager.C_LIVE2D_API_REMOTE_IP, IPInput.text);
    }

    /// <summary>
    /// Config is written only when the wanted state actually changes.
    /// </summary>
    public void Toggled_APIActive(bool toggleState)
    {
        if (!PlatformHelper.SupportsLive2DEditorAPI) { return; }

        if (toggleState != doConnect)
        {
            doConnect = toggleState;
            ConfigManager.SetBool(ConfigManager.C_LIVE2D_API_ON, doConnect);
        }

        // Runs before setDisconnect, while the socket and authentication still exist, so the
        // editor can be told to clear the injected values.
        resetValues_Request();

        if (toggleState)
        {
            ClickBlocker.SetActive(true);
            setConnect(true);
        }
        else
        {
            setDisconnect();
            ClickBlocker.SetActive(false);
        }
        updateAPIStatusOnUI();

        if (PlatformHelper.IsDesktop)
        {
            Handler_Live2DCubismEditorConnectedEvent.Instance().ConfigChanged();
        }
    }

    /// <summary>
    /// The new setting applies on the next setConnect; an open connection keeps its address.
    /// </summary>
    public void Toggled_UseRemoteIP(bool toggleState)
    {
        setUseRemoteIP(toggleState);
        if (toggleState != useRemoteIP)
        {
            useRemoteIP = toggleState;
            ConfigManager.SetBool(ConfigManager.C_LIVE2D_API_USE_REMOTE_IP, useRemoteIP);
        }
        updateAPIStatusOnUI();
    }

    public void Toggled_SendParams(bool toggleState)
    {
        if (toggleState != sendParams)
        {
            sendParams = toggleState;
            ConfigManager.SetBool(ConfigManager.C_LIVE2D_API_SEND_PARAMS, sendParams);
        }

        if (sendParams)
        {
            logger.Log("Live2D Cubism Editor API param sync activated. Will send parameters to the editor when the connection is active.");
        }
        else
        {
            logger.Log("Live2D Cubism Editor API param sync deactivated.");
        }

        updateAPIStatusOnUI();

        if (PlatformHelper.IsDesktop)
        {
            Handler_Live2DCubismEditorConnectedEvent.Instance().ConfigChanged();
        }

        // Runs after sendParams has changed, and sends the clear request whenever the editor view
        // allowed sending, whether sync was turned on or off.
        resetValues_Request();
    }

    public void Toggled_OnlySendWhenPhysicsWindowActive(bool toggleState)
    {
        if (toggleState != onlySendWhenPhysicsWindowIsActive)
        {
            onlySendWhenPhysicsWindowIsActive = toggleState;
            ConfigManager.SetBool(ConfigManager.C_LIVE2D_API_ONLY_SEND_TO_PHYSICS_WINDOW, onlySendWhenPhysicsWindowIsActive);
        }

        // The new view filter reaches shouldSendDataNow only on the next LateUpdate, so this check
        // still uses the previous filter's result.
        resetValues_Request();
        updateAPIStatusOnUI();
    }

    public void Toggled_SendPhysics(bool toggleState)
    {
        if (toggleState != sendPhysics)
        {
            sendPhysics = toggleState;
            ConfigManager.SetBool(ConfigManager.C_LIVE2D_API_SEND_INCLUDE_PHYSICS, sendPhysics);
        }

        // Later requests include or leave out physics outputs according to the new flag; the clear
        // request goes out under the same conditions as in resetValues_Request.
        resetValues_Request();
        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Affects only later export notifications; a question already pending is not touched.
    /// </summary>
    public void Toggled_ReceiveNotifications(bool toggleState)
    {
        if (toggleState != useNotifications)
        {
            useNotifications = toggleState;
            ConfigManager.SetBool(ConfigManager.C_LIVE2D_API_USE_EXPORT_NOTIFICATIONS, useNotifications);
        }
        updateAPIStatusOnUI();
    }

    /// <summary>
    /// Each help method shows a localised text, the shared help link and the same window options;
    /// only the first text key differs.
    /// </summary>
    public void ShowAPIHelp_General()
    {
        string text = L.GetString("editor_api_help_s_general") + "\n\n" +
            L.GetString("help_general_more_info_o");

        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(text,
             EDITOR_API_HELP_URL, false, false, -1, "m_inf_b_1", null, true, false, false, null, null, null, null, showBean(), "ok_b_1");
    }
    public void ShowAPIHelp_SyncParamsNormal()
    {
        string text = L.GetString("editor_api_help_s_sypc_params") + "\n\n" +
            L.GetString("help_general_more_info_o");

        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(text,
            EDITOR_API_HELP_URL, false, false, -1, "m_inf_b_1", null, true, false, false, null, null, null, null, showBean(), "ok_b_1");
    }

    public void ShowAPIHelp_OnlySendWhenPhysicsActive()
    {
        string text = L.GetString("editor_api_help_s_phys_only") + "\n\n" +
            L.GetString("help_general_more_info_o");

        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(text,
            EDITOR_API_HELP_URL, false, false, -1, "m_inf_b_1", null, true, false, false, null, null, null, null, showBean(), "ok_b_1");
    }

    public void ShowAPIHelp_SyncParamsPhysics()
    {
        string text = L.GetString("editor_api_help_s_phys_params") + "\n\n" +
            L.GetString("help_general_more_info_o");

        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(text,
            EDITOR_API_HELP_URL, false, false, -1, "m_inf_b_1", null, true, false, false, null, null, null, null, showBean(), "ok_b_1");
    }

    public void ShowAPIHelp_ModelFileUpdateNotifications()
    {
        string text = L.GetString("editor_api_help_s_notifs") + "\n\n" +
            L.GetString("help_general_more_info_o");

        InfoWindowNamespace.InfoWindow.Instance().ShowInfo(text,
            EDITOR_API_HELP_URL, false, false, -1, "m_inf_b_1", null, true, false, false, null, null, null, null, showBean(), "ok_b_1");
    }

    /// <summary>
    /// Random roll passed as an argument to every InfoWindow ShowInfo call made by this class.
    /// </summary>
    private bool showBean() { return RandomHelper.RollRandom(0.45361f); }

    /// <summary>
    /// Null, blank, non-numeric or out-of-range text all give 22033: "abc" fails TryParse and
    /// leaves 0, "1" and "70000" fail the range check, and "8080" is kept.
    /// </summary>
    private int parsePort(string newPort)
    {
        if (newPort == null || StringHelper.IsNullOrEmptyOrWhitespace(newPort)) { newPort = 22033.ToString(); }

        int.TryParse(newPort, out int tmpPort);
        // Ports 0 and 1 are rejected along with values above 65535.
        if (tmpPort <= 1 || tmpPort > 65535) { tmpPort = 22033; }

        return tmpPort;
    }
    /// <summary>
    /// Rebuilds the indicator and status text from the shared state on every call and, on desktop,
    /// reports the connected state to the event handler. Disconnected shows an error when doConnect
    /// is set and Off otherwise; Connected shows success only when authenticated with no permission
    /// error, then adds model and view lines.
    /// </summary>
    private void updateAPIStatusOnUI()
    {
        // The same condition as APIEvents_IsConnected uses once the state is Connected, so the
        // indicator and other listeners agree.
        bool reallyAuthenticatedBecauseWarningWouldShowImmediatelyAfterAuthenticate = authenticated && !lastRequestHadAuthError;

        if (PlatformHelper.IsDesktop)
        {
            Handler_Live2DCubismEditorConnectedEvent.Instance().ConnectedStateChanged(reallyAuthenticatedBecauseWarningWouldShowImmediatelyAfterAuthenticate);
        }

        string newStatus = "";

        if (ConnectionState == Live2DEditorAPIConnectionState.Disconnected)
        {
            if (doConnect)
            {
                Live2DEditorAPIStatusIndicator.SetStatus(UIStatus.Failed);
                newStatus += L.GetString("cubism_editor_conn_error");
            }
            else
            {
                Live2DEditorAPIStatusIndicator.SetStatus(UIStatus.Off);
                newStatus += L.GetString("m_status_off");
            }
        }
        else if (ConnectionState == Live2DEditorAPIConnectionState.Connecting)
        {
            Live2DEditorAPIStatusIndicator.SetStatus(UIStatus.Pending);
            newStatus += L.GetString("now_connecting");
        }
        else if (ConnectionState == Live2DEditorAPIConnectionState.Connected)
        {
            bool hasModelLoadedInVTS = false;

            if (reallyAuthenticatedBecauseWarningWouldShowImmediatelyAfterAuthenticate)
            {
                Live2DEditorAPIStatusIndicator.SetStatus(UIStatus.Success);
                newStatus += L.GetString("client_connected_initial");

                // Model lines appear only with sendParams on, from most to least ready: sending
                // with the current rate, model ready but view not allowed, no main model, no model
                // in the editor.
                if (sendParams)
                {
                    if (modelLoadedInEditor && modelUID != null && !StringHelper.IsNullOrEmptyOrWhitespace(modelUID))
                    {
                        hasModelLoadedInVTS = VTubeStudioModelLoader.GetMainModel() != null;

                        if (hasModelLoadedInVTS)
                        {
                            if (shouldSendDataNow)
                            {
                                newStatus += "\n";
                                newStatus += string.Format(L.GetString("editor_api_model_loaded"), currentFPS);
                            }
                            else
                            {
                                newStatus += "\n";
                                newStatus += L.GetString("editor_api_m_model");
                            }
                        }
                        else
                        {
                            newStatus += "\n";
                            newStatus += L.GetString("editor_api_no_model_loaded_vts");
                        }
                    }
                    else
                    {
                        newStatus += "\n";
                        newStatus += L.GetString("editor_api_no_model_loaded_editor");
                    }
                }

                // show the editor's current view
                if (reallyAuthenticatedBecauseWarningWouldShowImmediatelyAfterAuthenticate && hasModelLoadedInVTS && CurrentView != Live2DEditorAPIViewType.Unknown)
                {
                    // hasModelLoadedInVTS stays false unless sendParams is on and the editor has a
                    // model, so the view line only appears then; ModelingMeshEdit is listed here
                    // even though LateUpdate never sends in that view.
                    switch (CurrentView)
                    {

                        case Live2DEditorAPIViewType.Modeling:
                            newStatus += "\n" + L.GetString("live2d_editor_mode_modeling");
                            break;
                        case Live2DEditorAPIViewType.ModelingMeshEdit:
                            newStatus += "\n" + L.GetString("live2d_editor_mode_mesh_edit");
                            break;
                        case Live2DEditorAPIViewType.Physics:
                            newStatus += "\n" + L.GetString("live2d_editor_mode_physics");
                            break;
                        case Live2DEditorAPIViewType.Animation:
                            newStatus += "\n" + L.GetString("live2d_editor_mode_animation");
                            break;
                    }
                }
            }
            else
            {
                // Connected but not yet authenticated, or blocked by the permission error, shows
                // as pending.
                Live2DEditorAPIStatusIndicator.SetStatus(UIStatus.Pending);
                newStatus += L.GetString("connected_but_not_authenticated") + " " + L.GetString("cubism_editor_auth_error_b");
            }
        }

        StatusText.text = newStatus;
    }

    /// <summary>
    /// Disposes the socket on exit, on supported platforms only.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (PlatformHelper.SupportsLive2DEditorAPI && websocket != null)
        {
            websocket.Dispose();
            websocket = null;
        }
    }


    /// <summary>
    /// Reports whether a connection is wanted, not whether one is open.
    /// </summary>
    public bool APIEvents_IsConnecting()
    {
        return doConnect;
    }

    /// <summary>
    /// True only when connected, authenticated and the last model UID request had no permission
    /// error, matching the indicator's success case.
    /// </summary>
    public bool APIEvents_IsConnected()
    {
        return authenticated && !lastRequestHadAuthError && ConnectionState == Live2DEditorAPIConnectionState.Connected;
    }

    /// <summary>
    /// Returns the saved sync setting, whatever the connection state or editor view.
    /// </summary>
    public bool APIEvents_ShouldSendParameters()
    {
        return sendParams;
    }
}
