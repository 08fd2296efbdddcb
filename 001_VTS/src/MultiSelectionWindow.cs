/*
 * Shows one MultiSelectionWindowRequest at a time as a list of spawned entries, section titles and
 * group setup rows. It reports user actions back through UIEntryValueChangedEvent and through the
 * request's own callbacks. The static ready flag works as a lock: Start sets it once setup is
 * done, ShowForResult clears it while a request is open, and resetWindowAndMarkReadyDelayed sets
 * it again after OK or Cancel has closed the window and destroyed the spawned entries. ApplyFilter
 * marks entries and section titles as filtered, and Update then shows only a band of entries near
 * the scroll position when the list is long. The OK and Cancel buttons sit behind click blockers
 * whose state comes from the request's check functions, re-evaluated after toggles, text edits and
 * color changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Live2D.Cubism.Framework.Physics;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Color picker results come back through MultiSelectWindowEvent. Drag list, item and confirmation
/// results arrive through the public callback methods further down.
/// </summary>
public class MultiSelectionWindow : AutoScaleWindow, IColorSelectionWindowResultReceiver
{
    public const string DEBUG_TAG = "[MultiSelectionWindow]";
    /// <summary>
    /// Threshold on the weighted entry count above which the desktop scrollbar is shown. Group
    /// setup rows count twice, so 5 entries plus 1 group give 7, which is not above 7, and no
    /// scrollbar appears.
    /// </summary>
    private const int ITEMS_WITHOUT_SCROLLBAR = 7;
    
    /// <summary>
    /// Static, so the spawned bird outlives a single request: a new request that wants one reuses
    /// it if the delayed removal has not run yet.
    /// </summary>
    private static GameObject spawnedBird = null;

    /// <summary>
    /// Toggled by the freeze button and reset on show, submit and cancel. ModelCurrentlyFrozen only
    /// reports it while a request is open.
    /// </summary>
    private static bool freezeModel = false;

    /// <summary>
    /// A negative y marks the size as not captured yet. ShowForResult copies the panel's real
    /// sizeDelta here on first use, and later height changes are computed from this stored value
    /// rather than from an already shrunk panel.
    /// </summary>
    private static Vector2 initialMainWindowSizeDelta = new Vector2(-100.0f, -100.0f);
    private static Color currentlySelectedColor = Color.white;
    /// <summary>
    /// Last color confirmed for a drag list entry during the current request. It is offered as the
    /// previous color in the next drag item picker and is cleared at each ShowForResult.
    /// </summary>
    private static Color? lastDragItemColor = null;
    /// <summary>
    /// These start as keys. Start replaces both with their L.GetString results, and from then on
    /// they are the button texts used whenever a request gives no override.
    /// </summary>
    private static string defaultOkButtonText = "ok_b_1";
    private static string defaultCancelButtonText = "cancel";

    /// <summary>
    /// Range sliders of the current entries, polled by Dragging. Cleared on show, submit, cancel
    /// and reset.
    /// </summary>
    private static List<MinMaxSlider> minMaxSliderList = new List<MinMaxSlider>();
    private static List<MultiSelectionItemSectionDivider> sectionTitleList = new List<MultiSelectionItemSectionDivider>();
    private static List<LayerGroupSetupListItem> groupSetupItemList = new List<LayerGroupSetupListItem>();
    /// <summary>
    /// Maps each section title to the regular entries that follow it in DataList, up to the next
    /// title. Used by the FilterWhenSectionEmpty mode of ApplyFilter.
    /// </summary>
    private static Dictionary<MultiSelectionItemSectionDivider, List<MultiSelectionItem>> allSectionContents = new Dictionary<MultiSelectionItemSectionDivider, List<MultiSelectionItem>>();

    public TopOnOffIndicator TopOnOff;
    public LeanWindow BaseWindow;
    public Animator BaseUIAnimator;
    public GameObject InfoButton;
    public GameObject ColorButton;
    public Image ColorImage;
    public RectTransform MainWindowPanel;
    public GameObject ListEntryTemplate;
    public TextMeshProUGUI ExplanationText;
    public TextMeshProUGUI LongExplanationText;
    public TMP_InputField FilterField;
    public TextMeshProUGUI BehindNameEntryText;
    public TMP_InputField NameEntryField;
    public GameObject ScrollBar;
    public Slider ItemListSlider;
    public GameObject ItemListItemContainer;
    public InfoWindowNamespace.InfoWindow Info;
    public TransformController ModelTransformController;
    public CircleButtonController CircleButtons;
    public VTubeStudioModelSelection ModelSelection;
    public VerticalLayoutGroup LayoutGroup;
    public ContentSizeFitter SizeFitter;
    public GameObject FreezeButton;
    public ItemSelectionWindow SingleItemSelectionWindow;
    public AnimationPreviewWindow AnimationWindow;
    public WorkshopPreviewWindow WorkshopItemPreviewWindow;
    public GameObject OkButtonClickBlocker;
    public GameObject CancelButtonClickBlocker;
    public LeanButton CancelButton;
    public TextMeshProUGUI OkButtonText;
    public TextMeshProUGUI CancelButtonText;
    public GameObject SecondaryBackground;
    public RawImage MainWindowFadeBackground;
    public DragList DragListWindow;

    public CanvasGroup MainContentCanvasGroup;

    public GameObject TopButtonArea;
    public GameObject TopButtonMainButton;
    public GameObject TopButtonCancelButton;
    public TextMeshProUGUI TopButtonMainText;

    public GameObject ExtraTopIconHolder;
    public RawImage ExtraTopIconImage;

    public MultiSelectionItemSectionDivider SectionTitleTemplate;
    public LayerGroupSetupListItem GroupSetupItemTemplate;

    public CanvasGroup FilterButton;
    public CanvasGroup FilterInputArea;

    public GenericFillBar FillBarA;
    public GenericFillBar FillBarB;

    public GameObject WholeListClickBlocker;

    public CanvasGroup MainWindowCanvasGroup;

    public GameObject BirdPrefab;
    

    public SimpleTooltip OkButtonBlockedTooltip;

    public GameObject DeleteButton;
    public GameObject DeleteIcon_Main;
    public GameObject DeleteIcon_Clean;

    /// <summary>
    /// Event ID of the yes/no confirmation prompt. OnItemSelectionEventOver compares against it to
    /// recognize the answer to this window's own prompt.
    /// </summary>
    private string submitAreYouSureEventID = ItemSelectionWindow.EventID("MultiSelectionWindowSubmitAreYouSure");

    private string currentFilter = string.Empty;

    /// <summary>
    /// Starts false, so any ShowForResult before Start has run initItemSelectionWindow is refused.
    /// Afterwards, false means a request is open or still waiting for its delayed reset; Update,
    /// LateUpdate and Dragging act only in that state.
    /// </summary>
    private static bool ready = false;
    private static MultiSelectionWindow Instance;

    /// <summary>
    /// Regular entries keyed by their ID string; slider callbacks pass the same key as sliderName.
    /// ShowForResult adds no section titles or group setup rows here.
    /// </summary>
    private Dictionary<string, MultiSelectionItem> items = new Dictionary<string, MultiSelectionItem>();

    /// <summary>
    /// True while ShowForResult builds entries. The item callbacks fired by SetData and by initial
    /// slider values then return early and send no events.
    /// </summary>
    private bool initializingItems = false;

    private MultiSelectionWindowRequest currentRequest = null;

    /// <summary>
    /// At most one pending picker per kind. While a field is non-null, the matching button does not
    /// open another picker.
    /// </summary>
    private GenericColorSelectionRequest currentWindowColorRequest = null;
    private GenericColorSelectionRequest currentDragItemColorRequest = null;

    /// <summary>
    /// Scroll drag flag, set by OnScrollRectMoved and cleared in LateUpdate once no mouse button is
    /// held.
    /// </summary>
    private bool draggingRightNow = false;
    private bool clickOutsideWindowActive = false;
    private bool draggingRightNowSlider = false;
    /// <summary>
    /// Whether the last press or scroll began where CheckIfOnUI's second value was at most 2.
    /// Dragging uses it to ignore scroll drags that started there.
    /// </summary>
    private bool lastClickWasStartedInFreeSpace = false;

    private bool doExactFiltering = false;

    /// <summary>
    /// Set by ApplyFilter. The next Update sets every entry's visibility once and skips the
    /// windowing for that frame.
    /// </summary>
    private bool filterJustChanged = false;

    /// <summary>
    /// Lazily rebuilt list of entries not marked filtered, in items enumeration order, which Update
    /// indexes into. ShowForResult and ApplyFilter reset it to null so that it reflects the latest
    /// filter.
    /// </summary>
    private List<MultiSelectionItem> unfilteredItems = null;

    /// <summary>
    /// Texture the request asked to have destroyed on close, taken from the third tuple value. It
    /// is released in resetWindowAndMarkReadyDelayed.
    /// </summary>
    private Texture2D topTextureToDestroyWhenWindowIsClosed = null;

    /// <summary>
    /// When this check returns false, updateClickBlockers activates OkButtonClickBlocker. The
    /// default returns true, so OK stays clickable.
    /// </summary>
    private System.Func<string, int, int, bool> lambdaShowOKButton = LambdaDummyAlwaysTrue;
    
    /// <summary>
    /// Same rule as the OK check, applied to CancelButtonClickBlocker.
    /// </summary>
    private System.Func<string, int, int, bool> lambdaShowCancelButton = LambdaDummyAlwaysTrue;

    /// <summary>
    /// Decides whether OKClicked shows the yes/no prompt (true) or submits at once (false). It is
    /// only consulted when the request enables confirmation and gives non-blank text.
    /// </summary>
    private System.Func<string, int, int, bool> lambdaAskBeforeSubmit = LambdaDummyAlwaysTrue;

    [System.Serializable]
    public class UIEntryValueChangedEventType : UnityEvent<GenericRequestEventID, MultiSelectionRequestUIEntryInteraction> { }
    /// <summary>
    /// Window-level interactions are sent with the request ID and item interactions with the item
    /// ID, each with a typed payload.
    /// </summary>
    public UIEntryValueChangedEventType UIEntryValueChangedEvent = new UIEntryValueChangedEventType();

    /// <summary>
    /// Logs an error when called before Awake has stored the instance, but still returns the null
    /// value.
    /// </summary>
    public static MultiSelectionWindow GetInstance()
    {
        if (Instance == null)
        {
            LogError("Tried to access singleton instance before it was initialized.");
        }

        return Instance;
    }

    private void Awake()
    {
        // Set in Awake, so GetInstance works before this object's Start has marked the window
        // ready.
        Instance = this;
    }

    void Start()
    {
        // Replaces the stored keys with their L.GetString results. From here on the static fields
        // hold the texts that ShowForResult falls back to.
        defaultOkButtonText = L.GetString(defaultOkButtonText);
        defaultCancelButtonText = L.GetString(defaultCancelButtonText);

        OkButtonText.text = defaultOkButtonText;
        CancelButtonText.text = defaultCancelButtonText;

        // Only after this call does ready become true and ShowForResult accept requests.
        initItemSelectionWindow();
    }

    /// <summary>
    /// Acts while ready is false, that is from ShowForResult until the delayed reset. With more
    /// than 24 unfiltered entries it keeps only a band of entries around the scroll position
    /// active; otherwise every entry gets the visibility it reports itself.
    /// </summary>
    void Update()
    {
        if (!ready)
        {
            // sliderixd = [0.0, 1.0] max = 1.0
            float normalizedSliderValue = 1.0f - ItemListSlider.normalizedValue.ClampBetween(0.0f, 1.0f);
            // Rebuilt on the first frame after ShowForResult or ApplyFilter has reset it to null;
            // later frames reuse it.
            if (unfilteredItems == null)
            {
                unfilteredItems = items.Values.Where((item) => !item.GetFiltered()).ToList();
            }

            int itemCount = unfilteredItems.Count;
            List<int> currentVisibleItems = new List<int>();
            // On the first frame after a filter change, every entry, filtered ones included, is
            // set to its own IsVisibleOnUI state, and windowing resumes on the next frame.
            if (filterJustChanged)
            {
                filterJustChanged = false;

                foreach (MultiSelectionItem multiSelectionItem in items.Values)
                {
                    multiSelectionItem.SetVisible(multiSelectionItem.IsVisibleOnUI());
                }

                return;
            }

            // Long lists: the slider value, inverted so that 0 is the list start, becomes an index
            // estimate. OnScrollRectMoved copies the ScrollRect's y into the slider, and in that
            // y, 1 is the top. The estimate is shifted by an offset scaled with fullSpacer and
            // clamped to a valid index.
            if (itemCount > 24)
            {
                int fullSpacer = 7;
                int calcInt1 = (int)(normalizedSliderValue * itemCount + (normalizedSliderValue.Map(0.0f, 1.0f, 0.50f, -0.5f) * fullSpacer));
                calcInt1 = calcInt1.ClampBetween(0, itemCount - 1);

                // If the estimated entry reports itself not visible, the search steps outward in
                // strides of 5, checking the left index before the right one. Both indices are
                // clamped, so near the ends the same edge entry is checked repeatedly. If nothing
                // is found, the center stays -1.
                bool prefevalue = unfilteredItems[calcInt1].IsVisibleOnUI();
                int calculatedCenter = prefevalue ? calcInt1 : -1;
                if (!prefevalue)
                {
                    int spreadCounter = 0;
                    for (int i = 1; i < itemCount; i++)
                    {
                        int left = (calcInt1 - (5 * i)).ClampBetween(0, itemCount - 1);
                        int right = (calcInt1 + (5 * i)).ClampBetween(0, itemCount - 1);
                        calculatedCenter = unfilteredItems[left].IsVisibleOnUI() ? left : unfilteredItems[right].IsVisibleOnUI() ? right : -1;
                        if (calculatedCenter != -1)
                        {
                            break;
                        }

                        spreadCounter += 1;
                    }
                }

                // The bounds are exclusive. A center of 75 gives start 51 and end 99, so indices
                // 52 to 98 (47 entries) may show and all others are deactivated. A center of -1
                // gives -25 and 23, so only indices 0 to 22 can show.
                int calcStart = calculatedCenter - 24;
                int calcEnd = calculatedCenter + 24;
                for (int i = 0; i < itemCount; i++)
                {
                    bool shouldBeVisible = false;
                    if (i > calcStart && i < calcEnd)
                    {
                        shouldBeVisible = unfilteredItems[i].IsVisibleOnUI();
                    }

                    unfilteredItems[i].SetVisible(shouldBeVisible);
                    if (shouldBeVisible)
                    {
                        currentVisibleItems.Add(i);
                    }
                }
                return;
            }

            // Short lists of 24 or fewer unfiltered entries: each entry simply gets its own
            // visibility.
            for (int i = 0; i < itemCount; i++)
            {
                bool shouldBeVisible = unfilteredItems[i].IsVisibleOnUI();
                unfilteredItems[i].SetVisible(shouldBeVisible);
                currentVisibleItems.Add(i);
            }
        }
    }

    /// <summary>
    /// Ends the scroll-drag and outside-click states once neither mouse button is held. On each new
    /// press or scroll it records where the input began, for Dragging.
    /// </summary>
    void LateUpdate()
    {
        if (!ready)
        {
            if (draggingRightNow || clickOutsideWindowActive)
            {
                if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
                {
                    draggingRightNow = false;
                    clickOutsideWindowActive = false;
                }
            }

            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0.0001f)
            {
                lastClickWasStartedInFreeSpace = ModelTransformController.CheckIfOnUI().Item2 <= 2;
            }
        }
    }

    /// <summary>
    /// Puts the window into its closed state: transparent, turned off, stretched to full width,
    /// scaling off and no top icon. Only then does it set ready, which unlocks ShowForResult.
    /// </summary>
    private void initItemSelectionWindow()
    {
        GetComponent<CanvasGroup>().alpha = 0.0f;
        BaseWindow.TurnOff();

        RectTransform myTransform = (RectTransform)transform;
        myTransform.SetLeft(0.0f);
        myTransform.SetRight(0.0f);

        SetAutoScaleWindow(MainWindowPanel, 80, 2590);
        SetWindowScalingActive(false);

        WholeListClickBlocker.SetActive(false);

        topTextureToDestroyWhenWindowIsClosed = null;

        ExtraTopIconHolder.SetActive(false);
        ExtraTopIconImage.texture = null;

        if (PlatformHelper.IsSmartphone)
        {
            BaseUIAnimator.SetBool("smartphone", true);
        }

        ready = true;
    }

    /// <summary>
    /// Returns false without changing the UI if another request is open, if Start has not finished,
    /// or if the request is null or invalid. On success it configures every widget from the
    /// request, spawns one list entry per DataList element, applies an empty filter and optionally
    /// re-sorts. It returns true with ready still false until OK or Cancel.
    /// </summary>
    public bool ShowForResult(MultiSelectionWindowRequest request)
    {
        if (!ready)
        {
            LogError("Window not ready yet. This could be because the window is currently already active.");
            return false;
        }
        // Taken before validation, so any nested call during setup sees the window as busy. The
        // null and invalid paths give it back so the lock is not left held.
        ready = false;

        if (request == null)
        {
            LogError("Request cannot be null.");
            ready = true;
            return false;
        }

        if (!request.IsValid())
        {
            LogError("Request is invalid.");
            ready = true;
            return false;
        }

        CircleButtons.HideCircleButtons();
        if (ModelSelection.IsModelSelectionBarVisible())
        {
            ModelSelection.HideModelBarImmediately();
        }

        // Suppresses item callbacks until the end of this method.
        initializingItems = true;

        currentRequest = request;

        ExplanationText.text = currentRequest.ExplanationString;

        InfoButton.SetActive(currentRequest.ShowHelp);
        ColorButton.SetActive(currentRequest.ShowColorButton);

        MainWindowCanvasGroup.alpha = currentRequest.HideMainWindow ? 0 : 1;
        MainWindowCanvasGroup.interactable = !currentRequest.HideMainWindow;
        MainWindowCanvasGroup.blocksRaycasts = !currentRequest.HideMainWindow;
        MainWindowFadeBackground.enabled = !currentRequest.HideMainWindow;

        currentDragItemColorRequest = null;
        currentWindowColorRequest = null;

        // Alpha is forced to 1, and the same value is written back to the request so its
        // CurrentColor matches what ColorImage shows.
        currentlySelectedColor = currentRequest.InitialColor;
        currentlySelectedColor.a = 1.0f;

        currentRequest.CurrentColor = currentlySelectedColor;
        ColorImage.color = currentlySelectedColor;

        WholeListClickBlocker.SetActive(false);
        SecondaryBackground.SetActive(!currentRequest.DeactivateSecondaryBackground);

        CancelButton.gameObject.SetActive(!currentRequest.HideCancelButton);

        AnimationWindow.Show(currentRequest.ShowAnimationGraph);

        if (currentRequest.OkButtonBlockedTooltip != null)
        {
            // kind of inefficient to always "set data source" but this is not performance critical situation anyway
            OkButtonBlockedTooltip.SetTooltipDataSource(currentRequest.OkButtonBlockedTooltip);
            OkButtonBlockedTooltip.enabled = true;
        }
        else
        {
            OkButtonBlockedTooltip.enabled = false;
        }

        if (currentRequest.DeleteButtonCallback != null)
        {
            DeleteButton.SetActive(true);
        }
        else
        {
            DeleteButton.SetActive(false);
        }

        if (currentRequest.DeleteButtonUseCleanIcon)
        {
            DeleteIcon_Main.SetActive(false);
            DeleteIcon_Clean.SetActive(true);
        }else
        {
            DeleteIcon_Main.SetActive(true);
            DeleteIcon_Clean.SetActive(false);
        }

        bool filterButtonShow = !currentRequest.HideFilterField;
        FilterButton.alpha = filterButtonShow ? 1 : 0;
        FilterButton.interactable = filterButtonShow;
        FilterButton.blocksRaycasts = filterButtonShow;

        // The filter input follows the filter button, so HideFilterField hides and disables both.
        FilterInputArea.alpha = FilterButton.alpha;
        FilterInputArea.interactable = FilterButton.interactable;
        FilterInputArea.blocksRaycasts = FilterButton.blocksRaycasts;

        WorkshopItemPreviewWindow.Hide();

        // Reset to off first so an indicator from the previous request does not linger.
        // updateTopOnOffButtonState then polls the request's callback now and again 0.1126 s
        // later.
        TopOnOff.SetState(false, false);
        if (currentRequest.HasTopOnOffIndicator)
        {
            TopOnOff.SetState(true, false);
        }
        updateTopOnOffButtonState();

        if (currentRequest.ProgressBarA != null && currentRequest.ProgressBarA.ShowBar)
        {
            FillBarA.Initialize(currentRequest.ProgressBarA);
        }
        else
        {
            FillBarA.Reset();
        }

        if (currentRequest.ProgressBarB != null && currentRequest.ProgressBarB.ShowBar)
        {
            FillBarB.Initialize(currentRequest.ProgressBarB);
        }
        else
        {
            FillBarB.Reset();
        }

        // The per-request collections are emptied here as well, before new entries are added.
        // Several of them are static and shared with the reset path.
        items.Clear();

        sectionTitleList.Clear();
        groupSetupItemList.Clear();

        foreach (List<MultiSelectionItem> allItemContentsFromSection in allSectionContents.Values)
        {
            allItemContentsFromSection.Clear();
        }
        allSectionContents.Clear();

        OkButtonClickBlocker.SetActive(false);
        CancelButtonClickBlocker.SetActive(false);

        // A missing check falls back to LambdaDummyAlwaysTrue, which leaves both buttons unblocked
        // and lets the confirmation prompt appear whenever it is configured.
        lambdaShowOKButton = currentRequest.OkCheckFunction == null ? LambdaDummyAlwaysTrue : currentRequest.OkCheckFunction;
        lambdaShowCancelButton = currentRequest.CancelCheckFunction == null ? LambdaDummyAlwaysTrue : currentRequest.CancelCheckFunction;
        lambdaAskBeforeSubmit = currentRequest.AskBeforSubmitFunction == null ? LambdaDummyAlwaysTrue : currentRequest.AskBeforSubmitFunction;

        BaseUIAnimator.SetBool("textentry", currentRequest.HasTextInput);
        BehindNameEntryText.text = (!currentRequest.HasTextInput || currentRequest.BehindTextFieldText == null) ? "" : currentRequest.BehindTextFieldText;
        NameEntryField.text = !currentRequest.HasTextInput || currentRequest.DefaultTextFieldText == null ? "" : currentRequest.DefaultTextFieldText;

        // An override that is null, empty or only whitespace falls back to the default text.
        bool okButtonOverriden = currentRequest.OkButtonTextOverride != null && !StringHelper.IsNullOrEmptyOrWhitespace(currentRequest.OkButtonTextOverride);
        bool cancelButtonOverriden = currentRequest.CancelButtonTextOverride != null && !StringHelper.IsNullOrEmptyOrWhitespace(currentRequest.CancelButtonTextOverride);
        OkButtonText.text = okButtonOverriden ? currentRequest.OkButtonTextOverride : defaultOkButtonText;
        CancelButtonText.text = cancelButtonOverriden ? currentRequest.CancelButtonTextOverride : defaultCancelButtonText;

        // lastDragItemColor is cleared here so the paste-previous-color option of the drag item
        // picker does not carry over from an earlier request.
        DragListWindow.InitializeDragList(currentRequest);
        lastDragItemColor = null;
        DragListWindow.gameObject.SetActive(currentRequest.DragList_Show);

        bool longExplanationVisible = currentRequest.FullWindowExplanationText != null;
        LongExplanationText.text = longExplanationVisible ? currentRequest.FullWindowExplanationText : string.Empty;
        LongExplanationText.gameObject.SetActive(longExplanationVisible);

        if (initialMainWindowSizeDelta.y < 0.0f)
        {
            initialMainWindowSizeDelta = new Vector2(MainWindowPanel.sizeDelta.x, MainWindowPanel.sizeDelta.y);
        }

        // A negative SetMainWindowHeightPercent keeps the full panel and shows the main content.
        // Otherwise the value is clamped to 0..100, the main content is hidden, and the panel
        // loses 2000 units times the remaining share. For example, 30 gives (100 - 30) / 100 =
        // 0.7, so the panel is 1400 units shorter than its captured size, while 100 leaves the
        // size unchanged.
        int mainWindowHeight = currentRequest.SetMainWindowHeightPercent;
        bool fullItemListMode = mainWindowHeight < 0;
        float mainWindowHeightPercent = (100.0f - mainWindowHeight.ClampBetween(0, 100)) / 100.0f;
        MainContentCanvasGroup.alpha = fullItemListMode ? 1 : 0;
        MainContentCanvasGroup.blocksRaycasts = fullItemListMode;
        MainContentCanvasGroup.interactable = fullItemListMode;
        MainWindowPanel.sizeDelta = fullItemListMode ? initialMainWindowSizeDelta : new Vector2(initialMainWindowSizeDelta.x, initialMainWindowSizeDelta.y - 2000.0f * mainWindowHeightPercent);

        unfilteredItems = null;
        List<MultiSelectionItem> normalSelectables = new List<MultiSelectionItem>();
        List<MultiSelectionItem> allSelectables = new List<MultiSelectionItem>();
        minMaxSliderList.Clear();

        // Null until the first section title, so entries placed before any title belong to no
        // section.
        List<MultiSelectionItem> currentSectionItemsList = null;
        int idx = -1;
        // idx counts every DataList element, so isFirstEntry is true only when the very first
        // element is a section title.
        foreach (MultiSelectionItemData data in currentRequest.DataList)
        {
            idx += 1;
            bool isFirstEntry = idx == 0;
            if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.SectionTitleSpecial)
            {
                // A section title is spawned next to the regular entries and opens a new section
                // list that collects the regular entries following it.
                GameObject spawnedSectionDivider = Instantiate(SectionTitleTemplate.gameObject, ListEntryTemplate.transform.parent);
                MultiSelectionItemSectionDivider sectionDivider = spawnedSectionDivider.GetComponent<MultiSelectionItemSectionDivider>();
                data.UISectionDividerEntry = sectionDivider;

                sectionDivider.Initialize(data, isFirstEntry);
                spawnedSectionDivider.SetActive(true);

                sectionTitleList.Add(sectionDivider);
                
                List<MultiSelectionItem> currentSectionItemList = new List<MultiSelectionItem>();
                allSectionContents.Add(sectionDivider, currentSectionItemList);
                currentSectionItemsList = currentSectionItemList;
            }
            else if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.GroupSetupSpecial)
            {
                // Group setup rows are spawned under their own template's parent and are not added
                // to items. Filtering, sorting and the click blocker counts therefore ignore them.
                GameObject spawnedGroupSetupEntry = Instantiate(GroupSetupItemTemplate.gameObject, GroupSetupItemTemplate.transform.parent);
                LayerGroupSetupListItem groupSetupItem = spawnedGroupSetupEntry.GetComponent<LayerGroupSetupListItem>();

                groupSetupItem.Initialize(this, currentRequest, data);
                spawnedGroupSetupEntry.SetActive(true);

                groupSetupItemList.Add(groupSetupItem);
            }
            else
            {
                if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Value)
                {
                    // forcing "currentlyon" to be true for value slider.
                    data.InitiallyOn = true;
                }
                // CurrentlyOn is reset from InitiallyOn, so a state written during an earlier
                // showing of the same data object does not carry over.
                data.CurrentlyOn = data.InitiallyOn;

                GameObject obj = Instantiate(ListEntryTemplate, ListEntryTemplate.transform.parent);
                MultiSelectionItem item = obj.GetComponent<MultiSelectionItem>();
                obj.SetActive(true);

                // SetData runs while initializingItems is true, so any callbacks it triggers are
                // ignored.
                item.SetData(this, currentRequest, data);

                if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Range ||
                    data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffRange)
                {
                    // Range rows register their MinMaxSlider so that Dragging can check whether
                    // any range handle is held.
                    minMaxSliderList.Add(item.GenericRangeSelector.GetComponentInChildren<MinMaxSlider>());
                }

                data.UIEntryItem = item;
                // Dictionary.Add throws on a duplicate key, so entry IDs must be unique within a
                // request.
                items.Add(item.GetID().ToString(), item);
                normalSelectables.Add(item);
                allSelectables.Add(item);

                if (currentSectionItemsList != null)
                {
                    currentSectionItemsList.Add(item);
                }
            }
        }

        // The weighted count decides the desktop scrollbar. For example, 5 DataList elements, 1
        // section title and 1 group setup row give 5 + 1 + 2 = 8, which is above 7, so the
        // scrollbar shows. ApplyFilter recomputes this from visible counts.
        ScrollBar.SetActive(PlatformHelper.IsDesktop && currentRequest.DataList.Count + sectionTitleList.Count + groupSetupItemList.Count*2 > ITEMS_WITHOUT_SCROLLBAR);

        // Every request starts unfrozen. This class uses PhysicsFreeze 1 for unfrozen and 0 for
        // frozen.
        freezeModel = false;
        CubismPhysics.PhysicsFreeze = 1;
        bool showFreezeModelButton = PlatformHelper.IsDesktop && currentRequest.ShowFreezeModelButton;
        FreezeButton.SetActive(showFreezeModelButton);
        FreezeButton.GetComponent<Animator>().SetBool("freeze", false);

        // Left placement, like the freeze button, only applies on desktop.
        bool leftSide = PlatformHelper.IsDesktop && currentRequest.ShowOnLeft;
        BaseUIAnimator.SetBool("pc_left", leftSide);

        if (TopButtonMainText != null)
        {
            TopButtonMainText.text = string.Empty;
        }

        // The main top button is narrowed to 421 units when a top cancel button sits beside it and
        // widened to 544 when it stands alone. The related top button objects are null-checked
        // first.
        bool showTopButton = currentRequest.ShowTopButton;
        TopButtonArea.gameObject.SetActive(showTopButton);
        if (showTopButton && TopButtonMainButton != null)
        {
            RectTransform mainButtonTransform = TopButtonMainButton.GetComponent<RectTransform>();
            if (mainButtonTransform != null && TopButtonCancelButton != null && TopButtonMainText != null)
            {
                bool hasCancel = currentRequest.TopButtonHasCancel;
                string topButtonMainButtonText = currentRequest.TopButtonText;

                TopButtonCancelButton.SetActive(hasCancel);
                mainButtonTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, hasCancel ? 421 : 544);
                TopButtonMainText.text = topButtonMainButtonText == null ? string.Empty : topButtonMainButtonText;
            }
        }

        // In the tuple, the first value is the texture and the third asks for it to be destroyed
        // when the window closes. A tuple with a null texture counts as no icon.
        bool hasIconAboveList = currentRequest.IconTextureAboveList != null &&
                                currentRequest.IconTextureAboveList.Item1 != null;
        bool hasLinkedURI = hasIconAboveList ? currentRequest.IconTextureAboveList.Item2 : false;

        if (hasIconAboveList && currentRequest.IconTextureAboveList.Item3)
        {
            topTextureToDestroyWhenWindowIsClosed = currentRequest.IconTextureAboveList.Item1;
        }

        if (hasIconAboveList)
        {
            ExtraTopIconImage.texture = currentRequest.IconTextureAboveList.Item1;
            ExtraTopIconHolder.SetActive(true);
        }
        else
        {
            ExtraTopIconImage.texture = null;
            ExtraTopIconHolder.SetActive(false);
        }

        // Cancels a removal still pending from the previous close, then spawns the bird only if
        // none exists, so back-to-back requests keep the same object.
        if (currentRequest.ShowBird)
        {
            CancelInvoke("removeBirdDelayed");
            if (spawnedBird == null)
            {
                Transform parentTransform = MainWindowPanel.transform;
                spawnedBird = Instantiate(BirdPrefab, parentTransform);
                RectTransform birdTransform = spawnedBird.GetComponent<RectTransform>();
                birdTransform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
                birdTransform.anchoredPosition = new Vector2(-260.0f, -90.0f);
            }
        }

        // The window is turned on before filtering. ApplyFilter needs currentRequest set; the
        // empty filter marks every entry unfiltered, computes section title visibility and the
        // scrollbar, and starts the layout refresh.
        BaseWindow.TurnOn();
        ApplyFilter(string.Empty);
        FilterField.SetTextWithoutNotify(string.Empty);

        // Walks backwards and makes each match the first sibling, which keeps matches in their
        // original order at the top. For example, with A, B, C where A and C are on and
        // ReSortActiveOnTop: C moves first (C, A, B), then A (A, C, B). ReSortInactiveOnTop moves
        // entries whose InitiallyOn is false, and ReSortNonDefaultValueOnTop moves entries whose
        // value differs from the default by 0.0001 or more.
        if (currentRequest.ReSortMode != MultiSelectionRequestSortMode.DoNotReSort)
        {
            if (sectionTitleList.Count > 0)
            {
                Debug.LogError($"{DEBUG_TAG} Resorting list with section titles is not supported. Sections will be incorrect.");
            }
            bool useActive = currentRequest.ReSortMode == MultiSelectionRequestSortMode.ReSortActiveOnTop;
            bool useNonDefault = currentRequest.ReSortMode == MultiSelectionRequestSortMode.ReSortNonDefaultValueOnTop;

            bool useOnOffMode = currentRequest.ReSortMode == MultiSelectionRequestSortMode.ReSortActiveOnTop ||
                                currentRequest.ReSortMode == MultiSelectionRequestSortMode.ReSortInactiveOnTop;

            for (int i = normalSelectables.Count - 1; i >= 0; --i)
            {
                MultiSelectionItem item = normalSelectables[i];
                MultiSelectionItemData data = item.GetData();

                if (useOnOffMode && data.InitiallyOn == useActive)
                {
                    item.gameObject.transform.SetAsFirstSibling();
                }
                else if (useNonDefault && !data.CurrentValue.FloatEquals(data.DefaultValue, 0.0001f))
                {
                    item.gameObject.transform.SetAsFirstSibling();
                }
            }

            // items is refilled in the new sibling order. Children without a MultiSelectionItem
            // component, and inactive children such as the template, are skipped.
            items.Clear();
            Transform itemListParent = ListEntryTemplate.transform.parent;
            for (int i = 0, ni = itemListParent.childCount; i < ni; i++)
            {
                MultiSelectionItem item = itemListParent.GetChild(i).GetComponent<MultiSelectionItem>();
                if (item != null && item.gameObject.activeSelf)
                {
                    items.Add(item.GetID().ToString(), item);
                }
            }
        }

        // The per-request interaction flags are reset only after the list is built and scrolled to
        // the top.
        scrollListToTop();

        draggingRightNowSlider = false;
        draggingRightNow = false;
        clickOutsideWindowActive = false;
        lastClickWasStartedInFreeSpace = false;
        filterJustChanged = false;

        initializingItems = false;

        // The blockers are set once, now that all entries exist, using the default name text.
        updateClickBlockers(NameEntryField.text);

        return true;
    }

    /// <summary>
    /// Run by Invoke 0.1 s after hideBird. ShowForResult cancels it when a new request wants the
    /// bird.
    /// </summary>
    private void removeBirdDelayed()
    {
        if (spawnedBird != null)
        {
            Destroy(spawnedBird);
            spawnedBird = null;
        }
    }

    /// <summary>
    /// Toggles freeze only on desktop, with PhysicsFreeze becoming 0 when frozen and 1 when not. On
    /// other platforms it forces the unfrozen state.
    /// </summary>
    public void FreezeButtonClicked()
    {
        if (PlatformHelper.IsDesktop)
        {
            freezeModel = !freezeModel;
            FreezeButton.GetComponent<Animator>().SetBool("freeze", freezeModel);

            CubismPhysics.PhysicsFreeze = freezeModel ? 0 : 1;
        }
        else
        {
            CubismPhysics.PhysicsFreeze = 1;
            freezeModel = false;
        }
    }

    /// <summary>
    /// Calls the request's delete callback if there is one. ShowForResult hides the button when
    /// there is none.
    /// </summary>
    public void DeleteButtonClicked()
    {
        if (currentRequest.DeleteButtonCallback != null)
        {
            currentRequest.DeleteButtonCallback();
        }
    }

    /// <summary>
    /// Marks every regular entry as filtered or not, then decides each section title's visibility
    /// and the scrollbar, and finally flags Update and restarts the layout refresh. Entries with
    /// PreventFiltering are never filtered. With a non-empty exactFilterList an entry stays only if
    /// its FirstLine is in the list. Otherwise matching is a case-insensitive contains on FirstLine
    /// or SecondLine, or a case-insensitive equality on FirstLine while ApplyFilterExact has set
    /// doExactFiltering.
    /// </summary>
    public void ApplyFilter(string newFilter, List<string> exactFilterList = null)
    {
        // Before the first request nothing has been built, so the call is ignored.
        if (currentRequest == null || items == null)
        {
            return;
        }

        bool multiFilterActive = exactFilterList != null && exactFilterList.HasItems();
        BaseUIAnimator.SetBool("multifilter", multiFilterActive);

        unfilteredItems = null;
        StopCoroutine(reinitializeContentSizeFitter());

        // A list filter leaves the stored text filter and the filter field as they were.
        if (!multiFilterActive)
        {
            this.currentFilter = newFilter;
            FilterField.SetTextWithoutNotify(newFilter);
        }

        int filteredItemCount = 0;
        int visibleItemCount = 0;
        foreach (MultiSelectionItem item in items.Values)
        {
            bool filterIt = false;
            if (!item.GetData().PreventFiltering)
            {
                if (multiFilterActive)
                {
                    string itemFirstLine = item.GetData().FirstLine;
                    filterIt = !exactFilterList.Contains(itemFirstLine);
                }
                else if (!doExactFiltering)
                {
                    bool filterMatchFirst = item.GetData().FirstLine.ContainsMatchInsensitive(newFilter);
                    bool filterMatchSecond = item.GetData().SecondLine.ContainsMatchInsensitive(newFilter);

                    filterIt = !(filterMatchFirst || filterMatchSecond);
                }
                else
                {
                    filterIt = !item.GetData().FirstLine.Equals(newFilter, System.StringComparison.InvariantCultureIgnoreCase);
                }
            }

            item.SetFiltered(filterIt);

            if (filterIt)
            {
                filteredItemCount += 1;
            }
            else
            {
                visibleItemCount += 1;
            }
        }

        // Starts from the total number of titles and is reduced for each title filtered away. The
        // result feeds the scrollbar count.
        int visibleSectionCount = sectionTitleList.Count;
        foreach (MultiSelectionItemSectionDivider sectionTitle in sectionTitleList)
        {
            MultiSelectionItemData sectionData = sectionTitle.GetData();
            bool previousFilterValue = sectionTitle.GetFiltered();
            MultiSelectionItemSectionDividerFilterMode mode = sectionData.SelectionDividerFilterType;

            bool canTitleBeFiltered = !sectionData.PreventFiltering;
            bool filterTitleAway = false;
            
            if (canTitleBeFiltered)
            {
                // Never keeps the title visible: the value stays false because none of the later
                // branches matches that mode.
                if (mode == MultiSelectionItemSectionDividerFilterMode.Never)
                {
                    filterTitleAway = false;
                }
                
                // A title hides when it has no entries or all of its entries are filtered. For
                // example, a section of 3 entries that all fail the filter hides its title, while
                // a single match keeps it.
                if (mode == MultiSelectionItemSectionDividerFilterMode.FilterWhenSectionEmpty)
                {
                    List<MultiSelectionItem> allItemsInSection;
                    filterTitleAway = allSectionContents.TryGetValue(sectionTitle, out allItemsInSection)
                                      && (allItemsInSection == null || allItemsInSection.Count == 0
                                          || allItemsInSection.TrueForAll((x) => x.GetFiltered()));
                }
                else if (mode == MultiSelectionItemSectionDividerFilterMode.AlwaysWhenAnyRegularItemFiltered)
                {
                    // Hides the title as soon as any regular entry in the whole list is filtered,
                    // not only entries in its own section.
                    filterTitleAway = filteredItemCount > 0;
                }
                else if (mode == MultiSelectionItemSectionDividerFilterMode.NormalIfMatching)
                {
                    // A title without text always hides. A title with text shows while the filter
                    // is empty or null, as with a list filter, which passes null. Otherwise it
                    // shows only if the title contains the filter text, ignoring case.
                    bool sectionFilterHasContents = sectionData.FirstLine != null && !StringHelper.IsNullOrEmptyOrWhitespace(sectionData.FirstLine);
                    bool actualFilterHasContents = newFilter != null && !StringHelper.IsNullOrEmptyOrWhitespace(newFilter);
                    if (!sectionFilterHasContents)
                    {
                        filterTitleAway = true;
                    }
                    else if (!actualFilterHasContents)
                    {
                        filterTitleAway = false;
                    }
                    else if (!sectionData.FirstLine.ContainsMatchInsensitive(newFilter))
                    {
                        filterTitleAway = true;
                    }
                }
            }

            if (filterTitleAway)
            {
                visibleSectionCount -= 1; // this means "not visible"
            }

            // SetFiltered is only called when the state actually changes.
            if (filterTitleAway != previousFilterValue)
            {
                if (filterTitleAway)
                {
                    sectionTitle.SetFiltered(true);
                }
                else
                {
                    sectionTitle.SetFiltered(false);
                }
            }
        }

        int currentGroupsCount = groupSetupItemList.Count;

        if (PlatformHelper.IsDesktop)
        {
            // Same weighting as in ShowForResult but with visible counts: 4 matching entries, 2
            // visible titles and 1 group row give 4 + 2 + 2 = 8, so the scrollbar stays. Outside
            // desktop it is always hidden.
            ScrollBar.SetActive(visibleItemCount + visibleSectionCount + currentGroupsCount*2  > ITEMS_WITHOUT_SCROLLBAR);
        }
        else
        {
            ScrollBar.SetActive(false);
        }

        // Tells the next Update to refresh every entry's visibility before windowing resumes.
        filterJustChanged = true;
        StartCoroutine(reinitializeContentSizeFitter());
    }

    /// <summary>
    /// Turns the ContentSizeFitter off for one frame and back on so it recomputes the list size
    /// after visibility changes. It scrolls to the top before and after each end of frame so the
    /// view is not left at a stale offset.
    /// </summary>
    private IEnumerator reinitializeContentSizeFitter()
    {
        SizeFitter.enabled = false;
        scrollListToTop();
        yield return new WaitForEndOfFrame();
        SizeFitter.enabled = true;
        scrollListToTop();
        yield return new WaitForEndOfFrame();
        scrollListToTop();
    }

    /// <summary>
    /// Sets exact matching only for the duration of this synchronous call, so later ApplyFilter
    /// calls go back to contains matching.
    /// </summary>
    public void ApplyFilterExact(string newFilter)
    {
        doExactFiltering = true;
        ApplyFilter(newFilter);
        doExactFiltering = false;
    }

    /// <summary>
    /// A null or empty list clears all filtering. Otherwise the list filter is applied and the text
    /// filter is left as it was.
    /// </summary>
    public void ApplyFilterExact(List<string> filterItems)
    {
        if (filterItems == null || filterItems.Count == 0)
        {
            ApplyFilter(string.Empty);
            return;
        }

        ApplyFilter(null, filterItems);
    }

    public void ApplyFilterContains(string newFilterToApply)
    {
        ApplyFilter(newFilterToApply);
    }

    /// <summary>
    /// Flags a scroll drag and, on desktop with the scrollbar active, mirrors the vertical position
    /// into the slider that Update reads.
    /// </summary>
    public void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        draggingRightNow = true;
        if (PlatformHelper.IsDesktop)
        {
            if (ScrollBar.activeSelf)
            {
                ItemListSlider.normalizedValue = newScrollRectPos.y;
            }
        }
    }

    /// <summary>
    /// Acts only on desktop with an active scrollbar, setting the container's top offset to 0.
    /// </summary>
    private void scrollListToTop()
    {
        if (PlatformHelper.IsDesktop)
        {
            if (ScrollBar.activeSelf)
            {
                RectTransform transform = (RectTransform)ItemListItemContainer.transform;
                transform.SetTop(0.0f);
            }
        }
    }

    /// <summary>
    /// While set, Dragging returns false once the graph, range slider and scrollbar checks have
    /// passed. LateUpdate clears it when no mouse button is held.
    /// </summary>
    public void ClickedOutsideWindow()
    {
        clickOutsideWindowActive = true;
    }

    /// <summary>
    /// While set, Dragging reports true.
    /// </summary>
    public void DragStarted()
    {
        draggingRightNowSlider = true;
    }

    public void DragEnded()
    {
        draggingRightNowSlider = false;
    }

    public bool IsReady()
    {
        return ready;
    }

    /// <summary>
    /// Polls once per frame until the previous request has been reset, so callers can await it
    /// before calling ShowForResult.
    /// </summary>
    public async Task WaitUntilReady()
    {
        while (!IsReady())
        {
            await AsyncHelper.Instance().WaitOneFrameAsync();
        }
    }

    public void SetTopOnOffIndicatorState(bool topOnOffStateNew)
    {
        TopOnOff.SetOn(topOnOffStateNew);
    }

    /// <summary>
    /// Shows help only when the help text is not blank. The URL is attached only when it is not
    /// blank and is longer than 1 character. The help event is sent even when there is no text.
    /// </summary>
    public void InfoButtonClicked()
    {
        if (currentRequest.ShowHelp)
        {
            if (currentRequest.HelpString != null && !StringHelper.IsNullOrEmptyOrWhitespace(currentRequest.HelpString))
            {
                string helpLink = (currentRequest.HelpURL != null && !StringHelper.IsNullOrEmptyOrWhitespace(currentRequest.HelpURL) && currentRequest.HelpURL.Length > 1) ? currentRequest.HelpURL : null;
                Info.ShowInfo(currentRequest.HelpString, helpLink);
            }

            MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_HelpClicked);
            UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
        }
    }

    /// <summary>
    /// Opens the picker only when no window color request is pending. The event is sent on every
    /// click with the color from before the pick, and the result arrives later in
    /// MultiSelectWindowEvent.
    /// </summary>
    public void ColorButtonClicked()
    {
        if (currentRequest.ShowColorButton)
        {
            if (currentWindowColorRequest == null)
            {
                currentWindowColorRequest = new GenericColorSelectionRequest();
                currentWindowColorRequest.AllowCancel = true;
                currentWindowColorRequest.InitialColor = currentlySelectedColor;
                currentWindowColorRequest.OnSide = currentRequest.ColorSelectorOnSide;
                GenericColorSelectionWindow.GetInstance().ShowForResult(currentWindowColorRequest);
            }

            MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_ColorButtonClicked);
            interaction.NewColorValue = currentlySelectedColor;
            UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
        }
    }

    /// <summary>
    /// One drag item picker at a time. The entry itself is stored in GenericData so the result can
    /// be routed back to it. The paste button appears only once a color has been confirmed for some
    /// drag entry in this request.
    /// </summary>
    public void ColorButtonClickedInItem(DragListEntry clickedEntry)
    {
        if (currentRequest.DragList_Show)
        {
            if (currentDragItemColorRequest == null)
            {
                currentDragItemColorRequest = new GenericColorSelectionRequest();
                currentDragItemColorRequest.AllowCancel = true;
                currentDragItemColorRequest.InitialColor = clickedEntry.GetColor();
                currentDragItemColorRequest.PreviousColor = lastDragItemColor.HasValue ? lastDragItemColor.Value : clickedEntry.GetColor();
                currentDragItemColorRequest.OnSide = false;
                currentDragItemColorRequest.PasteButtonText = lastDragItemColor.HasValue ? L.GetString("paste_previous_color_m") : null;
                currentDragItemColorRequest.GenericData = clickedEntry;
                GenericColorSelectionWindow.GetInstance().ShowForResult(currentDragItemColorRequest);
            }
        }
    }

    /// <summary>
    /// Routes a picker result to whichever of the two pending requests matches the ID. Success
    /// applies the color and clears the pending request, and cancel just clears it. Other
    /// interaction types leave it pending.
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, GenericColorSelectionWindowInteractionType type, Color color)
    {
        if (currentWindowColorRequest != null && GenericColorSelectionRequest.IsThis(currentWindowColorRequest, id))
        {
            if (type == GenericColorSelectionWindowInteractionType.Window_Done_Success)
            {
                // generalColorSelected reads currentWindowColorRequest.IncludeAlpha, so the field
                // must be cleared only after that call returns.
                generalColorSelected(currentWindowColorRequest.IncludeAlpha ? color : color.GetFullAlphaColor());
                currentWindowColorRequest = null;
            }
            else if (type == GenericColorSelectionWindowInteractionType.Window_Done_Cancel)
            {
                currentWindowColorRequest = null;
            }
        }
        else if (currentDragItemColorRequest != null && GenericColorSelectionRequest.IsThis(currentDragItemColorRequest, id) && currentDragItemColorRequest.GenericData != null)
        {
            if (type == GenericColorSelectionWindowInteractionType.Window_Done_Success)
            {
                lastDragItemColor = color;
                dragItemColorSelected((DragListEntry)currentDragItemColorRequest.GenericData, color);
                currentDragItemColorRequest = null;
            }
            else if (type == GenericColorSelectionWindowInteractionType.Window_Done_Cancel)
            {
                currentDragItemColorRequest = null;
            }
        }
    }

    /// <summary>
    /// Stores the color on the window and the request, updates the swatch, and sends a color event
    /// carrying the new value.
    /// </summary>
    private void generalColorSelected(Color color)
    {
        currentlySelectedColor = color;
        currentlySelectedColor.a = currentWindowColorRequest.IncludeAlpha ? color.a : 1.0f;

        currentRequest.CurrentColor = currentlySelectedColor;
        ColorImage.color = currentlySelectedColor;

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_ColorButtonClicked);
        interaction.NewColorValue = currentlySelectedColor;
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
    }

    /// <summary>
    /// Applies the color to the entry, reports it with the entry attached, and clears the pending
    /// drag request. MultiSelectWindowEvent clears it as well.
    /// </summary>
    private void dragItemColorSelected(DragListEntry dragEntry, Color color)
    {
        dragEntry.ColorSelected(color);

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.DragItem_ColorChanged);
        interaction.NewColorValue = color;
        interaction.DragEntry = dragEntry;
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);

        currentDragItemColorRequest = null;
    }

    public void TopIconButtonClicked()
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_TopIconClicked);
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
    }

    #region CALLBACKS

    /// <summary>
    /// Ignored while entries are being built. Help shows only if the text is not blank, and the
    /// item URL needs more than 3 characters to be attached. The event is sent with the item's ID
    /// even when there is no text.
    /// </summary>
    public void HelpWasClickedCallback(MultiSelectionItem clickedItem)
    {
        if (initializingItems)
        {
            return;
        }

        
        MultiSelectionItemData data = clickedItem.GetData();
        if (data != null)
        {
            string helpText = data.HelpLine;
            string itemHelpURL = data.ItemHelpURL;
            if (helpText != null && !StringHelper.IsNullOrEmptyOrWhitespace(helpText))
            {
                if (itemHelpURL != null && itemHelpURL.Length > 3 && !StringHelper.IsNullOrEmptyOrWhitespace(itemHelpURL))
                {
                    Info.ShowInfo(helpText, itemHelpURL);
                }
                else
                {
                    Info.ShowInfo(helpText);
                }
            }
        }

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Item_HelpClicked);
        UIEntryValueChangedEvent.Invoke(clickedItem.GetID(), interaction);
    }

    /// <summary>
    /// For SingleSelectionWithIcon entries, clicking an unselected one turns it on and every other
    /// icon entry off, so it behaves like a radio group. Only entries whose state actually changes
    /// are toggled. The item's own callback and the body click event follow in every case.
    /// </summary>
    public void ItemBodyWasClickedCallback(MultiSelectionItem clickedItem)
    {
        if (initializingItems)
        {
            return;
        }
        
        if(clickedItem.GetData().SelectionRequestType == MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
        {
            if (!clickedItem.GetData().CurrentlyOn)  // make sure that (re)clicking on currently selected icon item do nothing 
            {
                foreach (KeyValuePair<string, MultiSelectionItem> kvPair in items)
                {
                    if (kvPair.Value.GetData().SelectionRequestType == MultiSelectionRequestUIEntryType.SingleSelectionWithIcon)
                    {
                        bool newState;
                        bool oldState = kvPair.Value.GetData().CurrentlyOn;
                        {
                            bool isClicked = clickedItem.GetID().Equals(kvPair.Value.GetID());
                            newState = isClicked;
                        }

                        if (oldState != newState)
                        {
                            kvPair.Value.ToggleOnOff(newState);
                        }
                    }
                }
                // The blockers are re-evaluated with the name field's text here.
                updateClickBlockers(NameEntryField.text);
            }
        }

        if (clickedItem.GetData().ItemBodyClickedCallback != null)
        {
            clickedItem.GetData().ItemBodyClickedCallback(clickedItem);
        }

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Item_BodyClicked);
        UIEntryValueChangedEvent.Invoke(clickedItem.GetID(), interaction);
    }

    /// <summary>
    /// A double click submits through OKClicked, including any confirmation prompt, only when the
    /// request allows it and the OK blocker is inactive.
    /// </summary>
    public void ItemBodyWasDoubleClickSubmittedCallback(MultiSelectionItem clickedItem)
    {
        if (clickedItem != null && currentRequest.DoubleClickTriggersSubmit && !OkButtonClickBlocker.activeInHierarchy) {
            OKClicked();
        }
    }

    /// <summary>
    /// Listeners are called in this order: the toggle event and blocker update first, then the
    /// range callback with the slider's current bounds, then the on/off callback, then the value
    /// callback. Plain Range and Value rows always report active; their OnOff variants report
    /// CurrentlyOn.
    /// </summary>
    public void ItemWasToggledCallback(MultiSelectionItem clickedItem, bool newState)
    {
        if (initializingItems)
        {
            return;
        }

        MultiSelectionItemData data = clickedItem.GetData();

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Item_Toggled);
        interaction.NewToggleState = newState;
        UIEntryValueChangedEvent.Invoke(clickedItem.GetID(), interaction);

        updateClickBlockers(NameEntryField.text);

        if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Range ||
            data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffRange
            )
        {
            if (data.RangeChangedCallback != null)
            {
                MinMaxSlider myRangeSlider = clickedItem.GenericRangeSelector.GetComponentInChildren<MinMaxSlider>();
                bool activeState = data.SelectionRequestType == MultiSelectionRequestUIEntryType.Range || data.CurrentlyOn;
                data.RangeChangedCallback(clickedItem, myRangeSlider, myRangeSlider.IsDragging(), activeState, myRangeSlider.Values.minValue, myRangeSlider.Values.maxValue);
            }
        }

        if (data.OnOffCallback != null)
        {
            data.OnOffCallback(clickedItem, newState);
        }

        if (data.SelectionRequestType == MultiSelectionRequestUIEntryType.Value ||
            data.SelectionRequestType == MultiSelectionRequestUIEntryType.OnOffValue
        )
        {
            if (data.ValueChangedCallback != null)
            {
                GenericSlider mySlider = clickedItem.Slider;
                bool activeState = data.SelectionRequestType == MultiSelectionRequestUIEntryType.Value || data.CurrentlyOn;
                data.ValueChangedCallback(clickedItem, mySlider, mySlider.IsBeingDragged(), activeState, data.CurrentValue);
            }
        }
    }

    /// <summary>
    /// sliderName is the entry's ID string, as used for the items keys. The percent is applied to
    /// the entry even during setup, but the event and callback are only sent once setup is over and
    /// the entry reports itself initialized.
    /// </summary>
    public void ItemValueWasChangedCallback(string sliderName, int sliderRawValue, float sliderValuePercent)
    {
        MultiSelectionItem item;
        if (sliderName != null && items.TryGetValue(sliderName, out item))
        {
            item.SetPercentValue(sliderValuePercent);
            if (!initializingItems)
            {
                if (item.IsInitialized())
                {
                    MultiSelectionItemData data = item.GetData();

                    MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged);
                    interaction.NewSliderValue = data.CurrentValue;
                    UIEntryValueChangedEvent.Invoke(item.GetID(), interaction);


                    if (data.ValueChangedCallback != null)
                    {
                        GenericSlider mySlider = item.Slider;
                        data.ValueChangedCallback(item, mySlider, mySlider.IsBeingDragged(), data.CurrentlyOn, data.CurrentValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The new range is stored on the data in every case. The event and callback follow the same
    /// setup checks as value changes, with Range rows always reporting active.
    /// </summary>
    public void ItemValueRangeWasChangedCallback(string sliderName, MinMaxSlider slider, float minValue, float maxValue)
    {
        MultiSelectionItem item;
        if (sliderName != null && items.TryGetValue(sliderName, out item))
        {
            MinMax range = new MinMax(minValue, maxValue);

            MultiSelectionItemData data = item.GetData();
            data.SetCurrentRange(minValue, maxValue);

            if (!initializingItems)
            {
                if (item.IsInitialized())
                {
                    MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Item_RangeChanged);
                    interaction.NewRange = range;
                    UIEntryValueChangedEvent.Invoke(item.GetID(), interaction);

                    if (data.RangeChangedCallback != null)
                    {
                        bool activeState = data.SelectionRequestType == MultiSelectionRequestUIEntryType.Range || data.CurrentlyOn;
                        data.RangeChangedCallback(item, slider, slider.IsDragging(), activeState, minValue, maxValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends the event, then calls the entry's own callback, then re-evaluates the blockers after
    /// that callback.
    /// </summary>
    public void ItemTextWasChangedCallback(MultiSelectionItem clickedItem, string newText)
    {
        if (initializingItems)
        {
            return;
        }

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Item_ChangedText);
        interaction.NewText = newText;
        UIEntryValueChangedEvent.Invoke(clickedItem.GetID(), interaction);

        MultiSelectionItemData data = clickedItem.GetData();
        if (data.TextChangedCallback != null)
        {
            data.TextChangedCallback(clickedItem, newText);
        }

        updateClickBlockers(NameEntryField.text);
    }

    /// <summary>
    /// Runs only the entry's done callback and a blocker update; no event is sent.
    /// </summary>
    public void ItemTextChangeDoneCallback(MultiSelectionItem clickedItem, string newText)
    {
        if (initializingItems)
        {
            return;
        }

        MultiSelectionItemData data = clickedItem.GetData();
        if (data.TextChangeDoneCallback != null)
        {
            data.TextChangeDoneCallback(clickedItem, newText);
        }

        updateClickBlockers(NameEntryField.text);
    }

    /// <summary>
    /// Reports the new color and re-evaluates the blockers. The entry data is not written here.
    /// </summary>
    public void ItemColorWasChangedCallback(MultiSelectionItem clickedItem, Color newColor)
    {
        if (initializingItems)
        {
            return;
        }

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Item_ChangedColor);
        interaction.NewItemColor = newColor;
        UIEntryValueChangedEvent.Invoke(clickedItem.GetID(), interaction);

        updateClickBlockers(NameEntryField.text);
    }

    #endregion

    #region OK PRESSED

    /// <summary>
    /// Confirmation is asked only if the request enables it, gives non-blank text, and
    /// lambdaAskBeforeSubmit agrees. That check receives the name text, the entry count and the
    /// count of entries that are off. A yes answer comes back through OnItemSelectionEventOver;
    /// otherwise submission is immediate.
    /// </summary>
    public void OKClicked()
    {
        bool needsConfirmation = currentRequest.ShowAreYouSureOnSubmit;
        string confirmationText = currentRequest.AreYouSureOnSubmitText;
        if (needsConfirmation && confirmationText != null && !StringHelper.IsNullOrEmptyOrWhitespace(confirmationText))
        {
            int itemCount = items.Values.Count();
            int inactiveItemCount = items.Values.Where(item => !item.GetData().CurrentlyOn).Count();
            string itemName = NameEntryField.text;

            if (lambdaAskBeforeSubmit(itemName, itemCount, inactiveItemCount))
            {
                SingleItemSelectionWindow.ShowForResult(submitAreYouSureEventID, confirmationText, null, ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO);
            }
            else
            {
                submitChoiceNow();
            }
        }
        else
        {
            submitChoiceNow();
        }
    }

    /// <summary>
    /// submitChoiceNow schedules the reset 0.215 s out. That reset is cancelled and rescheduled
    /// with submitTime clamped to 0.01..2.2 s, so 5 becomes 2.2 and the default 0.162 is used as
    /// is.
    /// </summary>
    public void OKClicked_InstantSubmit(float submitTime = 0.162f)
    {
        submitTime = submitTime.ClampBetween(0.01f, 2.2f);
        submitChoiceNow();

        CancelInvoke("resetWindowAndMarkReadyDelayed");
        Invoke("resetWindowAndMarkReadyDelayed", submitTime);
    }

    /// <summary>
    /// Closes the window, reports success, runs the close callback, unfreezes, and removes the bird
    /// after 0.1 s. currentRequest stays set until the delayed reset 0.215 s later, so handlers
    /// that fire during that delay can still read it.
    /// </summary>
    private void submitChoiceNow()
    {
        minMaxSliderList.Clear();

        BaseWindow.TurnOff();

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_Done_Success);
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);

        // Stops the pending second poll of the top indicator callback.
        CancelInvoke("updateTopOnOffButtonStateAgainDelayed");

        if (currentRequest != null && currentRequest.WindowClosedCallback != null)
        {
            currentRequest.WindowClosedCallback(MultiSelectionWindowCloseType.ClosedOK);
        }

        draggingRightNowSlider = false;
        draggingRightNow = false;
        clickOutsideWindowActive = false;

        DragListWindow.RequestDone();
        hideBird();

        freezeModel = false;
        CubismPhysics.PhysicsFreeze = 1;
        if (PlatformHelper.IsDesktop)
        {
            FreezeButton.GetComponent<Animator>().SetBool("freeze", false);
        }
        Invoke("resetWindowAndMarkReadyDelayed", 0.215f);
    }

    #endregion

    #region CANCEL PRESSED

    public void CancelClicked()
    {
        CancelFast(0.215f);
    }

    /// <summary>
    /// Follows the same sequence as submitChoiceNow, with the cancel event and close type. It does
    /// nothing when no request is open. A waitTime of 0 or less resets and marks the window ready
    /// at once, so a new request can be shown right away.
    /// </summary>
    public void CancelFast(float waitTime)
    {
        if (currentRequest == null)
        {
            return;
        }

        minMaxSliderList.Clear();

        BaseWindow.TurnOff();

        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel);
        UIEntryValueChangedEvent?.Invoke(currentRequest.GetID(), interaction);

        CancelInvoke("updateTopOnOffButtonStateAgainDelayed");

        if (currentRequest != null && currentRequest.WindowClosedCallback != null)
        {
            currentRequest.WindowClosedCallback(MultiSelectionWindowCloseType.ClosedCancel);
        }

        draggingRightNowSlider = false;
        draggingRightNow = false;
        clickOutsideWindowActive = false;

        DragListWindow.RequestDone();
        hideBird();

        freezeModel = false;
        CubismPhysics.PhysicsFreeze = 1;
        if (PlatformHelper.IsDesktop)
        {
            FreezeButton.GetComponent<Animator>().SetBool("freeze", false);
        }

        if (waitTime <= 0.0f)
        {
            resetWindowAndMarkReadyDelayed();
        }
        else
        {
            Invoke("resetWindowAndMarkReadyDelayed", waitTime);
        }
    }

    /// <summary>
    /// The delay lets a following ShowForResult cancel the removal and reuse the bird.
    /// </summary>
    private void hideBird()
    {
        Invoke("removeBirdDelayed", 0.1f);
    }

    #endregion

    public void ModelDragAreaClicked()
    {
    }

    /// <summary>
    /// Checked in order: no drag when no request is open; then the animation graph; any range
    /// slider; the scrollbar. A click outside the window then ends the checks with false. After
    /// that come a scroll drag that did not begin where CheckIfOnUI's second value was at most 2,
    /// and finally any entry's own drag.
    /// </summary>
    public bool Dragging()
    {
        if (ready)
        {
            return false;
        }

        if ((currentRequest.ShowAnimationGraph && AnimationWindow.Dragging()))
        {
            return true;
        }

        if (minMaxSliderList.Count > 0)
        {
            if (minMaxSliderList.Any((slider) => slider.IsDragging()))
            {
                return true;
            }
        }

        if (draggingRightNowSlider)
        {
            return true;
        }

        if (clickOutsideWindowActive)
        {
            return false;
        }

        if (draggingRightNow && !lastClickWasStartedInFreeSpace)
        {
            return true;
        }

        if (items == null || items.Count == 0)
        {
            return false;
        }

        return items.Values.Any((item) => item.Dragging());
    }

    /// <summary>
    /// Destroys every spawned title, group row and entry, empties the shared lists, resets both
    /// fill bars, and destroys any texture the request handed over. Only then does it set ready, so
    /// the next request starts from an empty list.
    /// </summary>
    private void resetWindowAndMarkReadyDelayed()
    {
        currentRequest = null;

        // DESTROY ALL THAT IS THE PAST
        groupSetupItemList.ToList().ForEach(item => Destroy(item.gameObject));
        groupSetupItemList.Clear();

        sectionTitleList.ToList().ForEach(item => Destroy(item.gameObject));
        sectionTitleList.Clear();

        items.Values.ToList().ForEach(item => Destroy(item.gameObject));
        items.Clear();
        minMaxSliderList.Clear();
        foreach (List<MultiSelectionItem> allItemContentsFromSection in allSectionContents.Values)
        {
            allItemContentsFromSection.Clear();
        }
        allSectionContents.Clear();

        FillBarA.Reset();
        FillBarB.Reset();

        if (topTextureToDestroyWhenWindowIsClosed != null)
        {
            Destroy(topTextureToDestroyWhenWindowIsClosed);
            topTextureToDestroyWhenWindowIsClosed = null;
        }

        ready = true;
    }

    /// <summary>
    /// A positive callback result turns the indicator on. A second poll is scheduled 0.1126 s later
    /// and applies only while the window is still on; submit and cancel cancel it.
    /// </summary>
    private void updateTopOnOffButtonState()
    {
        if (currentRequest != null && currentRequest.TopOnOffIndicatorCallback != null)
        {
            float fRes = currentRequest.TopOnOffIndicatorCallback();
            TopOnOff.SetOn(fRes > 0.0f);

            Invoke("updateTopOnOffButtonStateAgainDelayed", 0.1126f);
        }
    }

    private void updateTopOnOffButtonStateAgainDelayed()
    {
        if (currentRequest != null && currentRequest.TopOnOffIndicatorCallback != null)
        {
            if (BaseWindow.On)
            {
                float fRes = currentRequest.TopOnOffIndicatorCallback();
                TopOnOff.SetOn(fRes > 0.0f);
            }
        }
    }

    /// <summary>
    /// True only while a request is open and the freeze button has been toggled on.
    /// </summary>
    public static bool ModelCurrentlyFrozen()
    {
        return !ready && freezeModel;
    }

    /// <summary>
    /// Only a positive answer to this window's own confirmation prompt submits. Other event IDs and
    /// a no answer are ignored, which leaves the window open.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (success && submitAreYouSureEventID.Equals(eventID))
        {
            submitChoiceNow();
        }
    }

    public static bool LambdaDummyAlwaysTrue(string textContent, int allItemCount, int activeItemCount)
    {
        return true;
    }

    /// <summary>
    /// Usable as a check function: it passes only when exactly one entry counts as on, so it blocks
    /// OK when 0 or 2 entries are on.
    /// </summary>
    public static bool LambdaExactlyOneSelected(string textContent, int allItemCount, int activeItemCount)
    {
        return activeItemCount == 1;
    }

    /// <summary>
    /// The text is trimmed before the event and the blocker check. During setup only the blockers
    /// are updated.
    /// </summary>
    public void NameTextInputModified(string newText)
    {
        newText = newText == null ? string.Empty : newText.Trim();

        if (!initializingItems)
        {
            MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_ChangedText);
            interaction.NewText = newText;
            UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
        }

        updateClickBlockers(newText);
    }

    /// <summary>
    /// A blocker is active when its check returns false. For example, with LambdaExactlyOneSelected
    /// as the OK check, 3 entries with 2 on give false, so OK is blocked; turning one off unblocks
    /// it.
    /// </summary>
    private void updateClickBlockers(string newText)
    {
        newText = newText == null ? string.Empty : newText.Trim();

        int itemCount = items.Values.Count();
        int onItemCount = items.Values.Where((item) => item.GetData().CurrentlyOn).Count();

        bool showOKButton = !this.lambdaShowOKButton.Invoke(newText, itemCount, onItemCount);
        bool showCancelButton = !this.lambdaShowCancelButton.Invoke(newText, itemCount, onItemCount);

        OkButtonClickBlocker.SetActive(showOKButton);
        CancelButtonClickBlocker.SetActive(showCancelButton);
    }

    /// <summary>
    /// Writes the trimmed text back without triggering the field's change handler, then runs the
    /// same path as a live edit.
    /// </summary>
    public void NameTextInputModificationDone(string newText)
    {
        newText = newText == null ? string.Empty : newText.Trim();
        NameEntryField.SetTextWithoutNotify(newText);

        NameTextInputModified(newText);
    }

    /// <summary>
    /// Sends the event first, then calls the request's top button callback if there is one.
    /// </summary>
    public void ClickedTopButton_Main()
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_Top_Button_Clicked);
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);

        if (currentRequest != null && currentRequest.MainTopButtonClickedCallback != null)
        {
            currentRequest.MainTopButtonClickedCallback();
        }
    }

    public void ClickedTopButton_Cancel()
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.Window_Top_Cancel_Clicked);
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
    }

    public void DragItemClicked(DragListEntry dragListEntry)
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.DragItem_BodyClicked);
        interaction.DragEntry = dragListEntry;
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
    }

    public void DragItemTextModified(DragListEntry dragListEntry)
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.DragItem_TextChanged);
        interaction.DragEntry = dragListEntry;
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);
    }

    /// <summary>
    /// After the event, the request receives the whole current list from DragListWindow, just as it
    /// does for additions and reorders.
    /// </summary>
    public void DragItemDeletedFromList(DragListEntry deletedDragListEntry)
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.DragItem_Deleted);
        interaction.DragEntry = deletedDragListEntry;
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);

        currentRequest?.DragList_Callback_ListOrdersUpdated?.Invoke(DragListWindow.GetCurrentListData());
    }

    public void DragItemAddedToList(DragListEntry addedDragListEntry)
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.DragItem_Added);
        interaction.DragEntry = addedDragListEntry;
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);

        currentRequest?.DragList_Callback_ListOrdersUpdated?.Invoke(DragListWindow.GetCurrentListData());
    }

    public void DragItemListOrderModified()
    {
        MultiSelectionRequestUIEntryInteraction interaction = MultiSelectionRequestUIEntryInteraction.OfType(MultiSelectionRequestUIEntryInteractionType.DragWindow_OrdersChanged);
        UIEntryValueChangedEvent.Invoke(currentRequest.GetID(), interaction);

        currentRequest?.DragList_Callback_ListOrdersUpdated?.Invoke(DragListWindow.GetCurrentListData());
    }

    #region HELPER

    /// <summary>
    /// A null message is logged as empty, and the error flag selects Debug.LogError over Debug.Log.
    /// </summary>
    public static void Log(string logString, bool error = false)
    {
        if (logString == null)
        {
            logString = string.Empty;
        }

        if (error)
        {
            Debug.LogError("[MultiSelectionWindow] " + logString);
        }
        else
        {
            Debug.Log("[MultiSelectionWindow] " + logString);
        }
    }

    public static void LogError(string logString)
    {
        Log(logString, true);
    }

    #endregion

    public void UpdateTopOnOffIndicator()
    {
        updateTopOnOffButtonState();
    }

    /// <summary>
    /// Ignored when no request is open.
    /// </summary>
    public void SetClickBlocker(bool clickBlockerOn)
    {
        if(ready)
        {
            return;
        }
        WholeListClickBlocker.SetActive(clickBlockerOn);
    }
}
