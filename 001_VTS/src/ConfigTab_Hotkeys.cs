/*
 * Drives the hotkey tab of the config window by mirroring the loaded model's hotkey list as
 * instantiated UI items. It keeps configItems and model.ModelJSON.Hotkeys in step on add and
 * delete, and writes toggle and slider changes into HotkeySettings, raising ModelConfigChanged
 * only on real changes. UpdateModel swaps the model and rebuilds every item through
 * updateShownModel. On-screen buttons link to entries by ScreenButtonID, a 1-based index into
 * OnScreenButtonAnimators where -1 means none. Filtering combines a case-insensitive text match
 * with the folder selected in FolderFilter.
 */
using System;
using System.Collections.Generic;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConfigTab_Hotkeys : ConfigWindowTab
{

	/// <summary>
	/// Invoked by ModelConfigChanged so listeners can react to any change this tab writes into the
	/// model.
	/// </summary>
	public UnityEvent currentModelConfigUpdatedEvent;

	public GameObject HotkeyConfigItemTemplate;
	public GameObject HotkeyConfigItemNoModelLoaded;
	public GameObject HotkeyConfigHeadline;
	public GameObject HotkeyConfigListAddButton;
	public GameObject HotkeyConfigListContainer;

	/// <summary>
	/// Null when no model is loaded; the toggle and slider handlers read it without a null check,
	/// so they need a loaded model.
	/// </summary>
	private VTubeStudioModel model;
	/// <summary>
	/// One UI item per HotkeyEntry, in the order added; stays null until Start creates it.
	/// </summary>
	private List<HotkeyConfigItem> configItems = null;

	public ScrollRect scrollRect;
	public Slider slider;

	public Animator ScrollDownAnimator;
	public Animator ScrollUpAnimator;
	public Camera FrontUICamera;

	public List<Animator> OnScreenButtonAnimators;

	public HotkeyManager hotkeyManager;

	public BlendshapeUDPServer udpServer;

	public LeanToggle UseOnScreenHotkeysToggle;
	public LeanToggle UseOnScreenHotkeysToggle_NoModelLoaded;
	public LeanToggle UseKeyboardHotkeysToggle;
	public LeanToggle SendHotkeysToggle;



	public TextMeshProUGUI OSBVisibilityText; 
	public RectTransform OSBVisibilitySlider; 
	public RectTransform OSBVisibilityBar;
	/// <summary>
	/// Divisor for the canvas alpha, so a value of 40 gives an alpha of 0.4.
	/// </summary>
	private int OSB_OPACITY_MAX = 100;
	/// <summary>
	/// True between drag start and end; while set, Update re-reads the slider every frame.
	/// </summary>
	private bool OSBVisibilityDragging = false;
	public int OSBVisibilityValue;

	public CanvasGroup OnScreenButtonHotkeyCanvasGroup;
	/// <summary>
	/// Last text filter, re-applied after deletes and folder changes so the same subset stays
	/// shown.
	/// </summary>
	private string currentFilter = string.Empty;

	public GameObject FilterSearchBar;
	public GameObject VTSHotkeyListAddButtonClickBlocker;
	public GameObject VTSHotkeyListFilteredIndicator;
	public TMPro.TMP_InputField filterInputField;

	public CircleButtonController circleButtons;

	public UIFolderFilter FolderFilter;


	void Start()
	{

		// On desktop the search bar stays hidden until UpdateModel shows it for a non-null model.
		if (PlatformHelper.IsDesktop)
		{
			FilterSearchBar.SetActive(false);
		}

		// The list must exist before updateShownModel, which adds items to it.
		this.configItems = new List<HotkeyConfigItem>();
		this.updateShownModel();

	}


	public override void OnScrollRectMoved(Vector2 newScrollRectPos)
	{
		foreach (var configItem in configItems)
		{
			configItem.HideIfOffScreen();
		}
		UpdateScrollUpDownButtons();
		UpdateSliderPosition(newScrollRectPos.y);
	}

	public void AddItem()
	{
		// A new entry takes the folder currently selected on desktop; null or whitespace becomes
		// the empty string, so Folder is never null.
		string folderName = PlatformHelper.IsDesktop ? FolderFilter.GetCurrentFolderName() : null;
		folderName = (folderName == null || StringHelper.IsNullOrEmptyOrWhitespace(folderName)) ? string.Empty : folderName;
		// Clears any search text so the new item, which already matches the current folder, is not
		// hidden straight away.
		ApplyFilter(string.Empty);
		var configItemTransform = GameObject.Instantiate(HotkeyConfigItemTemplate, HotkeyConfigListContainer.transform);
		configItemTransform.SetActive(true);
		// The instantiated object starts as the last child; moving it one slot earlier places it
		// before the child that was previously last.
		configItemTransform.transform.SetSiblingIndex(configItemTransform.transform.GetSiblingIndex() - 1);

		configItemTransform.GetComponent<Animator>().SetBool("show", true);

		HotkeyEntry hotkeyEntry = new HotkeyEntry();
		hotkeyEntry.Triggers = new Triggers();
		hotkeyEntry.TwitchTriggers = new TwitchTriggers();
		hotkeyEntry.HandGestureSettings = new GestureDetectionSettings();
		hotkeyEntry.LoadModelSettings = new LoadModelSettings();
		hotkeyEntry.Folder = folderName;
		// The same entry object goes into the model and the UI item, so DeleteItem can later
		// remove it from the model by reference.
		model.ModelJSON.Hotkeys.Add(hotkeyEntry);

		HotkeyConfigItem item = configItemTransform.GetComponent<HotkeyConfigItem>();
		item.SetFromHotkeyEntry(model, hotkeyEntry, true);
		configItems.Add(item);  // Add new hotkeys at end

		// A new entry can change which triggers are taken, so every item refreshes its indicators.
		HotkeyTriggerWasUpdated();
		FolderFilter.UserAddedOrRemovedItem(true);

		// The scrollbar appears from two items upward.
		ShowScrollbar(configItems.Count >= 2);
	}

	/// <summary>
	/// With addNewToModel false, as used when rebuilding from the model, the entry is only shown;
	/// with true it is also appended to the model, registered with hotkeyManager and reported
	/// through ModelConfigChanged.
	/// </summary>
	public void AddExistingItem(HotkeyEntry hotkeyEntry, bool addNewToModel)
	{
		var configItemTransform = GameObject.Instantiate(HotkeyConfigItemTemplate, HotkeyConfigListContainer.transform);
		configItemTransform.SetActive(true);
		configItemTransform.transform.SetSiblingIndex(configItemTransform.transform.GetSiblingIndex() - 1);

		configItemTransform.GetComponent<Animator>().SetBool("show", true);

		HotkeyConfigItem item = configItemTransform.GetComponent<HotkeyConfigItem>();
		item.SetFromHotkeyEntry(model, hotkeyEntry, false);
		configItems.Add(item);


		if (addNewToModel)
		{
			model.ModelJSON.Hotkeys.Add(hotkeyEntry);
			hotkeyManager.AddHotkey(hotkeyEntry);
			ModelConfigChanged();
		}

		HotkeyTriggerWasUpdated();

		ShowScrollbar(configItems.Count >= 2);
	}

	/// <summary>
	/// Item awaiting the user's answer; cleared as soon as the answer arrives.
	/// </summary>
	private HotkeyConfigItem deleteAskItem;

	public void DeleteItem_ButtonClicked(HotkeyConfigItem item)
	{
		Debug.Log("[Config] Asking if user wants to delete hotkey config item.");
		deleteAskItem = item;
		SingletonMonoBehaviour<YesNo>.Instance().Ask(this.DeleteItem_Decided, L.GetString("ask_item_delete_general_s", null), (string)null, (string)null, (string)null, (string)null);
	}


	/// <summary>
	/// Model and item are checked again because the list may have been rebuilt while the dialog was
	/// open; an item no longer in configItems is not deleted.
	/// </summary>
	private void DeleteItem_Decided(YesNoResult deleteChoiceResult)
	{

		bool modelExists = model != null;
		bool itemExists = (deleteAskItem != null && configItems != null && configItems.Contains(deleteAskItem));
		HotkeyConfigItem itemToDelete = deleteAskItem;
		deleteAskItem = null;

		if (deleteChoiceResult == YesNoResult.Yes)
		{
			if (modelExists && itemExists)
			{
				Debug.Log("[Config] User decided to delete hotkey config item.");
				DeleteItem(itemToDelete);
			}
			else
			{
				Debug.LogError("[Config] User decided to delete hotkey config item but item no longer exists or model was changed.");
				return;
			}
		}
		else
		{
			Debug.Log("[Config] User decided not to delete hotkey config item.");
		}
	}

	public void DeleteItem(HotkeyConfigItem item)
	{
		HotkeyEntry hotkeyEntry = item.GetHotkeyEntry();
		// Only ToggleExpression entries are also removed from hotkeyManager here.
		model.ModelJSON.Hotkeys.Remove(hotkeyEntry);
		if (hotkeyEntry.Hotkey.Action == HotkeyAction.ToggleExpression)
		{
			hotkeyManager.RemoveHotkeyIfExpression(item.GetHotkeyEntry().Hotkey);
		}
		item.DeleteHotkeyConfigItem(true);
		configItems.Remove(item);
		// Re-applying the filter updates the shown/total counter after the removal.
		ApplyFilter(currentFilter);

		UpdateAllHotkeyButtonUIs();
		FolderFilter.UserAddedOrRemovedItem(false);

		HotkeyTriggerWasUpdated();
		ShowScrollbar(configItems.Count >= 2);
	}

	public void AutoSetupDone()
	{
		FolderFilter.UserAddedOrRemovedItem(true);
		FolderFilter.RemoveFolderButtonClicked();
	}

	public void FolderButtonClickedForItem(HotkeyConfigItem item)
	{
		HotkeyEntry hotkeyEntry = item.GetHotkeyEntry();
		FolderFilter.SelectFolderForHotkey(hotkeyEntry);
	}

	public override void Initialize(int selectedTab)
	{
		setIsSelected(selectedTab);
		hideOrShowDependingOnIfSelected();
		UpdateScrollUpDownButtons();
		UpdateHotkeyBasicConfigUI();
	}

	/// <summary>
	/// On desktop the search is cleared and the bar hidden when no model is loaded; the model is
	/// set before the rebuild reads it.
	/// </summary>
	public void UpdateModel(VTubeStudioModel newModel)
	{
		if (PlatformHelper.IsDesktop)
		{
			this.ApplyFilter(string.Empty);
			this.filterInputField.text = string.Empty;
			FilterSearchBar.SetActive(newModel != null);
		}
		model = newModel;
		this.updateShownModel();
	}



	/// <summary>
	/// Switches between headline/add button and the no-model placeholder, destroys every existing
	/// item, then creates one item per model hotkey in model order.
	/// </summary>
	void updateShownModel()
	{
		if (model != null)
		{
			HotkeyConfigListAddButton.SetActive(true);
			HotkeyConfigHeadline.SetActive(true);
			HotkeyConfigItemNoModelLoaded.SetActive(false);
		}
		else
		{
			HotkeyConfigListAddButton.SetActive(false);
			HotkeyConfigHeadline.SetActive(false);
			HotkeyConfigItemNoModelLoaded.SetActive(true);
			ShowScrollbar(false);

		}

		if (configItems != null && configItems.Count > 0)
		{
			foreach (var item in configItems)
			{
				// Unity reports destroyed objects as null, so those are skipped.
				if (item != null)
				{
					Destroy(item.gameObject);
				}
			}
			configItems.Clear();
		}

		if (model != null)
		{
			foreach (var hotkeyEntry in model.ModelJSON.Hotkeys)
			{
				this.AddExistingItem(hotkeyEntry, false);
			}
		}

		UpdateWhichOnScreenButtonsAreShown();

		this.UpdateHotkeyBasicConfigUI();
		this.ShowScrollbar(this.configItems.Count >= 2);
	}

	private void UpdateHotkeyBasicConfigUI()
	{
		if (model != null)
		{
			SendHotkeysToggle.Set(model.ModelJSON.HotkeySettings.SendOnScreenHotkeysToPC);
			UseKeyboardHotkeysToggle.Set(model.ModelJSON.HotkeySettings.UseKeyboardHotkeys);
			UseOnScreenHotkeysToggle.Set(model.ModelJSON.HotkeySettings.UseOnScreenHotkeys);
			// The stored alpha passes through the slider, and whatever value OSBVisibilityValue
			// ends up with is written back to the model.
			OSBVisibilitySlider.SetValueTo(OSBVisibilityBar, OSBVisibilityText, ref OSBVisibilityValue, model.ModelJSON.HotkeySettings.OnScreenHotkeyAlpha, OSB_OPACITY_MAX, false);
			model.ModelJSON.HotkeySettings.OnScreenHotkeyAlpha = OSBVisibilityValue;
		}

		// This setting is global config, not part of the model.
		var showOnScreenButtonsWhenNoModelIsLoaded = ConfigManager.GetBool(ConfigManager.C_SHOW_ON_SCREEN_HOTKEYS_WHEN_NO_MODEL);
		UseOnScreenHotkeysToggle_NoModelLoaded.Set(showOnScreenButtonsWhenNoModelIsLoaded);

		UpdateOnScreenHotkeyVisibility();
	}

	public void SendHotkeysToggled(bool state)
	{
		// Comparing before writing means re-applying the same state does not raise
		// ModelConfigChanged.
		var modelChanged = state != model.ModelJSON.HotkeySettings.SendOnScreenHotkeysToPC;
		model.ModelJSON.HotkeySettings.SendOnScreenHotkeysToPC = state;

		if (modelChanged)
		{
			ModelConfigChanged();
		}

	}

	public void UseKeyboardHotkeysToggled(bool state)
	{
		var modelChanged = state != model.ModelJSON.HotkeySettings.UseKeyboardHotkeys;
		model.ModelJSON.HotkeySettings.UseKeyboardHotkeys = state;

		if (modelChanged)
		{
			ModelConfigChanged();
		}

	}

	public void UseOnScreenHotkeysToggled(bool state)
	{
		var modelChanged = state != model.ModelJSON.HotkeySettings.UseOnScreenHotkeys;
		model.ModelJSON.HotkeySettings.UseOnScreenHotkeys = state;
		UpdateOnScreenHotkeyVisibility();

		if (modelChanged)
		{
			ModelConfigChanged();
		}
	}

	public void UseOnScreenHotkeysToggled_NoModel(bool state)
	{
		ConfigManager.SetBool(ConfigManager.C_SHOW_ON_SCREEN_HOTKEYS_WHEN_NO_MODEL, state);
		UpdateOnScreenHotkeyVisibility();
		UpdateWhichOnScreenButtonsAreShown();
	}

	public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
	{
		// Failed selections are dropped; otherwise every item receives the event and checks the
		// eventID itself.
		if (!success)
		{
			return;
		}
		foreach (var configItem in configItems)
		{
			configItem.OnItemSelectionEventOver(eventID, success, selectedID, selectedString);
		}
	}

	public void ModelConfigChanged()
	{
		currentModelConfigUpdatedEvent.Invoke();
		UpdateScrollUpDownButtons();

		if (PlatformHelper.SupportsTwitch)
		{
			SingletonMonoBehaviour<TwitchHotkeyTriggerConfig>.Instance().ModelConfigUpdated();
		}
	}

	public void ScrollToBottom()
	{
		// In a ScrollRect, normalized (0,0) is the bottom and (0,1) the top.
		scrollRect.normalizedPosition = new Vector2(0, 0);
		this.UpdateScrollUpDownButtons();
	}

	public void ScrollToTop()
	{
		scrollRect.normalizedPosition = new Vector2(0, 1);
		this.UpdateScrollUpDownButtons();
	}

	public override float GetScrollPos()
	{
		return scrollRect.normalizedPosition.y;
	}


	/// <summary>
	/// Desktop only: wheel events caught by blocking elements are forwarded to the scroll view.
	/// </summary>
	public void ScrolledOnScrollBlockingUIElement(UnityEngine.EventSystems.BaseEventData e)
	{
		if (PlatformHelper.IsDesktop)
		{
			if (e != null && scrollRect != null)
			{
				scrollRect.OnScroll((UnityEngine.EventSystems.PointerEventData)e);
			}
		}
	}

	public override void UpdateScrollUpDownButtons()
	{
		// With two or fewer items both arrows hide; otherwise the down arrow shows while the add
		// button is out of view and the up arrow while the headline is.
		if (model == null || configItems == null || configItems.Count <= 2)
		{
			ScrollDownAnimator.SetBool("Show", false);
			ScrollUpAnimator.SetBool("Show", false);
			return;
		}
		bool addButtonIsVisible = HotkeyConfigListAddButton.GetComponent<RectTransform>().IsVisibleFrom(FrontUICamera);
		bool headlineIsVisible = HotkeyConfigHeadline.GetComponent<RectTransform>().IsVisibleFrom(FrontUICamera);
		ScrollDownAnimator.SetBool("Show", !addButtonIsVisible);
		ScrollUpAnimator.SetBool("Show", !headlineIsVisible);
	}

	public void SetMinimizedForAll(HotkeyConfigItem clickedConfigItem, bool isCurrentlyMinimized)
	{
		// Every item gets the opposite of the clicked item's state, so one click collapses or
		// expands the whole list.
		foreach (var configItem in configItems)
		{
			configItem.SetMinimizedState(!isCurrentlyMinimized);
		}
		ModelConfigChanged();
	}

	public void UpdateAllHotkeyButtonUIs()
	{
		foreach (var configItem in configItems)
		{
			configItem.UpdateScreenButtonUI();
		}
		UpdateWhichOnScreenButtonsAreShown();
	}

	public void UpdateWhichOnScreenButtonsAreShown()
	{
		// On a smartphone with no model and the no-model toggle on, every button shows in white at
		// full opacity.
		if (model == null && PlatformHelper.IsSmartphone && UseOnScreenHotkeysToggle_NoModelLoaded.On)
		{
			// No model loaded: show all buttons in their default color
			OnScreenButtonAnimators.ForEach(animator => animator.SetBool("visible", true));
			OnScreenButtonAnimators.ForEach(animator => animator.GetComponent<RawImage>().color = Color.white);
			this.OnScreenButtonHotkeyCanvasGroup.alpha = 1;
			return;
		}

		// Otherwise all buttons are hidden first, then each entry with an ID shows animator ID−1
		// in its colour, so ID 3 uses index 2; if entries share an ID, the last one's colour wins.
		OnScreenButtonAnimators.ForEach(animator => animator.SetBool("visible", false));
		foreach (var configItem in configItems)
		{
			var buttonId = configItem.GetHotkeyEntry().Hotkey.ScreenButtonID;
			Color buttonColor = configItem.GetHotkeyEntry().OnScreenHotkeyColor;
			if (buttonId != -1)
			{
				OnScreenButtonAnimators[buttonId - 1].SetBool("visible", true);
				OnScreenButtonAnimators[buttonId - 1].GetComponent<RawImage>().color = buttonColor;
			}
		}
	}

	/// <summary>
	/// Runs every active entry on this button; hitting an inactive matching entry returns at once,
	/// so later entries and the sending step are skipped.
	/// </summary>
	public void OnScreenButtonWithIdClicked(int buttonId)
	{
		circleButtons.OnScreenButtonHotkeyOrOtherUIButtonWasClicked();
		foreach (var configItem in configItems)
		{
			var hotkeyEntry = configItem.GetHotkeyEntry();
			if (hotkeyEntry.Hotkey.ScreenButtonID == buttonId && model.ModelJSON.HotkeySettings.UseOnScreenHotkeys)
			{
				if (hotkeyEntry.IsActive)
				{
					this.hotkeyManager.ExecuteHotkey(hotkeyEntry);
				}
				else
				{
					Debug.Log("Clicked disabled on-screen button for hotkey \"" + hotkeyEntry.Hotkey.HotkeyName + "\". Ignoring.");
					return;
				}
			}
		}

		if (PlatformHelper.IsSmartphone)
		{
			// Without a model the press is always sent to the PC; with one,
			// SendOnScreenHotkeysToPC decides.
			if (model == null || model.ModelJSON.HotkeySettings.SendOnScreenHotkeysToPC)
			{
				Debug.Log("Sending on-screen hotkey to PC: " + buttonId);
				this.hotkeyManager.WriteLastOnScreenHotkey(buttonId);
			}

			// On iPhone the press is also written to the UDP server, regardless of the send
			// setting.
			if (PlatformHelper.IsIphone)
			{
				this.udpServer.WriteLastOnScreenHotkey(buttonId);
			}
		}
	}

	void Update()
	{
		// The model is not written during the drag, only in VisibilitySliderDragEnded.
		if (OSBVisibilityDragging)
		{

			OSBVisibilitySlider.UpdateValueBySliderPos(OSBVisibilityBar, OSBVisibilityText, ref OSBVisibilityValue, OSB_OPACITY_MAX, false);
			UpdateOnScreenHotkeyVisibility();
		}
	}

	private void UpdateOnScreenHotkeyVisibility()
	{
		if (model != null)
		{
			// For example, a value of 75 gives alpha 0.75; with on-screen hotkeys off the alpha is
			// 0 whatever the slider says.
			OnScreenButtonHotkeyCanvasGroup.alpha = model.ModelJSON.HotkeySettings.UseOnScreenHotkeys ? (float)OSBVisibilityValue / OSB_OPACITY_MAX : 0;
			UpdateAllHotkeyButtonUIs();
		}
	}

	public void VisibilitySliderDragStarted()
	{
		OSBVisibilityDragging = true;
	}

	public void VisibilitySliderDragEnded()
	{
		OSBVisibilityDragging = false;
		// Persists the final slider value once the drag ends.
		model.ModelJSON.HotkeySettings.OnScreenHotkeyAlpha = OSBVisibilityValue;
		ModelConfigChanged();
	}

	public override void SetPlatformLayout(RuntimePlatform platform)
	{
	}

	private void UpdateSliderPosition(float position)
	{
		if (PlatformHelper.IsDesktop)
		{
			slider.normalizedValue = position;
		}
	}

	public override void ClosedConfig()
	{
		// empty
	}

	public void FolderUpdated(string folderName)
	{
		this.ApplyFilter(currentFilter);
	}

	/// <summary>
	/// An item stays visible when its Name or File contains the text case-insensitively and, if a
	/// folder is selected, its Folder equals that folder (trimmed, case-sensitive).
	/// </summary>
	public void ApplyFilter(string newFilter)
	{
		string currentFolder = FolderFilter.GetCurrentFolderName();
		bool isFoldering = currentFolder != null && !StringHelper.IsNullOrEmptyOrWhitespace(currentFolder);

		currentFilter = newFilter;

		int hotkeysShown = 0;
		int hotkeysFilteredAway = 0;

		foreach (var overlay in configItems)
		{
			var hotkey = overlay.GetHotkeyEntry();

			bool nameFits = StringHelper.ContainsMatchInsensitive(hotkey.Name, newFilter);
			bool fileFits = StringHelper.ContainsMatchInsensitive(hotkey.File, newFilter);


			bool folderFits = !isFoldering || (isFoldering && StringHelper.ExactMatchCaseSensitiveTrimmed(
				hotkey.Folder,
				currentFolder));

			// The folder is consulted only when the text matches, which amounts to requiring both.
			bool regularSearchFilteredOut = !(nameFits || fileFits);
			if (isFoldering && !regularSearchFilteredOut)
			{
				regularSearchFilteredOut = !folderFits;
			}

			overlay.hotkeyItemAnimator.SetBool("filtered", regularSearchFilteredOut);

			if (!regularSearchFilteredOut)
			{
				hotkeysShown++;
			}
			else
			{
				hotkeysFilteredAway++;
			}
		}

		// Blocker and indicator appear only with search text; the indicator reads e.g. "3 / 10"
		// for three shown out of ten.
		VTSHotkeyListAddButtonClickBlocker.SetActive(StringHelper.IsNotNullOrEmpty(newFilter)); // only need this for add button stuff
		VTSHotkeyListFilteredIndicator.SetActive(StringHelper.IsNotNullOrEmpty(newFilter));
		VTSHotkeyListFilteredIndicator.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("{0} / {1}", hotkeysShown, hotkeysFilteredAway + hotkeysShown);

		// The off-screen check runs 0.05 s later instead of this frame, after the animators have
		// received the new filtered state.
		Invoke("UpdateConfigItemVisibilities", 0.05f);
	}

	private void UpdateConfigItemVisibilities()
	{
		foreach (var item in configItems)
		{
			item.HideIfOffScreen();
		}
	}

	public void UpdateFolderCheckmarks()
	{
		foreach (var item in configItems)
		{
			item.UpdateFolderState();
		}
	}

	public void GestureActiveStateMayHaveChanged()
	{
		configItems.ForEach(configItem => configItem.GestureActiveStateMayHaveChanged());
	}

	/// <summary>
	/// Refreshes the taken-trigger, Twitch and sound indicators on every non-null item.
	/// </summary>
	public void HotkeyTriggerWasUpdated()
	{
		foreach (var item in configItems)
		{
			if (item != null)
			{
				item.UpdateHotkeyTakenIndicator();
				item.UpdateTwitchIndicator();
				item.UpdateSoundIndicator();
			}
		}
	}

	public void TwitchHotkeyTriggerUpdated(HotkeyEntry hotkeyEntry)
	{
		foreach (var item in configItems)
		{
			// Entries are matched by reference, so only the item bound to this exact object saves.
			if (item != null && hotkeyEntry != null && item.GetHotkeyEntry() != null && item.GetHotkeyEntry() == hotkeyEntry)
			{
				item.TwitchHotkeyTriggerUpdated_SaveModel(true);
			}
		}
	}
}
