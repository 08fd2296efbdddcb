/*
 * Shows a single modal window that either lists selectable entries or asks a yes/no question, and
 * reports the answer through a UnityEvent tagged with the caller's event ID. ShowForResult frees
 * the previous list's textures, resets selection and double-click state, and sets up the filter
 * bar, optional toggle, button labels and panel height. For lists it calls createList, which
 * builds one row per entry and wires each row's click to ItemSelected. ItemSelected recolors rows,
 * toggles the single highlighted row, and on desktop treats a second click on the same row within
 * 0.5 s as confirmation. selectionItems, items and buttonBGImages are index-aligned, and
 * SelectPressed, CancelPressed and GoToMatch all depend on that alignment.
 */
using Lean.Gui;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;

public class ItemSelectionWindow : AutoScaleWindow
{
    private const string LOG_TAG = "[ItemSelectionWindow]";

    /// <summary>
    /// Prefix every event ID is expected to start with; ShowForResult logs a warning when it
    /// doesn't, and EventID builds IDs by appending to it.
    /// </summary>
    public const string ItemSelectionEvent = "ItemSelectionEvent_ID_";

    /// <summary>
    /// Arguments are the event ID, whether an item was chosen, the chosen row index (NO_ITEM on
    /// cancel) and that row's title.
    /// </summary>
    [Serializable]
    public class ItemSelectedEvent : UnityEvent<string, bool, int, string> { }

    public ItemSelectionWindow.ItemSelectedEvent itemSelected;

    public GameObject FilterBar;
    public LeanToggle GenericToggle;
    public TextMeshProUGUI GenericToggleText;
    public GameObject GenericToggleObject;
    public GameObject ItemTypeRadioButtonGroup;

    public RectTransform MainWindowPanel;
    public GameObject FilterBarIcon;
    public GameObject ItemListItemTemplate;
    public GameObject ItemListItemContainer;

    public HelpButton HelpShowButton;
    /// <summary>
    /// One instantiated row per entry of selectionItems, at the same index; rebuilt by each
    /// createList call.
    /// </summary>
    private List<GameObject> items;
    /// <summary>
    /// Index of the previously clicked row, used to detect a desktop double-click;
    /// endDoubleClickCountdown resets it to NO_ITEM 0.5 s after the latest click.
    /// </summary>
    private int lastClickedItem = NO_ITEM;

    private List<GameObject> rowFirstChildren;
    private List<Image> buttonBGImages;
    private List<ItemSelectionWindowEntry> selectionItems;

    public ScrollRect scrollRect;

    public Slider slider;

    public Color SelectionColor;

    public Color UnselectableColor;

    /// <summary>
    /// Taken from the template row's first Image at init, so deselected rows fall back to the
    /// prefab's own color.
    /// </summary>
    private Color deselectedColor;

    public Color selectButtonDisabledColor;
    /// <summary>
    /// Captured from selectionButtonImage at init; SetSelectionButtonInteractable swaps between it
    /// and selectButtonDisabledColor.
    /// </summary>
    private Color selectButtonColor;
    public LeanWindow window;
    public LeanButton selectionButton;
    public Image selectionButtonImage;

    public LeanButton cancelButton;

    public TextMeshProUGUI windowExplanationText;

    public TMP_InputField filterInputField;

    public Camera frontUICamera;

    public CircleButtonController CircleButtons;

    /// <summary>
    /// Index into selectionItems of the highlighted row, or NO_ITEM; sent as the third event
    /// argument.
    /// </summary>
    private int currentlySelectedItemID;

    private string currentlyActiveSelectionEventID;

    private string currentlySelectedItemText;
    /// <summary>
    /// Second event argument: true from the start in yes/no mode, and in list mode only while a row
    /// is highlighted.
    /// </summary>
    private bool itemWasSelectedInThisEvent;

    private bool allowFilter;
    private bool currentListIsFiltered;

    /// <summary>
    /// Number of visible rows; UpdateScrollBarState reads it to decide whether the slider shows.
    /// </summary>
    private int remainingItemsInListAfterFiltering;

    /// <summary>
    /// Textures decoded from base64 icons in createList; ShowForResult destroys them before the
    /// next list is built.
    /// </summary>
    private List<Texture2D> listIcons = new List<Texture2D>();
    private List<Texture2D> listIconsRight = new List<Texture2D>();

    private ItemSelectionWindow.ItemSelectionWindowType selectionWindowType;

    private ItemSelectionWindow.SceneItemItemFilterType currentFilterType;

    private const float DOUBLE_CLICK_COOLDOWN_SECONDS = 0.5f;

    private const int NO_ITEM = -1;

    /// <summary>
    /// Set in Awake, so Instance returns null until a window has awoken.
    /// </summary>
    private static ItemSelectionWindow _instance;

    /// <summary>
    /// Non-null only while a shown window has a valid toggle; cleared on Select and Cancel so later
    /// toggle events reach no callback.
    /// </summary>
    private ItemSelectionGenericToggleInfo toggleInfo;

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        initItemSelectionWindow();
    }

    //
    // Static Methods
    //
    public static ItemSelectionWindow Instance()
    {
        return ItemSelectionWindow._instance;
    }

    //
    // Methods
    //
    private void initItemSelectionWindow()
    {
        RadioButtonGroupExtensions.ActivateRadioButtonChild(ItemTypeRadioButtonGroup, 0);
        // The window starts hidden, with alpha 0 and turned off, until ShowForResult turns it on.
        base.GetComponent<CanvasGroup>().alpha = 0f;
        this.window.TurnOff();
        RectTransform rectTransform = (RectTransform)base.transform;
        // Zeroing the left and right offsets stretches the window across its parent horizontally.
        rectTransform.SetLeft(0f);
        rectTransform.SetRight(0f);
        this.deselectedColor = this.ItemListItemTemplate.GetComponentInChildren<Image>().color;
        this.selectButtonColor = this.selectionButtonImage.color;

        this.SetAutoScaleWindow(this.MainWindowPanel, 80, 2450);
        this.SetWindowScalingActive(true);

        this.toggleInfo = null;
    }

    /// <summary>
    /// Builds one row from ItemListItemTemplate for each entry of selectionItems, fills its texts,
    /// badge and icons, wires its click to ItemSelected with the row index, and finally applies a
    /// preselected entry. Requires selectionItems to be set and non-null.
    /// </summary>
    private void createList()
    {
        // The first call allocates the row lists; later calls destroy the old rows and reuse the
        // lists, so items, rowFirstChildren, buttonBGImages and selectionItems stay index-aligned.
        if (this.items == null)
        {
            this.items = new List<GameObject>();
            this.rowFirstChildren = new List<GameObject>();
            this.buttonBGImages = new List<Image>();
        }
        else
        {
            using (List<GameObject>.Enumerator enumerator = this.items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Unity defers Destroy to the end of the frame, so old rows stay in the
                    // hierarchy briefly but are no longer tracked once the lists are cleared.
                    UnityEngine.Object.Destroy(enumerator.Current);
                }
            }
            this.items.Clear();
            this.rowFirstChildren.Clear();
            this.buttonBGImages.Clear();
        }

        // Counts the entries handled so far; it is this row's index in selectionItems, items and
        // buttonBGImages.
        int rowIndex = 0;
        int preSelectedIndex = NO_ITEM;
        ItemSelectionWindowEntry preSelectedEntry = null;
        using (List<ItemSelectionWindowEntry>.Enumerator enumerator2 = this.selectionItems.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                ItemSelectionWindowEntry listItem = enumerator2.Current;
                GameObject row = UnityEngine.Object.Instantiate<GameObject>(this.ItemListItemTemplate, this.ItemListItemContainer.transform);
                Button rowButton = row.GetComponentInChildren<Button>();
                // Components are picked by their position in the template's hierarchy, so
                // reordering children of ItemListItemTemplate changes which element each variable
                // refers to.
                TextMeshProUGUI titleText = row.GetComponentsInChildren<TextMeshProUGUI>()[0];
                TextMeshProUGUI subTitleText = row.GetComponentsInChildren<TextMeshProUGUI>()[1];
                TextMeshProUGUI tagText = row.GetComponentsInChildren<TextMeshProUGUI>()[3];
                Image rowBackground = row.GetComponentsInChildren<Image>()[0];
                Image availabilityBadge = row.GetComponentsInChildren<Image>()[1];
                Image tagBackground = row.GetComponentsInChildren<Image>()[2];
                Image activeTagBackground = row.GetComponentsInChildren<Image>()[3];
                TextMeshProUGUI activeTagText = row.GetComponentsInChildren<TextMeshProUGUI>()[4];
                GameObject iconHolder = row.GetComponentsInChildren<RawImage>()[0].gameObject;
                RawImage iconHolderImage = iconHolder.GetComponent<RawImage>();
                // Index 1 is used because GetComponentsInChildren includes the object it is called
                // on, so index 0 is the holder's own RawImage.
                RawImage iconImage = iconHolder.GetComponentsInChildren<RawImage>()[1];

                RawImage iconBackground = row.GetComponentsInChildren<RawImage>()[2];
                RawImage rightIconImage = row.GetComponentsInChildren<RawImage>()[3];

                // Unselectable rows get UnselectableColor; ItemSelected applies the same rule when
                // it resets row colors.
                var useColor = listItem.selectable ? deselectedColor : UnselectableColor;
                rowBackground.color = useColor;
                if (iconHolderImage != null && listItem.iconBackgroundColor.HasValue)
                {
                    useColor = listItem.iconBackgroundColor.Value;
                    iconHolderImage.color = listItem.iconBackgroundColor.Value;
                }

                //
                // Over-ride the color here
                //
                if (listItem.colorOverride.HasValue)
                {
                    // colorOverride takes precedence over both base colors; ItemSelected reapplies
                    // it whenever it resets rows.
                    rowBackground.color = listItem.colorOverride.GetValueOrDefault(rowBackground.color);
                }

                if (listItem.wrapping)
                {
                    titleText.textWrappingMode = TextWrappingModes.Normal;
                }

                if (listItem.addLeftIconSpace)
                {
                    // Moves the title's left edge in by 180 units to leave room for an icon.
                    titleText.transform.SetLeft(180f);
                }

                titleText.overflowMode = listItem.overflow;

                // Entries not available everywhere get a badge naming where they work; All hides
                // the badge.
                bool hasIndicator = (listItem.availableOn != TrackingParameterAvailability.All);
                availabilityBadge.gameObject.SetActive(hasIndicator);
                if (hasIndicator)
                {
                    TextMeshProUGUI availabilityText = availabilityBadge.GetComponentInChildren<TextMeshProUGUI>();
                    // Maps each availability value to a fixed label; values not listed here get an
                    // empty label.
                    switch (listItem.availableOn)
                    {
                        case TrackingParameterAvailability.iOSOnly:
                            availabilityText.text = "iOS only";
                            break;

                        case TrackingParameterAvailability.WebcamOnly:
                            availabilityText.text = "Webcam only";
                            break;

                        case TrackingParameterAvailability.iOSAndWebcam:
                            availabilityText.text = "iOS and Webcam only";
                            break;

                        case TrackingParameterAvailability.iOSAndAndroid:
                            availabilityText.text = "iOS and Android only";
                            break;
                        
                        case TrackingParameterAvailability.DesktopOnly:
                            availabilityText.text = "PC/Mac only";
                            break;
                        
                        case TrackingParameterAvailability.WindowsOnly:
                            availabilityText.text = "Windows only";
                            break;

                        case TrackingParameterAvailability.None:
                            availabilityText.text = "Unavailable";
                            break;

                        case TrackingParameterAvailability.iOSAndroidRTX:
                            availabilityText.text = "iOS, Android and RTX";
                            break;

                        case TrackingParameterAvailability.RequiresMocopi:
                            availabilityText.text = "Mocopi";
                            break;

                        case TrackingParameterAvailability.RequiresController:
                            availabilityText.text = "Controller";
                            break;

                        default:
                            availabilityText.text = "";
                            break;
                    }
                }
                // rowIndex matches the enumerator position, so this reads listItem's own title and
                // subtitle.
                titleText.text = selectionItems[rowIndex].title;
                subTitleText.text = selectionItems[rowIndex].subTitle;
                if (StringHelper.IsNotNullOrEmpty(listItem.tag))
                {
                    tagText.text = listItem.tag;
                }
                else
                {
                    // Without a tag, its background object is hidden rather than showing empty
                    // text.
                    tagBackground.gameObject.SetActive(false);
                }
                if (StringHelper.IsNotNullOrEmpty(listItem.activeTag))
                {
                    activeTagText.text = listItem.activeTag;
                }
                else
                {
                    activeTagBackground.gameObject.SetActive(false);
                }

                // Icon source priority is cachedIcon, then base64Icon, then an http(s)
                // selfDownloadingURL; with none of them, the icon holder and its background are
                // destroyed.
                if (listItem.cachedIcon != null)
                {
                    iconImage.texture = listItem.cachedIcon;
                    // cachedIconRemoveBackground disables the holder's own image and removes the
                    // separate background object.
                    if (listItem.cachedIconRemoveBackground)
                    {
                        iconHolder.GetComponent<RawImage>().enabled = false;
                        Destroy(iconBackground.gameObject);
                    }
                }
                else
                {
                    if (StringHelper.IsNotNullOrEmpty(listItem.base64Icon))
                    {
                        byte[] iconBytes = null;
                        try
                        {
                            // Invalid base64 throws a FormatException, which the catch below
                            // handles by removing the icon holder.
                            iconBytes = Convert.FromBase64String(listItem.base64Icon);
                            // The 2x2 size is only initial; LoadImage resizes the texture to the
                            // decoded image.
                            Texture2D iconTexture = new Texture2D(2, 2);
                            // Base64 that decodes to zero bytes leads to the unused texture and
                            // the holder being destroyed.
                            if (iconBytes != null && iconBytes.Length >= 1)
                            {
                                iconTexture.LoadImage(iconBytes);
                                iconImage.texture = iconTexture;
                                // Tracked so ShowForResult can destroy it when the next list is
                                // shown.
                                listIcons.Add(iconTexture);
                            }
                            else
                            {
                                if (iconTexture != null)
                                {
                                    UnityEngine.Object.Destroy(iconTexture);
                                }

                                UnityEngine.Object.Destroy(iconHolder);
                            }
                        }
                        catch (Exception)
                        {
                            UnityEngine.Object.Destroy(iconHolder);
                        }
                    }
                    else
                    {
                        //
                        // Look for a valid URL to load the image from (for the image location). If found, use the SelfDownloadingImage class.
                        //
                        if (StringHelper.IsNotNullOrEmpty(listItem.selfDownloadingURL) && listItem.selfDownloadingURL.StartsWith("http", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The http prefix check above ignores case, so http and https URLs
                            // both pass; the component gets iconImage as its target before loading
                            // starts.
                            SelfDownloadingImage selfDownloadingImage = iconImage.gameObject.AddComponent<SelfDownloadingImage>();
                            selfDownloadingImage.RawImageToUse = iconImage;
                            selfDownloadingImage.LoadTextureAsync(listItem.selfDownloadingURL, 0, SelfDownloadingImageScaling.ScaleDownAccordingToResolution);
                        }
                        else
                        {
                             //
                             // No icon was found, so get rid of the holder we added for it.
                             //
                             UnityEngine.Object.Destroy(iconHolder);
                            UnityEngine.Object.Destroy(iconBackground.gameObject);
                        }
                    }
                }
                // The right icon is handled on its own, decoded like the left one and tracked in
                // listIconsRight; its object is destroyed when the string is missing, decodes to
                // nothing or isn't valid base64.
                if (StringHelper.IsNotNullOrEmpty(listItem.base64IconRight))
                {
                    byte[] iconBytes = null;
                    try
                    {
                        iconBytes = Convert.FromBase64String(listItem.base64IconRight);
                        Texture2D iconTexture = new Texture2D(2, 2);
                        if (iconBytes != null && iconBytes.Length >= 1)
                        {
                            iconTexture.LoadImage(iconBytes);
                           rightIconImage.texture = iconTexture;
                            listIconsRight.Add(iconTexture);
                        }
                        else
                        {
                            if (iconTexture != null)
                            {
                                UnityEngine.Object.Destroy(iconTexture);
                            }
                            UnityEngine.Object.Destroy(rightIconImage.gameObject);
                        }
                    }
                    catch (Exception)
                    {
                        UnityEngine.Object.Destroy(rightIconImage.gameObject);
                    }
                }
                else
                {
                    UnityEngine.Object.Destroy(rightIconImage.gameObject);
                }

                // Copies the index for the closure so each row's listener keeps its own index and
                // not the final value of rowIndex.
                int entryIndex = rowIndex;
                // The listener also captures listItem, so ItemSelected receives both the index and
                // its entry.
                rowButton.onClick.AddListener(() => {
                    this.ItemSelected(entryIndex, listItem);
                });

                // If several entries are preselected, only the last one is applied after the loop.
                if (listItem.preSelected)
                {
                    preSelectedIndex = entryIndex;
                    preSelectedEntry = listItem;
                }

                row.SetActive(true);
                this.items.Add(row);
                this.rowFirstChildren.Add(row.transform.GetChild(0).gameObject);
                this.buttonBGImages.Add(rowBackground);

                // Links the entry to its row so GoToMatch can show or hide it.
                listItem.gameObject = row;
                rowIndex++;
            }
        }

        // Select stays disabled until a row is highlighted, either by the preselection below or by
        // a click.
        this.SetSelectionButtonInteractable(false);
        if (preSelectedIndex != NO_ITEM) 
        {
            // Goes through ItemSelected like a click, so it also starts the double-click timer; on
            // desktop, a click on the same row within 0.5 s then confirms it.
            this.ItemSelected(preSelectedIndex, preSelectedEntry);
        }
    }

    /// <summary>
    /// Handles a click on a row. Unselectable entries are ignored. Otherwise every row is reset to
    /// its base color, and then either a desktop double-click confirms and submits, or the row
    /// toggles its highlight and the Select button's state.
    /// </summary>
    public void ItemSelected(int selectedItemId, ItemSelectionWindowEntry selectedItem)
    {
        if (!selectedItem.selectable)
        {
            return;
        }
        int rowIndex = 0;
        using (List<Image>.Enumerator enumerator = this.buttonBGImages.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Image rowBackground = enumerator.Current;
                var useColor = selectionItems[rowIndex].selectable ? deselectedColor : UnselectableColor;
                rowBackground.color = useColor;
                rowBackground.color = selectionItems[rowIndex].colorOverride.GetValueOrDefault(rowBackground.color);
                rowIndex++;
            }
        }

        CircleButtons.OnScreenButtonHotkeyOrOtherUIButtonWasClicked();
        // Clicking the row that is already highlighted makes this false, which clears the
        // selection in the else branch.
        bool isNewSelection = this.currentlySelectedItemID != selectedItemId;
        // Restarting the timer on every click makes the double-click window 0.5 s from the latest
        // click.
        base.CancelInvoke("endDoubleClickCountdown");
        base.Invoke("endDoubleClickCountdown", DOUBLE_CLICK_COOLDOWN_SECONDS);

        //
        // Look for a second press to have a "Double- Click" workflow on the item list for Desktop
        // Mobile users have to use the Select button to confirm.
        if (selectedItemId == lastClickedItem && PlatformHelper.IsDesktop)
        {
            // Here lastClickedItem equals selectedItemId, so the clicked row becomes the
            // selection; e.g. two clicks on row 2 within 0.5 s submit index 2 with its title.
            if (lastClickedItem == NO_ITEM)
                currentlySelectedItemID = selectedItemId;
            else
                currentlySelectedItemID = lastClickedItem;

            currentlySelectedItemText = selectionItems[currentlySelectedItemID].title;
            this.items[currentlySelectedItemID].GetComponentInChildren<Image>().color = SelectionColor;
            itemWasSelectedInThisEvent = true;
            // The window closes here itself; SelectPressed only raises the event.
            this.window.TurnOff();
            this.SelectPressed();
        }
        else
        {
            // A first click, or any click on mobile, only arms the double-click and toggles the
            // highlight; e.g. clicking row 3 twice on mobile selects it and then deselects it,
            // leaving Select disabled.
            lastClickedItem = selectedItemId;
            currentlySelectedItemID = isNewSelection ? selectedItemId : NO_ITEM;
            currentlySelectedItemText = isNewSelection ? selectionItems[selectedItemId].title : string.Empty;
            itemWasSelectedInThisEvent = isNewSelection;

            //
            // Change the BG color of the selected item.
            //
            this.items[selectedItemId].GetComponentInChildren<Image>().color = isNewSelection ? SelectionColor : deselectedColor;

            //
            // Set the interactability of the Select button.
            //
            this.SetSelectionButtonInteractable(isNewSelection);
        }
    }

    /// <summary>
    /// Scheduled by name through Invoke and CancelInvoke, so renaming this method breaks those
    /// string-based calls.
    /// </summary>
    private void endDoubleClickCountdown()
    {
        lastClickedItem = NO_ITEM;
    }

    private void SetSelectionButtonInteractable(bool interactable)
    {
        this.selectionButton.interactable = interactable;
        this.selectionButtonImage.color = interactable ? selectButtonColor : selectButtonDisabledColor;
    }

    //
    // Shows item with optional searching functionality.
    //
    internal void ShowForResult(string itemSelectionEventID, string text, List<ItemSelectionWindowEntry> items, ItemSelectionWindowType type = ItemSelectionWindowType.TYPE_SELECTION, bool allowCancel = true, bool allowFilter = true, string helpString = null, string helpLink = null, bool showItemTypeFilterButtons = false, string yesOverrideStringID = null, string noOverrideStringID = null, ItemSelectionWindow.ItemSelectionGenericToggleInfo genericToggleInfo = null, ItemSelectionListHeightPreset? heightForNormalListWindow = null)
    {
        // IDs are expected to come from EventID; a non-matching ID is only logged and is still
        // used.
        if (itemSelectionEventID == null || !itemSelectionEventID.StartsWith(ItemSelectionEvent))
        {
            UnityEngine.Debug.LogWarning($"{LOG_TAG} Invalid item selection event ID: \"{itemSelectionEventID}\"");
        }

        // Textures from the previous list are destroyed here rather than in createList, so they
        // stay alive until the window is shown again.
        int numDestroyed = 0;
        foreach (Texture2D listIcon in this.listIcons)
        {
            if (listIcon != null)
            {
                Destroy(listIcon);
            }
            numDestroyed++;
        }

        foreach (Texture2D listIcon in this.listIconsRight)
        {
            if (listIcon != null)
            {
                Destroy(listIcon);
            }
            numDestroyed++;
        }

        // numDestroyed counts null entries too, so both lists are cleared whenever either one had
        // entries.
        if (numDestroyed > 0)
        {
            Debug.Log($"{LOG_TAG} Destroyed {numDestroyed} icon textures from previous list.");
            this.listIcons.Clear();
            this.listIconsRight.Clear();
        }


        this.UpdateScale();
        this.SetSelectionButtonInteractable(false);
        this.selectionWindowType = type;

        // Resets double-click state so a click from an earlier showing can't confirm in this one.
        this.CancelInvoke("endDoubleClickCountdown");
        this.endDoubleClickCountdown();

        currentlySelectedItemID = NO_ITEM;
        currentlyActiveSelectionEventID = itemSelectionEventID;
        currentlySelectedItemText = string.Empty;

        this.windowExplanationText.text = (text == null) ? string.Empty : text;
        this.allowFilter = allowFilter;
        this.currentListIsFiltered = false;
        this.FilterBar.SetActive(allowFilter);
        this.FilterBarIcon.SetActive(allowFilter);
        this.filterInputField.text = string.Empty;
        // With no height given, the 1800 preset is used.
        if (!heightForNormalListWindow.HasValue || !heightForNormalListWindow.HasValue)
        {
            heightForNormalListWindow = new ItemSelectionWindow.ItemSelectionListHeightPreset?(ItemSelectionWindow.ItemSelectionListHeightPreset.Normal_1800);
        }

        //
        // Setup generic toggle
        //
        this.toggleInfo = null;
        // The toggle is first reset to hidden, off and empty, then shown only when both text and
        // callback are given.
        this.GenericToggleObject.SetActive(false);
        this.GenericToggle.Set(false);
        this.GenericToggleText.SetText("");

        bool hasToggle = genericToggleInfo != null && genericToggleInfo.ToggleText != null && genericToggleInfo.ToggleToggledCallback != null;
        if (hasToggle) {
            this.GenericToggleObject.SetActive(true);
            this.GenericToggleText.SetText(genericToggleInfo.ToggleText);
            this.GenericToggle.Set(genericToggleInfo.ToggleInitiallyOn);
        }
        this.toggleInfo = hasToggle ? genericToggleInfo : null;

        // List mode builds the rows, labels the buttons and sets a fixed panel height from the
        // preset.
        if (type == ItemSelectionWindowType.TYPE_SELECTION)
        {
            this.itemWasSelectedInThisEvent = false;
            this.selectionItems = items;
            this.createList();

            // Override IDs are looked up through L.GetString just like the default keys.
            this.selectionButton.GetComponentInChildren<TextMeshProUGUI>().text = (yesOverrideStringID != null) ? L.GetString(yesOverrideStringID) : L.GetString("select_b_1");
            this.cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = (noOverrideStringID != null) ? L.GetString(noOverrideStringID) : L.GetString("cancel");

            // The preset maps to 1800, 2000 or 2100; the clamp to 100..5000 leaves all three
            // unchanged.
            int windowHeight = 1800;

            if (heightForNormalListWindow.Value == ItemSelectionWindow.ItemSelectionListHeightPreset.Normal_1800)
            {
                windowHeight = 1800;
            }
            else if (heightForNormalListWindow.Value == ItemSelectionWindow.ItemSelectionListHeightPreset.Mid_2000)
            {
                windowHeight = 2000;
            }
            else if (heightForNormalListWindow.Value == ItemSelectionWindow.ItemSelectionListHeightPreset.High_2100)
            {
                windowHeight = 2100;
            }
            this.MainWindowPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (float)MathExtensions.ClampBetween(windowHeight, 100, 5000));
            this.windowExplanationText.ForceMeshUpdate(false, false);
            // Shows the list's scroll area, which is two levels above the row container.
            this.ItemListItemContainer.transform.parent.parent.gameObject.SetActive(true);
            this.remainingItemsInListAfterFiltering = this.selectionItems.Count;
        }
        else if (type == ItemSelectionWindowType.TYPE_YES_NO)
        {
            // Yes/no mode has no rows, so Select reports true with index NO_ITEM and empty text,
            // while Cancel reports false.
            this.itemWasSelectedInThisEvent = true;
            this.selectionItems = null;
            this.selectionButton.GetComponentInChildren<TextMeshProUGUI>().text = (yesOverrideStringID != null) ? L.GetString(yesOverrideStringID) : L.GetString("ok_b_1");
            this.cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = (noOverrideStringID != null) ? L.GetString(noOverrideStringID) : L.GetString("cancel");
            this.SetSelectionButtonInteractable(true);
            // The mesh is updated before renderedHeight is read, so the height reflects the new
            // text.
            this.windowExplanationText.ForceMeshUpdate(false, false);
            int genericToggleOffsetHeight = ((hasToggle) ? 190 : 0);
            // Panel height is rendered text height + 510, plus 190 when the toggle shows; e.g. 300
            // units of text with a toggle gives 1000.
            int selectConfirmCancelButtonsAndOtherConstants = (int)this.windowExplanationText.renderedHeight + 510 + genericToggleOffsetHeight;
            this.MainWindowPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (float)selectConfirmCancelButtonsAndOtherConstants);
            this.windowExplanationText.ForceMeshUpdate(false, false);
            this.ItemListItemContainer.transform.parent.parent.gameObject.SetActive(false);
            this.remainingItemsInListAfterFiltering = 0;
        }

        // The type filter restarts at ALL with the first radio button active, even when the
        // buttons end up hidden.
        this.currentFilterType = SceneItemItemFilterType.ALL;
        this.ItemTypeRadioButtonGroup.SetActive(true);
        RadioButtonGroupExtensions.ActivateRadioButtonChild(ItemTypeRadioButtonGroup, 0);
        if (!showItemTypeFilterButtons)
        {
            this.ItemTypeRadioButtonGroup.SetActive(false);
        }

        this.cancelButton.gameObject.SetActive(allowCancel);
        this.HelpShowButton.SetHelp(helpString, helpLink);
        // Runs after remainingItemsInListAfterFiltering is set above, because the slider check
        // reads it.
        this.UpdateScrollBarState();
        this.ScrollListToTop();

        if(allowFilter)
            StartCoroutine(SelectFilterField());

        this.window.TurnOn();
    }

    public bool IsOpen()
    {
        if (this.window == null)
        {
            return false;
        }
        return this.window.On;
    }

    /// <summary>
    /// On desktop, focuses the filter field four times at 0.1 s intervals, over about 0.4 s after
    /// opening.
    /// </summary>
    private IEnumerator SelectFilterField()
    {
        if (allowFilter)
        {
            if (PlatformHelper.IsDesktop)
            {
                for (int i = 0; i < 4; i++)

                {
                    yield return new WaitForSeconds(0.1f);
                    filterInputField.ActivateInputField();
                    filterInputField.Select();
                }
            }
        }
    }

    /// <summary>
    /// Forwards the toggle's value to the caller only while toggleInfo is set, so changes after
    /// Select or Cancel go nowhere.
    /// </summary>
    public void GenericToggleToggled(bool toggleOn)
    {
        if (this.toggleInfo != null && this.toggleInfo.ToggleToggledCallback != null)
        {
            this.toggleInfo.ToggleToggledCallback?.Invoke(toggleOn);
        }
    }

    /// <summary>
    /// The integer is cast straight to the enum, so 0, 1 and 2 mean ALL, ANIMATIONS and LIVE2D; the
    /// current filter text is then applied again with the new type.
    /// </summary>
    public void SelectedFilterTypeButton(int filterNumber)
    {
        this.currentFilterType = (ItemSelectionWindow.SceneItemItemFilterType)filterNumber;

        string textInInputBox = this.filterInputField.text;
        GoToMatch(textInInputBox);
    }

    /// <summary>
    /// e.g. on a desktop list, 7 visible rows show the slider and 6 hide it; yes/no windows never
    /// show it.
    /// </summary>
    private void UpdateScrollBarState()
    {
        int minItemsBeforeSliderShows = 6;

        if (PlatformHelper.IsDesktop && this.selectionWindowType == ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION && this.selectionItems != null && this.remainingItemsInListAfterFiltering > minItemsBeforeSliderShows)
        {
            this.slider.gameObject.SetActive(true);
            return;
        }
        this.slider.gameObject.SetActive(false);
    }

    private void ScrollListToTop()
    {
        this.ItemListItemContainer.transform.SetTop(0f);
    }

    /// <summary>
    /// Clears toggleInfo so the toggle callback stops firing, then raises itemSelected with the
    /// current selection state.
    /// </summary>
    public void SelectPressed()
    {
        this.toggleInfo = null;
        this.itemSelected.Invoke(this.currentlyActiveSelectionEventID, this.itemWasSelectedInThisEvent, this.currentlySelectedItemID, this.currentlySelectedItemText);
    }

    /// <summary>
    /// Reports no selection regardless of what was highlighted: false, NO_ITEM and empty text.
    /// </summary>
    public void CancelPressed()
    {
        this.toggleInfo = null;
        this.itemSelected.Invoke(this.currentlyActiveSelectionEventID, false, NO_ITEM, string.Empty);
    }

    /// <summary>
    /// E.g. EventID("X") returns ItemSelectionEvent followed by X, which passes the prefix check in
    /// ShowForResult.
    /// </summary>
    internal static string EventID(string eventIDString)
    {
        return ItemSelectionWindow.ItemSelectionEvent + eventIDString;
    }

    /// <summary>
    /// Mirrors the scroll rect's vertical normalized position onto the slider, on desktop only.
    /// </summary>
    public void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        this.UpdateSliderPosition(newScrollRectPos.y);
    }

    private void UpdateSliderPosition(float position)
    {
        if (PlatformHelper.IsDesktop)
        {
            this.slider.normalizedValue = position;
        }
    }

    //
    // Goes to the match
    //
    public void GoToMatch(string searchPattern)
    {
        //
        // Don't process the search pattern if a list isn't allowed to be searched
        //
        if (!this.allowFilter)
        {
            return;
        }
        this.currentListIsFiltered = true;
        this.remainingItemsInListAfterFiltering = 0;

        // Empty or whitespace-only input counts as no text filter: the pattern becomes empty and
        // the list is marked unfiltered.
        if (StringHelper.IsNullOrEmptyOrWhitespace(searchPattern))
        {
            this.currentListIsFiltered = false;
            searchPattern = string.Empty;
            this.remainingItemsInListAfterFiltering = this.selectionItems.Count;
        }

        // Matching ignores case: both the pattern and each title are lowercased with the invariant
        // culture before CheckPattern_Simple compares them.
        searchPattern = searchPattern.ToLowerInvariant();
        foreach (ItemSelectionWindowEntry item in this.selectionItems)
        {
            string lowerCaseTitle = item.title.ToLowerInvariant();

            bool wasFound = StringHelper.CheckPattern_Simple(lowerCaseTitle, searchPattern);
            bool matchesFilter = true;

            // With a type filter other than ALL, entries without a sceneItemType or with a
            // different one are hidden even if their title matches.
            if (this.currentFilterType != SceneItemItemFilterType.ALL)
            {
                if (item.sceneItemType == null || this.currentFilterType != item.sceneItemType)
                {
                    matchesFilter = false;
                }
            }

            if (!matchesFilter)
            {
                wasFound = false;
            }

            //
            // Set item to active or inactive (if it has an associated gameobject)
            //
            if (item.gameObject != null)
            {
                // Entries never given a row have a null gameObject and are neither shown nor
                // counted.
                item.gameObject.SetActive(wasFound);

                //
                // Keep track of how many are actually visible now, as a confirming set of eyes to the user making the decision to Go
                //
                if (wasFound)
                {
                    this.remainingItemsInListAfterFiltering++;
                }
            }


            
        }

        // Slider visibility follows the new visible count, and the list jumps back to the top.
        this.UpdateScrollBarState();
        this.ScrollListToTop();
    }

    //
    // Adds an option with a localized title to the list passed, creating the list if needed.
    //
    public static List<ItemSelectionWindowEntry> AddToOptionList(List<ItemSelectionWindowEntry> optionList, string localizationID, string textureBase64 = null, bool selectable = true, Color? overrideColor = null)
    {
        // Returns the list it was given, or a new one when it is null, so the result can be passed
        // back in to add more options.
        if (optionList == null)
        {
            optionList = new List<ItemSelectionWindowEntry>();
        }

        // The texture goes into the right-hand icon slot; colorOverride sets the row color that
        // createList and ItemSelected apply.
        ItemSelectionWindowEntry newOption = new ItemSelectionWindowEntry
        {
            title = L.GetString(localizationID),
            selectable = selectable,
            base64IconRight = textureBase64,
            colorOverride = overrideColor
        };

        optionList.Add(newOption);
        return optionList;
    }

    #region Internal Classes

    /// <summary>
    /// Passed to ShowForResult; the toggle appears only when both ToggleText and
    /// ToggleToggledCallback are non-null.
    /// </summary>
    public class ItemSelectionGenericToggleInfo
    {
        public string ToggleText;
        public Action<bool> ToggleToggledCallback;
        /// <summary>
        /// Shown switched on unless the caller sets this to false.
        /// </summary>
        public bool ToggleInitiallyOn = true;
    }

    /// <summary>
    /// TYPE_SELECTION builds rows from the entries; TYPE_YES_NO hides the list and sizes the panel
    /// to the explanation text.
    /// </summary>
    public enum ItemSelectionWindowType
    {
        TYPE_SELECTION,
        TYPE_YES_NO
    }

    /// <summary>
    /// Panel heights used for TYPE_SELECTION; the number in each name is the height ShowForResult
    /// applies.
    /// </summary>
    public enum ItemSelectionListHeightPreset
    {
        Normal_1800,
        Mid_2000,
        High_2100
    }

    /// <summary>
    /// SelectedFilterTypeButton casts its integer into these values in order, so reordering them
    /// changes which button picks which type.
    /// </summary>
    public enum SceneItemItemFilterType
    {
        ALL,
        ANIMATIONS,
        LIVE2D
    }

    #endregion Internal Classes
}
