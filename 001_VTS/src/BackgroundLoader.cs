/*
 * Builds the ordered list of backgrounds at startup and switches which one is visible. Start
 * creates one prefab instance per image or video file found under the background folder and
 * appends the scene's AnimatedBackground objects after them. It then picks a starting index and
 * calls ShowNextBackground. The list index is the shared state. ShowNextBackground, the selection
 * window result and TryToLoadBackgroundWithName each resolve to a position in backgrounds, call
 * Show on that entry and Hide on every other, and store its name in the config so the next start
 * can restore it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class BackgroundLoader : MonoBehaviour
{
	private const string LOG_TAG = "[BackgroundLoader]";


	// VARIABLES

	public GameObject BackgroundPrefab;
	public RectTransform backgroundParentTransform;
	public ItemSelectionWindow SelectionWindow;

	/// <summary>
	/// Tags the selection window request so OnItemSelectionEventOver can tell its own result apart
	/// from other windows' results.
	/// </summary>
	string backgroundSelectEventID = ItemSelectionWindow.EventID("BackgroundListSelectionEvent");

	/// <summary>
	/// Starts at -1 so that, when no saved name is matched, the first ShowNextBackground increments
	/// it to 0.
	/// </summary>
	private int currentBackgroundID = -1;
	private List<Background> backgrounds;


	private void Start()
	{
		string nameOfLastBgSelectedLastTime = ConfigManager.GetString(ConfigManager.C_LAST_BACKGROUND_NAME);
		// Restoring needs both a saved name and the remember-setup option; otherwise the last
		// entry in the list is shown.
		bool restoreSceneSetupOnStart =
			StringHelper.IsNotNullOrEmpty(nameOfLastBgSelectedLastTime)	&&
			ConfigManager.GetBool(ConfigManager.C_REMEMBER_SCENE_SETUP);



		backgrounds = new List<Background> { };

		int idCounter = 0;

		// make sure we have all available BGs loaded
		// - image BGs
		foreach(var backgroundFilePath in this.findAvailableBackgroundFiles())
		{
			GameObject bgObject = GameObject.Instantiate(BackgroundPrefab, backgroundParentTransform);
			// Only .png and .jpg become image backgrounds. The file search also lets .mp4, .webm
			// and .mov through, and those fall into the video branch below.
			if (Path.GetExtension(backgroundFilePath).Equals(".png", StringComparison.CurrentCultureIgnoreCase)
				|| Path.GetExtension(backgroundFilePath).Equals(".jpg", StringComparison.CurrentCultureIgnoreCase))
			{
				var simpleImageBackground = bgObject.AddComponent<SimpleImageBackground>();
				simpleImageBackground.BackgroundFileName = backgroundFilePath;
				simpleImageBackground.BackgroundName = Path.GetFileNameWithoutExtension(backgroundFilePath);
				simpleImageBackground.BackgroundFileExtension = Path.GetExtension(backgroundFilePath);
				// The GameObject numbering counts file backgrounds only, so the first file is
				// "background_0".
				bgObject.name = "background_" + idCounter++;
				backgrounds.Add(simpleImageBackground);
			}
			else
			{
				// assume video file for everything else
				var videoBackground = bgObject.AddComponent<VideoBackground>();
				videoBackground.BackgroundFileName = backgroundFilePath;
				videoBackground.BackgroundName = Path.GetFileNameWithoutExtension(backgroundFilePath);
				videoBackground.BackgroundFileExtension = Path.GetExtension(backgroundFilePath);
				bgObject.name = "background_" + idCounter++;
				backgrounds.Add(videoBackground);
			}
		}

		// - simulator BGs
		bool supportsSpout2Background = PlatformHelper.IsWindows;
		bool supportsCameraBackground = CameraBackground.CameraBackgroundSupported();
		// Drops the Spout2 input background when not on Windows and the camera input background
		// when the camera is unsupported, so they never get an index.
		AnimatedBackground[] animators = FindObjectsByType<AnimatedBackground>(FindObjectsSortMode.InstanceID)
									   .Where(x => supportsSpout2Background || !supportsSpout2Background && !x.BackgroundName.Equals(Spout2Background.SPOUT_INPUT_BG_NAME))
									   .Where(x => supportsCameraBackground || !supportsCameraBackground && !x.BackgroundName.Equals(CameraBackground.CAMERA_INPUT_BG_NAME))
									   .ToArray();
		// Sorts by GameObject name, not by BackgroundName, so the order of the animated
		// backgrounds does not depend on instance IDs. They always come after the file
		// backgrounds.
		Array.Sort(animators, (x, y) => x.name.CompareTo(y.name));
		backgrounds.AddRange(animators);



		// count backgrounds
		int indexOfBgWithNameFoundInSettingsInList = 0;
		// Matching here is case-sensitive, unlike TryToLoadBackgroundWithName. If the saved name
		// is not found, currentBackgroundID stays -1 and ShowNextBackground lands on 0.
		if(restoreSceneSetupOnStart)
		{
			foreach(var bg in backgrounds)
			{
				if(nameOfLastBgSelectedLastTime.Equals(bg.BackgroundName))
				{
					// Stores one less than the match because ShowNextBackground increments first.
					// For a match at index 3 this stores 2, and 3 is shown. In the non-restore
					// branch, Count - 2 likewise becomes Count - 1, the last entry.
					this.currentBackgroundID = indexOfBgWithNameFoundInSettingsInList - 1; // don't ask me...
					break;
				}

				indexOfBgWithNameFoundInSettingsInList++;
			}
		}
		else
			this.currentBackgroundID = backgrounds.Count - 2;



		// Runs even without restore, so exactly one background is shown and the others are hidden
		// from the start.
		ShowNextBackground();
	}

	private string[] findAvailableBackgroundFiles()
	{
		// Searches subfolders too. Anything ending in one of the five extensions is kept, compared
		// case-insensitively.
		string[] filePaths = System.IO.Directory.GetFiles(IOHelper.GetBackgroundFolderPath(), "*.*", SearchOption.AllDirectories)
						   .Where(s => s.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase)
									|| s.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase)
									|| s.EndsWith(".mp4", StringComparison.CurrentCultureIgnoreCase)
									|| s.EndsWith(".webm", StringComparison.CurrentCultureIgnoreCase)
									|| s.EndsWith(".mov", StringComparison.CurrentCultureIgnoreCase)).ToArray();

		// Sorting the paths keeps indices and "background_N" names stable for the same folder
		// contents.
		Array.Sort(filePaths);

		return filePaths;
	}

	public List<Background> GetAllBackgrounds()
	{
		// Returns the field itself, so callers see the same list that the index-based methods work
		// on.
		return this.backgrounds;
	}

	public void StartBackgroundSelection()
	{
		// ask user to pick one
		string description = L.GetString("please_select_bg_from_list");

		List<ItemSelectionWindowEntry> entries = new List<ItemSelectionWindowEntry>();
		// Entries are added in list order because the selected index comes back as a position in
		// backgrounds, as used by ShowBackgroundByID.
		foreach (var background in backgrounds)
		{
			// create entry for each background
			bool isSpout2Item = background.BackgroundName.Equals("Spout2 Input");
			bool isColorPickerItem = background.BackgroundName.Equals("ColorPicker");
			bool isCameraInputItem = background.BackgroundName.Equals("Camera Input");
			// These literals match SPOUT_INPUT_BG_NAME, CAMERA_INPUT_BG_NAME and the "ColorPicker"
			// name checked elsewhere.
			bool isSpecialItem = isSpout2Item || isColorPickerItem || isCameraInputItem; // special colored list item (accent tint in UI)

			// who can access BG
			bool selectable = (!isColorPickerItem || !PlatformHelper.IsSmartphone); // on phone, no colorpicker
			string subTitle = selectable ? null : "PC/Mac only";

			// only on windows
			if (isSpout2Item && !PlatformHelper.IsWindows || isCameraInputItem && !CameraBackground.CameraBackgroundSupported())
			{
				// Overrides the phone rule above. The Spout2 entry off Windows, and the camera
				// entry where it is unsupported, are shown but cannot be picked.
				selectable = false;
				subTitle = "Windows only";
			}


			ItemSelectionWindowEntry entry = new ItemSelectionWindowEntry
			{
				title = background.BackgroundName,
				selectable = selectable,
				subTitle = subTitle,
				activeTag = isSpecialItem ? "SPECIAL" : null,
				preSelected = false,
			};
			entries.Add(entry);
		}



		// The choice is not returned here. It arrives later through OnItemSelectionEventOver with
		// the same event ID.
		SelectionWindow.ShowForResult(
			backgroundSelectEventID,
			description,
			entries,
			ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
			true,
			true,
			null,
			null
			);
	}

	/// <summary>
	/// Wraps to 0 past the end, then skips at most one unsupported entry per check. Each skip
	/// wraps to 0 past the end as well.
	/// </summary>
	public void ShowNextBackground()
	{
		// next
		if(++this.currentBackgroundID >= this.backgrounds.Count)
			this.currentBackgroundID = 0;

		// in smartphone, hide "special" BGs
		if(PlatformHelper.IsSmartphone && this.backgrounds[this.currentBackgroundID].BackgroundName.Equals("ColorPicker"))
			this.currentBackgroundID = (this.currentBackgroundID + 1) % this.backgrounds.Count;
		// The checks run in sequence, so a skip lands on the following entry, which is then tested
		// only by the checks below it. With ColorPicker at index 4 of 6 on a phone, 4 becomes 5,
		// and 5 is tested for Spout2 and camera.
		if(PlatformHelper.IsSmartphone && this.backgrounds[this.currentBackgroundID].BackgroundName.Equals(Spout2Background.SPOUT_INPUT_BG_NAME))
			this.currentBackgroundID = (this.currentBackgroundID + 1) % this.backgrounds.Count;
		if(!CameraBackground.CameraBackgroundSupported() && this.backgrounds[this.currentBackgroundID].BackgroundName.Equals(CameraBackground.CAMERA_INPUT_BG_NAME))
			this.currentBackgroundID = (this.currentBackgroundID + 1) % this.backgrounds.Count;


		// fix for when there are no normal image backgrounds but "special" ones instead
		if(this.currentBackgroundID <= 0)
			this.currentBackgroundID = 0;


		// By here the index is in range for any non-empty list, because every step either wraps
		// with % Count or resets to 0.
		string bgName = this.backgrounds[this.currentBackgroundID].BackgroundName;
		Debug.Log(LOG_TAG + " Loading background \"" + bgName + "\"");

		// show
		for (int bg = 0; bg < this.backgrounds.Count; bg++)
		{
			if(bg == this.currentBackgroundID)
				this.backgrounds[bg].Show();
			else
				this.backgrounds[bg].Hide();
		}
		// Saves the name for the next start. Unlike ShowBackgroundByID, this path does not fire
		// the background-changed event.
		ConfigManager.SetString(ConfigManager.C_LAST_BACKGROUND_NAME, bgName);
	}

	public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
	{
		// Canceled results, and results tagged with other event IDs, are ignored.
		if(success && this.backgroundSelectEventID.Equals(eventID))
			this.ShowBackgroundByID(selectedID);
	}

	private void ShowBackgroundByID(int newBackgroundID)
	{
		// The value is used directly as a position in backgrounds, with no platform check; the
		// selection list marks unsupported entries unselectable instead.
		this.currentBackgroundID = newBackgroundID;
		string bgName = this.backgrounds[this.currentBackgroundID].BackgroundName;
		Debug.Log(LOG_TAG + " Loading background \"" + bgName + "\"");



		// show
		for (int bg = 0; bg < this.backgrounds.Count; bg++)
		{
			if(bg == this.currentBackgroundID)
				this.backgrounds[bg].Show();
			else
				this.backgrounds[bg].Hide();
		}


		// Only desktop builds broadcast the new background name to event listeners.
		if(PlatformHelper.IsDesktop)
			Handler_BackgroundChangedEvent.Instance().Trigger(bgName);

		ConfigManager.SetString(ConfigManager.C_LAST_BACKGROUND_NAME, bgName);
	}

	public bool TryToLoadBackgroundWithName(string nameOfBackgroundToLoad)
	{
		int index = 0;
		foreach (var background in this.backgrounds)
		{
			// Case-insensitive and first match wins, so with duplicate names only the earliest
			// entry can be reached by name.
			if(background.BackgroundName.Equals(nameOfBackgroundToLoad, StringComparison.InvariantCultureIgnoreCase))
			{
				// A name that exists but is not allowed on this platform returns false without
				// changing the current background.
				bool canLoad = canLoadThisBackground(background);
				if(!canLoad)
				{
					Debug.LogError(LOG_TAG + " Cannot load background with name \"" + nameOfBackgroundToLoad + "\" on this platform.");
					return false;
				}

				this.ShowBackgroundByID(index);
				return true;
			}

			index++;
		}

		Debug.LogError(LOG_TAG + " Failed to load background with name \"" + nameOfBackgroundToLoad + "\": No such BG name found.");
		return false;
	}

	public bool HasBackgroundWithName(string nameOfBackgroundToCheck)
	{
		foreach (var background in this.backgrounds)
		{
			if(background.BackgroundName.Equals(nameOfBackgroundToCheck, StringComparison.InvariantCultureIgnoreCase))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Plain backgrounds always pass. Spout2 input needs Windows, ColorPicker needs a desktop
	/// platform, and camera input needs CameraBackgroundSupported.
	/// </summary>
	private static bool canLoadThisBackground(Background bg)
	{
		bool isSpout2Item = bg.BackgroundName.Equals(Spout2Background.SPOUT_INPUT_BG_NAME);
		bool isCameraInputItem = bg.BackgroundName.Equals(CameraBackground.CAMERA_INPUT_BG_NAME);
		bool isColorPickerItem = bg.BackgroundName.Equals("ColorPicker");

		bool isSpecialItem = isSpout2Item || isColorPickerItem || isCameraInputItem;
		if(!isSpecialItem)
			return true;

		// who can access special BGs
		if (isSpout2Item)
			return PlatformHelper.IsWindows;
		else if (isColorPickerItem)
			return PlatformHelper.IsDesktop;
		else if(isCameraInputItem)
			return CameraBackground.CameraBackgroundSupported();

		return false;
	}
}
