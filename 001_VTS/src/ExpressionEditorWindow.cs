/*
 * Drives the expression editor for Live2D models: it lists a model's expression files, lets the
 * user create, edit or delete one, and can create toggle hotkeys for expressions that have none.
 * ShowExpressionConfigForMainModel or ShowExpressionConfigForModel set vtsModel and open a
 * selection list through showListOfExpressions, and OnItemSelectionEventOver routes each dialog
 * result by its event ID. Editing runs createNewOrModifyExpression, which turns every model
 * parameter into a data item, adds folder headers and spacers, and appends one rat cell at the
 * end. ApplyFilter then picks the visible subset that the EnhancedScroller pulls through the
 * delegate methods. Save, Cancel and Delete close the editor, reactivate the expressions that were
 * active before it opened, and reopen the list after a short delay behind an invisible progress
 * blocker. A non-null vtsModel together with expressionConfigActive marks a config session as
 * open, and both Show methods refuse to start while one is running.
 */
using EnhancedUI;
using System;
using System.Linq;
using System.IO;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using Live2D.Cubism.Framework;
using Live2D.Cubism.Core;
using TMPro;
using Lean.Gui;
using System.Collections;
using System.Collections.Generic;
using Colors;

/// <summary>
/// Acts as the scroller's delegate, so cell count, cell heights and cell views all come from
/// dataItems_Shown. Auto-scaling from the base class is set up in initItemSelectionWindow and
/// applied through UpdateScale when the editor opens.
/// </summary>
public class ExpressionEditorWindow : AutoScaleWindow, IEnhancedScrollerDelegate
{
    public const string LOG_TAG = "[ExpressionEditor]";

    public const string CUSTOMIZABLE_MODEL_MANUAL_URL = "https://wiki.example/VTubeStudio/Expressions-(a.k.a.-Stickers-or-Emotes)#model-parameter-customization-and-localization";

    /// <summary>
    /// The filtered and ordered rows the scroller actually renders. ApplyFilter rebuilds it from
    /// dataItems_AllItems on every change, and the scroller's data indices point into it.
    /// </summary>
    private readonly ExtendedSmallList<ExpEditorData> dataItems_Shown = new ExtendedSmallList<ExpEditorData>();
    /// <summary>
    /// Holds one item per model parameter, including parameters that are switched off. LateUpdate
    /// calls each item every frame while the editor is open, and SaveClicked passes the whole list
    /// to the expression file constructor.
    /// </summary>
    private readonly List<ExpEditorData_ExpressionParameterData> dataItems_AllExpressionItems = new List<ExpEditorData_ExpressionParameterData>();
    /// <summary>
    /// Master list in build order: a header wherever the folder changes, each parameter item, any
    /// spacer right after its parameter, and one rat cell at the end. ApplyFilter and the
    /// localization passes walk this list, never dataItems_Shown.
    /// </summary>
    private readonly List<ExpEditorData> dataItems_AllItems = new List<ExpEditorData>();

    public EnhancedScroller Scroller;
    public EnhancedScrollerCellView ExpressionItemPrefab;
    public EnhancedScrollerCellView RatItemPrefab;
    public EnhancedScrollerCellView SpacerItemPrefab;
    public EnhancedScrollerCellView HeaderItemPrefab;

    /// <summary>
    /// Marks the invisible progress window that blocks input while the selection list is waiting to
    /// reappear. showListOfExpressions only quits a progress window that carries this ID, so
    /// progress windows started elsewhere stay open.
    /// </summary>
    private const string EXP_WINDOW_PROGRESS_BLOCKER_ID = "EXP_WINDOW_PROGRESS_BLOCKER_ID";

    public GameObject ExpressionButton;
    public GameObject ListUIElementHolder;
    public RectTransform MainWindowPanel;
    public ConfigWindowController ConfigWindowBase;
    public LeanWindow window;

    public Camera frontUICamera;
    public ItemSelectionWindow SelectionWindow;
    public InfoWindowNamespace.InfoWindow Info;

    public Texture2D NewExpressionTexture;
    public Texture2D ExpressionOnOffTexture;
    public Texture2D NewHotkeysForUnusedExpressionsTexture;

    public VTubeStudioModelLoader modelLoader;

    public ConfigTab_Hotkeys hotkeyTab;

    public GameObject LockIcon;
    public GameObject DeleteButton;
    public GameObject SaveButtonClickBlocker;
    public TMP_InputField ExpressionNameInputText;

    public TMP_InputField FilterField;

    public Slider ItemListSlider;
    public GameObject ItemListItemContainer;

    public LeanToggle ShowPhysicsToggle;
    public LeanToggle ShowActiveAtTopToggle;

    public LeanToggle ModelCustomizationExpressionToggle;

    public Animator RattoAnimator;
    public Animator BaseUIAnimator;

    public GameObject RattoListItem;

    public ProgressWindow progressWindow;

    public HotkeyManager VTSHotkeyManager;

    public VTSWidget ParamEditorWidgetPrefab;

    public Texture2D IconAddLocalization;

    /// <summary>
    /// Base64 PNGs of the three icon textures, encoded once in Start on desktop and smartphone and
    /// used as right-hand icons in the selection list. On other platforms they stay null.
    /// </summary>
    private string newExpressionTextureBase64;
    private string expressionOnOffTextureBase64;
    private string newHotkeysForUnusedExpressionsTextureBase64;

    /// <summary>
    /// The loaded main model, set by ModelLoaded. vtsModel below is the model being configured
    /// right now: it is non-null only during a config session and is the guard that stops a second
    /// session from starting.
    /// </summary>
    private VTubeStudioModel vtsMainModel = null;

    private VTubeStudioModel vtsModel = null;

    /// <summary>
    /// Expression file names that have no hotkey yet, stored when the yes/no confirmation is shown.
    /// The confirmation callback in OnItemSelectionEventOver reads this set back to create the
    /// hotkeys.
    /// </summary>
    private HashSet<string> expressionFileNameCacheForHotkeyCreation = null;

    /// <summary>
    /// The three event IDs let OnItemSelectionEventOver tell apart the callbacks from the shared
    /// ItemSelectionWindow.
    /// </summary>
    private readonly string deleteExpressionAreYouSureEventID = ItemSelectionWindow.EventID("DeleteExpressionAreYouSure");

    private readonly string selectExpressionToEditEventID = ItemSelectionWindow.EventID("SelectExpressionOrCreateNewOrCreateHotkeys");

    private readonly string createNewHotkeysFromExpressionsAreYouSureEventID = ItemSelectionWindow.EventID("CreateNewHotkeysForExpressionsAreYouSure");

    /// <summary>
    /// Expressions in the same order as the expression rows built in showListOfExpressions, so a
    /// selected row can be mapped back to an expression by index. updateSaveButtonBlocked also uses
    /// it to detect name collisions.
    /// </summary>
    private List<Live2DExpression> expressionListCacheForSelectionList = new List<Live2DExpression>();

    /// <summary>
    /// True only when an existing expression with parameter data was loaded. It locks the name
    /// field, shows the delete button, makes Save overwrite that expression's file, and skips the
    /// name-collision check.
    /// </summary>
    private bool currentlyEditingExistingExpression = false;
    private Live2DExpression currentExpression;

    /// <summary>
    /// True from the end of createNewOrModifyExpression until closeExpressionEditorWindow runs. It
    /// gates the per-frame value push in LateUpdate and the result of Dragging.
    /// </summary>
    private bool windowActive = false;

    private string currentFilter = "";

    private bool showEditButtonOnItems = false;
    public static string CONFIGURE_LANGUAGES_LOCALIZED_STRING = null;

    private bool showAll = false;

    /// <summary>
    /// Holds either a language code that the model has set up, or the LANGUAGE_SELECTION_ID_DEFAULT
    /// sentinel. updateShownLocalizations uses it to pick the names shown for parameters and
    /// folders.
    /// </summary>
    private string currentModelLanguage = LANGUAGE_SELECTION_ID_DEFAULT;
    private bool activeAtTop = true;

    /// <summary>
    /// Pixel size handed to the widget controller as SizeOverridePixels when the parameter edit
    /// widget opens.
    /// </summary>
    private static Vector2 WIDGET_SIZE = new Vector2(1312, 2532);

    /// <summary>
    /// Drag flags that Dragging combines. The first two are set by scroll and click callbacks and
    /// cleared in LateUpdate once no mouse button is held. The slider flag follows explicit start
    /// and end events.
    /// </summary>
    private bool draggingRightNow = false;
    private bool clickOutsideWindowActive = false;
    private bool draggingRightNowSlider = false;
    private bool draggingWindowNowWindow = false;
    /// <summary>
    /// Static so SetDraggingSliderInExpressionItem can be called without a reference to the window.
    /// </summary>
    private static bool draggingInExpressionItem = false;

    /// <summary>
    /// Serialized by Unity. Set to true when a config session starts and to false only in
    /// expressionConfigClosed. The Show methods refuse to open while it is true.
    /// </summary>
    [SerializeField]
    private bool expressionConfigActive = false;

    /// <summary>
    /// Main-model sessions skip the pinned-item removal check and any hotkey deletion, and they
    /// restore the config window when the editor closes.
    /// </summary>
    private bool isOpenForMainModel = false;

    /// <summary>
    /// Borrowed VNet items only get the on/off entry: no new, hotkey or expression rows.
    /// </summary>
    private bool isOpenForBorrowedVNetItem = false;

    /// <summary>
    /// Sentinel language IDs that are wrapped in angle brackets. onLocalizationSelected compares
    /// the chosen ID against them to tell the default and config choices apart from real language
    /// codes.
    /// </summary>
    private const string LANGUAGE_SELECTION_ID_DEFAULT = "<LanguageSelectionID_Default>";
    private const string LANGUAGE_SELECTION_ID_CONFIG = "<LanguageSelectionID_Config>";

    /// <summary>
    /// Only the main model shows the create-hotkeys entry. That shifts every expression row down by
    /// one, as the index mapping in OnItemSelectionEventOver reflects.
    /// </summary>
    private bool showCreateHotkeysButton = true;

    /// <summary>
    /// Scroller LastPadder state saved by InitializeTween before an open/close animation, and
    /// restored by TweenEnd once it finishes.
    /// </summary>
    private static bool scroller_LastPadderActive = false;
    private static float scroller_LastPadderSize = 0f;

    /// <summary>
    /// The folder tip is shown on at most this many expansions across runs, counted in
    /// ConfigManager. The static shownExpansionTip limits it further to one attempt per run.
    /// </summary>
    private const int SHOW_FOLDER_TIP_COUNT = 3;
    private static bool shownExpansionTip = false;

    /// <summary>
    /// Names of the expressions that were active in the mixer before the editor cleared it.
    /// closeExpressionEditorWindow reactivates them and then empties the list.
    /// </summary>
    private static List<string> activeExpressionsWhenEditorWasOpened = new List<string>();

    private const string WIDGET_ID = "VTSExpParameterEditWidget";

    /// <summary>
    /// widgetLoadedOnce shows the drag indicator only the first time in a run. previousPosition
    /// reopens the widget where it was last closed, starting from the given default.
    /// </summary>
    private static bool widgetLoadedOnce = false;
    private static Vector2 previousPosition = new Vector2(80f, 150f);
    private static ParamEditorWidget paramEditorWidget = null;

    /// <summary>
    /// Opens a config session for the loaded main model. Hotkey creation is offered here, and on
    /// close no pinned item is reopened.
    /// </summary>
    public void ShowExpressionConfigForMainModel()
    {
        // Refuses when a session is already open, when no main model is loaded, or when some model
        // is still assigned to vtsModel.
        if (expressionConfigActive || vtsMainModel == null || vtsModel != null)
        {
            Debug.LogError("[ExpressionEditor] Failed to open Expression Config for main model. Config already open or invalid model.");
            return;
        }

        isOpenForBorrowedVNetItem = false;
        showCreateHotkeysButton = true;
        isOpenForMainModel = true;

        // vtsModel must be set before showListOfExpressions, which reads its name and expressions
        // without a null check.
        vtsModel = vtsMainModel;
        expressionConfigActive = true;

        showListOfExpressions();
    }

    /// <summary>
    /// Opens a config session for a secondary model, such as a pinned item. Hotkey creation is not
    /// offered, and whether the model is a borrowed VNet item decides which entries appear.
    /// </summary>
    public void ShowExpressionConfigForModel(VTubeStudioModel modelToShowConfigFor)
    {
        if (expressionConfigActive || modelToShowConfigFor == null || vtsModel != null)
        {
            Debug.LogError("[ExpressionEditor] Failed to open Expression Config for secondary (non-main) model. Config already open or invalid model.");
            return;
        }

        // Counts as borrowed only when the full ItemSettings, ItemInfo and VNetAsset chain is
        // present and IsVNetBorrowed is true. Any missing link makes it a normal secondary model.
        isOpenForBorrowedVNetItem = modelToShowConfigFor.ModelJSON.ItemSettings != null &&
            modelToShowConfigFor.ModelJSON.ItemSettings.ItemInfo != null &&
            modelToShowConfigFor.ModelJSON.ItemSettings.ItemInfo.VNetAsset != null &&
            modelToShowConfigFor.ModelJSON.ItemSettings.ItemInfo.IsVNetBorrowed;

        showCreateHotkeysButton = false;
        isOpenForMainModel = false;

        vtsModel = modelToShowConfigFor;
        expressionConfigActive = true;

        showListOfExpressions();
    }

    /// <summary>
    /// Ends the config session and clears all session flags. For a secondary model whose scene item
    /// still exists, it reopens that item's pin settings, so the user returns to the window they
    /// came from.
    /// </summary>
    private void expressionConfigClosed()
    {
        // The bool result of closing the widget is not needed here.
        _ = closeParamEditingWidgetIfOpen();

        SceneItem pinnedSceneItemCameFrom = null;

        // The scene item must be read before vtsModel is cleared below. Main-model sessions never
        // reopen pin settings.
        if (!isOpenForMainModel && vtsModel != null)
        {
            if (vtsModel.ModelJSON?.ItemSettings?.ItemInfo?.SceneItemComponent != null)
            {
                pinnedSceneItemCameFrom = vtsModel.ModelJSON.ItemSettings.ItemInfo.SceneItemComponent;
            }
        }

        isOpenForBorrowedVNetItem = false;
        isOpenForMainModel = false;
        vtsModel = null;
        expressionConfigActive = false;

        // Pin settings are skipped for an item whose removal has started, so a closing item is not
        // brought back up.
        if (pinnedSceneItemCameFrom != null && !pinnedSceneItemCameFrom.RemovalTriggered())
        {
            SingletonMonoBehaviour<ItemPinSettings>.Instance().ShowConfigForItem(pinnedSceneItemCameFrom);
        }
    }

    /// <summary>
    /// Hides the window and sets up scaling, caches the WidgetController singleton in the static
    /// field used by the widget methods, and encodes the icon textures once.
    /// </summary>
    void Start()
    {
        initItemSelectionWindow();
        widgetController = SingletonMonoBehaviour<WidgetController>.Instance();

        if (PlatformHelper.IsDesktop || PlatformHelper.IsSmartphone)
        {
            newExpressionTextureBase64 = Convert.ToBase64String(NewExpressionTexture.EncodeToPNG());
            expressionOnOffTextureBase64 = Convert.ToBase64String(ExpressionOnOffTexture.EncodeToPNG());
            newHotkeysForUnusedExpressionsTextureBase64 = Convert.ToBase64String(NewHotkeysForUnusedExpressionsTexture.EncodeToPNG());
        }

        if (PlatformHelper.IsSmartphone)
        {
            // Tells the base UI animator to use its smartphone state.
            BaseUIAnimator.SetBool("smartphone", true);
        }
    }

    /// <summary>
    /// Runs after Unity's Update. While the editor is open, it applies each parameter item's value
    /// every frame and clears the pointer flags on release. In any secondary-model session, it
    /// shuts everything down once the pinned item is being removed.
    /// </summary>
    void LateUpdate()
    {
        if (windowActive)
        {
            // Calls ApplyValueToLive2DParameterIfOn on every parameter item each frame, whether it
            // is shown or filtered out.
            foreach (var item in dataItems_AllExpressionItems)
            {
                item.ApplyValueToLive2DParameterIfOn();
            }

            if (draggingRightNow || clickOutsideWindowActive)
            {
                // The scroll and outside-click flags have no end event of their own, so they are
                // cleared on the first frame in which neither the left nor the right mouse button
                // is held.
                if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
                {
                    draggingRightNow = false;
                    clickOutsideWindowActive = false;
                }
            }
        }

        bool modelUnloaded = false;
        // check for pinned item removal
        if (expressionConfigActive && !isOpenForMainModel)
        {
            if (vtsModel != null)
            {
                if (vtsModel.ModelJSON.ItemSettings.ItemInfo.SceneItemComponent.RemovalTriggered())
                {
                    modelUnloaded = true;
                }
            }
            else
            {
                modelUnloaded = true;
            }
        }

        if (modelUnloaded)
        {
            // vtsModel is cleared first. That makes closeExpressionEditorWindow skip restoring
            // expressions on the vanished model, and makes expressionConfigClosed skip reopening
            // pin settings for the removed item.
            vtsModel = null;

            closeExpressionEditorWindow();
            // The on/off window may be open for the same model, so it is closed as well before the
            // session state is reset.
            SingletonMonoBehaviour<ExpressionOnOffWindow>.Instance().CloseNow_DoNotCallCallbacks();

            expressionConfigClosed();
        }
    }

    /// <summary>
    /// Starts the window invisible and turned off, and stretches it to its parent's left and right
    /// edges. Auto-scaling is configured for MainWindowPanel but turned off here.
    /// createNewOrModifyExpression calls UpdateScale when the editor opens.
    /// </summary>
    private void initItemSelectionWindow()
    {
        this.GetComponent<CanvasGroup>().alpha = 0;
        window.TurnOff();

        var rt = (RectTransform)transform;
        rt.SetLeft(0);
        rt.SetRight(0);

        SetAutoScaleWindow(MainWindowPanel, 80, 2590);
        SetWindowScalingActive(false);
    }

    /// <summary>
    /// Hands off to the on/off window, with expOnOffWindowClosed as its close callback so the list
    /// comes back afterwards. Without a model, the session simply ends.
    /// </summary>
    private void showExpressionOnOffWindow()
    {
        if (vtsModel != null)
        {
            SingletonMonoBehaviour<ExpressionOnOffWindow>.Instance().ShowExpressionOnOffWindowForModel(vtsModel, expOnOffWindowClosed);
        }
        else
        {
            expressionConfigClosed();
        }
    }

    /// <summary>
    /// Blocks input with the invisible progress window, then reopens the list 0.333 seconds later.
    /// showListOfExpressions quits the blocker. Invoke looks the method up by its string name, so
    /// renaming showListOfExpressions breaks this without a compiler error.
    /// </summary>
    private void expOnOffWindowClosed()
    {
        progressWindow.StartProgressWindow(null, ProgressWindow.ProgressWindowType.Invisible, EXP_WINDOW_PROGRESS_BLOCKER_ID);
        Invoke("showListOfExpressions", 0.333f);
    }

    /// <summary>
    /// Hides the editor, schedules clearUIList 0.45 seconds later, resets every drag flag, the
    /// edit-button mode and the language, and restores the expressions that were active before
    /// editing. createNewOrModifyExpression cancels that pending clear, so a quick reopen is not
    /// wiped.
    /// </summary>
    private void closeExpressionEditorWindow()
    {
        _ = closeParamEditingWidgetIfOpen();

        window.TurnOff();
        Invoke("clearUIList", 0.45f);
        windowActive = false;
        draggingInExpressionItem = false;
        draggingRightNowSlider = false;
        draggingRightNow = false;
        clickOutsideWindowActive = false;

        showEditButtonOnItems = false;
        currentModelLanguage = LANGUAGE_SELECTION_ID_DEFAULT;

        // Restores only when a model with a mixer and expressions exists. A name that no longer
        // resolves, for example the expression just deleted, is skipped by TryGetValue. The list
        // is cleared afterwards in every case.
        if (activeExpressionsWhenEditorWasOpened.Count > 0 && vtsModel != null && vtsModel.ExpressionMixer != null && vtsModel.Expressions != null)
        {
            foreach (string expressionToRestore in activeExpressionsWhenEditorWasOpened)
            {
                if (expressionToRestore != null && vtsModel.Expressions.TryGetValue(expressionToRestore, out Live2DExpression expressionToReactivate))
                {
                    vtsModel.ExpressionMixer.AddExpression(expressionToReactivate, true);
                }
            }
        }
        activeExpressionsWhenEditorWasOpened.Clear();
    }

    /// <summary>
    /// Empties all three lists and resets the saved padder state, then reloads the scroller so it
    /// drops its cells for the now zero-length data.
    /// </summary>
    private void clearUIList()
    {
        dataItems_Shown.Clear();
        dataItems_AllExpressionItems.Clear();
        dataItems_AllItems.Clear();
        
        scroller_LastPadderActive = false;
        scroller_LastPadderSize = 10f;

        Scroller.ReloadData();
        Scroller.RefreshActiveCellViews();
        Scroller.ClearAll();
    }

    /// <summary>
    /// Builds and shows the top-level selection list. Rows for the main model are: new (0), on/off
    /// (1), create hotkeys (2), then one row per expression. Secondary models lack the hotkeys row,
    /// and borrowed items show only the on/off row. The result comes back in
    /// OnItemSelectionEventOver.
    /// </summary>
    public void showListOfExpressions()
    {
        // Quits the blocker only if it was started by this window's delayed reopen, leaving other
        // progress windows open.
        if (progressWindow.IsOnWithProgressID(EXP_WINDOW_PROGRESS_BLOCKER_ID))
        {
            progressWindow.QuitProgressWindow();
        }

        // A model without JSON data or a name shows "-" in the title.
        string currentModelName = (vtsModel.ModelJSON == null || vtsModel.ModelJSON.Name == null) ? "-" : vtsModel.ModelJSON.Name.Trim();
        // The main model gets a general "what to do" title. Other models get a title with their
        // emphasized name.
        string title = isOpenForMainModel ? L.GetString("select_what_to_do_general") : string.Format(L.GetString("expr_config_title"), StringHelper.EmphasisNonBold(currentModelName));

        List<ItemSelectionWindowEntry> itemList = new List<ItemSelectionWindowEntry>();

        if (!isOpenForBorrowedVNetItem)
        {
            ItemSelectionWindowEntry createNewEntry = new ItemSelectionWindowEntry
            {
                title = L.GetString("expr_selection_new"),
                selectable = true,
                base64IconRight = newExpressionTextureBase64,
                colorOverride = Colors.Color.SpecialSelectionListItemColor
            };
            itemList.Add(createNewEntry);
        }


        // The on/off entry has two lines: the label, then a smaller hotkey hint below it.
        string expOnOffAndHotkeyString = L.GetString("expr_selection_on_off") + StringHelper.SizePercent("\n", 34) +
            StringHelper.SizePercent(L.GetString("expr_selection_or_set_hotkeys"), 77);

        ItemSelectionWindowEntry onOffEntry = new ItemSelectionWindowEntry
        {
            title = expOnOffAndHotkeyString,
            selectable = true,
            base64IconRight = expressionOnOffTextureBase64,
            colorOverride = Colors.Color.SpecialSelectionListItemColor
        };
        itemList.Add(onOffEntry);

        if (showCreateHotkeysButton && !isOpenForBorrowedVNetItem)
        {
            ItemSelectionWindowEntry createHotkeysEntry = new ItemSelectionWindowEntry
            {
                title = L.GetString("expr_selection_create_hotkeys"),
                selectable = true,
                base64IconRight = newHotkeysForUnusedExpressionsTextureBase64,
                colorOverride = Colors.Color.SpecialSelectionListItemColor
            };
            itemList.Add(createHotkeysEntry);
        }
        // Refreshes the model's expressions before they are counted and listed.
        updateExpressionCache();
        // Both this cache and the loop below sort the same Values with OrderByDescending, which is
        // stable. Model-customization expressions come first, and the rest keep their dictionary
        // order. That keeps cache index and row position aligned.
        expressionListCacheForSelectionList = vtsModel.Expressions.Values.OrderByDescending(x => x.isModelCustomizationExpression).ToList();


        UnityEngine.Color editExpressionColor = Colors.Color.TextHighlightLightRed;

        // Borrowed items list no expressions. Their only row is on/off, as handled in
        // OnItemSelectionEventOver.
        if (!isOpenForBorrowedVNetItem)
        {
            foreach (Live2DExpression item in vtsModel.Expressions.Values.OrderByDescending(x => x.isModelCustomizationExpression))
            {
                string expressionFileName = item.name;

                int numParams = item.expressionData.Count;

                // Builds the row text: an optional star for model-customization expressions, the
                // file name, the parameter count in the highlight color, and the hotkey text when
                // one exists.
                string colorNumParamsString = StringHelper.GetInColor(numParams.ToString(), editExpressionColor, true);

                string starOrEmpty = item.isModelCustomizationExpression ? StringHelper.EmphasisTranspA(" ★") : string.Empty;

                string hotkeyString = HotkeyStringHelper.GetHotkeyStringForExpression(expressionFileName, vtsModel, true, editExpressionColor);
                // A blank hotkey string adds nothing. Otherwise it is indented and shown at a
                // smaller size after the parameter count.
                hotkeyString = StringHelper.IsNullOrEmptyOrWhitespace(hotkeyString) ? string.Empty : "<size=77%>      " + hotkeyString + "</size>";
                string sizeIndication = "<size=91%> " + expressionFileName + "</size>";
                string spacer = "<size=31%>\n\n</size>";

                string paramsString = "<size=77%>     " + L.GetString("parameters_b_general") + ": " + colorNumParamsString + "</size>";

                ItemSelectionWindowEntry item1 = new ItemSelectionWindowEntry
                {
                    title = starOrEmpty + sizeIndication + spacer + paramsString + hotkeyString,
                    selectable = true,
                };
                itemList.Add(item1);
            }
        }

        Debug.Log(String.Format("{0} Showing list of expression. Currently existing expressions: {1}", LOG_TAG, vtsModel.Expressions.Count));
        SelectionWindow.ShowForResult(selectExpressionToEditEventID,
            title,
            itemList,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION,
            true,
            true,
            null,
            null,
            false,
            null,
            "done_b_1"
        );
    }

    private void updateExpressionCache()
    {
        VTubeStudioModelLoader.UpdateExpressionsForModel(vtsModel);
    }

    /// <summary>
    /// Receives the results of all three selection dialogs and routes them by event ID: the main
    /// list, the delete confirmation and the hotkey-creation confirmation.
    /// </summary>
    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (selectExpressionToEditEventID.Equals(eventID))
        {
            // The session may have ended while the list was open, for example when LateUpdate
            // closed it because a borrowed item was removed. In that case the result is dropped.
            if (vtsModel == null)
            {
                expressionConfigClosed();
                Debug.LogError("[ExpressionEditor] Ignoring selection. Window was already closed (borrowed item?).");
                return;
            }

            if (success)
            {
                // A borrowed item's list has a single row, so any successful pick means on/off.
                if (isOpenForBorrowedVNetItem)
                {
                    showExpressionOnOffWindow();
                    return;
                }

                // create new expression
                if (selectedID == 0)
                {
                    createNewOrModifyExpression(null);
                }
                else if (selectedID == 1)
                {
                    showExpressionOnOffWindow();
                }
                else if (selectedID == 2 && showCreateHotkeysButton)
                {
                    createNewHotkeysForExpressions();
                }
                else
                {
                    if (vtsModel != null)
                    {
                        // Removes the fixed rows in front of the expressions. Main model: row 5
                        // minus 3 gives cache index 2. Secondary model with two fixed rows: row 5
                        // minus 2 gives index 3.
                        int indexToLoadIn = showCreateHotkeysButton ? selectedID - 3 : selectedID - 2;
                        Live2DExpression expressionToLoad = expressionListCacheForSelectionList[indexToLoadIn];
                        createNewOrModifyExpression(expressionToLoad);
                    }
                }
            }
            else
            {
                // Closing or cancelling the list ends the session.
                expressionConfigClosed();
            }
        }
        else
        {
            // A declined delete does nothing, so the editor stays open on the same expression.
            if (deleteExpressionAreYouSureEventID.Equals(eventID) && success)
            {
                deleteCurrentlyEditingExpression();
            }
            else if (createNewHotkeysFromExpressionsAreYouSureEventID.Equals(eventID))
            {
                if (success)
                {
                    // Creates one ToggleExpression hotkey per expression in the cached set. The
                    // name strips two extensions, so "Smile.exp3.json" becomes "Smile.exp3" and
                    // then "Smile".
                    foreach (string expressionFileName in expressionFileNameCacheForHotkeyCreation)
                    {
                        HotkeyEntry newEntry = new HotkeyEntry
                        {
                            Triggers = new Triggers(),
                            HandGestureSettings = new GestureDetectionSettings(),
                            LoadModelSettings = new LoadModelSettings(),
                            Name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(expressionFileName)),
                            File = expressionFileName,
                            HotkeyID = VTubeStudioModelLoader.GenerateHotkeyID(),
                            Action = HotkeyAction.ToggleExpression.ToString()
                        };
                        // The Hotkey object reuses the entry's generated ID, name and file, so the
                        // two stay linked.
                        Hotkey hotkeyAction = new Hotkey
                        {
                            Action = HotkeyAction.ToggleExpression,
                            HotkeyID = newEntry.HotkeyID,
                            HotkeyName = newEntry.Name,
                            File = newEntry.File
                        };
                        newEntry.Hotkey = hotkeyAction;
                        hotkeyTab.AddExistingItem(newEntry, true);
                    }
                    // AutoSetupDone is called once, after every new entry has been added.
                    hotkeyTab.AutoSetupDone();
                }
                // The session ends whether the confirmation was accepted or declined.
                expressionConfigClosed();
            }
        }
    }

    /// <summary>
    /// Reports whether a drag is in progress, checked in priority order. The editor being closed
    /// means no. A slider drag means yes. An outside click means no, even while the list is
    /// scrolled. A scroll drag means yes. Otherwise the result is the item-slider drag state.
    /// </summary>
    public bool Dragging()
    {
        if (!windowActive)
        {
            return false;
        }

        if (draggingRightNowSlider)
        {
            return true;
        }

        if (clickOutsideWindowActive)
        {
            return false;
        }

        if (draggingRightNow)
        {
            return true;
        }

        return draggingInExpressionItem;
    }

    /// <summary>
    /// Finds the expressions that no expression hotkey points at yet, and asks whether to create
    /// hotkeys for them. Example: expressions {A.exp3.json, B.exp3.json} and one hotkey with file
    /// "a.exp3.json" leave {B.exp3.json}. With no expressions, or none left uncovered, an info
    /// message is shown and the session ends instead.
    /// </summary>
    private void createNewHotkeysForExpressions()
    {
        if (vtsModel != null)
        {
            VTubeStudioModelLoader.UpdateExpressionsForModel(vtsModel);
            var hashSet = new HashSet<string>(vtsModel.Expressions.Keys);
            int existingExpressionsCount = hashSet.Count;
            foreach (HotkeyEntry hotkey in vtsModel.ModelJSON.Hotkeys)
            {
                if (hotkey.Hotkey != null && hotkey.Hotkey.Action.IsExp() && hotkey.Hotkey.File != null && !StringHelper.IsNullOrEmptyOrWhitespace(hotkey.Hotkey.File))
                {
                    // The set uses the default case-sensitive comparer, so a plain Remove would
                    // miss "a.exp3.json". RemoveWhere with OrdinalIgnoreCase matches file names
                    // regardless of case.
                    hashSet.RemoveWhere((string expressionFileName) => expressionFileName.Equals(hotkey.Hotkey.File, StringComparison.OrdinalIgnoreCase));
                }
            }

            int newExpressionCount = hashSet.Count;

            if (existingExpressionsCount == 0)
            {
                Info.ShowInfo(L.GetString("expr_create_hotkeys_no_expr"));
                expressionConfigClosed();
            }
            else
            if (newExpressionCount == 0)
            {
                Info.ShowInfo(L.GetString("expr_create_hotkeys_already_all"));
                expressionConfigClosed();
            }
            else
            {
                // Builds a quoted, comma-separated list. In this branch the set holds at least one
                // name, so the loop runs and singleExpressionName always ends up holding a real
                // name.
                string expressionsString = "\n\n";
                string singleExpressionName = "<ERROR>";
                foreach (string expName in hashSet)
                {
                    expressionsString = expressionsString + "\"" + expName + "\", ";
                    singleExpressionName = expName;
                }
                // Removes the trailing ", ". For example, "\n\n\"A\", \"B\", " becomes "\n\n\"A\",
                // \"B\"".
                expressionsString = expressionsString.Remove(expressionsString.Length - 2);
                // A single expression gets its own message with the name filled in. Several get
                // the count plus the list.
                string infoString = (newExpressionCount == 1) ?
                    string.Format(L.GetString("create_new_hotkeys_for_expressions_w_1"), singleExpressionName) :
                    string.Format(L.GetString("create_new_hotkeys_for_expressions_w") + expressionsString, newExpressionCount);
                string plural = StringHelper.Plural(newExpressionCount);
                Debug.Log("[ExpressionEditor] Asking user if hotkey" + plural + " for expression" + plural + " should be created: " + expressionsString);
                // Kept until the confirmation returns, where OnItemSelectionEventOver turns each
                // name into a hotkey.
                expressionFileNameCacheForHotkeyCreation = hashSet;
                SelectionWindow.ShowForResult(createNewHotkeysFromExpressionsAreYouSureEventID,
                    infoString,
                    null,
                    ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO
                );
            }
        }
        else
        {
            Debug.LogError("[ExpressionEditor] Cannot create new hotkeys for unused expressions because no model is loaded.");
            expressionConfigClosed();
        }
    }

    /// <summary>
    /// Stores the main model used by ShowExpressionConfigForMainModel. On desktop and smartphone,
    /// the expression button is visible only while a model is present.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsMainModel = loadedModel;

        if (PlatformHelper.IsDesktop || PlatformHelper.IsSmartphone)
        {
            ExpressionButton.SetActive(vtsMainModel != null);
        }
    }

    public void ExpressionNameChanged(string newExpressionName)
    {
        updateSaveButtonBlocked();
    }

    /// <summary>
    /// Writes the trimmed name back without firing the change event, then reruns the change handler
    /// by hand so the save blocker reflects the trimmed text.
    /// </summary>
    public void ExpressionNameEditDone(string newExpressionName)
    {
        newExpressionName = newExpressionName.Trim();
        ExpressionNameInputText.SetTextWithoutNotify(newExpressionName);
        ExpressionNameChanged(newExpressionName);
    }

    /// <summary>
    /// Save is blocked unless the trimmed name is non-blank, contains no '+', and has no invalid
    /// file-name characters. A new expression must also not collide, ignoring case, with an
    /// existing file: "Smile" is blocked when "smile.exp3.json" exists. The padded name shown for
    /// an existing expression is trimmed here first.
    /// </summary>
    private void updateSaveButtonBlocked()
    {
        var currentlyTypedExpressionName = ExpressionNameInputText.text.Trim();
        bool hasExpressionName = !StringHelper.IsNullOrEmptyOrWhitespace(currentlyTypedExpressionName) && !currentlyTypedExpressionName.Contains("+");
        bool isLegalFilename = hasExpressionName && !string.IsNullOrEmpty(currentlyTypedExpressionName) && (currentlyTypedExpressionName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
        bool noExistingExpressionWithThisName = currentlyEditingExistingExpression || expressionListCacheForSelectionList.All(expression => !expression.name.Equals(currentlyTypedExpressionName + ".exp3.json", StringComparison.OrdinalIgnoreCase));
        bool canSave = hasExpressionName && isLegalFilename && noExistingExpressionWithThisName;

        SaveButtonClickBlocker.SetActive(!canSave);
    }

    /// <summary>
    /// Counts the expression hotkeys whose file matches the open expression, ignoring case, and
    /// puts that number in the delete confirmation. Only an existing expression can be deleted.
    /// </summary>
    public void DeleteClicked()
    {
        if (currentlyEditingExistingExpression && currentExpression != null)
        {
            string expressionName = currentExpression.name;
            Debug.Log("[ExpressionEditor] User requested expression \"" + expressionName + "\" to be deleted. Asking for confirmation.");

            int numHotkeysUsingThisExpression = 0;
            foreach (HotkeyEntry hotkey in vtsModel.ModelJSON.Hotkeys)
            {
                if (hotkey.Hotkey != null && hotkey.Hotkey.Action.IsExp() && hotkey.Hotkey.File != null && expressionName != null && !StringHelper.IsNullOrEmptyOrWhitespace(expressionName) && !StringHelper.IsNullOrEmptyOrWhitespace(hotkey.Hotkey.File) && hotkey.Hotkey.File.Equals(expressionName, StringComparison.OrdinalIgnoreCase))
                {
                    numHotkeysUsingThisExpression++;
                }
            }

            string areYouSureString = string.Format(L.GetString("are_you_sure_delete_expression"), expressionName, numHotkeysUsingThisExpression.ToString());
            SelectionWindow.ShowForResult(deleteExpressionAreYouSureEventID,
                areYouSureString,
                null,
                ItemSelectionWindow.ItemSelectionWindowType.TYPE_YES_NO
            );
        }
        else
        {
            Debug.Log("[ExpressionEditor] Tried to delete expression with no existing expression open. Ignore.");
        }
    }

    /// <summary>
    /// Deletes the open expression's file. For secondary models it also removes hotkeys that used
    /// it, along with hotkeys that have no action. Then it closes the editor and reopens the list
    /// the same way Save does.
    /// </summary>
    private void deleteCurrentlyEditingExpression()
    {
        if (currentlyEditingExistingExpression && currentExpression != null)
        {
            string fileDeleted = IOHelper.DeleteIfExists(currentExpression.fullFilePathIncludingName);
            // A non-null result from DeleteIfExists is logged as a deletion, and null as a
            // failure. The flow continues the same way in both cases.
            if (fileDeleted != null)
            {
                Debug.Log("[ExpressionEditor] Deleted expression file \"" + currentExpression.name + "\".");
            }
            else
            {
                Debug.LogError("[ExpressionEditor] Failed to delete expression file \"" + currentExpression.name + "\".");
            }
            if (!isOpenForMainModel)
            {
                deleteHotkeysThatUseThisExpression(currentExpression, vtsModel, true);
            }
        }

        updateExpressionCache();
        closeExpressionEditorWindow();

        // createNewOrModifyExpression hid the config window, so it is brought back for main-model
        // sessions.
        if (isOpenForMainModel)
        {
            ConfigWindowBase.Show();
        }

        progressWindow.StartProgressWindow(null, ProgressWindow.ProgressWindowType.Invisible, EXP_WINDOW_PROGRESS_BLOCKER_ID);
        Invoke("showListOfExpressions", 0.333f);
    }

    /// <summary>
    /// Collects the hotkeys to drop in a first pass. These are ToggleExpression hotkeys whose file
    /// equals the deleted name and, when alsoDeleteAllExpressionsWithoutType is set, hotkeys with
    /// an Unset action. It then removes them from the model JSON and the hotkey manager, and saves
    /// the model only when something was removed.
    /// </summary>
    private void deleteHotkeysThatUseThisExpression(Live2DExpression deletedExpression, VTubeStudioModel model, bool alsoDeleteAllExpressionsWithoutType)
    {
        if (deletedExpression == null || deletedExpression.fullFilePathIncludingName == null || model == null || model.ModelJSON == null || model.ModelJSON.Hotkeys == null || model.ModelJSON.Hotkeys.Count <= 0)
        {
            return;
        }
        
        // Main-model hotkeys are never touched here, even if a caller passes the main model.
        if (isOpenForMainModel)
        {
            return; // must not delete hotkeys in main model
        }

        string deletedExpNameString = deletedExpression.name == null ? "" : deletedExpression.name;
        string andAlsoString = !alsoDeleteAllExpressionsWithoutType ? "" : " Will also delete invalid hotkeys (no hotkey action set).";
        Debug.Log("[ExpressionEditor] Deleting any hotkeys that use the deleted expression \"" + deletedExpNameString + "\"." + andAlsoString);

        var toDelete = new List<HotkeyEntry>();
        int numDeletedThatUsedExpression = 0;
        int numDeletedWithoutHotkeyAction = 0;

        foreach (HotkeyEntry hotkey in model.ModelJSON.Hotkeys)
        {
            if (hotkey != null && hotkey.Hotkey != null)
            {
                string hotkeyName = hotkey.Name == null ? "" : hotkey.Name;
                bool hotkeyHasActionUnset = hotkey.Hotkey.Action == HotkeyAction.Unset;

                bool deleteBecauseExpressionInHotkeyWasDeleted = hotkey.Hotkey.Action == HotkeyAction.ToggleExpression && StringHelper.IsNonEmptyString(hotkey.Hotkey.File, 5) && StringHelper.IsNonEmptyString(deletedExpression.name, 5) && StringHelper.EQ(hotkey.Hotkey.File, deletedExpression.name);

                if (deleteBecauseExpressionInHotkeyWasDeleted)
                {
                    ListHelper.AddIfNotContainedAndNotNull(toDelete, hotkey);
                    numDeletedThatUsedExpression++;
                    Debug.Log("[ExpressionEditor] Deleting hotkey \"" + hotkeyName + "\" for expression \"" + deletedExpNameString + "\" because the expression was deleted.");
                }
                else
                if (hotkeyHasActionUnset & alsoDeleteAllExpressionsWithoutType)
                {
                    ListHelper.AddIfNotContainedAndNotNull(toDelete, hotkey);
                    numDeletedWithoutHotkeyAction++;
                    Debug.Log("[ExpressionEditor] Deleting hotkey \"" + hotkeyName + "\" because it has no hotkey action set (invalid hotkey).");
                }
            }
        }
        // Removal happens after the scan, so the hotkey list is not changed while it is being
        // enumerated.
        if (MiscExtensions.HasItems(toDelete))
        {
            foreach (HotkeyEntry hotkey in toDelete)
            {
                ListHelper.RemoveIfContained(model.ModelJSON.Hotkeys, hotkey);
                VTSHotkeyManager.RemoveHotkey(hotkey, model);
            }
        }

        int numDeleted = numDeletedThatUsedExpression + numDeletedWithoutHotkeyAction;
        if (numDeleted > 0)
        {
            Debug.Log(string.Format("{0} Deleted {1} hotkey{2}. Saving model...", LOG_TAG, numDeleted, StringHelper.Plural(numDeleted)));
            // The model is saved only when at least one hotkey was removed, so an unchanged model
            // is not rewritten.
            modelLoader.SaveItemModel(model.ModelJSON);
            Debug.Log("[ExpressionEditor] Saved model after deleting hotkeys.");
        }
        else
        {
            Debug.Log("[ExpressionEditor] No hotkeys were deleted.");
        }
    }

    /// <summary>
    /// Writes the editor's parameter items as an expression file, to the existing file's path or to
    /// a new path built from the model's expression folder and the typed name plus ".exp3.json". A
    /// failed write is only logged, and the editor closes and the list reopens either way.
    /// </summary>
    public void SaveClicked()
    {
        string expressionFilePath = string.Empty;
        var userInputExpressionName = ExpressionNameInputText.text.Trim();

        if (currentlyEditingExistingExpression)
        {
            expressionFilePath = currentExpression.fullFilePathIncludingName;
        }
        else
        {
            expressionFilePath = Path.Combine(vtsModel.ExpressionFolderPath, userInputExpressionName + ".exp3.json");
        }

        // The model-customization flag is read from the toggle at save time.
        // ModelCustomizationExpressionToggled only logs.
        VTubeStudioExpressionFile expressionFile = new VTubeStudioExpressionFile(dataItems_AllExpressionItems)
        {
            IsModelCustomizationExpression = ModelCustomizationExpressionToggle.On
        };

        bool prettyPrint = true;
        // Unity's JsonUtility serializes the file object, with pretty-printing turned on.
        string json = JsonUtility.ToJson(expressionFile, prettyPrint);

        try
        {
            IOHelper.WriteTextFile(expressionFilePath, json);
            Debug.Log("[ExpressionEditor] Saved expression file for expression \"" + userInputExpressionName + "\" to \"" + expressionFilePath + "\".");
        }
        catch
        {
            Debug.LogError("[ExpressionEditor] Error while trying to write expression file: \"" + expressionFilePath + "\".");
        }

        updateExpressionCache();
        closeExpressionEditorWindow();

        if (isOpenForMainModel)
        {
            ConfigWindowBase.Show();
        }

        progressWindow.StartProgressWindow(null, ProgressWindow.ProgressWindowType.Invisible, EXP_WINDOW_PROGRESS_BLOCKER_ID);
        Invoke("showListOfExpressions", 0.333f);
    }

    /// <summary>
    /// Leaves without writing anything and follows the same close-and-reopen sequence as Save.
    /// </summary>
    public void CancelButtonClicked()
    {
        updateExpressionCache();
        closeExpressionEditorWindow();

        if (isOpenForMainModel)
        {
            ConfigWindowBase.Show();
        }

        progressWindow.StartProgressWindow(null, ProgressWindow.ProgressWindowType.Invisible, EXP_WINDOW_PROGRESS_BLOCKER_ID);
        Invoke("showListOfExpressions", 0.333f);
    }

    /// <summary>
    /// Any scroll counts as dragging until LateUpdate sees both mouse buttons released. The
    /// vertical scroll position is mirrored into the side slider.
    /// </summary>
    public void OnScrollRectMoved(Vector2 newScrollRectPos)
    {
        draggingRightNow = true;
        
        ItemListSlider.normalizedValue = newScrollRectPos.y;
    }

    private void scrollListToTop()
    {
        Scroller.SetScrollPositionImmediately(0f);
    }

    /// <summary>
    /// Sets whether physics parameters are included and refilters with the current search text.
    /// </summary>
    public void IncludePhysicsParamsToggled(bool newShowAllState)
    {
        showAll = newShowAllState;
        ApplyFilter(currentFilter);
    }

    /// <summary>
    /// Records which items are on at this moment as the ones to float to the top. In this code the
    /// flag is set only here and when items are built, so items switched on later stay in place
    /// until the toggle is used again or the editor reopens.
    /// </summary>
    public void ShowActiveAtTopToggled(bool newShowActiveAtTop)
    {
        activeAtTop = newShowActiveAtTop;
        dataItems_AllExpressionItems.ForEach(item => item.BringToTopWhenShowingActiveAtTop = item.IsOn);
        ApplyFilter(currentFilter);
    }

    /// <summary>
    /// Only logs the change. SaveClicked reads the toggle directly.
    /// </summary>
    public void ModelCustomizationExpressionToggled(bool isModelCustomizationExpression)
    {
        if (isModelCustomizationExpression)
        {
            Debug.Log("[ExpressionEditor] Marked expression as Model Customization Expression.");
        }
        else
        {
            Debug.Log("[ExpressionEditor] Expression no longer marked as Model Customization Expression.");
        }
    }

    /// <summary>
    /// Makes Dragging report false until LateUpdate sees the mouse released.
    /// </summary>
    public void ClickedOutsideWindow()
    {
        clickOutsideWindowActive = true;
    }

    public void DragStarted()
    {
        draggingRightNowSlider = true;
    }

    public void DragEnded()
    {
        draggingRightNowSlider = false;
    }

    public void DragStartedOutsideSliders()
    {
        draggingWindowNowWindow = true;
    }

    /// <summary>
    /// Called by list cells while one of their sliders is dragged.
    /// </summary>
    public static void SetDraggingSliderInExpressionItem(bool newDragState)
    {
        draggingInExpressionItem = newDragState;
    }

    public void HelpClicked()
    {
        Info.ShowInfo(L.GetString("expression_setup_window_general_help"));
    }

    public void HelpClicked_ActiveAtTop()
    {
        Info.ShowInfo(L.GetString("exp_ed_help_active_at_top"));
    }

    public void HelpClicked_ModelCustomizationExpression()
    {
        Info.ShowInfo(L.GetString("exp_ed_help_custom_exp_a") + " " + L.GetString("exp_ed_help_custom_exp_b"));
    }

    /// <summary>
    /// Opens the editor for an existing expression, or for a new one when the argument is null. The
    /// steps are: snapshot and clear the mixer's active expressions, set the name UI, resolve the
    /// model language, build the data items, reset the toggles and filter, hide the config window,
    /// and finally mark the window active.
    /// </summary>
    private void createNewOrModifyExpression(Live2DExpression expressionToLoad)
    {
        UpdateScale();

        // An expression without parameter data is treated as new.
        currentlyEditingExistingExpression = expressionToLoad != null && expressionToLoad.expressionData != null;
        currentExpression = expressionToLoad;
        // Active expressions are remembered and removed, so the preview shows only the edited
        // values. closeExpressionEditorWindow puts them back.
        activeExpressionsWhenEditorWasOpened = vtsModel.ExpressionMixer.GetActiveExpressionNames();
        vtsModel.ExpressionMixer.RemoveAllExpressions();

        if (currentlyEditingExistingExpression)
        {
            ExpressionNameInputText.interactable = false;
            string currentName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(expressionToLoad.name));
            // The locked name is shown with leading spaces and without its extensions.
            // updateSaveButtonBlocked trims the spaces before it validates.
            ExpressionNameInputText.SetTextWithoutNotify("       " + currentName);
            LockIcon.SetActive(true);
            DeleteButton.SetActive(true);
            Debug.Log("[ExpressionEditor] Modifying existing expression: \"" + expressionToLoad.name + "\".");
        }
        else
        {
            ExpressionNameInputText.interactable = true;
            ExpressionNameInputText.text = "";
            LockIcon.SetActive(false);
            DeleteButton.SetActive(false);
            Debug.Log("[ExpressionEditor] Setting up new expression.");
        }

        bool showModelCustomizationSubHeader = currentlyEditingExistingExpression && expressionToLoad.isModelCustomizationExpression;
        ModelCustomizationExpressionToggle.SetWithoutNotify(showModelCustomizationSubHeader);

        Dictionary<string, Live2DExpressionParameter> currentlyEditingExpressionParamDictionary = null;

        // Cancels a clearUIList still pending from the previous close before clearing now.
        // Otherwise that delayed clear could empty the list built below.
        CancelInvoke("clearUIList");
        clearUIList();

        Scroller.Delegate = this;
        // Sets how far before and after the visible area the scroller lays out cells.
        Scroller.lookAheadBefore = 1300;
        Scroller.lookAheadAfter = 1300;

        dataItems_Shown.Clear();
        dataItems_AllExpressionItems.Clear();
        dataItems_AllItems.Clear();

        bool exportedNonUserIconIntoTexture = false;
        // Resolves the model language in priority order. It starts at default, takes the app
        // language if the model has it, and takes the user's saved preference if the model has
        // that. A saved preference equal to the default sentinel always wins. Example: app "en"
        // and saved "ja", with both set up, gives "ja". The result is saved back as the
        // preference.
        currentModelLanguage = LANGUAGE_SELECTION_ID_DEFAULT;

        string currentAppLocalization = L.CurrentLanguage();
        currentModelLanguage = vtsModel.UserCustomizationHelper.ModelHasLanguage(currentAppLocalization) ? currentAppLocalization : currentModelLanguage;
        string localizationPreferredByUser = vtsModel.UserCustomizationHelper.GetUserPreferredLanguageForModel();
        currentModelLanguage = vtsModel.UserCustomizationHelper.ModelHasLanguage(localizationPreferredByUser) ? localizationPreferredByUser : currentModelLanguage;
        if (localizationPreferredByUser != null && StringHelper.EQ(localizationPreferredByUser, LANGUAGE_SELECTION_ID_DEFAULT))
        {
            currentModelLanguage = LANGUAGE_SELECTION_ID_DEFAULT;
        }
        vtsModel.UserCustomizationHelper.SetUserPreferredLanguageForModel(currentModelLanguage);

        ExpEditorData_HeaderCellData currentSection = null;
        string lastFolderIDAddedAsSection = null;
        // Creates one parameter item per entry in NamedParams, in enumeration order, and inserts a
        // header whenever the folder differs from the previous parameter's folder.
        foreach (var cubismParameter in vtsModel.NamedParams.Values)
        {
            bool isOn = false;
            float value = cubismParameter.DefaultValue;
            bool isOverwriteUsedBecauseOfEditingNewOrDeletedParameters = true;
            Live2DExpressionParameter foundParameter = null;

            if (currentlyEditingExistingExpression)
            {
                // The lookup from parameter Id to stored expression value is built once per call,
                // on the first parameter. Dictionary.Add throws if two entries share an Id.
                if (currentlyEditingExpressionParamDictionary == null)
                {
                    currentlyEditingExpressionParamDictionary = new Dictionary<string, Live2DExpressionParameter>();
                    foreach (KeyValuePair<CubismParameter, Live2DExpressionParameter> parameterEntry in expressionToLoad.expressionData)
                    {
                        currentlyEditingExpressionParamDictionary.Add(parameterEntry.Key.Id, parameterEntry.Value);
                    }
                }
            }

            // A parameter found in the expression starts switched on, with its stored target value
            // and blend mode.
            if (currentlyEditingExpressionParamDictionary != null && currentlyEditingExpressionParamDictionary.TryGetValue(cubismParameter.Id, out foundParameter))
            {
                value = foundParameter.TargetValue;
                isOn = true;
                isOverwriteUsedBecauseOfEditingNewOrDeletedParameters = false;
            }

            float startValue = (foundParameter != null) ? foundParameter.TargetValue : cubismParameter.DefaultValue;

            // A parameter not in the expression gets the Add blend mode.
            Live2DExpressionParamBlendMode blendMode = (foundParameter == null) ? Live2DExpressionParamBlendMode.Add : foundParameter.BlendMode;

            // For a parameter not in the expression, a neutral start value is chosen by blend
            // mode: Add and Overwrite use the default value, Multiply uses 1 and VTS_Add uses 0.
            // Because such a parameter always gets Add, it starts at its default value.
            if (isOverwriteUsedBecauseOfEditingNewOrDeletedParameters)
            {
                if (blendMode == Live2DExpressionParamBlendMode.Add || blendMode == Live2DExpressionParamBlendMode.Overwrite)
                {
                    startValue = cubismParameter.DefaultValue;
                }
                else if (blendMode == Live2DExpressionParamBlendMode.Multiply)
                {
                    startValue = 1f;
                }
                else if (blendMode == Live2DExpressionParamBlendMode.VTS_Add)
                {
                    startValue = 0f;
                }
                value = startValue;
            }

            // Physics output parameters are flagged so the filter can hide them unless showAll is
            // on.
            bool isPhysicsParam = vtsModel.PhysicsOutputParameters.Contains(cubismParameter);

            var getDisplayInfo = cubismParameter.GetComponent<CubismDisplayInfoParameterName>();
            bool foundDisplayInfo = getDisplayInfo != null;
            string paramName = string.Empty;
            string paramID = string.Empty;

            // handling if it's not found in model name file, use internal name
            if (foundDisplayInfo && getDisplayInfo != null && getDisplayInfo.Name != null && !StringHelper.IsNullOrEmptyOrWhitespace(getDisplayInfo.name))
            {
                paramName = getDisplayInfo.Name;
                paramID = cubismParameter.name;
            }
            else
            {
                paramName = cubismParameter.name;
                paramID = cubismParameter.name;
            }

            UserParamInfo paramCustomization = vtsModel.UserCustomizationHelper.GetCustomizationWithID_Param(paramID);
            // Without a saved customization, a default UserParamInfo is used, so the HideInList
            // and AddSpaceAfter reads below always have an object.
            if (paramCustomization == null) {
                paramCustomization = new UserParamInfo();
            }

            var folderInfo = vtsModel.ParameterNameAndGroupInfo.GetFolderInfoForParameter(cubismParameter.Id);
            bool parameterIsInFolder = folderInfo != null && folderInfo.Value.IsInFolder && folderInfo.Value.FolderInfo!=null;
            string folderName = parameterIsInFolder? folderInfo.Value.FolderInfo.Value.FolderName : null;
            string folderIDString = parameterIsInFolder ? folderInfo.Value.FolderInfo.Value.FolderID : null;

            // A header is needed when a folder is entered, left, or swapped for another. Example:
            // P1 and P2 in folder A, P3 in no folder, P4 in folder B gives header A before P1, no
            // section for P3, and header B before P4. A folder that reappears later gets a second
            // header.
            if (
                (lastFolderIDAddedAsSection == null && parameterIsInFolder) ||
                (lastFolderIDAddedAsSection != null && !parameterIsInFolder) ||
                (lastFolderIDAddedAsSection != null && parameterIsInFolder && !StringHelper.EQ(folderIDString, lastFolderIDAddedAsSection))
            )
            {
                // new folder
                if (parameterIsInFolder)
                {
                    // Icons for the model are cached once per build, and only when a folder first
                    // appears.
                    if (!exportedNonUserIconIntoTexture)
                    {
                        exportedNonUserIconIntoTexture = true;
                        SingletonMonoBehaviour<ExpressionEditorIconCache>.Instance().CacheAllIconsForModel(vtsModel);
                    }

                    // The folder's saved customization is looked up by folder ID. A default
                    // UserParamFolderInfo stands in when none is found.
                    var folderCustomization = vtsModel.ModelJSON.UserCustomization.UserParamFolderInfo.Find((UserParamFolderInfo paramInfo) => (paramInfo.ID != null && StringHelper.EQ(paramInfo.ID, folderIDString)));
                    if (folderCustomization == null)
                    {
                        folderCustomization = new UserParamFolderInfo();
                    }

                    Texture2D folderIconTexture = SingletonMonoBehaviour<ExpressionEditorIconCache>.Instance().GetIconTextureForSectionWithName(vtsModel, folderCustomization.FolderIconFileName);

                    lastFolderIDAddedAsSection = folderIDString;
                    
                    currentSection = new ExpEditorData_HeaderCellData
                    {
                        DataType = ExpEditorDataType.Header,
                        Model = vtsModel,
                        IsForcedHiddenByUserConfig = folderCustomization.HideInList,
                        HeaderIconTexture = folderIconTexture,
                        ExtraHeight = 0,
                        FolderName = folderName.Trim(),
                        FolderNameOriginal = folderName.Trim(),
                        FolderID = folderIDString
                    };
                    dataItems_AllItems.Add(currentSection);
                }
                else
                {
                    // no longer in folder
                    lastFolderIDAddedAsSection = null;
                    currentSection = null;
                }
            }

            // Height given to a spacer that a parameter's customization asks for after it.
            float spaceAddCount = 20;

            ExpEditorData_ExpressionParameterData expressionParamToAdd = new ExpEditorData_ExpressionParameterData
            {
                DataType = ExpEditorDataType.ExpressionParameter,
                Model = vtsModel,
                OpenCloseTweenType = EnhancedScroller.Tween.TweenType.easeInOutSine,
                Live2DParameter = cubismParameter,
                ParamName = paramName,
                ParamNameOriginal = paramName,
                ParamID = paramID,
                IsOn = isOn,
                BringToTopWhenShowingActiveAtTop = isOn,
                WasInitiallyOn = isOn,
                CurrentValue = value,
                BlendMode = blendMode,
                IsPhysicsParam = isPhysicsParam,
                IsForcedHiddenByUserConfig = paramCustomization.HideInList,
                Section = currentSection,
                SpacerAfterItem = (paramCustomization.AddSpaceAfter) ? new ExpEditorData_SpacerCellData
                {
                    DataType = ExpEditorDataType.Space,
                    Space = spaceAddCount
                } : null
            };

            dataItems_AllExpressionItems.Add(expressionParamToAdd);
            dataItems_AllItems.Add(expressionParamToAdd);

            // The spacer goes straight after its parameter and keeps a link back to it.
            // ApplyFilter uses that link to drop the spacer when its parameter is hidden or moved
            // to the top.
            if (paramCustomization.AddSpaceAfter)
            {
                expressionParamToAdd.SpacerAfterItem.SetParamThisBelongsTo(expressionParamToAdd);
                dataItems_AllItems.Add(expressionParamToAdd.SpacerAfterItem);
            }

            if (currentSection != null)
            {
                // The header keeps its parameters, which its emptiness and match checks rely on.
                currentSection.SectionItems.Add(expressionParamToAdd);
            }
        }
        // The rat cell is always the last item in the master list, after every parameter.
        ExpEditorData_RatCellData rat = new ExpEditorData_RatCellData
        {
            DataType = ExpEditorDataType.Rat,
        };
        dataItems_AllItems.Add(rat);

        window.TurnOn();

        // Each opening starts with physics parameters hidden and active items on top. The toggles
        // are set without events, so no extra refilter runs.
        showAll = false;
        ShowPhysicsToggle.SetWithoutNotify(showAll);

        activeAtTop = true;
        ShowActiveAtTopToggle.SetWithoutNotify(activeAtTop);

        ApplyFilter("");
        FilterField.SetTextWithoutNotify("");

        // updateShownLocalizations applies the resolved language and calls ApplyFilter with an
        // empty filter again.
        updateShownLocalizations();

        if (ConfigWindowController.IsConfigWindowVisible())
        {
            ConfigWindowBase.Hide();
        }

        // The scroller is reloaded once more after the window and localization have been set up.
        Scroller.ReloadData();

        updateSaveButtonBlocked();

        // Refreshes each item's localization-count display after the list is built.
        ParamLocalizationChanged_SetLocalizationButtonInfo();
        scrollListToTop();

        draggingRightNowSlider = false;
        draggingRightNow = false;
        clickOutsideWindowActive = false;
        draggingInExpressionItem = false;

        // Set last, so LateUpdate only starts pushing values after every item exists.
        windowActive = true;
    }

    /// <summary>
    /// Recomputes dataItems_Shown. It first hands every item the active-at-top setting, the filter
    /// text and the showAll flag, then keeps the items that pass type-specific rules. It lifts
    /// flagged parameters to the front, drops orphaned spacers, and reloads the scroller.
    /// </summary>
    public void ApplyFilter(string newFilter)
    {
        currentFilter = newFilter;

        // A null filter is treated as empty text.
        if (currentFilter == null)
        {
            currentFilter = "";
        }

        dataItems_Shown.Clear();

        var dataItems_FinalOrder = new List<ExpEditorData>();
        var temporary_NewItemsToShow_Filtered = new List<ExpEditorData>();

        foreach (ExpEditorData item in dataItems_AllItems)
        {
            item.SetActiveAtTop(activeAtTop);
            item.SetFilter(currentFilter, showAll);
        }

        // The final order starts as a copy of the master order.
        foreach (ExpEditorData item in dataItems_AllItems)
        {
            dataItems_FinalOrder.Add(item);
        }

        foreach (ExpEditorData item in dataItems_FinalOrder)
        {
            bool addItem = false;

            if (item.DataType == ExpEditorDataType.ExpressionParameter)
            {
                ExpEditorData_ExpressionParameterData data = item as ExpEditorData_ExpressionParameterData;
                // A parameter shows when it is outside any folder, or inside an open folder that
                // the user has not hidden, and it passes the filter itself. As a second path, when
                // the folder's own name matches, its items show unless physics or user settings
                // hide them, so searching for a folder name lists its contents.
                if ((!data.IsInFolder() || (data.IsInFolder() && data.FolderThisItemIsInIsOpen() && !data.Section.FilteredBecauseOfUserSettings())) && !data.IsFilteredOut())
                {
                    addItem = true;
                }
                else
                if (data.IsInFolder() && data.FolderThisItemIsInIsOpen() && data.FolderThisItemIsInMatches() && !data.FilteredBecauseOfPhysicsOrUserSettings() && !data.Section.FilteredBecauseOfUserSettings())
                {
                    addItem = true;
                }
            }
            else
            if (item.DataType == ExpEditorDataType.Header)
            {
                ExpEditorData_HeaderCellData data = item as ExpEditorData_HeaderCellData;

                // A header is hidden when it has no items, when it holds only physics or hidden
                // items while showAll is off, or when the user hid it. Otherwise it shows if it
                // matches the filter or still contains matching items.
                if (data.HasNoItems() || (!showAll && data.OnlyHasPhysicsOrHiddenItems()))
                {
                    addItem = false;
                }
                else
                if (data.FilteredBecauseOfUserSettings())
                {
                    addItem = false;
                }
                else
                if (!data.IsFilteredOut() || data.StillContainsItems())
                {
                    addItem = true;
                }
            }
            else
            if (item.DataType == ExpEditorDataType.Space)
            {
                addItem = true;
            }
            else
            if (item.DataType == ExpEditorDataType.Rat)
            {
                addItem = true;
            }

            if (addItem)
            {
                temporary_NewItemsToShow_Filtered.Add(item);
            }
        }

        List<ExpEditorData> activeItemsToBringToTop = new List<ExpEditorData>();
        // Parameters flagged at the last active-at-top toggle move to the front in their current
        // relative order, ahead of every header.
        if (activeAtTop)
        {
            activeItemsToBringToTop.AddRange(temporary_NewItemsToShow_Filtered.Where(x => x.DataType == ExpEditorDataType.ExpressionParameter && (x as ExpEditorData_ExpressionParameterData).BringToTopWhenShowingActiveAtTop));
            temporary_NewItemsToShow_Filtered.RemoveAll(item => activeItemsToBringToTop.Contains(item));
            temporary_NewItemsToShow_Filtered.InsertRange(0, activeItemsToBringToTop);
        }
        // A spacer is dropped when its parameter was moved to the top or is not shown at all.
        // Example: if P2 is lifted to the top, the spacer after P2 does not stay behind as a gap
        // in P2's old place.
        temporary_NewItemsToShow_Filtered.RemoveAll(item => item.DataType == ExpEditorDataType.Space &&
            (activeItemsToBringToTop.Contains((item as ExpEditorData_SpacerCellData).GetParamThisBelongsTo()) || !temporary_NewItemsToShow_Filtered.Contains((item as ExpEditorData_SpacerCellData).GetParamThisBelongsTo()))
        );

        foreach (ExpEditorData item in temporary_NewItemsToShow_Filtered)
        {
            dataItems_Shown.Add(item);
        }

        Scroller.ReloadData();
        Scroller.RefreshActiveCellViews();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        // The scroller asks for as many cells as there are rows in the filtered list.
        return dataItems_Shown.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Each row reports its own height, so headers, parameters, spacers and the rat cell can
        // differ in size.
        return dataItems_Shown[dataIndex].GetViewHeight();
    }

    /// <summary>
    /// Fetches a recycled view from the prefab that matches the row type and binds it. Headers
    /// receive sectionExpanded as a callback, and parameter rows receive the three tween callbacks.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        ExpEditorData data = dataItems_Shown[dataIndex];
        ExpEditorDataType dataType = data.DataType;
        EnhancedScrollerCellView cell = null;
        if (dataType == ExpEditorDataType.Rat)
        {
            var cellView = scroller.GetCellView(RatItemPrefab) as RattoAnimationView;
            cellView.SetData(data as ExpEditorData_RatCellData, dataIndex);
            cell = cellView;
        }

        if (dataType == ExpEditorDataType.Space)
        {
            var cellView = scroller.GetCellView(SpacerItemPrefab) as SpacerView;
            cellView.SetData(data as ExpEditorData_SpacerCellData, dataIndex);
            cell = cellView;
        }

        if (dataType == ExpEditorDataType.Header)
        {
            var cellView = scroller.GetCellView(HeaderItemPrefab) as HeaderView;
            cellView.SetData(data as ExpEditorData_HeaderCellData, dataIndex, sectionExpanded);
            cell = cellView;
        }
        else
        if (dataType == ExpEditorDataType.ExpressionParameter)
        {
            var cellView = scroller.GetCellView(ExpressionItemPrefab) as ExpressionParamView;
            cellView.SetData(data as ExpEditorData_ExpressionParameterData, dataIndex, InitializeTween, TweenUpdated, TweenEnd);
            cell = cellView;
        }

        return cell;
    }

    /// <summary>
    /// Sets every header's Expanded flag, refilters, and jumps to the top, because the list length
    /// can change a lot.
    /// </summary>
    public void ExpandCollapseAllSections(bool expand)
    {
        foreach (ExpEditorData item in dataItems_AllItems)
        {
            if (item.DataType == ExpEditorDataType.Header)
            {
                (item as ExpEditorData_HeaderCellData).Expanded = expand;
            }
        }

        ApplyFilter(currentFilter);

        scrollListToTop();
    }

    /// <summary>
    /// Called by a header when it is toggled. It refilters while keeping the scroll position, and
    /// shows the open-all tip the first time this runs in a session, for at most
    /// SHOW_FOLDER_TIP_COUNT sessions.
    /// </summary>
    private void sectionExpanded()
    {
        float currentScrollPosition = Scroller.ScrollPosition;

        ApplyFilter(currentFilter);

        Scroller.SetScrollPositionImmediately(currentScrollPosition);

        if (!shownExpansionTip)
        {
            shownExpansionTip = true;

            // Reads the stored count, clamped to 0 through 100. Example: stored 2 is below 3, so 3
            // is stored and the tip shows. On a later run, 3 means no tip.
            int numTimesShownSectionTip = MathExtensions.ClampBetween(ConfigManager.GetInt(ConfigManager.C_EXP_EDITOR_FOLDER_TIP_SHOWN_COUNT, 0), 0, 100);

            if (numTimesShownSectionTip < SHOW_FOLDER_TIP_COUNT)
            {
                ConfigManager.SetInt(ConfigManager.C_EXP_EDITOR_FOLDER_TIP_SHOWN_COUNT, numTimesShownSectionTip + 1);

                StartCoroutine(showExpansionTipDelayed());
            }
        }
    }

    /// <summary>
    /// Waits briefly and then pushes the tip naming the open-all action.
    /// </summary>
    IEnumerator showExpansionTipDelayed()
    {
        const float TIP_DELAY = 0.271f;
        yield return new WaitForSeconds(TIP_DELAY);

        string tipText = StringHelper.EmphasisNonBold(L.GetString("g_vts_tip_m")) + " " + L.GetString("list_folder_open_all");
        SingletonMonoBehaviour<InfoPushdown>.Instance().Push(
            InfoPushdownType.CatMedal,
            tipText,
            10,
            4.731f
        );
    }

    /// <summary>
    /// Runs when a parameter row starts opening or closing. It reloads the data while keeping the
    /// clicked cell at the same offset from the view edge, then sets up LastPadder to absorb the
    /// row's size change during the animation.
    /// </summary>
    private void InitializeTween(
        ExpEditorData clickedData,
        int dataIndex,
        int cellViewIndex)
    {
        if(!(clickedData is ExpEditorData_ExpressionParameterData))
        {
            return;
        }
        
        var clickedItem = clickedData as ExpEditorData_ExpressionParameterData;
        // Saves the cell's offset from the current scroll position. Example: cell at 500 and
        // scroll at 300 give a delta of 200. If the cell lands at 540 after the reload, the scroll
        // becomes 340.
        var scroll = Scroller.GetScrollPositionForCellViewIndex(cellViewIndex, EnhancedScroller.CellViewPositionEnum.Before);
        var delta = scroll - Scroller.ScrollPosition;

        // Loop jumps are ignored while the position is reloaded and restored, so the scroller does
        // not wrap during the adjustment.
        Scroller.IgnoreLoopJump(true);

        Scroller.ReloadData();

        scroll = Scroller.GetScrollPositionForCellViewIndex(cellViewIndex, EnhancedScroller.CellViewPositionEnum.Before);
        Scroller.SetScrollPositionImmediately(scroll - delta);

        Scroller.IgnoreLoopJump(false);

        // Immediate tweens have no animation, so the padder is left alone.
        if (clickedItem.OpenCloseTweenType == EnhancedScroller.Tween.TweenType.immediate)
        {
            return;
        }

        // The padder state is recorded so that TweenEnd can put it back exactly.
        scroller_LastPadderActive = Scroller.LastPadder.IsActive();
        scroller_LastPadderSize = Scroller.LastPadder.minHeight;

        // An item that is now on raises the padder's minimum height by its size difference, and
        // one that is off lowers it. TweenUpdated then subtracts each step's delta from the
        // padder.
        if(clickedItem.IsOn)
        {
            Scroller.LastPadder.minHeight += clickedItem.SizeDifferenceExpandedCollapsed;
        }
        else
        {
            Scroller.LastPadder.minHeight -= clickedItem.SizeDifferenceExpandedCollapsed;
        }

        Scroller.LastPadder.gameObject.SetActive(true);

        (Scroller.GetCellViewAtDataIndex(dataIndex) as ExpressionParamView).BeginTween();
    }

    /// <summary>
    /// Subtracts each animation step's height change from the padder.
    /// </summary>
    private void TweenUpdated(
        int dataIndex,
        int cellViewIndex,
        float newValue,
        float delta)
    {
        Scroller.LastPadder.minHeight -= delta;
    }

    /// <summary>
    /// Restores the padder's recorded height and active state, whatever the tween steps added up
    /// to.
    /// </summary>
    private void TweenEnd(
        int dataIndex,
        int cellViewIndex)
    {
        Scroller.LastPadder.gameObject.SetActive(scroller_LastPadderActive);
        Scroller.LastPadder.minHeight = scroller_LastPadderSize;
    }

    /// <summary>
    /// Shows a language picker with the default entry first, then one entry per set-up language
    /// with a non-blank code, and a configure entry last. The entry matching currentModelLanguage
    /// is preselected. The choice arrives in onLocalizationSelected.
    /// </summary>
    public void ShowLocalizationSelector()
    {
        // An open parameter edit widget is closed before the picker appears.
        closeParamEditingWidgetIfOpen();

        var genericSelectionList = new List<GenericSelectionItemMetadata<string>>();

        GenericSelectionItemMetadata<string> defaultUseAppLocItem = new GenericSelectionItemMetadata<string>
        {
            ItemID = LANGUAGE_SELECTION_ID_DEFAULT,
            ItemGenericObject = LANGUAGE_SELECTION_ID_DEFAULT,
            ItemText = L.GetString("loc_default_model_lang_m"),
            ItemSubText = "",
            Icon = null,
            IconRight = null,
            PreSelected = StringHelper.EQ(currentModelLanguage, LANGUAGE_SELECTION_ID_DEFAULT),
            Selectable = true,
            BackgroundColor = null,
        };
        genericSelectionList.Add(defaultUseAppLocItem);

        List<string> setUpLanguages = vtsModel.UserCustomizationHelper.GetAllSetUpLanguages();
        int numLanguages = setUpLanguages.Count();


        foreach (string lang in setUpLanguages)
        {
            if (lang != null && !StringHelper.IsNullOrEmptyOrWhitespace(lang))
            {
                string localizedString = L.GetLanguageLocalized(lang);
                GenericSelectionItemMetadata<string> translationItem = new GenericSelectionItemMetadata<string>
                {
                    ItemID = lang,
                    ItemGenericObject = lang,
                    ItemText = StringHelper.SizePercent(localizedString, 107) + StringHelper.GetInSizeZeroAndTransparent(lang) ,
                    ItemSubText = StringHelper.SizePercent(lang, 126),
                    Icon = null,
                    IconRight = null,
                    PreSelected = StringHelper.EQ(currentModelLanguage, lang),
                    Selectable = true,
                    BackgroundColor = null,
                };
                genericSelectionList.Add(translationItem);
            }
        }

        // Built once and kept in a static field, so it reflects the app language at first use for
        // the rest of the run.
        if (CONFIGURE_LANGUAGES_LOCALIZED_STRING == null)
        {
            CONFIGURE_LANGUAGES_LOCALIZED_STRING =
                L.GetString("loc_config_languages_m") + "\n" + StringHelper.SizePercent("\n ", 19) + "             " + 
                StringHelper.EmphasisNonBold("⚠ " + L.GetString("g_only_for_riggers_m"));
        }
        GenericSelectionItemMetadata<string> showEditorItem = new GenericSelectionItemMetadata<string>
        {
            ItemID = LANGUAGE_SELECTION_ID_CONFIG,
            ItemGenericObject = LANGUAGE_SELECTION_ID_CONFIG,
            ItemText = CONFIGURE_LANGUAGES_LOCALIZED_STRING,
            ItemSubText = "",
            Icon = IconAddLocalization,
            IconRight = null,
            PreSelected = false,
            Selectable = true,
            BackgroundColor = Colors.Color.SpecialSelectionListItemColor,
        };
        genericSelectionList.Add(showEditorItem);

        // The title count comes from GetAllSetUpLanguages, before blank codes are skipped.
        string availableLanguagesString = string.Format(L.GetString("loc_select_language_m"), numLanguages);
        SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartGenericListSelection(
            onLocalizationSelected,
            genericSelectionList,
            availableLanguagesString,
            L.GetString("customizable_model_help_m") + "\n\n" + L.GetString("help_general_more_info_o"),
            ExpressionEditorWindow.CUSTOMIZABLE_MODEL_MANUAL_URL
        );
    }

    /// <summary>
    /// Default shows app-language names with no edit buttons. Config also shows default names but
    /// turns on the edit buttons on every item. A real language shows its names and is saved as the
    /// model's preferred language. Cancelling keeps the current settings but still refreshes the
    /// list below.
    /// </summary>
    private void onLocalizationSelected(
        bool success,
        int selectedItemID,
        GenericSelectionItemMetadata<string> selectedItemMetadata)
    {
        if (success)
        {
            string selectedId = selectedItemMetadata.ItemGenericObject;

            if (selectedId.Equals(LANGUAGE_SELECTION_ID_DEFAULT))
            {
                // just default. use VTS language
                showEditButtonOnItems = false;
                currentModelLanguage = LANGUAGE_SELECTION_ID_DEFAULT;
                vtsModel.UserCustomizationHelper.SetUserPreferredLanguageForModel(LANGUAGE_SELECTION_ID_DEFAULT);
            }
            else
            if (selectedId.Equals(LANGUAGE_SELECTION_ID_CONFIG))
            {
                // showing edit buttons
                showEditButtonOnItems = true;
                currentModelLanguage = LANGUAGE_SELECTION_ID_DEFAULT;
                vtsModel.UserCustomizationHelper.SetUserPreferredLanguageForModel(LANGUAGE_SELECTION_ID_DEFAULT);
            }
            else
            {
                showEditButtonOnItems = false;
                currentModelLanguage = selectedItemMetadata.ItemGenericObject;
                vtsModel.UserCustomizationHelper.SetUserPreferredLanguageForModel(currentModelLanguage);
            }
        }

        // Runs even after a cancel, so items always match the current edit-button mode before the
        // list is refiltered and renamed.
        dataItems_AllItems.ForEach(item => item.SetLocalizationButtonVisible(showEditButtonOnItems));

        ApplyFilter(currentFilter);
        updateShownLocalizations();
    }

    /// <summary>
    /// Called from a list item's edit button. It opens the customization widget for that item, or
    /// closes it when the same item is clicked again.
    /// </summary>
    public void UserWantsToEditListItem(ExpEditorData dataToEdit)
    {
        var expressionDataType = dataToEdit.DataType;
        Debug.Log(String.Format("{0} User wants to edit list item of type \"{1}\". Opening widget.", LOG_TAG, expressionDataType));
        openWidgetToCustomizeItem(dataToEdit);
    }

    /// <summary>
    /// Deletes the parameter edit widget if it is loaded, and reports whether it was.
    /// </summary>
    private bool closeParamEditingWidgetIfOpen()
    {
        if (widgetController.IsWidgetLoaded(WIDGET_ID))
        {
            widgetController.DeleteWidget(WIDGET_ID);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Static and assigned in Start. The widget methods assume Start has already run.
    /// </summary>
    private static WidgetController widgetController;
    private bool widgetShown = false;
    private ExpEditorData currentlyEditingData = null;
    /// <summary>
    /// Acts as a toggle. If the widget is already open for this same item, it is closed and nothing
    /// else happens. For a different item, it is replaced by a new widget for the new data.
    /// </summary>
    private void openWidgetToCustomizeItem(ExpEditorData dataToEdit)
    {
        if (widgetController.IsWidgetLoaded(WIDGET_ID))
        {
            bool wasEditingSameItem = currentlyEditingData != null && currentlyEditingData == dataToEdit;
            widgetController.DeleteWidget(WIDGET_ID);
            if (wasEditingSameItem)
            {
                return;
            }
        }

        var options = new VTSWidgetStartOptions();
        options.WidgetID = WIDGET_ID;
        options.WidgetPrefab = ParamEditorWidgetPrefab;
        options.SizeOverridePixels = WIDGET_SIZE;
        options.Callback_WidgetInitialized = widgetOpened;
        options.Callback_WidgetClosed = widgetClosed;
        options.Show_HelpButton = false;
        // Reopens at the last close position. The drag indicator appears only on the first load in
        // this run.
        options.InitialPosition = previousPosition;
        options.Show_DragIndicator = !widgetLoadedOnce;

        // Stored before LoadWidget, so widgetOpened can hand it to the widget.
        currentlyEditingData = dataToEdit;
        widgetController.LoadWidget(options);
        widgetLoadedOnce = true;
    }

    /// <summary>
    /// Hands the model and the item being edited to the new widget's ParamEditorWidget component,
    /// if the widget has one.
    /// </summary>
    private void widgetOpened(VTSWidget widget)
    {
        paramEditorWidget = widget == null ? null : widget.GetComponent<ParamEditorWidget>();
        paramEditorWidget?.Initialize(vtsModel, currentlyEditingData);
        widgetShown = true;
    }

    /// <summary>
    /// Remembers where the widget closed, for the next opening, and clears the references to the
    /// edited item.
    /// </summary>
    private void widgetClosed(VTSWidget widget, Vector2 closePosition)
    {
        widgetShown = false;
        previousPosition = closePosition;
        paramEditorWidget = null;
        currentlyEditingData = null;
    }

    /// <summary>
    /// Gives each parameter and header the number of valid localizations for its ID and the total
    /// number of set-up languages, then refreshes the visible cells so the changed buttons show.
    /// </summary>
    public void ParamLocalizationChanged_SetLocalizationButtonInfo()
    {
        int numTotalSetUpLanguages = vtsModel.UserCustomizationHelper.GetSetUpLanguageCount();

        foreach (ExpEditorData dataItem in dataItems_AllItems)
        {
            if (dataItem.DataType == ExpEditorDataType.ExpressionParameter)
            {
                ExpEditorData_ExpressionParameterData expressionDataItem = dataItem as ExpEditorData_ExpressionParameterData;
                int numValidLocalizationsL1 = vtsModel.UserCustomizationHelper.GetNumberOfValidLocalizations(ExpEditorDataType.ExpressionParameter, expressionDataItem.ParamID);
                expressionDataItem.SetLocalizationButtonDetails(numValidLocalizationsL1, numTotalSetUpLanguages);
            }
            else
            if (dataItem.DataType == ExpEditorDataType.Header)
            {
                ExpEditorData_HeaderCellData expressionDataItem = dataItem as ExpEditorData_HeaderCellData;
                int numValidLocalizationsL2 = vtsModel.UserCustomizationHelper.GetNumberOfValidLocalizations(ExpEditorDataType.Header, expressionDataItem.FolderID);
                expressionDataItem.SetLocalizationButtonDetails(numValidLocalizationsL2, numTotalSetUpLanguages);
            }
        }

        Scroller.RefreshActiveCellViews();
    }

    /// <summary>
    /// Replaces each shown parameter and folder name with its localization in currentModelLanguage,
    /// falling back to the original name when the localization is blank. It then resets the filter
    /// and clears the search field, so changing languages always empties the search.
    /// </summary>
    private void updateShownLocalizations()
    {
        foreach (ExpEditorData dataItem in dataItems_AllItems)
        {
            if (dataItem.DataType == ExpEditorDataType.ExpressionParameter)
            {
                ExpEditorData_ExpressionParameterData expressionDataItem = dataItem as ExpEditorData_ExpressionParameterData;
                string filteredLocalization = vtsModel.UserCustomizationHelper.GetLocalizationByLanguage(ExpEditorDataType.ExpressionParameter, expressionDataItem.ParamID, currentModelLanguage);
                expressionDataItem.ParamName = !string.IsNullOrWhiteSpace(filteredLocalization) ? filteredLocalization : expressionDataItem.ParamNameOriginal;
            }
            else
            if (dataItem.DataType == ExpEditorDataType.Header)
            {
                ExpEditorData_HeaderCellData expressionDataItem = dataItem as ExpEditorData_HeaderCellData;
                string filteredLocalization = vtsModel.UserCustomizationHelper.GetLocalizationByLanguage(ExpEditorDataType.Header, expressionDataItem.FolderID, currentModelLanguage);
                expressionDataItem.FolderName = !string.IsNullOrWhiteSpace(filteredLocalization) ? filteredLocalization : expressionDataItem.FolderNameOriginal;
            }
        }

        ApplyFilter("");

        FilterField.SetTextWithoutNotify("");
    }

}
