/*
 * Keeps a fixed table of five upload data regions, each with a short name sent as the region
 * header value, a numeric ID and display names, and converts between the region enum, the ID and
 * the short name. On Start it fills in the display names and reads the saved short name from
 * config, falling back to DEFAULT_REGION. It then pushes the result to CollabState and to the
 * button label. Clicking the button opens a selection window keyed by a per-instance event ID, and
 * the result callback maps the chosen index back to a region, updates CollabState and the label,
 * and saves the short name to config.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages the data regions available for VNet file uploads and lets the user select one.
/// </summary>
public class R2Regions : VNetSingletonMonoBehaviour<R2Regions> {

	#region Constants

	/// <summary>
	/// GetHeaderName exposes this name, and the values sent under it are the RegionName strings
	/// from allRegions.
	/// </summary>
	private const string VNET_REGION_HEADER = "X-VTS-DataRegion"; // Keep in sync

	public const R2Region DEFAULT_REGION = R2Region.Eastern_North_America;
	#endregion

	#region Interactive Inspector Variables

	[Header("Rendering")]
	public LeanButtonData RegionButton;
	#endregion

	#region Variables

	/// <summary>
	/// The GUID suffix makes the ID unique per instance, so OnItemSelectionEventOver ignores
	/// results from selection windows opened by other code.
	/// </summary>
	private string RegionSelectedEventID = ItemSelectionWindow.EventID("VNet_Region_Selected_" + Guid.NewGuid().ToString());
	/// <summary>
	/// Maps each entry index of the open selection window to its region, filled in dictionary
	/// enumeration order and indexed by the selectedID the window returns.
	/// </summary>
	private List<R2Region> selectionRegions = new List<R2Region>();

	private static CollabState collabState;

	private R2Region currentRegion;

	private class R2RegionDefinition {
		public R2Region Region;
		public string RegionName; // Same as the header value
		public int RegionID;
		public string RegionNameFullEnglish;
		public string RegionNameFullLocalized;
	}

	/// <summary>
	/// Every RegionID (0 to 4) and RegionName is distinct, which the lookups below rely on since
	/// they return the first match of a linear scan; full names stay null until Start fills them.
	/// </summary>
	private static readonly Dictionary<R2Region, R2RegionDefinition> allRegions = new Dictionary<R2Region, R2RegionDefinition>() {
		{ R2Region.Western_North_America, new R2RegionDefinition() { Region = R2Region.Western_North_America, RegionName = "wnam", RegionID = 0 }},
		{ R2Region.Eastern_North_America, new R2RegionDefinition() { Region = R2Region.Eastern_North_America, RegionName = "enam", RegionID = 1 }},
		{ R2Region.Western_Europe, new R2RegionDefinition() { Region = R2Region.Western_Europe, RegionName = "weur", RegionID = 2 } },
		{ R2Region.Eastern_Europe, new R2RegionDefinition() { Region = R2Region.Eastern_Europe, RegionName = "eeur", RegionID = 3 } },
		{ R2Region.Asia_Pacific, new R2RegionDefinition() { Region = R2Region.Asia_Pacific, RegionName = "apac", RegionID = 4 } }
	};
	#endregion

	#region VNet Events

	public override void NetworkEventCallback(NetworkEventType networkEventType, NetworkEventData networkEventData) {
		// Disables the region button while hosting or connected as a client and enables it again
		// once the client leaves or the server closes; other events leave it as it is.
		if (networkEventType == NetworkEventType.YouJoinedAsClient || networkEventType == NetworkEventType.YouHostedAServer) {
			RegionButton.SetButtonActive(false);
		} else if (networkEventType == NetworkEventType.YouLeftAsClient || networkEventType == NetworkEventType.YouClosedAServer) {
			RegionButton.SetButtonActive(true);
		}
	}

	public override void RegisterHandlers() {
		// Does nothing
	}

	public override void UnregisterHandlers() {
		// Does nothing
	}
	#endregion

	#region MonoBehaviour Functions

	private void Awake() {
		InitVNetSingleton(this);
	}

	private void Start() {
		// Without Steam support Start stops here, so collabState, the display names and the button
		// text are never set and currentRegion keeps the enum's default value.
		if (!PlatformHelper.SupportsSteam) {
			return;
		}

		// Load current saved region
		collabState = CollabState.Instance();

		// Display names are set at runtime because the localized text comes from L.GetString;
		// allRegions is static, so these values are shared by all instances.
		allRegions[R2Region.Western_North_America].RegionNameFullEnglish = "Western North America";
		allRegions[R2Region.Western_North_America].RegionNameFullLocalized = L.GetString("region_western_north_america");

		allRegions[R2Region.Eastern_North_America].RegionNameFullEnglish = "Eastern North America";
		allRegions[R2Region.Eastern_North_America].RegionNameFullLocalized = L.GetString("region_eastern_north_america");

		allRegions[R2Region.Western_Europe].RegionNameFullEnglish = "Western Europe";
		allRegions[R2Region.Western_Europe].RegionNameFullLocalized = L.GetString("region_western_europe");

		allRegions[R2Region.Eastern_Europe].RegionNameFullEnglish = "Eastern Europe";
		allRegions[R2Region.Eastern_Europe].RegionNameFullLocalized = L.GetString("region_eastern_europe");

		allRegions[R2Region.Asia_Pacific].RegionNameFullEnglish = "Asia Pacific";
		allRegions[R2Region.Asia_Pacific].RegionNameFullLocalized = L.GetString("region_asia_pacific");

		// Config holds the short header value, not the enum: a saved "weur" maps back to
		// Western_Europe, while an absent key yields "enam" through DEFAULT_REGION.
		string configString = ConfigManager.GetString(ConfigManager.C_MULTIPLAYER_FILE_UPLOAD_REGION, GetRegionHeaderValueForRegion(DEFAULT_REGION));
		currentRegion = GetRegionForRegionID(configString);
		collabState.SetLocalUserRegion(currentRegion);
		Debug.Log(string.Format("{0} Loaded VNet regions. Current VNet file upload region: {1}", "[VNet]", currentRegion));

		RegionButton.SetButtonText(allRegions[currentRegion].RegionNameFullLocalized);
	}
	#endregion

	#region Functions

	public static string GetHeaderName() {
		return VNET_REGION_HEADER;
	}

	public static string GetRegionHeaderValueForRegion(R2Region regionToGetHeaderValueFor) {
		if (allRegions.TryGetValue(regionToGetHeaderValueFor, out var data)) {
			return data.RegionName;
		}

		// Something is wrong
		Debug.LogError(string.Format("{0} User requested invalid region: {1}", "[VNet]", regionToGetHeaderValueFor));
		return "xxxx";
	}

	public static string GetRegionHeaderValueForRegionID(int regionID) {
		// Linear scan by ID, e.g. 2 returns "weur"; an ID outside 0–4 logs an error and returns a
		// fixed string that matches no RegionName.
		foreach (var kp in allRegions) {
			if (kp.Value.RegionID.Equals(regionID)) {
				return kp.Value.RegionName;
			}
		}

		// Something is wrong
		Debug.LogError(string.Format("{0} User requested invalid region ID: {1}", "[VNet]", regionID));
		return "xxxx";
	}

	/// <summary>
	/// Matches regionName against RegionName ignoring case, so "WEUR" and "weur" both give
	/// Western_Europe; a null or unknown name logs an error and returns DEFAULT_REGION.
	/// </summary>
	public static R2Region GetRegionForRegionID(string regionName) {
		foreach (var kp in allRegions) {
			if (kp.Value.RegionName.Equals(regionName, StringComparison.InvariantCultureIgnoreCase)) {
				return kp.Value.Region;
			}
		}

		// Something is wrong
		Debug.LogError(string.Format("{0} User requested invalid region name: \"{1}\". Using default: {2}", "[VNet]", regionName, DEFAULT_REGION));
		return DEFAULT_REGION;
	}

	/// <summary>
	/// An unknown region logs an error and returns 0, which is also Western_North_America's ID.
	/// </summary>
	public static int GetRegionIDForRegion(R2Region regionToGetIDFor) {
		if (allRegions.TryGetValue(regionToGetIDFor, out var data)) {
			return data.RegionID;
		}

		// Something is wrong
		Debug.LogError(string.Format("{0} User requested ID for invalid region: {1}", "[VNet]", regionToGetIDFor));
		return 0;
	}

	public static string GetDefaultRegionStringForUser() {
		System.Globalization.CultureInfo ci = L.culture;
		R2Region defaultRegion = R2Region.Eastern_North_America;
		string region = GetRegionHeaderValueForRegion(DEFAULT_REGION); // Start with the backup
		if (ci != null && ci.Name != null && ci.Name.Length > 1) {
			string cleanCultureName = StringHelper.TrimAndLower(ci.Name);
			// These are substring checks on the trimmed, lowercased culture name. "ja-JP" becomes
			// "ja-jp", contains "ja" and yields "apac", while "en-US" matches nothing and keeps
			// DEFAULT_REGION's "enam". A null name or one shorter than two characters skips the
			// check.
			if (cleanCultureName.Contains("ja") ||
				cleanCultureName.Contains("zh") ||
				cleanCultureName.Contains("ko") ||
				cleanCultureName.Contains("kr") ||
				cleanCultureName.Contains("aaaa")) {
				region = GetRegionHeaderValueForRegion(R2Region.Asia_Pacific);
				defaultRegion = R2Region.Asia_Pacific;
			}
		}

		Debug.Log(string.Format("{0} Default file upload region string: {1} (\"{2}\")", "[VNet]", defaultRegion, region));

		return region;
	}

	public void RegionSelectButtonClicked() {
		Debug.Log(string.Format("{0} Clicked VNet region selection button. Current region: {1}", "[VNet]", currentRegion));

		selectionRegions.Clear();
		List<ItemSelectionWindowEntry> options = new List<ItemSelectionWindowEntry>();
		string textPrefix = "    ";
		foreach (var kp in allRegions) {
			selectionRegions.Add(kp.Key);
			string text = textPrefix + "<size=106%>" + kp.Value.RegionNameFullLocalized + "</size>";
			options.Add(new ItemSelectionWindowEntry() { title = text, selectable = true, preSelected = currentRegion.Equals(kp.Key) });
		}

		ItemSelectionWindow.Instance().ShowForResult(RegionSelectedEventID, L.GetString("coll_vnet_select_region_up"), options, ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION, true, true);
	}

	public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString) {
		// Only results for this instance's event ID are handled, and a failed selection leaves the
		// region, the config and selectionRegions unchanged.
		if (eventID.Equals(RegionSelectedEventID)) {
			if (success) {
				R2Region selectedRegion = selectionRegions[selectedID];
				selectionRegions.Clear();
				currentRegion = selectedRegion;
				collabState.SetLocalUserRegion(currentRegion);
				RegionButton.SetButtonText(allRegions[this.currentRegion].RegionNameFullLocalized);
				Debug.Log(string.Format("{0} Changed VNet file upload region to: {1}. Saving.", "[VNet]", this.currentRegion));
				string headerValueForNewRegion = GetRegionHeaderValueForRegion(this.currentRegion);
				// Saves the short header value, the same form Start reads back through
				// GetRegionForRegionID.
				ConfigManager.SetString(ConfigManager.C_MULTIPLAYER_FILE_UPLOAD_REGION, headerValueForNewRegion);
			}
		}
	}
	#endregion
}
