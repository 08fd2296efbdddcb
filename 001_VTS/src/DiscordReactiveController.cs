/*
 * Connects to a Discord Reactive page loaded in a hidden web view, reads the JSON state messages
 * that page emits, and keeps one web item in the scene for each member it reports. Turning the
 * feature on calls Toggled_LogIn, which starts a repeating connectionUpdateLoop; that loop creates
 * the browser when it is uninitialized and reloads the page after a failed load, while
 * progressChange moves browserState as loading proceeds. Each received message replaces the user
 * and member fields. updateUI then rewrites the status texts, and usersMayHaveChanged schedules
 * one delayed addRemoveReactiveWebItems pass that compares spawned items with membersID. Config
 * toggles are saved through ConfigManager and trigger the same refresh, and BrowserCrashed tears
 * the view down and turns the feature back on if it was active.
 */
using Lean.Gui;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

/// <summary>
/// Discord Reactive controller.
/// </summary>
public class DiscordReactiveController : SingletonMonoBehaviour<DiscordReactiveController>
{
	/// <summary>
	/// Loaded into the web view on creation and loaded again by connectionUpdateLoop after a failed
	/// load.
	/// </summary>
	private const string DISCORD_REACTIVE_API_URL = "https://reactive.fugi.tech/vtubestudio";
	/// <summary>
	/// Passed as the link of the help window and of the premium warning window.
	/// </summary>
	private const string DISCORD_REACTIVE_WEBSITE_HELP_URL = "https://reactive.fugi.tech/";
	public const string DISCORD_REACTIVE_URL_SIMPLE = "reactive.fugi.tech";
	private const string DISCORD_REACTIVE_DOCUMENTATION_URL = "https://github.com/CalleLin/VTubeStudio/wiki/Discord-Reactive";
	// Info
	private WebViewPrefab webView;
	/// <summary>
	/// Logged-in user's ID from the last connected message. Emptied on every message and toggle,
	/// and compared with member IDs to find the user's own item.
	/// </summary>
	[SerializeField] private string userID = string.Empty;
	[SerializeField] private string displayName = string.Empty;
	/// <summary>
	/// True when the last message had a state with a members list; isConnected also requires it.
	/// </summary>
	[SerializeField]
	private bool hasData;
	[SerializeField]
	private bool isConnected;
	[SerializeField]
	private bool hasPremium;
	/// <summary>
	/// Replaced as a whole on each message. membersID holds the same IDs in the same order and
	/// serves the Contains checks in addRemoveReactiveWebItems.
	/// </summary>
	[SerializeField]
	private List<DiscordReactiveMessage.DiscordReactiveUpdate.DiscordReactiveUpdateMembers> members = new List<DiscordReactiveMessage.DiscordReactiveUpdate.DiscordReactiveUpdateMembers>();
	[SerializeField]
	private List<string> membersID = new List<string>();
	/// <summary>
	/// Mirrors the toggle. progressChange leaves browserState alone while this is false, and
	/// shutdownWebView only destroys the view when it is false.
	/// </summary>
	private bool reactiveOn = false;
	private bool censorNames = true;
	private bool showOwnImage = true;
	private bool spawnBottomLeft = true;
	/// <summary>
	/// Held in memory only, so the premium warning appears at most once per run.
	/// </summary>
	private bool hasShownPremiumWarning = false;

	// Controller
	[SerializeField]
	private DiscordReactiveBrowserState browserState = DiscordReactiveBrowserState.Uninitialized;
	/// <summary>
	/// Non-null only while the config window is open; MultiSelectWindowEvent ignores events while
	/// it is null.
	/// </summary>
	private MultiSelectionWindowRequest discordReactiveConfig;

	// UI
	public WebItemController WebItemManager;
	public ItemConfigWindow ItemWindow;
	public LeanToggle ReactiveOnToggle;
	public GameObject DiscordReactiveCard;
	/// <summary>
	/// Shown for 3.2 s after a toggle or a crash, then hidden by turnOffClickBlocker.
	/// </summary>
	public GameObject ClickBlocker_All;
	public GameObject ClickBlocker_Config;
	public TextMeshProUGUI Text_UserName;
	public TextMeshProUGUI Text_UserStatus;
	public TextMeshProUGUI Text_Status;
	public RawImage UserImage;
	public Texture2D UnknownUserTexture;

	/// <summary>
	/// Makes sure that the singleton is ready.
	/// </summary>
	private void Awake()
	{
		// Runs before the platform check, so registration happens even when the card is destroyed.
		InitializeSingleton(this);
		// Without web item support the card is removed, and no settings are read and no auto-start
		// is scheduled. The public entry points check the same flag.
		if (!PlatformHelper.SupportsWebItems)
		{
			Destroy(DiscordReactiveCard);
			return;
		}
		censorNames = ConfigManager.GetBool(ConfigManager.C_REACTIVE_CENSOR_NAMES, true);
		showOwnImage = ConfigManager.GetBool(ConfigManager.C_REACTIVE_LOAD_OWN_IMAGE, true);
		spawnBottomLeft = ConfigManager.GetBool(ConfigManager.C_REACTIVE_SPAWN_BOTTOM_LEFT, true);
		ClickBlocker_All.SetActive(false);
		updateUI();
		// Auto-start waits 6.12 s; autoStartReactive checks the saved flag again and does nothing
		// if the feature is already on.
		Invoke(nameof(autoStartReactive), 6.12f);
	}

	private void autoStartReactive()
	{
		// C_REACTIVE_AUTO_START is written by saveState, so this resumes the state that was last
		// saved.
		if (PlatformHelper.SupportsWebItems && ConfigManager.GetBool(ConfigManager.C_REACTIVE_AUTO_START, false) && !reactiveOn)
		ReactiveOnToggle.TurnOn();
	}

	// Page loading
	private async void loadBrowser()
	{
		// Set before the await, so the repeating connectionUpdateLoop, which only creates a
		// browser when the state is Uninitialized, does not start a second view while this one
		// initializes.
		browserState = DiscordReactiveBrowserState.Initializing;
		WebItemController.SetUserAgentIfNotSetAndClearDataIfRequestedAndSetWebViewFPS();
		// A 1×1 view with every input disabled; it only serves as a source of messages and is
		// never interacted with.
		webView = WebViewPrefab.Instantiate(1f, 1f);
		webView.KeyboardEnabled = false;
		webView.ScrollingEnabled = false;
		webView.ClickingEnabled = false;
		webView.HoveringEnabled = false;
		webView.CursorIconsEnabled = false;
		webView.transform.SetParent(this.transform);
		webView.gameObject.name = "Reactive Web View";
		await webView.WaitUntilInitialized();
		webView.WebView.LoadProgressChanged += progressChange;
		webView.WebView.MessageEmitted += (sender, eventArgs) => {
			try
			{
				// Null values and messages outside 2 to 199,999 characters are dropped. Any
				// exception from handling is swallowed inside the handler.
				if (sender != null && eventArgs != null && eventArgs.Value != null && eventArgs.Value.Length < 200000 && eventArgs.Value.Length > 1)
				{
					receivedMessageFromDiscordReactive(eventArgs.Value);
				}
			} catch
			{
			}
		};
		// Rendering is turned off, and the display and pointer components are destroyed below,
		// because the page is never shown.
		webView.WebView.SetRenderingEnabled(false);
		Destroy(webView.transform.GetChild(0).Find("VideoRectPositioner").gameObject);
		Destroy(webView.Collider.GetComponent<MeshRenderer>());
		Destroy(webView.Collider.GetComponent<DefaultPointerInputDetector>());
		Destroy(webView.Collider.GetComponent<MeshFilter>());
		Destroy(webView.Collider.GetComponent<Vuplex.WebView.Internal.ViewportMaterialView>());
		Destroy(webView.Collider);
		// Set before LoadUrl; progressChange later moves it to Connected or ConnectionFailed.
		browserState = DiscordReactiveBrowserState.Initialized;
		webView.WebView.LoadUrl(DISCORD_REACTIVE_API_URL);
	}

	// Received message
	private void receivedMessageFromDiscordReactive(string value)
	{
		DiscordReactiveMessage json;
		try {
			// A parse error yields null, and the message is then ignored.
			json = Newtonsoft.Json.JsonConvert.DeserializeObject<DiscordReactiveMessage>(value);
		} catch {
			json = null;
		}
		// A message without type or state leaves the previous data untouched. The content of type
		// is never checked, only that it is present.
		if (json == null || json.type == null || json.state == null)
		{
			return;
		}
		var data = json.state;
		hasData = data != null && data.members != null;
		isConnected = hasData && data.isConnected;
		// All fields are reset before filling. A message with isConnected false therefore empties
		// membersID, and the next item pass removes every reactive item that carries a user ID:
		// three members before, none after, so three items are removed.
		userID = string.Empty;
		displayName = string.Empty;
		hasPremium = false;
		members.Clear();
		membersID.Clear();
		if (isConnected)
		{
			hasPremium = data.isPremium;
			userID = data.user.id;
			displayName = data.user.name;
			foreach (var memberInData in data.members)
			{
				members.Add(memberInData);
				membersID.Add(memberInData.id);
			}
			string avatar = data.user.avatar;
			// The avatar from the message is loaded into the user picture at its original scale.
			UserImage.GetComponent<SelfDownloadingImage>().LoadTextureAsync(avatar, 0, SelfDownloadingImageScaling.KeepUnchanged);
		}
		updateUI();
		usersMayHaveChanged();
	}

	// UI callbacks
	public void ClickedButton_Help()
	{
		string url = DISCORD_REACTIVE_WEBSITE_HELP_URL;
		// Three localized paragraphs separated by blank lines.
		string info = L.GetString("discord_reactive_help_1") + "\n\n" + L.GetString("discord_reactive_help_2") + "\n\n" + L.GetString("discord_reactive_help_3") + "\n";
		InfoWindowNamespace.InfoWindow.Instance().ShowInfo(info, url);
	}
	public void Toggled_LogIn(bool on)
	{
		if (!PlatformHelper.SupportsWebItems) return;
		// Data is cleared on both on and off, so no stale user shows while reconnecting.
		members.Clear();
		membersID.Clear();
		reactiveOn = on;
		hasData = false;
		isConnected = false;
		userID = string.Empty;
		displayName = string.Empty;
		hasPremium = false;
		ClickBlocker_All.SetActive(true);
		Invoke(nameof(turnOffClickBlocker), 3.2f);
		// A pending shutdown is cancelled, so turning back on within 1.1 s keeps the existing
		// view.
		CancelInvoke(nameof(shutdownWebView));
		CancelInvoke(nameof(connectionUpdateLoop));
		// Called at once, so the browser starts loading without waiting for the first repeat.
		connectionUpdateLoop();
		if (on)
		{
			// Ticks every 1.4 s, starting after 1 s.
			InvokeRepeating(nameof(connectionUpdateLoop), 1.00f, 1.40f);
			showHelpOnce();
		}
		else
		{
			// The view is destroyed 1.1 s later; shutdownWebView checks reactiveOn again first.
			Invoke(nameof(shutdownWebView), 1.10f);
			UserImage.GetComponent<SelfDownloadingImage>().CancelDownloadAndResetToTexture(UnknownUserTexture);
		}
		updateUI();
		usersMayHaveChanged();
		// Turning on saves the auto-start flag only after 5.13 s, and a later toggle or crash
		// cancels that save. Turning off saves at once. So on followed by off within 5 s writes
		// false, and true is never written.
		CancelInvoke(nameof(saveState));
		if (reactiveOn)
		{
			Invoke(nameof(saveState), 5.13f);
		}
		else
		{
			saveState();
		}
	}

	// Save state
	private void saveState()
	{
		ConfigManager.SetBool(ConfigManager.C_REACTIVE_AUTO_START, reactiveOn);
	}

	// Shutdown web view
	private void shutdownWebView()
	{
		// Destroys the view only while the feature is off. It then resets the state to
		// Uninitialized, so the next connectionUpdateLoop creates a fresh view.
		if (!reactiveOn && webView != null && webView.gameObject != null)
		{
			Destroy(webView.gameObject);
			browserState = DiscordReactiveBrowserState.Uninitialized;
		}
		updateUI();
		usersMayHaveChanged();
	}

	// Show help once
	private void showHelpOnce()
	{
		// The flag is stored before the window opens, so the help shows once across all runs.
		if (ConfigManager.GetBool(ConfigManager.C_REACTIVE_SHOWN_HELP, false) != true)
		{
			ConfigManager.SetBool(ConfigManager.C_REACTIVE_SHOWN_HELP, true);
			ClickedButton_Help();
		}
	}

	// Turn off click blocker
	private void turnOffClickBlocker()
	{
		ClickBlocker_All.SetActive(false);
	}

	// Reconnect and update UI
	private void connectionUpdateLoop()
	{
		// Uninitialized creates the browser, and ConnectionFailed reloads the same view.
		// Initializing, Initialized and Connected only refresh the UI.
		if (browserState == DiscordReactiveBrowserState.Uninitialized)
		{
			try
			{
				loadBrowser();
			} catch
			{
				browserState = DiscordReactiveBrowserState.Uninitialized;
			}
		}
		else if (browserState == DiscordReactiveBrowserState.ConnectionFailed)
		{
			// Set before the reload, so later ticks do not reload again while this load is
			// pending.
			browserState = DiscordReactiveBrowserState.Initialized;
			webView.WebView.LoadUrl(DISCORD_REACTIVE_API_URL);
		}
		updateUI();
		usersMayHaveChanged();
	}
	private void progressChange(object sender, Vuplex.WebView.ProgressChangedEventArgs e)
	{
		// While the feature is off, progress events only refresh the UI and leave browserState
		// unchanged.
		if (!reactiveOn)
		{
			updateUI();
			usersMayHaveChanged();
			return;
		}
		// Both Updated and Finished count as Connected; any other progress type leaves the state
		// as it is.
		if (e.Type == ProgressChangeType.Failed)
			browserState = DiscordReactiveBrowserState.ConnectionFailed;
		else if (e.Type == ProgressChangeType.Finished) 
			browserState = DiscordReactiveBrowserState.Connected;
		else if (e.Type == ProgressChangeType.Updated)
			browserState = DiscordReactiveBrowserState.Connected;
		updateUI();
		usersMayHaveChanged();
	}

	// Update UI
	private void updateUI()
	{
		// The feature being off or the browser missing wins over everything else. The branches
		// below do not overlap because each checks a different browserState.
		if (!reactiveOn || browserState == DiscordReactiveBrowserState.Uninitialized)
		{
			Text_UserName.text = string.Empty;
			Text_UserStatus.text = string.Empty;
			Text_Status.text = L.GetString("disconnected_k_generic");
			return;
		}
		if (browserState == DiscordReactiveBrowserState.Initializing || browserState == DiscordReactiveBrowserState.Initialized)
		{
			Text_UserName.text = string.Empty;
			Text_UserStatus.text = string.Empty;
			Text_Status.text = L.GetString("coll_m_status_connecting");
		}
		if (browserState == DiscordReactiveBrowserState.ConnectionFailed)
		{
			Text_UserName.text = string.Empty;
			Text_UserStatus.text = string.Empty;
			Text_Status.text = L.GetString("connection_failed_k_generic");
		}
		if (browserState == DiscordReactiveBrowserState.Connected)
		{
			// Connected without a user means the page has loaded but has not yet sent a connected
			// message.
			var userGotted = isConnected;
			if (userGotted)
			{
				Text_UserName.text = getNameCensoredIfRequested(displayName);
				Text_UserStatus.text = L.GetString("discord_reactive_premium") + " " + ((hasPremium)? L.GetString("general_yes") : L.GetString("general_no"));
				// The second line appends the member count, for example 3, in emphasis.
				Text_Status.text = L.GetString("connected_k_generic") + "\n" + L.GetString("discord_reactive_people_vc") + " " + StringHelper.EmphasisNonBold(members.Count.ToString());
			} else
			{
				Text_UserName.text = string.Empty;
				Text_UserStatus.text = string.Empty;
				Text_Status.text = L.GetString("client_connected_initial") + " " + L.GetString("discord_reactive_waiting");
			}
			// warnNoPremiumPurchased runs on every refresh like this, but it only opens its window
			// once.
			if (userGotted && !hasPremium)
			{
				warnNoPremiumPurchased();
			}
		}
	}
	private string getNameCensoredIfRequested(string displayName)
	{
		// Null or empty gives empty, and censoring off gives the name unchanged. Otherwise only
		// the first character plus "..." is kept: "a" gives "a..." and "abc" gives "a...".
		if (displayName == null || displayName.Length < 1)
		{
			return string.Empty;
		}
		if (censorNames == false)
		{
			return displayName;
		}
		if (displayName.Length == 1)
		{
			return displayName + "...";
		}
		else
		{
			return displayName[0].ToString() + "...";
		}
	}

	// Make sure web items were added or removed
	private void usersMayHaveChanged()
	{
		// Debounces updates: every call made while a pass is pending joins that pass, which runs
		// 1.1462 s after the first call.
		if (!IsInvoking(nameof(addRemoveReactiveWebItems)))
			Invoke(nameof(addRemoveReactiveWebItems), 1.1462f);
	}
	private void addRemoveReactiveWebItems()
	{
		// Load already existing Discord Reactive web items
		List<SceneItem> allCurrentlySpawnedDiscordReactiveWebItems = WebItemManager.GetDiscordReactiveWebItems();
		// Remove old Discord Reactive web items
		List<SceneItem> discordReactiveWebItemsNeededToBeDestroyed = new List<SceneItem>();
		List<string> webItemIDsOnScreen = new List<string>();
		foreach (var currentlySpawnedDiscordReactiveWebitem in allCurrentlySpawnedDiscordReactiveWebItems)
		{
			// The user ID that the spawned item was created for.
			string coinylove = currentlySpawnedDiscordReactiveWebitem.ItemInfo.DiscordReactiveUserID;
			// Items whose user is no longer a member are removed. Items without an ID are never
			// removed here.
			if (coinylove != null && !membersID.Contains(coinylove))
			{
				discordReactiveWebItemsNeededToBeDestroyed.Add(currentlySpawnedDiscordReactiveWebitem);
			}
			else if (!showOwnImage && userID != null && userID.EQ(coinylove))
			{
				// The user's own item is removed when the own-image option is off.
				discordReactiveWebItemsNeededToBeDestroyed.Add(currentlySpawnedDiscordReactiveWebitem);
			}
			// IDs are recorded even for items marked for removal. Those IDs are either absent from
			// members or excluded by the own-image check, so none of them is respawned in this
			// pass.
			webItemIDsOnScreen.Add(coinylove);
		}
		// Create ItemMetadatas
		int membersCount = members.Count;
		var discordReactiveWebItemsMetadataNeededToBeCreated = new List<ItemMetadata>();
		var discordReactiveWebItemsCreationLocation = 0;
		for (int i = 0; i < membersCount; i++)
		{
			// Only members without an item on screen get one, so repeated passes do not create
			// duplicates.
			if (!webItemIDsOnScreen.Contains(members[i].id))
			{
				var isOwn = userID != null && userID.EQ(members[i].id);
				// Equivalent to showOwnImage || !isOwn.
				if (showOwnImage || !showOwnImage && isOwn == false)
				{
					var metadata = ItemMetadata.FromURL(members[i].url);
					metadata.IsDiscordReactiveWebItem = true;
					metadata.DiscordReactiveUserID = members[i].id;
					// The offset counts 1, 2, 3 and so on for each item created in this pass and
					// restarts in every pass. Its value is passed through ClampBetween(1, 8). With
					// the option off, every item gets 0.
					if (spawnBottomLeft)
					{
						discordReactiveWebItemsCreationLocation += 1;
						metadata.SpawnBottomLeftWithOffset = discordReactiveWebItemsCreationLocation.ClampBetween(1, 8);
					} else
					{
						metadata.SpawnBottomLeftWithOffset = 0;
					}
					discordReactiveWebItemsMetadataNeededToBeCreated.Add(metadata);
				}
			}
		}
		// Now Remove or Add Items
		foreach (var discordReactiveWebItem in discordReactiveWebItemsNeededToBeDestroyed)
		{
			// Removals and creations run only after both lists are built, so the scene list is not
			// changed while it is being read.
			discordReactiveWebItem.RemoveItem();
		}
		foreach (var discordReactiveWebItemMetadata in discordReactiveWebItemsMetadataNeededToBeCreated)
		{
			ItemWindow.ConfigureItem(discordReactiveWebItemMetadata, true, true);
		}
	}

	// Config UI callbacks
	public void ClickedButton_Config()
	{
		if (!PlatformHelper.SupportsWebItems) return;
		// Returns while the multi-selection window is busy.
		if (MultiSelectionWindow.GetInstance().IsReady() == false)
		{
			// Do not allow to create two instances
			return;
		}
		// The main config window stays hidden until a Done event shows it again.
		ConfigWindowController.Instance().Hide();
		discordReactiveConfig = new MultiSelectionWindowRequest();
		discordReactiveConfig.AllowedItems = -1;
		discordReactiveConfig.ReSortMode = MultiSelectionRequestSortMode.DoNotReSort;
		discordReactiveConfig.HideCancelButton = true;
		discordReactiveConfig.ShowHelp = false;
		discordReactiveConfig.HelpString = null;
		discordReactiveConfig.ExplanationString = L.GetString("discord_reactive_m_config");
		// Each on/off entry carries its ConfigManager key as GenericData, which
		// MultiSelectWindowEvent uses to tell the entries apart.
		discordReactiveConfig.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.OnOff).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("discord_reactive_load_own")).SetSecondLine(string.Empty).SetGenericData(ConfigManager.C_REACTIVE_LOAD_OWN_IMAGE).SetCurrentlyOn(showOwnImage).SetInitiallyOn(showOwnImage);
		discordReactiveConfig.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.OnOff).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("discord_reactive_censor_names")).SetSecondLine(string.Empty).SetGenericData(ConfigManager.C_REACTIVE_CENSOR_NAMES).SetCurrentlyOn(censorNames).SetInitiallyOn(censorNames);
		discordReactiveConfig.AddNewItemWithIDFromBuilder().SetRequestType(MultiSelectionRequestUIEntryType.OnOff).SetInfoType(MultiSelectionRequestUIInfoType.None).SetFirstLine(L.GetString("discord_reactive_spawn_bottom_left")).SetSecondLine(string.Empty).SetGenericData(ConfigManager.C_REACTIVE_SPAWN_BOTTOM_LEFT).SetCurrentlyOn(spawnBottomLeft).SetInitiallyOn(spawnBottomLeft);
		MultiSelectionWindow.GetInstance().ShowForResult(discordReactiveConfig);
	}

	public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
	{
		if (!PlatformHelper.SupportsWebItems) return;
		if (discordReactiveConfig == null) return;
		// Events whose id does not belong to this request are ignored.
		if (discordReactiveConfig != null && discordReactiveConfig.TryGetData(id, out MultiSelectionItemData data))
		{
			switch (interaction.InteractionType)
			{
				case MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked:
				case MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked:
				case MultiSelectionRequestUIEntryInteractionType.Window_ChangedText:
				case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:
					// Ignore these
					break;
				// Success and cancel are handled the same way. Each toggle was already saved when
				// it was clicked, so cancelling does not revert it.
				case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
					// Window closed
					discordReactiveConfig.Dispose();
					discordReactiveConfig = null;
					ConfigWindowController.Instance().Show();
					break;
				case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
					// Window closed
					discordReactiveConfig.Dispose();
					discordReactiveConfig = null;
					ConfigWindowController.Instance().Show();
					break;
				case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
					// The key stored as GenericData in ClickedButton_Config.
					string controlID = (string)data.GenericData;
					if (controlID.EQ(ConfigManager.C_REACTIVE_LOAD_OWN_IMAGE))
					{
						showOwnImage = data.CurrentlyOn;
						ConfigManager.SetBool(ConfigManager.C_REACTIVE_LOAD_OWN_IMAGE, showOwnImage);
					} else if (controlID.EQ(ConfigManager.C_REACTIVE_CENSOR_NAMES))
					{
						censorNames = data.CurrentlyOn;
						ConfigManager.SetBool(ConfigManager.C_REACTIVE_CENSOR_NAMES, censorNames);
					} else if (controlID.EQ(ConfigManager.C_REACTIVE_SPAWN_BOTTOM_LEFT))
					{
						spawnBottomLeft = data.CurrentlyOn;
						ConfigManager.SetBool(ConfigManager.C_REACTIVE_SPAWN_BOTTOM_LEFT, spawnBottomLeft);
					}
					// New values apply at once: censoring in updateUI, and the own-image and
					// spawn-position settings in the next item pass.
					updateUI();
					usersMayHaveChanged();
					break;
			}
		}
	}

	// Crash browser
	public void BrowserCrashed()
	{
		if (!PlatformHelper.SupportsWebItems) return;
		// Restarts the click-blocker timer.
		CancelInvoke(nameof(turnOffClickBlocker));
		ClickBlocker_All.SetActive(true);
		Invoke(nameof(turnOffClickBlocker), 3.2f);
		// Pending timers are cancelled, so no queued shutdown, auto-start, loop tick or save runs
		// against the torn-down view.
		CancelInvoke(nameof(shutdownWebView));
		CancelInvoke(nameof(autoStartReactive));
		CancelInvoke(nameof(connectionUpdateLoop));
		CancelInvoke(nameof(saveState));
		UserImage.GetComponent<SelfDownloadingImage>()?.CancelDownloadAndResetToTexture(UnknownUserTexture);
		// The previous value is kept locally. The field is set false so that shutdownWebView
		// destroys the view, and saveState is not called, so the stored auto-start flag keeps its
		// value.
		bool reactiveOn = this.reactiveOn;
		this.reactiveOn = false;
		shutdownWebView();
		if (reactiveOn)
		{
			// After 1.6 s, Toggled_LogIn(true) restarts the loop and schedules the save.
			Invoke(nameof(turnReactiveBackOnAfterCrash), 1.60f);
		}
	}
	private void turnReactiveBackOnAfterCrash()
	{
		// Cancels the crash's blocker timer; Toggled_LogIn starts a new 3.2 s one.
		CancelInvoke(nameof(turnOffClickBlocker));
		Toggled_LogIn(true);
	}

	// Warns about not purchased item.
	private void warnNoPremiumPurchased()
	{
		// The flag is set after the first call, so later refreshes while connected without premium
		// do not show the window again.
		if (!hasShownPremiumWarning)
		{
			string url = DISCORD_REACTIVE_WEBSITE_HELP_URL;
			string info = L.GetString("discord_reactive_help_3") + "\n";
			InfoWindowNamespace.InfoWindow.Instance().ShowInfo(info, url, true);
		}
		hasShownPremiumWarning = true;
	}
}
