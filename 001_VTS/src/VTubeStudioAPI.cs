/*
 * Runs a WebSocket server for the app's plugin API, plus the Unity panel that starts, stops and
 * monitors it. The nested dispatcher runs on socket threads. It parses each message's envelope and
 * checks the request ID, API state, authentication, API name and version, then queues accepted
 * messages. Update drains that queue on the main thread, switches on messageType and passes a
 * re-parsed typed payload to the matching executor. Sockets, authenticated sessions, open/close
 * notices and log lines sit in static concurrent collections that both sides share. Replies leave
 * through sendToSession, which sends only to sockets that are still open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WebSocketSharp;
using WebSocketSharp.Server;
using Debug = UnityEngine.Debug;
using WebSocket = WebSocketSharp.WebSocket;

/// <summary>
/// Most state is static because the nested WebSocketBehavior has no reference to this component and
/// reaches sessions, authentication, the queues and currentState directly.
/// </summary>
public class VTubeStudioAPI : MonoBehaviour
{
	public const string VTS_API_WEBSITE_URL = "https://vts-api-docs.example/"; 
    
    /// <summary>
    /// Shown in the inspector only; checkAPIStatus refreshes it from sessions.Count on every poll,
    /// so it counts open sockets whether or not they have authenticated.
    /// </summary>
    [SerializeField] int activeSessions = 0;
    [SerializeField] string serverAddress;
    

    /// <summary>
    /// Null until the first start attempt. Update and checkAPIStatus treat null as "no server";
    /// StopAPI stops the server but leaves this reference set, so after that the panel relies on
    /// currentState.
    /// </summary>
    static WebSocketServer wssv;
    
    /// <summary>
    /// Both lookups happen once in Start; GetActualPort, TargetPortChanged and every execute_
    /// method dereference them without checks.
    /// </summary>
    static APIConfig apiConfig;
    static APIExecutors executors;

    /// <summary>
    /// Raised with the session ID and Opened or Closed, from Update on the main thread and from
    /// plugin deletion in OnItemSelectionEventOver.
    /// </summary>
    public APISessionOpenedClosedEvent apiSessionOpenedClosedEvent;
	[Serializable] public class APISessionOpenedClosedEvent : UnityEvent<string, APISessionEvent> { }

    /// <summary>
    /// Volatile because socket threads read it in OnMessage to reject requests while the main
    /// thread writes it through SetVTubeStudioAPIState.
    /// </summary>
    static volatile APIState currentState = APIState.Off;
    static APIEventController eventController;


	/// <summary>
	/// When true, Update logs every inbound payload and sendToSession logs every outbound response.
	/// </summary>
	public static bool doAPILog_DEBUG = false;

	static APIPermissionWindow permissionWindow = null;

	public Animator apiStateAnimator;

	public ItemSelectionWindow itemSelectionWindow;
	public InfoWindowNamespace.InfoWindow infoWindow;
	/// <summary>
	/// Each ID gets a fresh GUID per component instance, so OnItemSelectionEventOver can tell which
	/// of the three selection windows a result belongs to.
	/// </summary>
	string PluginEntrySelectionEventID_Delete = ItemSelectionWindow.EventID("PluginEntry_" + Guid.NewGuid().ToString());
	string PluginEntrySelectionEventID_Config = ItemSelectionWindow.EventID("PluginConfigEntry_" + Guid.NewGuid().ToString());
	string CustomParamSelectionEventID = ItemSelectionWindow.EventID("CustomParam_" + Guid.NewGuid().ToString());
	public TextMeshProUGUI statusText;
	public TextMeshProUGUI actualPortText;
	public RawImage statusIndicator;
	public Lean.Gui.LeanToggle apiToggle;

	/// <summary>
	/// These three lists are parallel. showPluginList appends one entry per row in display order,
	/// so a selection index reads the same plugin from each; they are cleared after every
	/// plugin-list result.
	/// </summary>
	public List<string> pluginItemIDList = new List<string>();
	public List<string> pluginItemNameList = new List<string>();
	public List<string> pluginDeveloperNameList = new List<string>();

	/// <summary>
	/// Aligned by index with the rows of the custom parameter window, the same way the plugin lists
	/// are.
	/// </summary>
	public List<CustomParam> customParamList = new List<CustomParam>();

	public List<APIPermissionData.PermissionDebugHolder> PluginPermissions_DEBUG = new List<APIPermissionData.PermissionDebugHolder>();

	/// <summary>
	/// Editor-only snapshot of authenticatedSessionIDs, rebuilt after each authentication change so
	/// the inspector shows current sessions.
	/// </summary>
	public List<AuthenticatedSession> authenticatedSessionIDsList_DEBUG = new List<AuthenticatedSession>();

	/// <summary>
	/// Counts messages that Update dequeues, including dropped ones; it is reset on start and stop
	/// and shown in the online status text.
	/// </summary>
	int totalReceivedRequests = 0;

	string portString;
	public TMP_InputField portInputField;
	public GameObject portStrikeThrough;


	/// <summary>
	/// Socket threads fill this in OnMessage and Update empties it on the main thread. That
	/// hand-off is what lets the executors touch Unity objects.
	/// </summary>
	static ConcurrentQueue<APIBaseMessage<APIMessageEmpty>> inboundMessageQueue = new ConcurrentQueue<APIBaseMessage<APIMessageEmpty>>();
	/// <summary>
	/// Maps session ID to socket. OnOpen adds, OnClose removes, and sendToSession sends only to
	/// sockets found here.
	/// </summary>
	static ConcurrentDictionary<string, WebSocket> sessions = new ConcurrentDictionary<string, WebSocket>();
	/// <summary>
	/// Holds only sessions that completed authentication, keyed by session ID; OnClose and plugin
	/// deletion remove entries.
	/// </summary>
	static ConcurrentDictionary<string, AuthenticatedSession> authenticatedSessionIDs = new ConcurrentDictionary<string, AuthenticatedSession>();
	/// <summary>
	/// Socket threads enqueue IDs here and in justClosedSessionIDs; Update raises
	/// apiSessionOpenedClosedEvent for them on the main thread, one of each per frame.
	/// </summary>
	static ConcurrentQueue<string> justOpenedSessionIDs = new ConcurrentQueue<string>();
	static ConcurrentQueue<string> justClosedSessionIDs = new ConcurrentQueue<string>();
	/// <summary>
	/// Filled by APIDebug calls made with fromThread set, so socket threads never call Unity
	/// logging directly; Update prints one line per frame while wssv is set.
	/// </summary>
	static ConcurrentQueue<string> apiLogsToPrintNextFrame = new ConcurrentQueue<string>();

	/// <summary>
	/// Runs once: leaves non-desktop builds, binds config and executors, restores the saved port
	/// into the field and apiConfig, starts status polling and, if the last run ended with the API
	/// on, schedules autostart.
	/// </summary>
	private async void Start()
	{

		if (!PlatformHelper.IsDesktop)
		{
			APIDebug("VTube Studio Public API will not be initialized because it's only available in the desktop version.");
			// Destroying the object stops Update and polling entirely, so nothing tries to reach a
			// server that will never exist.
			Destroy(gameObject);
			return;
		}

		permissionWindow = APIPermissionWindow.Instance();

		apiConfig = FindAnyObjectByType<APIConfig>();
		executors = FindAnyObjectByType<APIExecutors>();

		// Returning here also skips port setup, polling and eventController lookup, so the panel
		// stays inert and any later state change would hit a null eventController.
		if (executors == null || apiConfig == null)
		{
			Debug.LogError("[VTubeStudioAPI] Error initializings VTube Studio API: No API config or executor list found.");
			return;
		}
		
		currentState = APIState.Off;
		
		
		actualPortText.gameObject.SetActive(false);
		portStrikeThrough.SetActive(false);

		// Polls the status label every 0.74 s after a 1 s delay; the panel text only changes
		// through this poll.
		InvokeRepeating("checkAPIStatus", 1f, 0.74f);
		
		// 8001 is the port used when nothing was saved; TargetPortChanged applies the same value
		// as its fallback.
		portString = ConfigManager.GetString(ConfigManager.C_PREVIOUS_API_PORT, 8001.ToString());
		portInputField.text = portString;
		portInputField.GetComponent<TextMeshProUGUI>().text = portString;
		// Validates the restored value and copies it into apiConfig.Port and ActualPort; a corrupt
		// saved value is replaced by 8001 and written back.
		TargetPortChanged(portString);

		eventController = SingletonMonoBehaviour<APIEventController>.Instance();
		// StartAPI saves the autostart flag as true and StopAPI or a failed start saves it as
		// false, so this restores the last state. The delayed call switches the UI toggle rather
		// than calling StartAPI directly.
		if (ConfigManager.GetBool(ConfigManager.C_API_AUTOSTART, false))
		{
			Invoke(nameof(TurnToggleOnDelayed), 6.391f);
		}
	}

	/// <summary>
	/// Only stops if a server was created at least once; stopping an already stopped server goes
	/// through the same path and is caught if it throws.
	/// </summary>
	void OnApplicationQuit()
	{
		if (wssv != null)
		{
			APIDebug("Shutting down VTube Studio API...");
			stopAPIWithConfig(apiConfig);
		}
	}


	/// <summary>
	/// Returns true after removing the endpoint service and stopping the server, or false after
	/// logging when either throws; the stopwatch only feeds the log line.
	/// </summary>
	bool stopAPIWithConfig(APIConfig configToUse)
	{
		try
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			// Rebuilt from ActualPort so the log names the port actually bound, which differs from
			// Port after a fallback.
			serverAddress = String.Format("{0}://{1}:{2}", configToUse.Protocol, configToUse.Hostname, configToUse.ActualPort);
			wssv.RemoveWebSocketService(configToUse.Endpoint);
			wssv.Stop();

			sw.Stop();
			APIDebug("Stopped VTube Studio API at \"" + serverAddress + "\". " + String.Format("Took {0:0.#######} seconds.", sw.ElapsedMilliseconds / 1000f));
			return true;
		}
		catch (Exception e)
		{
			APIDebug("Failed to stop VTube Studio API. Reason: \"" + e.StackTrace + "\".");
			return false;
		}
	}

	/// <summary>
	/// Example: "8080" is saved and sets Port and ActualPort to 8080; "0", "70000", "abc" or an
	/// empty string all fall back to 8001, which is written into the field and saved.
	/// </summary>
	public void TargetPortChanged(string newPort)
	{
		portString = newPort;

		int portInt = 0;
		// The null/empty check short-circuits before TryParse; TryParse alone would still accept
		// negatives and zero, so the range test below is needed.
		bool isValidPort = StringHelper.IsNotNullOrEmpty(portString) && int.TryParse(portString, out portInt);
		if (isValidPort)
		{
			isValidPort = portInt > 0 && portInt <= 65535; // 16 bits (no negative)
		}
		
		if (isValidPort)
		{
			ConfigManager.SetString(ConfigManager.C_PREVIOUS_API_PORT, newPort);
			APIDebug("Saving valid API port: " + newPort);
		}
		else
		{
			portInt = 8001;
			portString = portInt.ToString();
			portInputField.text = portString;
			portInputField.GetComponent<TextMeshProUGUI>().text = portString;
			APIDebug("Saving valid API port: " + portString);
			ConfigManager.SetString(ConfigManager.C_PREVIOUS_API_PORT, portString);

		}

		// Resetting ActualPort here drops any fallback port from a previous start; StartAPI resets
		// it again anyway.
		apiConfig.Port = portInt;
		apiConfig.ActualPort = portInt;
	}

	/// <summary>
	/// Called with the toggle's new value; the strike-through is hidden until StartAPI decides
	/// whether a fallback port was needed.
	/// </summary>
	public void ToggleAPI(bool on)
	{
		if (!PlatformHelper.IsDesktop)
			return;
		
		apiStateAnimator.SetBool("active", on);
		portStrikeThrough.SetActive(false);
		if (on)
			StartAPI();
		
		else
			StopAPI();
	}


	/// <summary>
	/// Tries the configured port and then the next ones, sixteen attempts in all. Example with Port
	/// 8001: the attempts run on 8001 through 8016, and if all of them fail ActualPort is left at
	/// 8017, a port that was never tried.
	/// </summary>
	void StartAPI()
	{
		bool success = false;
		bool needToIncreasePort = false;
		totalReceivedRequests = 0;

		// Starting from Port each time keeps fallbacks from a previous run from pushing the port
		// further up.
		apiConfig.ActualPort = apiConfig.Port;

		try
		{

			APIDebug("Starting VTube Studio API.");

			// try 16 ports starting at config base port
			for (int i = 1; i <= 16; i++)
			{
				// startAPIWithConfig swallows its own exceptions and returns false, so the loop
				// moves to the next port instead of leaving via the catch below.
				if (startAPIWithConfig(apiConfig))
				{
					success = true;
					break;
				}
				else
				{
					int actualPort = apiConfig.Port + i;
					apiConfig.ActualPort = actualPort;
					success = false;
					needToIncreasePort = true;

					APIDebug("Tried to start VTube Studio API at " + serverAddress + " but failed. Increasing port to " + actualPort + " and trying again.");
				}
			}

		}
		catch
		{
			success = false;
		}

		// On success the bound port is shown in brackets, the state becomes On and autostart is
		// saved; the strike-through marks that the configured port was not the one used.
		if (success)
		{
			APIDebug("Started VTube Studio API: " + serverAddress);
			actualPortText.text = String.Format("({0})", apiConfig.ActualPort);
			SetVTubeStudioAPIState(APIState.On);
			ConfigManager.SetBool(ConfigManager.C_API_AUTOSTART, true);
			if (needToIncreasePort)
			{
				portStrikeThrough.SetActive(true);
			}
		} 
		else
		{
			// The toggle is switched back after a short delay, and TurnToggleOffDelayed logs the
			// failure and sets the state to FailedToStart.
			Invoke(nameof(TurnToggleOffDelayed), 0.23f);
			portStrikeThrough.SetActive(false);
			ConfigManager.SetBool(ConfigManager.C_API_AUTOSTART, false);
		}
    }

	/// <summary>
	/// Also runs the state change, so a failed start shows the failed status on the next
	/// checkAPIStatus poll.
	/// </summary>
	void TurnToggleOffDelayed()
	{
		apiToggle.On = false;
		APIDebugError("Failed to start VTS API: " + serverAddress);
		SetVTubeStudioAPIState(APIState.FailedToStart);
	}
	void TurnToggleOnDelayed()
	{
		APIDebug("VTS API was left on last time. Autostarting VTS API.");
		apiToggle.On = true;
	}

	/// <summary>
	/// Static, so it needs Start to have set apiConfig; it reports the port in use, which may be
	/// above the configured one.
	/// </summary>
	public static int GetActualPort()
	{
		return apiConfig.ActualPort;
	}

	/// <summary>
	/// Builds a new server for the current ActualPort. Any exception during construction, service
	/// registration or Start counts as failure, and StartAPI then tries the next port.
	/// </summary>
	bool startAPIWithConfig(APIConfig configToUse)
	{
		try
		{
			serverAddress = String.Format("{0}://{1}:{2}", configToUse.Protocol, configToUse.Hostname, configToUse.ActualPort);
			wssv = new WebSocketServer(serverAddress);
			// WebSocketSharp creates one dispatcher instance for each connection on this path, so
			// the dispatcher's ID is that connection's session ID.
			wssv.AddWebSocketService<VTSWebSocketReceivedMessageDispatcher>(configToUse.Endpoint);
			wssv.Start();
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Safe to call before any start because of the null-conditional; the server reference stays
	/// set after stopping.
	/// </summary>
	void StopAPI()
	{
		APIDebug("Stopping VTube Studio API.");
		wssv?.Stop();
		APIDebug("Stopped VTube Studio API.");

		totalReceivedRequests = 0;
		SetVTubeStudioAPIState(APIState.Off);
		ConfigManager.SetBool(ConfigManager.C_API_AUTOSTART, false);
	}

	public void ShowPluginManagementList_Deletion()
	{
		showPluginList(true);
	}

	public void ShowPluginManagementList_Config()
	{
		showPluginList(false);
	}

	/// <summary>
	/// Lists saved plugin entries, marks those with a live authenticated session as "Active" and
	/// opens the selection window in delete or config mode. Matching uses the lower-cased
	/// concatenation of plugin name and developer name.
	/// </summary>
	private void showPluginList(bool delete)
	{
		List<string> activeSessionInfo = new List<string>();
		foreach (var pair in authenticatedSessionIDs)
		{
			string key = pair.Value.pluginName + pair.Value.developerName;
			activeSessionInfo.Add(key.ToLowerInvariant());
		}

		List<ItemSelectionWindowEntry> selection = new List<ItemSelectionWindowEntry>();
		// Called with null here to list entries; OnItemSelectionEventOver calls it with an ID when
		// a plugin is deleted.
		foreach (PluginEntry entry in Executor_AuthenticationTokenRequest.GetAllPluginEntriesAndDeleteInvalidOnes(null))
		{
			string key = entry.Name + entry.Developer;
			string RICH_TEXT_FILLER = "               "; // fake indication to compensate icon offset that isn't accounted for size
			string title = RICH_TEXT_FILLER + "<size=102%>" + entry.Name + "</size>";
			string developer = RICH_TEXT_FILLER + "<size=70%>" + entry.Developer + "</size>";
			selection.Add(new ItemSelectionWindowEntry()
			{
				title = title + "\n" + developer,
				subTitle = entry.Origin,
				selectable = true,
				preSelected = false,
				tag = "Plugin",
				activeTag = (activeSessionInfo.Contains(key.ToLowerInvariant()) ? "Active" : null),
				base64Icon = entry.IconBase64,
			});

			// Appended in the same order as the selection rows, so the index returned by the
			// window reads the matching ID, name and developer.
			pluginItemIDList.Add(entry.ID);
			pluginItemNameList.Add(entry.Name);
			pluginDeveloperNameList.Add(entry.Developer);
		}

		string question = delete ? L.GetString("remove_plugin_window_text") : L.GetString("config_m_plugin_window_text");
		// Config mode hides the config window while choosing; a cancelled config selection shows
		// it again in OnItemSelectionEventOver.
		if (!delete)
			ConfigWindowController.Instance().Hide();

		string eventID = delete ? PluginEntrySelectionEventID_Delete : PluginEntrySelectionEventID_Config;

		itemSelectionWindow.ShowForResult(eventID, question, selection, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
	}

	/// <summary>
	/// Rebuilds customParamList in the same order as the window rows so the selected index maps
	/// back to a parameter.
	/// </summary>
	public void ShowCustomParameterList()
	{
		customParamList.Clear();

		List<ItemSelectionWindowEntry> selection = new List<ItemSelectionWindowEntry>();
		foreach (CustomParam param in Executor_ParameterCreationRequest.GetCustomParams().Values)
		{
			string RICH_TEXT_FILLER = "";
			string title = RICH_TEXT_FILLER + "<size=100%>" + param.ParameterName + "</size>";
			string developer = RICH_TEXT_FILLER + "<size=70%>" + param.CreatedBy + "</size>";
			// Example subtitle: a parameter with range 0 to 1 and default 0.5 shows "Min: 0, Max:
			// 1, Default: 0.5".
			string description = String.Format("Min: {0}, Max: {1}, Default: {2}", param.MinimumValue, param.MaximumValue, param.DefaultValue);
			selection.Add(new ItemSelectionWindowEntry()
			{
				title = title + "\n" + developer,
				subTitle = description,
				selectable = true,
				preSelected = false,
				tag = "Param",
			});

			customParamList.Add(param);
		}

		string question = L.GetString("show_custom_param_window_text");
		itemSelectionWindow.ShowForResult(CustomParamSelectionEventID, question, selection, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
	}

	/// <summary>
	/// Handles results only for the three event IDs this component created; results for any other
	/// ID fall through untouched.
	/// </summary>
	public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
	{
		if (eventID.Equals(PluginEntrySelectionEventID_Delete))
		{
			if (success)
			{
				string selectedPluginID = pluginItemIDList[selectedID];
				string selectedPluginName = pluginItemNameList[selectedID];
				string selectedDeveloperName = pluginDeveloperNameList[selectedID];

				// Deletes the selected plugin entry. The custom parameter list is then reloaded
				// from file, and that plugin's item whitelist is cleared.
				Executor_AuthenticationTokenRequest.GetAllPluginEntriesAndDeleteInvalidOnes(selectedPluginID);
				executors.ExecutorInstance_ParameterCreationRequest.RefreshCustomParamListFromFile();

				SingletonMonoBehaviour<CustomDataItemWhitelistManager>.Instance().ClearWhitelistForPlugin(selectedPluginName, selectedDeveloperName);

				// ConcurrentDictionary allows removal while it is being enumerated, so sessions
				// can be unauthenticated inside this loop.
				foreach (var pair in authenticatedSessionIDs)
				{	
					AuthenticatedSession authInfo = pair.Value;
					// Sessions are matched by plugin name alone, case-insensitively, so every
					// session using that name loses authentication regardless of developer.
					if (authInfo.pluginName.Equals(selectedPluginName, StringComparison.InvariantCultureIgnoreCase))
					{
						// Listeners are told the session closed, but its socket stays connected;
						// only the authentication record is removed, so the plugin must
						// authenticate again.
						apiSessionOpenedClosedEvent.Invoke(authInfo.sessionID, APISessionEvent.Closed);
						APIDebug("Unauthenticating active session for deleted plugin \"" + selectedPluginName + "\".");
						UnauthenticateSession(authInfo.sessionID);
					}
				}
			}
			// Lists are cleared and permissions reloaded whether or not a plugin was picked, so
			// the next open starts from fresh data.
			pluginItemIDList.Clear();
			pluginItemNameList.Clear();
			pluginDeveloperNameList.Clear();
			APIPermissionData.ReloadPermissionsFromDisk();
		}
		else if (eventID.Equals(PluginEntrySelectionEventID_Config))
		{
			if (success)
			{
				string selectedPluginID = pluginItemIDList[selectedID];
				// The entry can be gone by the time the window closes, so a null result simply
				// shows nothing.
				PluginEntry pluginEntry = Executor_AuthenticationTokenRequest.GetPluginWithIDOrNull(selectedPluginID);
				if (pluginEntry != null)
				{
					permissionWindow.ShowPermissionConfigForPlugin(pluginEntry);
				}
			}
			else
			{
				ConfigWindowController.Instance().Show();
			}

			pluginItemIDList.Clear();
			pluginItemNameList.Clear();
			pluginDeveloperNameList.Clear();
		}
		else if (eventID.Equals(CustomParamSelectionEventID))
		{
			if (success)
			{
				CustomParam selectedParam = customParamList[selectedID];
				// An empty explanation is shown as "-" so the last line of the popup is never
				// blank.
				string exp = StringHelper.IsNullOrEmpty(selectedParam.Explanation) ? "-" : selectedParam.Explanation;
				string popup = String.Format(L.GetString("custom_params_detail_window_1"), selectedParam.ParameterName) + "\n\n" +
							   String.Format(L.GetString("custom_params_detail_window_2"), selectedParam.CreatedBy) + "\n\n" +
							   String.Format(L.GetString("custom_params_detail_window_3"), selectedParam.MinimumValue) + "\n" +
							   String.Format(L.GetString("custom_params_detail_window_4"), selectedParam.MaximumValue) + "\n" +
							   String.Format(L.GetString("custom_params_detail_window_5"), selectedParam.DefaultValue) + "\n\n" +
							   String.Format(L.GetString("custom_params_detail_window_6"), exp) + "\n";

				infoWindow.ShowInfo(popup);
			}
			customParamList.Clear();
		}
	}

	public void ShowAPIHelp()
	{
		infoWindow.ShowInfo(L.GetString("vts_api_help_window"), VTS_API_WEBSITE_URL);
	}

	/// <summary>
	/// Each frame prints at most one queued log line and raises at most one open and one close
	/// notice, but handles every queued inbound message, in arrival order, before returning.
	/// </summary>
	void Update()
	{
		// Don't process events or messages if no server is running
		if (wssv == null)
			return;

		if (!apiLogsToPrintNextFrame.IsEmpty)
			if (apiLogsToPrintNextFrame.TryDequeue(out var logText))
				if (logText != null)
					APIDebug(logText);

		if (!justOpenedSessionIDs.IsEmpty)
			if (justOpenedSessionIDs.TryDequeue(out var openedSessionID) && apiSessionOpenedClosedEvent != null)
				apiSessionOpenedClosedEvent.Invoke(openedSessionID, APISessionEvent.Opened);

		if (!justClosedSessionIDs.IsEmpty)
			if (justClosedSessionIDs.TryDequeue(out var closedSessionID) && apiSessionOpenedClosedEvent != null)
				apiSessionOpenedClosedEvent.Invoke(closedSessionID, APISessionEvent.Closed);

		// The loop runs on the main thread, so every executor reached from here may use Unity
		// objects.
		while (!inboundMessageQueue.IsEmpty)
		{
			if (!inboundMessageQueue.TryDequeue(out var baseMessageReceived))
				continue;

			var messageTypeReceived		= baseMessageReceived.messageType;
			var requestIDReceived		= baseMessageReceived.requestID;
			var websocketSessionIDReceived		= baseMessageReceived.websocketSessionID;
			var authenticationInfo		= baseMessageReceived.sessionAuthInfo;

			if (doAPILog_DEBUG)
				APIDebug("[API][C->A] " + baseMessageReceived.data.wholePayloadAsString);

			// Incremented before the drop check below, so discarded messages still count as
			// received.
			totalReceivedRequests++;

			// Only InjectParameterDataRequest is dropped when its socket is no longer open; other
			// types from a closed socket still run and any reply fails in sendToSession.
			if (authenticationInfo != null && authenticationInfo.sessionWebsocket != null && authenticationInfo.sessionWebsocket.ReadyState != WebSocketState.Open && messageTypeReceived != null && StringHelper.EQ(messageTypeReceived, "InjectParameterDataRequest"))
			{
				if (doAPILog_DEBUG)
					APIDebug("[API][C->A] " + String.Format("VTS API websocket inactive. Discarding message of type \"{0}\" at time {1}.",
										messageTypeReceived, TimeHelper.UnixTimestampMilliseconds()));
				continue;
			}


			// Matching is exact and case-sensitive; a type that differs only in case gets the
			// unknown-type error.
			switch (messageTypeReceived)
			{
				case "APIStateRequest":					execute_APIStateRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "StatisticsRequest":               execute_StatisticsRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);               break;
				case "CurrentModelRequest":				execute_CurrentModelRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);				break;
				case "AuthenticationTokenRequest":		execute_AuthenticationTokenRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "AuthenticationRequest":			execute_AuthenticationRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "ModelLoadRequest":				execute_ModelLoadRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);				break;
				case "AvailableModelsRequest":			execute_AvailableModelsRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "HotkeysInCurrentModelRequest":	execute_HotkeysInCurrentModelRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);	break;
				case "HotkeyTriggerRequest":			execute_HotkeyTriggerRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "Live2DParameterListRequest":		execute_Live2DParameterListRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "InputParameterListRequest":		execute_InputParameterListRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "VTSFolderInfoRequest":			execute_VTSFolderInfoRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "ColorTintRequest":				execute_ColorTintRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "ArtMeshListRequest":				execute_ArtMeshListRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);				break;
				case "MoveModelRequest":				execute_MoveModelRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "ParameterCreationRequest":		execute_ParameterCreationRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "ParameterDeletionRequest":		execute_ParameterDeletionRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "InjectParameterDataRequest":		execute_InjectParameterDataRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "ParameterValueRequest":			execute_ParameterValueRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "FaceFoundRequest":				execute_FaceFoundRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "SceneColorOverlayInfoRequest":	execute_SceneColorOverlayInfoRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);	break;
				case "NDIConfigRequest":				execute_NDIConfigRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "ExpressionStateRequest":			execute_ExpressionStateRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "ExpressionActivationRequest":		execute_ExpressionActivationRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "GetCurrentModelPhysicsRequest":	execute_GetCurrentModelPhysicsRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);	break;
				case "SetCurrentModelPhysicsRequest":	execute_SetCurrentModelPhysicsRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);	break;
				 
				case "ItemListRequest":					execute_ItemListRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "ItemLoadRequest":					execute_ItemLoadRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "ItemUnloadRequest":				execute_ItemUnloadRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);				break;
				case "ItemAnimationControlRequest":		execute_ItemAnimationControlRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "ItemMoveRequest":					execute_ItemMoveRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;
				case "EventSubscriptionRequest":		execute_EventSubscriptionRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);	break;
				case "ArtMeshSelectionRequest":			execute_ArtMeshSelectionRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);			break;
				case "ItemPinRequest":					execute_ItemPinRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "PermissionRequest":				execute_PermissionRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);				break;
				case "LoadModelFromURLRequest":			execute_LoadModelFromURLRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "PostProcessingListRequest":		execute_PostProcessingListRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);		break;
				case "PostProcessingUpdateRequest":		execute_PostProcessingUpdateRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);	break;
				case "ItemSortRequest":					execute_ItemSortRequest(websocketSessionIDReceived, requestIDReceived, baseMessageReceived.data.wholePayloadAsString, authenticationInfo);					break;

				// An empty type and an unknown type share one branch; messageTypeInvalid then
				// picks the "missing" or "unknown" error from the value.
				case "":
				default: messageTypeInvalid(websocketSessionIDReceived, requestIDReceived, messageTypeReceived, authenticationInfo); break;
			}
		}
	} // end Update()
	


    #region execute

    /// <summary>
    /// Each execute_ method parses the whole raw message again as its typed payload. It then
    /// overwrites auth, session and request ID with the dispatcher's values before handing the
    /// payload to its executor. The raw JSON carries no session info, and its request ID may have
    /// been generated by the dispatcher.
    /// </summary>
    void execute_CurrentModelRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<CurrentModelRequest> payload = JsonUtility.FromJson<APIBaseMessage<CurrentModelRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        // Overwriting is needed because the dispatcher may have generated a request ID that the
        // raw text does not contain; replies must echo this value.
        payload.requestID = requestID;

        executors.ExecutorInstance_CurrentModelRequest.Execute(payload);
    }
    void execute_APIStateRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<APIStateRequest> payload = JsonUtility.FromJson<APIBaseMessage<APIStateRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_APIStateRequest.Execute(payload);
    }
    void execute_StatisticsRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<StatisticsRequest> payload = JsonUtility.FromJson<APIBaseMessage<StatisticsRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_StatisticsRequest.Execute(payload);
    }
    void execute_AuthenticationTokenRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<AuthenticationTokenRequest> payload = JsonUtility.FromJson<APIBaseMessage<AuthenticationTokenRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_AuthenticationTokenRequest.Execute(payload);
    }
    void execute_AuthenticationRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<AuthenticationRequest> payload = JsonUtility.FromJson<APIBaseMessage<AuthenticationRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_AuthenticationRequest.Execute(payload);
    }
    void execute_ModelLoadRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ModelLoadRequest> payload = JsonUtility.FromJson<APIBaseMessage<ModelLoadRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ModelLoadRequest.Execute(payload);
    }
    void execute_AvailableModelsRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<AvailableModelsRequest> payload = JsonUtility.FromJson<APIBaseMessage<AvailableModelsRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_AvailableModelsRequest.Execute(payload);
    }
    void execute_HotkeysInCurrentModelRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<HotkeysInCurrentModelRequest> payload = JsonUtility.FromJson<APIBaseMessage<HotkeysInCurrentModelRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_HotkeysInCurrentModelRequest.Execute(payload);
    }
    void execute_HotkeyTriggerRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<HotkeyTriggerRequest> payload = JsonUtility.FromJson<APIBaseMessage<HotkeyTriggerRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_HotkeyTriggerRequest.Execute(payload);
    }
    void execute_Live2DParameterListRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<Live2DParameterListRequest> payload = JsonUtility.FromJson<APIBaseMessage<Live2DParameterListRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_Live2DParameterListRequest.Execute(payload);
    }
    void execute_InputParameterListRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<InputParameterListRequest> payload = JsonUtility.FromJson<APIBaseMessage<InputParameterListRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_InputParameterListRequest.Execute(payload);
    }
    void execute_VTSFolderInfoRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<VTSFolderInfoRequest> payload = JsonUtility.FromJson<APIBaseMessage<VTSFolderInfoRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_VTSFolderInfoRequest.Execute(payload);
    }
    void execute_ColorTintRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ColorTintRequest> payload = JsonUtility.FromJson<APIBaseMessage<ColorTintRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ColorTintRequest.Execute(payload);
    }
    void execute_ArtMeshListRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ArtMeshListRequest> payload = JsonUtility.FromJson<APIBaseMessage<ArtMeshListRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ArtMeshListRequest.Execute(payload);
    }
    void execute_MoveModelRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<MoveModelRequest> payload = JsonUtility.FromJson<APIBaseMessage<MoveModelRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_MoveModelRequest.Execute(payload);
    }
    void execute_ParameterCreationRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ParameterCreationRequest> payload = JsonUtility.FromJson<APIBaseMessage<ParameterCreationRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ParameterCreationRequest.Execute(payload);
    }
    void execute_ParameterDeletionRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ParameterDeletionRequest> payload = JsonUtility.FromJson<APIBaseMessage<ParameterDeletionRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ParameterDeletionRequest.Execute(payload);
    }
    /// <summary>
    /// Update has already dropped this type if its socket was closed, so the executor only sees it
    /// from open sockets.
    /// </summary>
    void execute_InjectParameterDataRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<InjectParameterDataRequest> payload = JsonUtility.FromJson<APIBaseMessage<InjectParameterDataRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_InjectParameterDataRequest.Execute(payload);
    }
    void execute_ParameterValueRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ParameterValueRequest> payload = JsonUtility.FromJson<APIBaseMessage<ParameterValueRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ParameterValueRequest.Execute(payload);
    }

    void execute_FaceFoundRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<FaceFoundRequest> payload = JsonUtility.FromJson<APIBaseMessage<FaceFoundRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_FaceFoundRequest.Execute(payload);
    }
    void execute_SceneColorOverlayInfoRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<SceneColorOverlayInfoRequest> payload = JsonUtility.FromJson<APIBaseMessage<SceneColorOverlayInfoRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_SceneColorOverlayInfoRequest.Execute(payload);
    }
    void execute_NDIConfigRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<NDIConfigRequest> payload = JsonUtility.FromJson<APIBaseMessage<NDIConfigRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_NDIConfigRequest.Execute(payload);
    }

    void execute_ExpressionStateRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ExpressionStateRequest> payload = JsonUtility.FromJson<APIBaseMessage<ExpressionStateRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ExpressionStateRequest.Execute(payload);
    }
    void execute_ExpressionActivationRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ExpressionActivationRequest> payload = JsonUtility.FromJson<APIBaseMessage<ExpressionActivationRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ExpressionActivationRequest.Execute(payload);
    }

    void execute_GetCurrentModelPhysicsRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<GetCurrentModelPhysicsRequest> payload = JsonUtility.FromJson<APIBaseMessage<GetCurrentModelPhysicsRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_GetCurrentModelPhysicsRequest.Execute(payload);
    } 
 
    void execute_SetCurrentModelPhysicsRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<SetCurrentModelPhysicsRequest> payload = JsonUtility.FromJson<APIBaseMessage<SetCurrentModelPhysicsRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_SetCurrentModelPhysicsRequest.Execute(payload);
    }

    void execute_ItemListRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ItemListRequest> payload = JsonUtility.FromJson<APIBaseMessage<ItemListRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ItemListRequest.Execute(payload);
    }

    void execute_ItemLoadRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ItemLoadRequest> payload = JsonUtility.FromJson<APIBaseMessage<ItemLoadRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ItemLoadRequest.Execute(payload);
    }

    void execute_ItemUnloadRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ItemUnloadRequest> payload = JsonUtility.FromJson<APIBaseMessage<ItemUnloadRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ItemUnloadRequest.Execute(payload);
    }

    void execute_ItemAnimationControlRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ItemAnimationControlRequest> payload = JsonUtility.FromJson<APIBaseMessage<ItemAnimationControlRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ItemAnimationControlRequest.Execute(payload);
    }

    void execute_ItemMoveRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ItemMoveRequest> payload = JsonUtility.FromJson<APIBaseMessage<ItemMoveRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ItemMoveRequest.Execute(payload);
    }

    void execute_EventSubscriptionRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<EventSubscriptionRequest> payload = JsonUtility.FromJson<APIBaseMessage<EventSubscriptionRequest>>(data);
        // Unlike the other handlers, this one also gives the executor the complete raw JSON in
        // data.message, alongside the typed fields.
        payload.data.message = data;
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_EventSubscriptionRequest.Execute(payload);
    }

    void execute_ArtMeshSelectionRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ArtMeshSelectionRequest> payload = JsonUtility.FromJson<APIBaseMessage<ArtMeshSelectionRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ArtMeshSelectionRequest.Execute(payload);
    }

    void execute_ItemPinRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ItemPinRequest> payload = JsonUtility.FromJson<APIBaseMessage<ItemPinRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ItemPinRequest.Execute(payload);
    }

	void execute_PermissionRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
	{
		APIBaseMessage<PermissionRequest> payload = JsonUtility.FromJson<APIBaseMessage<PermissionRequest>>(data);
		payload.sessionAuthInfo = auth;
		payload.websocketSessionID = sessionID;
		payload.requestID = requestID;

        executors.ExecutorInstance_PermissionRequest.Execute(payload);
    }

    void execute_LoadModelFromURLRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<LoadModelFromURLRequest> payload = JsonUtility.FromJson<APIBaseMessage<LoadModelFromURLRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_LoadModelFromURLRequest.Execute(payload);
    }

    void execute_PostProcessingListRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<PostProcessingListRequest> payload = JsonUtility.FromJson<APIBaseMessage<PostProcessingListRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_PostProcessingListRequest.Execute(payload);
    }

    void execute_PostProcessingUpdateRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
	{
		APIBaseMessage<PostProcessingUpdateRequest> payload = JsonUtility.FromJson<APIBaseMessage<PostProcessingUpdateRequest>>(data);
		payload.sessionAuthInfo = auth;
		payload.websocketSessionID = sessionID;
		payload.requestID = requestID;

		executors.ExecutorInstance_PostProcessingUpdateRequest.Execute(payload);
	}

    void execute_ItemSortRequest(string sessionID, string requestID, string data, AuthenticatedSession auth)
    {
        APIBaseMessage<ItemSortRequest> payload = JsonUtility.FromJson<APIBaseMessage<ItemSortRequest>>(data);
        payload.sessionAuthInfo = auth;
        payload.websocketSessionID = sessionID;
        payload.requestID = requestID;

        executors.ExecutorInstance_ItemSortRequest.Execute(payload);
    }

    #endregion



    /// <summary>
    /// Readable from any thread because currentState is volatile; OnMessage uses the same field to
    /// reject requests while the state is not On.
    /// </summary>
    public static APIState GetVTubeStudioAPIState()
    {
        return currentState;
    }

	/// <summary>
	/// Also forwards the state to eventController, so it must not run before Start has found that
	/// controller.
	/// </summary>
	static void SetVTubeStudioAPIState(APIState newState)
    {
        currentState = newState;
		eventController.SetAPIState(newState);
    }


    /// <summary>
    /// Used for errors that need an ID when the client's own request ID is unusable.
    /// </summary>
    public static string GetNewAPIRequestID()
    {
        return HashHelper.GetRandomUUID(true);
    }

    /// <summary>
    /// Socket threads pass fromThread so the text waits in apiLogsToPrintNextFrame; Update prints
    /// it later, one line per frame, and only while a server exists.
    /// </summary>
    public static void APIDebug(string debugText, bool fromThread = false)
    {
		if (fromThread)
			apiLogsToPrintNextFrame.Enqueue(debugText);
		else
			Debug.Log("[VTubeStudioAPI] " + debugText);
    }
	public static void APIDebugError(string debugText)
	{
		Debug.LogError("[VTubeStudioAPI] " + debugText);
	}



    /// <summary>
    /// With no server created, the panel shows offline; otherwise the text and colour follow
    /// currentState, and the online text includes address, open sockets, plugin parameter count and
    /// received request count.
    /// </summary>
    void checkAPIStatus()
	{
		if (wssv == null)
		{
			statusText.text = L.GetString("vts_api_state_offline");
			statusIndicator.color = Colors.Color.ConnectionOff;
		}
		else
		{
			activeSessions = sessions.Count;

			if (currentState == APIState.On)
			{
				int numberOfParamsFromPlugins = Executor_ParameterCreationRequest.GetNumberOfCustomParams();
				statusText.text = string.Format(L.GetString("vts_api_state_online"), serverAddress, activeSessions, numberOfParamsFromPlugins, totalReceivedRequests);
				statusIndicator.color = Colors.Color.ConnectionSuccess;
			}
			else if (currentState == APIState.Off)
			{
				statusText.text = L.GetString("vts_api_state_offline");
				statusIndicator.color = Colors.Color.ConnectionOff;
			}
			else if (currentState == APIState.FailedToStart)
			{
				statusText.text = L.GetString("vts_api_state_failed");
				statusIndicator.color = Colors.Color.ConnectionFailed;
			}
		}
    }

    /// <summary>
    /// True only after AuthenticateSession and until the session closes or is unauthenticated;
    /// OnMessage calls it for every message.
    /// </summary>
    public static bool IsAuthenticated(string sessionID)
	{
		return authenticatedSessionIDs.ContainsKey(sessionID);
    }

	public static AuthenticatedSession GetAuthObject(string sessionID)
	{
		if (authenticatedSessionIDs.TryGetValue(sessionID, out AuthenticatedSession sessionData))
		{
			return sessionData;
		}
		return null;
	}

    /// <summary>
    /// Removing first lets TryAdd succeed, so authenticating an already authenticated session
    /// replaces its token and plugin info instead of keeping the old record.
    /// </summary>
    public static void AuthenticateSession(string sessionID, string authToken, string pluginName, string developerName, string pluginID)
	{
		UnauthenticateSession(sessionID);
		authenticatedSessionIDs.TryAdd(sessionID, new AuthenticatedSession(sessionID, authToken, pluginName, developerName, pluginID));



		// Editor-only refresh of the inspector list; FindFirstObjectByType means it updates
		// whichever component instance is found first.
		if (Application.isEditor && Application.isPlaying)
		{
			//	Debug show authenticated keys & values
			FindFirstObjectByType<VTubeStudioAPI>().authenticatedSessionIDsList_DEBUG = authenticatedSessionIDs.Values.ToList();
		}
	}

	/// <summary>
	/// Drops only the authentication record; the socket stays in sessions and stays connected.
	/// </summary>
	public static void UnauthenticateSession(string sessionID)
	{
		if (authenticatedSessionIDs.ContainsKey(sessionID))
			authenticatedSessionIDs.TryRemove(sessionID, out var _);


		if (Application.isEditor && Application.isPlaying)
		{
			//	Debug show authenticated keys & values
			FindFirstObjectByType<VTubeStudioAPI>().authenticatedSessionIDsList_DEBUG = authenticatedSessionIDs.Values.ToList();
		}
	}

	/// <summary>
	/// Removes every entry and puts back those whose token differs, so the net effect is that all
	/// sessions holding authToken lose authentication.
	/// </summary>
	public static void UnauthenticateSessionsWithToken(string authToken)
	{
		foreach (var key in authenticatedSessionIDs.Keys)
		{
			authenticatedSessionIDs.TryRemove(key, out var authInfo);
			if (!authInfo.authToken.Equals(authToken))
				authenticatedSessionIDs.TryAdd(key, authInfo);
		}


		if (Application.isEditor && Application.isPlaying)
		{
			//	Debug show authenticated keys & values
			FindFirstObjectByType<VTubeStudioAPI>().authenticatedSessionIDsList_DEBUG = authenticatedSessionIDs.Values.ToList();
		}
	}


    /// <summary>
    /// Counts sockets registered in OnOpen, authenticated or not.
    /// </summary>
    public static int OpenSessionCount()
    {
        return sessions.Count;
	}



    /// <summary>
    /// Fills the envelope fields every reply needs, stamped with the current Unix time in
    /// milliseconds; data is left for the caller to set.
    /// </summary>
    public static APIBaseMessage<T> GetBasicResponse<T>(string websocketSessionID, string requestID, string messageType) where T : IAPIMessage
	{
		var apiMessage = new APIBaseMessage<T>()
		{
			apiName = "VTubeStudioPublicAPI",
			apiVersion = "1.0",
			timestamp = TimeHelper.UnixTimestampMilliseconds(),
			requestID = requestID,
			messageType = messageType,
			websocketSessionID = websocketSessionID,
		};

		return apiMessage;
    }

    /// <summary>
    /// Null or empty types get APIMessageTypeMissing; anything else gets APIMessageTypeUnknown with
    /// the received type in the message.
    /// </summary>
    static void messageTypeInvalid(string sessionID, string requestID, string messageType, AuthenticatedSession auth = null)
    {
        bool missing = StringHelper.IsNullOrEmpty(messageType);
		var errorId = missing ? ErrorID.APIMessageTypeMissing : ErrorID.APIMessageTypeUnknown;
		string errorMessage = missing ? "messageType cannot be missing or empty." : "Unknown messageType: " + messageType;

        sendToSession(createError(sessionID, requestID, errorId, errorMessage));
    }

	/// <summary>
	/// Builds an APIError reply for the given session and request. It sends only when sendError is
	/// true; the callers in this class send the result themselves.
	/// </summary>
	static APIBaseMessage<APIError> createError(string websocketSessionID, string requestID, ErrorID errorID, string errorMessage, bool sendError = false)
	{
		var error = new APIError()
		{
			errorID = errorID,
			message = errorMessage,
		};

		var messageToSend = GetBasicResponse<APIError>(websocketSessionID, requestID, "APIError");
		messageToSend.data = error;
		if (sendError) sendToSession(messageToSend);

		return messageToSend;
	}

	public static void SendError<T>(APIBaseMessage<T> payload, ErrorID errorID, string errorMessage) where T : IAPIMessage
	{
		SendError(payload.websocketSessionID, payload.requestID, errorID, errorMessage);
	}
	/// <summary>
	/// Sends asynchronously through sendToSession, so executors can report errors without waiting
	/// on the socket.
	/// </summary>
	public static void SendError(string sessionID, string requestID, ErrorID errorID, string errorMessage)
	{
		sendToSession(createError(sessionID, requestID, errorID, errorMessage));
    }
    /// <summary>
    /// Instance method, so callers need the component; the error carries the original request ID so
    /// the client can match it.
    /// </summary>
    internal void SendInternalError<T>(APIBaseMessage<T> payload) where T : IAPIMessage
    {
        var errorId = ErrorID.InternalServerError;
        string errorMessage = "Internal server error while processing request. Please check the VTube Studio logs and file a bug report in the VTube Studio Discord.";

        sendToSession(createError(payload.websocketSessionID, payload.requestID, errorId, errorMessage));
    }

    /// <summary>
    /// Sends raw JSON to one session. Blank IDs are logged and dropped, and so are unknown or
    /// non-open sockets, with the reason. Otherwise the text is sent on a worker task or inline, as
    /// sendAsync chooses.
    /// </summary>
    static void sendToSession(string sessionID, string responseToSend, bool sendAsync = true)
    {
        // Constant false, so the success-path logs below never run unless this is changed.
        const bool logDebugResponse = false;

        if (doAPILog_DEBUG)
            APIDebug("[API][A->C] " + responseToSend);

        if (StringHelper.IsNullOrEmptyOrWhitespace(sessionID))
        {
            APIDebug("Failed to send API response: Empty or unknown session ID.");
            return;
        }

        // Lookup and open-state check happen once; a socket that closes after this check can still
        // make Send fail on the worker task.
        if (sessions.TryGetValue(sessionID, out WebSocket currentSocket) && currentSocket != null && currentSocket.ReadyState == WebSocketState.Open)
        {
            if (sendAsync)
            {
                Action<bool> completed = (bool success) =>
                {
                    if (!success)
                    {
                        APIDebug("Failed to send message to session ID " + sessionID + ". Maybe the socket is already closed?");
                    }
                    else
                    {
                        if (logDebugResponse)
                            APIDebug("Sent response to " + sessionID + ": " + responseToSend);
                    }
                };
                // Success is judged by whether the socket is still open after Send returns, not by
                // a result from Send itself.
                Task.Run(() => { currentSocket.Send(responseToSend); completed(currentSocket.ReadyState == WebSocketState.Open); });
            }
            else
            {
                if (logDebugResponse)
                    APIDebug("Sending response to " + sessionID + ": " + responseToSend);

                currentSocket.Send(responseToSend);
            }
        }
        else
        {
            // The final "Unknown." case can only appear if the lookup failed while still yielding
            // an open socket.
            string debugStateString = currentSocket == null ? "Socket with given ID not found or null." :
                                      currentSocket.ReadyState != WebSocketState.Open ? String.Format("Socket with given ID is in non-ready state {0}.", currentSocket.ReadyState) :
                                      "Unknown.";

            APIDebug("Error while attempting to send message to session ID " + sessionID + ". Maybe the socket is already closed? Reason: " + debugStateString);
        }
    }
    /// <summary>
    /// Serializes and sends on a worker task; the inner send runs with sendAsync false because it
    /// is already off the main thread.
    /// </summary>
    public static async void sendToSession<T>(APIBaseMessage<T> responseToSend) where T : IAPIMessage
    {
        await Task.Run(() =>
        {
            var json = JsonUtility.ToJson(responseToSend);
            sendToSession(responseToSend.websocketSessionID, json, false);
        });
    }



    /// <summary>
    /// One instance per connection, running on socket threads; ID is the session ID used as the key
    /// in sessions and authenticatedSessionIDs.
    /// </summary>
    public class VTSWebSocketReceivedMessageDispatcher : WebSocketBehavior
	{
		protected override void OnMessage(MessageEventArgs e)
		{
			try
			{
				// Binary frames are decoded as UTF-8, so clients may send the same JSON either as
				// text or as bytes.
				string msg = e.IsBinary ? Encoding.UTF8.GetString(e.RawData) : e.Data;

				// Parsed with an empty data type only to read the envelope; the typed body is
				// parsed later in Update's execute_ methods.
				APIBaseMessage<APIMessageEmpty> baseMessage = JsonUtility.FromJson<APIBaseMessage<APIMessageEmpty>>(msg);
				string messageType = baseMessage.messageType;

				// Missing request IDs are replaced with a generated one and accepted. IDs shorter
				// than 1 or longer than 64 characters are replaced and rejected. Example: a
				// 65-character ID produces RequestIDInvalid carrying a newly generated ID.
				if (!addIDIfNoneIncluded(baseMessage))
				{
					Send(createError(ID, baseMessage.requestID, ErrorID.RequestIDInvalid,
						"You provided a request ID but it was invalid. Check the documentation for the correct format."));
					return;
				}

				// While the API is not On, only APIStateRequest passes, so clients can still learn
				// the API state.
				bool isAPIStateRequest = !StringHelper.IsNullOrEmptyOrWhitespace(messageType) && messageType.Equals("APIStateRequest");
				if (currentState != APIState.On && !isAPIStateRequest)
				{
					Send(createError(ID, baseMessage.requestID, ErrorID.APIAccessDeactivated,
						"VTube Studio is running and API is online but user has deactivated API access."));
					return;
				}


				// Only these three types are allowed on an unauthenticated session; every other
				// type needs a stored authentication.
				bool requestCanBeMadeWithoutAuthentication = !StringHelper.IsNullOrEmptyOrWhitespace(messageType) &&
															( messageType.Equals("APIStateRequest") ||
															  messageType.Equals("AuthenticationTokenRequest") ||
															  messageType.Equals("AuthenticationRequest") );


				// A new auth object is built for each message and plugin fields are copied from
				// the stored record, so executors never receive the shared stored object.
				baseMessage.sessionAuthInfo = new AuthenticatedSession();
				baseMessage.sessionAuthInfo.isAuthenticated			= IsAuthenticated(ID);
				baseMessage.sessionAuthInfo.requiresAuthentication	= !requestCanBeMadeWithoutAuthentication;
				baseMessage.sessionAuthInfo.sessionID				= ID;
				// Update reads this socket later to drop InjectParameterDataRequest if the
				// connection has closed.
				baseMessage.sessionAuthInfo.sessionWebsocket		= Context.WebSocket;
				baseMessage.sessionAuthInfo.pluginOrigin			= Context.Origin;
                if (baseMessage.sessionAuthInfo.isAuthenticated)
                {
					var authInfo								= GetAuthObject(ID);
					baseMessage.sessionAuthInfo.developerName	= authInfo.developerName;
					baseMessage.sessionAuthInfo.pluginName		= authInfo.pluginName;
					baseMessage.sessionAuthInfo.authToken		= authInfo.authToken;
					baseMessage.sessionAuthInfo.pluginID		= authInfo.pluginID;
                }
				else
				{
					// This check runs before the API name and version checks, so an
					// unauthenticated client sending a protected type gets the authentication
					// error first.
					if (!requestCanBeMadeWithoutAuthentication)
					{
						Send(createError(ID, baseMessage.requestID, ErrorID.RequestRequiresAuthetication,
							"Current session is not authenticated. The only requests you can send without authenticating are: [APIStateRequest, AuthenticationTokenRequest, AuthenticationRequest]"));
						return;
					}
				}



				// Name and version must match exactly, case-sensitively; a reply always states
				// version 1.0.
				if (StringHelper.IsNullOrEmpty(baseMessage.apiName) || !baseMessage.apiName.Equals("VTubeStudioPublicAPI"))
				{
					Send(createError(ID, baseMessage.requestID, ErrorID.APINameInvalid,
						"Invalid API name."));
					return;
				}

				if (StringHelper.IsNullOrEmpty(baseMessage.apiVersion) || !baseMessage.apiVersion.Equals("1.0"))
				{
					Send(createError(ID, baseMessage.requestID, ErrorID.APIVersionInvalid,
						"Unsupported API version. Current version is 1.0"));
					return;
				}


				// Only a null type is rejected here; an empty string is queued and rejected by
				// Update's empty-string case.
				if (messageType == null)
				{
					messageTypeInvalid(ID, baseMessage.requestID, messageType);
				}
				else
				{
					// The full raw text travels with the message so each execute_ method can parse
					// its own typed body.
					baseMessage.data.wholePayloadAsString = msg;
					baseMessage.websocketSessionID = ID;
					inboundMessageQueue.Enqueue(baseMessage);
				}
			}
			catch (Exception)
			{
				Send(createError(ID, GetNewAPIRequestID(), ErrorID.JSONInvalid,
					"Error during deserialization. Make sure you are sending a valid JSON payload."));
			}
		}


        /// <summary>
        /// Logs through the thread queue, queues the ID for Update's Opened event, then registers
        /// the socket so replies can reach it.
        /// </summary>
        protected override void OnOpen()
		{
			base.OnOpen();

			// WebSocketSharp's IsLocal extension decides between "local" and "remote" in the log;
			// the address text falls back to "Local" when empty and "Error" if reading it throws.
			bool isLocalAddress = Context.UserEndPoint.Address.IsLocal();
			string origin = Context.Origin;
			string address = "Unknown";
			try
			{
				IPAddress ipAddress = Context.UserEndPoint.Address;
				if (ipAddress != null)
				{
					address = ipAddress.ToString();
					if (address == null || StringHelper.IsNullOrEmptyOrWhitespace(address))
					{
						address = "Local";
					}
				}
			}
			catch
			{
				address = "Error";
			}

			APIDebug("A " + (isLocalAddress ? "local" : "remote") +
					" plugin has connected to VTube Studio API. " +
					"Plugin address is \"" + address + "\"" +
					" with origin: \"" + origin + "\". " +
					"(sessionID=" + ID + ")", true);

			// for Unity main thread + other VTubeStudioAPI use
			justOpenedSessionIDs.Enqueue(ID);
            // The socket is taken from the service's session manager under this connection's ID;
            // if the ID is already registered, the old entry stays.
            if (!sessions.TryAdd(ID, base.Sessions[ID].Context.WebSocket))
			{
				APIDebug("Failed to open session. (sessionID=" + ID + ")", true);
			}
		}

		/// <summary>
		/// Queues the Closed notice, removes the socket and drops authentication, so a reconnecting
		/// plugin must authenticate again.
		/// </summary>
		protected override void OnClose(CloseEventArgs e)
		{
			base.OnClose(e);

			APIDebug("A plugin has disconnected from VTube Studio API. (sessionID=" + ID + ")", true);
			
			justClosedSessionIDs.Enqueue(ID);
			if (!sessions.TryRemove(ID, out var _))
			{
				APIDebug("Error while closing session. (sessionID=" + ID + ")", true);
			}

			UnauthenticateSession(ID);
		}

		protected override void OnError(ErrorEventArgs e)
		{
			base.OnError(e);
		}

		/// <summary>
		/// Returns false only for an ID of invalid length. It always leaves a usable request ID on
		/// the message, either generated or the client's own.
		/// </summary>
		bool addIDIfNoneIncluded<T>(APIBaseMessage<T> baseMessage) where T : IAPIMessage
		{
			if (baseMessage.requestID == null)
			{
				baseMessage.requestID = HashHelper.GetRandomUUID(true);
				return true;
			}

			if (baseMessage.requestID.Length < 1 || baseMessage.requestID.Length > 64)
			{
				baseMessage.requestID = HashHelper.GetRandomUUID(true);
				return false;
			}
			
			return true;
		}


		/// <summary>
		/// Routes through the static sendToSession with async sending, so reject replies never
		/// block the socket thread.
		/// </summary>
		void Send<T>(APIBaseMessage<T> messageToSend) where T : IAPIMessage
		{
			VTubeStudioAPI.sendToSession(ID, JsonUtility.ToJson(messageToSend), true);
		}
	}
}
